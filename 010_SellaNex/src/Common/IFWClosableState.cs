namespace SellaNex.Common
{
    /// <summary>
    /// Represent a state for a view.
    /// </summary>
    public enum IFWClosableState
    {
        /// <summary>
        /// Opened.
        /// </summary>
        Opened,

        /// <summary>
        /// Closed.
        /// </summary>
        Closed,

        /// <summary>
        /// In progress.
        /// </summary>
        Opening,

        /// <summary>
        /// In progress.
        /// </summary>
        Closing
    }
}
