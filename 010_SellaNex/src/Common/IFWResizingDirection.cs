namespace SellaNex.Common
{
    /// <summary>
    /// Specifies the direction in wich a <see cref="SellaNex.UI.IntuiResizableUnit"/> can be resized.
    /// </summary>
    public enum IFWResizingDirection
    {
        /// <summary>
        /// Left direction.
        /// </summary>
        Left,

        /// <summary>
        /// Right direction.
        /// </summary>
        Right,

        /// <summary>
        /// Top direction.
        /// </summary>
        Top,

        /// <summary>
        /// Bottom direction.
        /// </summary>
        Bottom
    }
}
