/*
 * Limits the axes along which a container may be translated. Both covers horizontal and vertical
 * movement together.
 */
using SellaNex.Attributes;

namespace SellaNex.Assets.Containers
{
    public enum TranslateDirection
    {
        [IFWComposer(DisplayedName="All directions", IsBrowsable = true)]
        Both,
        [IFWComposer(DisplayedName = "Horizontal", IsBrowsable = true)]
        Horizontal,
        [IFWComposer(DisplayedName = "Vertical", IsBrowsable = true)]
        Vertical
    }
}
