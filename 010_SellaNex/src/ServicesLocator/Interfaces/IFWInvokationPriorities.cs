namespace SellaNex.ServicesLocator.Interfaces
{
    /// <summary>
    /// Represents the priority to be assigned to a NUI Invoke method invocation.
    /// </summary>
    public enum IFWInvokationPriorities
    {
        /// <summary>
        /// Very low priority.
        /// </summary>
        eVeryLow,

        /// <summary>
        /// Low priority.
        /// </summary>
        eLow,

        /// <summary>
        /// Normal priority.
        /// </summary>
        eNormal,

        /// <summary>
        /// High priority.
        /// </summary>
        eHigh
    }
}
