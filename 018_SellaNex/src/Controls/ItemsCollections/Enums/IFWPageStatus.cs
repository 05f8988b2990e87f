namespace SellaNex.Controls.ItemsCollections.Enums
{
    /// <summary>
    /// Current state of the page. This is used to deal with interactions or how the page should react to the user controls
    /// </summary>
    public enum IFWPageStatus
    {
        /// <summary>
        /// No special state. Interactions are possible
        /// </summary>
        Idle,

        /// <summary>
        /// User is currently dragging the corner of the page. The page doesn't react to other events, it is waiting for the user to release it to start the drop animation
        /// </summary>
        Dragging,

        /// <summary>
        /// The animation bringing the page corner back to the corner of the book is currently running
        /// </summary>
        DropAnimation,

        /// <summary>
        /// The turning animation is currently running
        /// </summary>
        TurnAnimation
    }
}
