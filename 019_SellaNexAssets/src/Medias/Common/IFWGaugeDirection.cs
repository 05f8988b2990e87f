/*
 * Four browsable gauge directions, two horizontal and two vertical; LeftToRight is first, so it is
 * the zero default value.
 */
using SellaNex.Attributes;

namespace SellaNex.Assets.Medias.Common
{
    public enum IFWGaugeDirection
    {
        [IFWComposer(DisplayedName = "Left to right", IsBrowsable = true)]
        LeftToRight,

        [IFWComposer(DisplayedName = "Right to left", IsBrowsable = true)]
        RightToLeft,

        [IFWComposer(DisplayedName = "Top to bottom", IsBrowsable = true)]
        TopToBottom,

        [IFWComposer(DisplayedName = "Bottom to top", IsBrowsable = true)]
        BottomToTop
    }
}
