namespace SellaNex.Common
{
    /// <summary>
    /// Represents a signed value.
    /// </summary>
    public enum IFWSign
    {
        /// <summary>
        /// Represents a positive signed value.
        /// </summary>
        Positive,

        /// <summary>
        /// Represents a negative signed value.
        /// </summary>
        Negative
    }
}
