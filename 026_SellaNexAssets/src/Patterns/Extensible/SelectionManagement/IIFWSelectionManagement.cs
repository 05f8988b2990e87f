/*
 * Declares the contract for a view model that adds selection handling to model wrappers. It
 * exposes a flag for whether clearing needs confirmation, two methods that clear the selection or
 * ask to clear it, and five tree events. The events report count changes, item additions and
 * removals, clears and clear requests. The generic constraints tie the parts together: T must
 * derive from IFWAbstractModel, U must be a reference type wrapping T, and V must be an extension
 * view model that implements IIFWSelectionExtensionVM and has a public parameterless constructor,
 * so implementations can build it with new V(). Every member carries an attribute marking it as
 * part of the view model interface.
 */
using SellaNex.Assets.Common;
using SellaNex.Assets.Contracts;
using SellaNex.Attributes;
using SellaNex.DataModel;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System;

namespace SellaNex.Assets.Patterns.Extensible.SelectionManagement
{
    /// <summary>
    /// Interface defining the contract for a view model managing the selection of items and exposing 
    /// some methods and properties
    /// </summary>
    /// <typeparam name="T">Type of the model which the items are wrapper</typeparam>
    /// <typeparam name="U">Type of the items</typeparam>
    /// <typeparam name="V">Selection extension view model type restriction</typeparam>
    public interface IIFWSelectionManagement<T, U, V> : IIFWModelWrapperExtender<T, U, V>
        where T : IFWAbstractModel
        where U : class, IIFWModelWrapper<T>
        where V : IFWModelWrapperExtensionVM, IIFWSelectionExtensionVM, new()
    {
        #region Properties

        /// <summary>
        /// The composer metadata gives a description, a display name and a category, but sets
        /// IsBrowsable to false.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposer(Description = "Indicates if a confirmation has to be requested befor clearing the selection", 
                    DisplayedName = "Clear confirmation needed",
                    Category = "Selection management", 
                    IsBrowsable = false)]
        bool IsClearConfirmationNeeded { get; set; }

        #endregion

        #region Methods

        [IFWViewModelInterfaceMethod]
        void ClearSelection();

        [IFWViewModelInterfaceMethod(Description = "Request a confirmation for clearing the selection")]
        void RequestClearingConfirmation();

        #endregion

        #region Events

        /// <summary>
        /// Every event here is routed with IFWRoutingMode.Direct; the two attributes on each event
        /// appear in varying order, which C# does not treat as meaningful.
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent(Description = "Event fired when the selected items count has been changed")]
        event IFWTreeEventHandler SelectedItemsCountChanged;

        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent(Description = "Event fired when an item has been added")]
        event IFWTreeEventHandler ItemModelAdded;

        [IFWViewModelInterfaceEvent(Description = "Event fired when an item has been added")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        event IFWTreeEventHandler ItemModelRemoved;

        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent(Description = "Event fired when all items have been removed from the selection")]
        event IFWTreeEventHandler SelectionCleared;

        [IFWViewModelInterfaceEvent(Description = "Raised when clearing the selection is requested")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]   
        event IFWTreeEventHandler SelectionClearRequested;

        #endregion
    }
}
