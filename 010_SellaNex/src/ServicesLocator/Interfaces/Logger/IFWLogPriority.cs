namespace SellaNex.ServicesLocator.Interfaces.Logger
{
    /// <summary>
    /// Represents a priority level between 1 and 5
    /// </summary>
    public enum IFWLogPriority
    {
        /// <summary>
        /// No information to log
        /// </summary>
        Low = 1,

        /// <summary>
        /// Infornation must be logged
        /// </summary>
        Medium = 3,

        /// <summary>
        /// Information needs to be viewed instantly by user
        /// </summary>
        High = 5
    }
}
