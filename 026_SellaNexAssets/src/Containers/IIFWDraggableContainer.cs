/*
 * Declares drag-and-drop notifications for a container view model. It has four tree events
 * (DragStarted, DragEnter, DragLeave, DroppedOver), and each is paired with a Raise method that an
 * implementation calls to fire it. Every event carries the same three attributes: they register it
 * as a view-model interface event with direct routing and list it in the composer under the Drag &
 * drop category.
 */
using SellaNex.Assets.Visuals;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Containers
{ // Generic draggable container interface
    public interface IIFWDraggableContainer
    {
        //--------------------------------------------------------------------------
        // Drag Started       
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent(Description = "Raised when drag started")]
        [IFWComposer(DisplayedName = "DragStarted", Description = "Raised when ...", IsBrowsable = true, Family = " ", SubCategory = " ", Category = "Drag & drop")]
        event IFWTreeEventHandler DragStarted;
        /// <summary>
        /// This is the only raiser that takes no drop target argument.
        /// </summary>
        void RaiseDragStarted();

        // Drag Entered
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent(Description = "Raised when ...")]
        [IFWComposer(DisplayedName = "DragEnter", Description = "Raised when ...", IsBrowsable = true, Family = " ", SubCategory = " ", Category = "Drag & drop")]
        event IFWTreeEventHandler DragEnter;
        /// <summary>
        /// dropTarget is the visual view model the drag has moved onto; RaiseDragLeave and
        /// RaiseDroppedOver take the same type.
        /// </summary>
        void RaiseDragEnter(IFWVisualVM dropTarget);

        // Drag leave
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent(Description = "Raised when ...")]
        [IFWComposer(DisplayedName = "DragLeave", Description = "Raised when ...", IsBrowsable = true, Family = " ", SubCategory = " ", Category = "Drag & drop")]
        event IFWTreeEventHandler DragLeave;
        void RaiseDragLeave(IFWVisualVM dropTarget);

        // Dropped
        [IFWViewModelInterfaceEvent(Description = "Raised when ...")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(DisplayedName = "DroppedOver", Description = "Raised when ...", IsBrowsable = true, Family = " ", SubCategory = " ", Category = "Drag & drop")]
        event IFWTreeEventHandler DroppedOver;
        /// <summary>
        /// The attributes here are in a different order from the other events, but that does not
        /// change what they declare.
        /// </summary>
        void RaiseDroppedOver(IFWVisualVM dropTarget);
    }
}
