namespace SellaNex.Common
{
    /// <summary>
    /// Indicates the state of a player.
    /// </summary>
    public enum IFWXamlStoryboardPlayerState
    {
        /// <summary>
        /// Paused player state.
        /// </summary>
        Paused,

        /// <summary>
        /// Playing player state.
        /// </summary>
        Playing,

        /// <summary>
        /// Stopped player state.
        /// </summary>
        Stopped,

        /// <summary>
        /// Indicates that a player has failed.
        /// </summary>
        Failed
    }
}
