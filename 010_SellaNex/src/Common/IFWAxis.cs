namespace SellaNex.Common
{
    /// <summary>
    /// Represents an axis, a horizontal or a vertical.
    /// </summary>
    public enum IFWAxis
    {
        /// <summary>
        /// Horizontal axis.
        /// </summary>
        Horizontal,

        /// <summary>
        /// Vertical axis.
        /// </summary>
        Vertical
    }
}
