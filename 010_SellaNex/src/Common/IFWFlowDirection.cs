namespace SellaNex.Common
{
    /// <summary>
    /// Reading direction.
    /// </summary>
    public enum IFWFlowDirection
    {
        /// <summary>
        /// Undefined direction.
        /// </summary>
        Undefined,

        /// <summary>
        /// Left to right direction.
        /// </summary>
        LeftToRight,

        /// <summary>
        /// Right to left direction.
        /// </summary>
        RightToLeft
    }
}
