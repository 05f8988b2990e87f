namespace SellaNex.Presentation.Transitions.ScreenTransitions
{
    /// <summary>
    /// The slide transition direction
    /// </summary>
    public enum SlideTransitionDirections
    {
        /// <summary>
        /// DownToUp is zero, so it is the default. The other members follow in declared order.
        /// </summary>
        DownToUp = 0,
        UpToDown,
        LeftToRight,
        RightToLeft
    }
}
