namespace SellaNex.Common
{
    /// <summary>
    /// Specifies the reading direction.
    /// </summary>
    public enum IFWReadingDirection
    {
        /// <summary>
        /// Represents left to right direction.
        /// </summary>
        LeftToRight,

        /// <summary>
        /// Represents right to left direction.
        /// </summary>
        RightToLeft
    }
}
