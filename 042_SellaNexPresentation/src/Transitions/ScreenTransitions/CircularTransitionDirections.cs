namespace SellaNex.Presentation.Transitions.ScreenTransitions
{
    /// <summary>
    /// The circular transition direction
    /// </summary>
    public enum CircularTransitionDirections
    {
        /// <summary>
        /// Openning is explicitly zero, so it is also the default value.
        /// </summary>
        Openning = 0,
        Closing
    }
}
