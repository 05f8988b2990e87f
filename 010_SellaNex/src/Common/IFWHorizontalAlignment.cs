namespace SellaNex.Common
{
    /// <summary>
    /// Specifies the horizontal alignment of a visual object.
    /// </summary>
    public enum IFWHorizontalAlignment
    {
        /// <summary>
        /// Left alignment.
        /// </summary>
        Left,

        /// <summary>
        /// Center alignment.
        /// </summary>
        Center,

        /// <summary>
        /// Right alignment.
        /// </summary>
        Right
    }
}
