using SellaNex.Attributes;
using SellaNex.Assets.Activities.EventArgs;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.ExternalAssets.Export;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.SystemCore;
using System;
using System.Linq;

namespace SellaNex.Assets.Activities.Contracts
{
    /// <summary>
    /// Base contract for activities that collect exportables into a cart and copy them out. The
    /// deprecated cart methods are kept next to AddItem, RemoveItem and Clear, which work by asset
    /// name.
    /// </summary>
    [IFWViewModelInterface(Description = "Contract for all export activities")]
    public interface IIFWExportActivityContract : IIFWActivityContract
    {
        /// <summary>
        /// Indicates if the USB key must be cleared after a copy
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        bool ClearAfterCopy { get; set; }

        /// <summary>
        /// Indicates if the USB key must be cleared after inactivity
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        bool IsClearedAfterInactivity { get; set; }

        /// <summary>
        /// Get or sets the timeout before clearing the USB key
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        int InactivityClearTimeout { get; set; }

        /// <summary>
        /// Gets or sets the USB cart
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        IFWObservableCollection<IIFWExportable> Cart { get; set; }

        /// <summary>
        /// Indicates if the cart contains at least one item
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        bool ContainsAtLeastOneItem { get; }

        /// <summary>
        /// Indicates if the copy was cancelled
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        bool CancelledOrHasError { get; }

        /// <summary>
        /// Get the size of the cart selection
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        IFWFileSize SelectionSize { get; }

        /// <summary>
        /// Gets the export progress between 0 and 1
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        double Progress { get; }

        /// <summary>
        /// Raised when the USB export process has completed.
        /// </summary>
        [IFWComposer(Category = "USB Export", SubCategory = " ", Family = " ", DisplayedName = "Has completed the export", Description = "Raised when the USB export process has completed.", IsBrowsable = true)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the USB export process has completed.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        event IFWTreeEventHandler ExportCompleted;

        /// <summary>
        /// Indicates if a copy is in process
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        bool IsCopyInProgress { get; }

        /// <summary>
        /// Indicates if the activity is done
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        bool IsDone { get; }

        /// <summary>
        /// Indicates if the activity is done with error
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        bool IsDoneWithError { get; }

        /// <summary>
        /// Get the copy speed
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        IFWFileSize Speed { get; }

        /// <summary>
        /// Gets the total file count
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        int TotalFileCount { get; }

        /// <summary>
        /// Gets the transferred file count
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        int TransferredFileCount { get; }

        /// <summary>
        /// Raised with the USB export queue has been cleared.
        /// </summary>
        [IFWComposer(Category = "USB Export", SubCategory = " ", Family = " ", DisplayedName = "Is cleared", Description = "Raised with the USB export queue has been cleared.", IsBrowsable = true)]
        [IFWViewModelInterfaceEvent(Description = "Raised with the USB export queue has been cleared.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        event IFWTreeEventHandler Cleared;

        /// <summary>
        /// Raised when an item has been added to the USB export queue.
        /// </summary>
        [IFWComposer(Category = "USB Export", SubCategory = " ", Family = " ", DisplayedName = "Has an item added", Description = "Raised when an item has been added to the USB export queue.", IsBrowsable = true)]
        [IFWViewModelInterfaceEvent(Description = "Raised when an item has been added to the USB export queue.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        event IFWExportItemAddedTreeEventHandler ItemAdded;

        /// <summary>
        /// Adds an exportable to the export cart
        /// </summary>
        /// <param name="objToAdd">Object to add</param>
        [Obsolete("'AddToCart' method is deprecated, use 'AddItem' method instead.")]
        [IFWViewModelInterfaceMethod(Description = "Add an exportable asset to the cart")]
        void AddToCart([IFWViewModelInterfaceMethodArgument(Description = "Object to add")] IIFWExportable objToAdd);

        /// <summary>
        /// Removes an exportable to the export card
        /// </summary>
        /// <param name="objToRemove">Object to remove</param>
        [IFWViewModelInterfaceMethod(Description = "Remove an exportable asset to the cart")]
        [Obsolete("'RemoveFromCart' method is deprecated, use 'RemoveItem' method instead.")]
        void RemoveFromCart([IFWViewModelInterfaceMethodArgument(Description = "Object to remove")] IIFWExportable objToRemove);

        /// <summary>
        /// Removes all exportables from the export cart
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Remove all the items from the cart")]
        [Obsolete("'ClearCart' method is deprecated, use 'Clear' method instead.")]
        void ClearCart();

        /// <summary>
        /// Cancels the export
        /// </summary>
        [IFWViewModelInterfaceMethod(Description="Cancel the export")]
        void CancelExport();

        /// <summary>
        /// Initialize the export
        /// </summary>
        [IFWViewModelInterfaceMethod(Description="Reset the export")]
        void Reset();

        /// <summary>
        /// Copy the queue items onto USB key.
        /// </summary>
        /// <returns>True if export succeed, false otherwise.</returns>
        [IFWViewModelInterfaceMethod(Description = "Copy assets in the USB export queue onto the attached USB key.", ReturnDescription = "True if export succeed, false otherwise.")]
        [IFWComposer(Category = "USB Export", SubCategory = " ", Family = " ", DisplayedName = "Export", Description = "Copy assets in the USB export queue onto the attached USB key.", IsBrowsable = true)]
        bool Export();

        /// <summary>
        /// Clear USB export queue.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Clear the USB export queue.")]
        [IFWComposer(Category = "USB Export", SubCategory = " ", Family = " ", DisplayedName = "Clear", Description = "Clear the USB export queue.", IsBrowsable = true)]
        void Clear();

        /// <summary>
        /// Add an item to the USB export queue.
        /// </summary>
        [IFWComposer(Category = "USB Export", SubCategory = "Items", Family = " ", DisplayedName = "Add item", Description = "Add an item to the USB export queue.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Add an item to the USB export queue.")]
        void AddItem([IFWViewModelInterfaceMethodArgument(Description = "Asset name")]
                     [IFWComposer(DisplayedName = "Asset name")]string strItemName);

        /// <summary>
        /// Remove an item from the USB export queue.
        /// </summary>
        [IFWComposer(Category = "USB Export", SubCategory = "Items", Family = " ", DisplayedName = "Remove item", Description = "Remove an item from the USB export queue.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Remove an item from the USB export queue.")]
        void RemoveItem([IFWComposer(DisplayedName = "Asset name")]
                         [IFWViewModelInterfaceMethodArgument(Description = "Asset name")]string strItemName);
    }
}
