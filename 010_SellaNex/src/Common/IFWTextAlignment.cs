namespace SellaNex.Common
{
    /// <summary>
    /// Specifies the text alignment in an encapsulating container.
    /// </summary>
    public enum IFWTextAlignment
    {
        /// <summary>
        /// The inline content aligns to the start edge of the line box.
        /// </summary>
        Left,

        /// <summary>
        /// The inline content aligns to the center of the line box.
        /// </summary>
        Center,

        /// <summary>
        /// The inline content aligns to the end edge of the line box.
        /// </summary>
        Right,

        /// <summary>
        /// Text shoud be streched.
        /// </summary>
        Justify
    }
}
