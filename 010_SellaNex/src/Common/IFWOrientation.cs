namespace SellaNex.Common
{
    /// <summary>
    /// Specifies an orientation.
    /// </summary>
    /// <remarks>A combination of predifined orientation can be used with the '|' flag notation.</remarks>
    [System.Flags]
    public enum IFWOrientation
    {
        /// <summary>
        /// Undefined orientation.
        /// </summary>
        None = 0,

        /// <summary>
        /// Top orientation.
        /// </summary>
        Top = 1,

        /// <summary>
        /// Left orientation.
        /// </summary>
        Left = 2,

        /// <summary>
        /// Bottom orientation.
        /// </summary>
        Bottom = 4,

        /// <summary>
        /// Right orientation.
        /// </summary>
        Right = 8,

        /// <summary>
        /// Top-left orientation.
        /// </summary>
        TopLeft = 16,

        /// <summary>
        /// Top-right orientation.
        /// </summary>
        TopRight = 32,

        /// <summary>
        /// Bottom-left orientation.
        /// </summary>
        BottomLeft = 64,

        /// <summary>
        /// Bottom-right orientation.
        /// </summary>
        BottomRight = 128,

        /// <summary>
        /// Horizontal axe orientation.
        /// </summary>
        Horizontal = 256,

        /// <summary>
        /// Vertical axe orientation.
        /// </summary>
        Vertical = 512,

        /// <summary>
        /// All orientations.
        /// </summary>
        All = 1024
    }
}
