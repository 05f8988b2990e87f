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
        Closing,

        /// <summary>
        /// Follows the inherited state.
        /// </summary>
        Inherit,

        /// <summary>
        /// Closed, not dispatched.
        /// </summary>
        Not_Dispatched,

        /// <summary>
        /// Forced open.
        /// </summary>
        ForceOpen,

        /// <summary>
        /// Forced closed.
        /// </summary>
        ForceClose
    }
}
