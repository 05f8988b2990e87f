using SellaNex.Attributes;

namespace SellaNex.Common
{
    /// <summary>
    /// An enumeration representing the scroll direction.
    /// </summary>
    public enum IFWScrollDirection
    {
        /// <summary>
        /// Left to right
        /// </summary>
        [IFWComposer(DisplayedName="Left to right", IsBrowsable=true)]
        LeftToRight,

        /// <summary>
        /// Right to left
        /// </summary>
        [IFWComposer(DisplayedName="Right to left", IsBrowsable=true)]
        RightToLeft,

        /// <summary>
        /// Top to bottom
        /// </summary>
        [IFWComposer(DisplayedName="Top to bottom", IsBrowsable=true)]
        TopToBottom,

        /// <summary>
        /// Bottom to top
        /// </summary>
        [IFWComposer(DisplayedName="Bottom to top", IsBrowsable=true)]
        BottomToTop
    }
}
