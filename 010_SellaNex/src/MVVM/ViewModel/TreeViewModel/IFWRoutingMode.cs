namespace SellaNex.MVVM.ViewModel.TreeViewModel
{
    /// <summary>
    /// Defines the propagation mode of an event
    /// </summary>
    public enum IFWRoutingMode
    {
        /// <summary>
        /// Event will be passed from a view model to another.
        /// The first handler along the line that marks the event as handled will stop the routing.
        /// </summary>
        Bubbling,

        /// <summary>
        /// Event will be broadcasted in all the tree.         Event will not bubble anymore.
        /// Be carefull when using cascading events since it can be slow in deep trees.
        /// </summary>
        Cascading,

        /// <summary>
        /// Event is raised on the view model that raises it, then passed to its parents, as a bubbling
        /// event: the first handler that marks the event as handled stops the routing.
        /// </summary>
        Direct,

        /// <summary>
        /// No routing: the event is not passed to any handler.
        /// </summary>
        None,

        /// <summary>
        /// Routing not specified: the event reaches the handlers of the view model that raises it only
        /// (as the events that view models raise on themselves, e.g. the web page's commands, expect).
        /// </summary>
        Unspecified
    }
}
