namespace SellaNex.Common
{
    /// <summary>
    /// Represents a state for a view.
    /// </summary>
    public enum IFWPinnableState
    {
        /// <summary>
        /// View is pinned.
        /// </summary>
        Pinned,

        /// <summary>
        /// Other state.
        /// </summary>
        Unpinned
    }
}
