/*
 * Declares the drag-and-drop tree events and the argument classes that carry them. Drag arguments
 * name the dragged visual, and drag-drop arguments add the drop target. Both constructors take the
 * routed event as a parameter, so one argument class can carry any of the four triggers.
 */
using SellaNex.Assets.Common;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Visuals;

using SellaNex.MVVM.ViewModel.TreeViewModel;

using SellaNex.Assets.Composites;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel;




namespace SellaNex.Assets.Events
{   
    /// <summary>
    /// All four triggers route directly and are dispatched once. They are shared static instances
    /// that identify the event kind.
    /// </summary>
    public static class IFWDragDropTriggers
    {
        #region Constants

        public static IFWTreeEvent DragStarted = new IFWDispatchableTreeEvent("DragStarted", IFWRoutingMode.Direct, IFWDispatchingModes.eDispatchedOnce);
        public static IFWTreeEvent DragEnter = new IFWDispatchableTreeEvent("DragEnter", IFWRoutingMode.Direct, IFWDispatchingModes.eDispatchedOnce);
        public static IFWTreeEvent DragLeave = new IFWDispatchableTreeEvent("DragLeave", IFWRoutingMode.Direct, IFWDispatchingModes.eDispatchedOnce);
        public static IFWTreeEvent DroppedOver = new IFWDispatchableTreeEvent("DroppedOver", IFWRoutingMode.Direct, IFWDispatchingModes.eDispatchedOnce);
        #endregion
    }

    /// <summary>
    /// Used for events that involve only the dragged item.
    /// </summary>
    public class IFWDragTreeEventArgs : IFWTreeEventArgs
    {
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates dragged asset", DisplayedName = "Dragged asset", Category = "Drag & drop", IsBrowsable = false)]
        public IFWVisualVM DraggedItem
        {
            get;
            protected set;
        }

        #region Constructor

        /// <summary>
        /// The caller picks which trigger these arguments describe.
        /// </summary>
        public IFWDragTreeEventArgs(IFWTreeEvent refRoutedEvent, IFWTreeViewModel refSource, IFWVisualVM refDraggedItem)
            : base(refRoutedEvent, refSource)
        {
            this.DraggedItem = refDraggedItem;
        }
        #endregion
    }

    /// <summary>
    /// Adds the target visual for events where a drop location matters, such as DroppedOver.
    /// </summary>
    public class IFWDragDropTreeEventArgs : IFWDragTreeEventArgs
    {
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates drop target", DisplayedName = "Drop target", Category = "Drag & drop", IsBrowsable = false)]
        public IFWVisualVM DropTarget
        {
            get;
            protected set;
        }

        #region Constructor

        public IFWDragDropTreeEventArgs(IFWTreeEvent refRoutedEvent, IFWTreeViewModel refSource, IFWVisualVM refDraggedItem, IFWVisualVM refDropTarget)
            : base(refRoutedEvent, refSource, refDraggedItem)
        {
            // The target is stored as given and may be null.
            this.DropTarget = refDropTarget;
        }
        #endregion
    }
}
