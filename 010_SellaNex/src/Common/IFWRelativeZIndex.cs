namespace SellaNex.Common
{
    /// <summary>
    /// Defines the Z-index behavior of an UI element as its state changes.
    /// </summary>
    public enum IFWRelativeZIndex
    {
        /// <summary>
        /// Indicates that the Z-index of an UI element will not change when this UI element is selected. In this case, it
        /// will be visible under another selected UI element.
        /// </summary>
        Static,

        /// <summary>
        /// Indicates that the Z-index of an UI element will increase over its siblings' Z-index when it is selected.
        /// </summary>
        /// <remarks>
        /// In this case, it will be visible over another element when they are overlaped.
        /// </remarks>
        AboveInactiveItems,

        /// <summary>
        /// Indicates that the Z-index of an UI element will increase over its siblings' Z-index when it is selected.
        /// In addition, the Z-index of previously selected UI element will be decreased.
        /// </summary>
        /// <remarks>
        /// In this case, it will be always visible over another UI element when another siblings is selected.
        /// </remarks>
        TopMost
    }
}
