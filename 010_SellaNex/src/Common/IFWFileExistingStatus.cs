namespace SellaNex.Common
{
    /// <summary>
    /// Represents a file existing status.
    /// </summary>
    public enum IFWFileExistingStatus
    {
        /// <summary>
        /// Indicates the existing status.
        /// </summary>
        Existing,

        /// <summary>
        /// Indicated a non existent status.
        /// </summary>
        NonExistent,

        /// <summary>
        /// Indicates an uncertain status.
        /// </summary>
        Indeterminate
    }
}
