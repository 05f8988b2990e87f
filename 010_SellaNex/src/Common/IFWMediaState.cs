namespace SellaNex.Common
{
    /// <summary>
    /// Indicates the state of a media.
    /// </summary>
    public enum IFWMediaState
    {
        /// <summary>
        /// Paused media state.
        /// </summary>
        Paused,

        /// <summary>
        /// Playing media state.
        /// </summary>
        Playing,

        /// <summary>
        /// Stopped media state.
        /// </summary>
        Stopped,

        /// <summary>
        /// Indicates that a media has failed.
        /// </summary>
        Failed
    }
}
