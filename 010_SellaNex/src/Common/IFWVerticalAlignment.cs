namespace SellaNex.Common
{
    /// <summary>
    /// Specifies the vertical alignment of a visual object.
    /// </summary>
    public enum IFWVerticalAlignment
    {
        /// <summary>
        /// Top alignment.
        /// </summary>
        Top,

        /// <summary>
        /// Center alignment.
        /// </summary>
        Center,

        /// <summary>
        /// Bottom alignment.
        /// </summary>
        Bottom
    }
}
