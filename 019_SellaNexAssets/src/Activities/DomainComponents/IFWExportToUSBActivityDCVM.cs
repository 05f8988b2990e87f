/*
 * Runs a USB export activity. Exportable items come in through an export selection list, and
 * changes to that list's Items are copied into a cart of source objects. The cart keeps a
 * reference count on each item, a running selection size, and flags that compare that size with
 * the free space on a removable drive. One copy helper, bound to a removable drive when the object
 * is built, does the transfer. Its progress and USB events become bindable properties (progress,
 * counts, speed, done, errors) through the Update methods, which read helper or sibling values and
 * so must run after the values they read. Export queues one stream per selected URI into a folder
 * on the drive, and bubbling tree events report completion, clearing and added items.
 */
namespace SellaNex.Assets.Activities.DomainComponents
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;
    using SellaNex.Assets.Activities.Contracts;
    using SellaNex.Assets.Activities.Common;
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.DomainComponents;
    using SellaNex.Assets.ExternalAssets;
    using SellaNex.Assets.ExternalAssets.Export;
    using SellaNex.Assets.Services.VisualNaming;
    using SellaNex.Assets.Visuals;
    using SellaNex.Attributes;
    using SellaNex.Common;
    using EventArgs;
    using Helpers;
    using IO;
    using Maths;
    using MVVM.ViewModel;
    using MVVM.ViewModel.Attributes;
    using MVVM.ViewModel.TreeViewModel;
    using ServicesLocator.Interfaces.Logger;
    using SystemCore;

    /// <summary>
    /// ComponentView of an USB export descendant of IFWActivityDC
    /// </summary>
    /// <example>This DC is declared by the following XAML code :
    /// <code lang="XAML">
    /// <Assets_Activities_Domaincomponents:IFWExportToUSBActivity Name="UsbExport_DC" ClearAfterCopy="{Binding ElementName=PART_USB_ClearAfterCopy, Path=Content.IsChecked}" IsClearedAfterInactivity="{Binding ElementName=PART_IS_CLR_AFTER_INAC, Path=IsChecked}" InactivityClearTimeout="{Binding ElementName=PART_INAC_TIMEOUT, Path=Value}" />
    /// </code>
    /// Please note the '<Assets_Activities_Domaincomponents' namespace prefix previously declared.
    /// </example>
    [IFWDomainComponentDefinition(Name = "USBExport", DefaultContractType = typeof(IIFWExportToUSBActivityContract))]
    [IFWComposer(DisplayedName = "USB export", IsBrowsable = false, Description = "Export some datas to an usb key")]
    public class IFWExportToUSBActivityDCVM : IFWActivityVM, IIFWExportToUSBActivityContract
    {
        #region Fields

        /// <summary>
        /// Default name for export folder
        /// </summary>
        protected string m_refExportFolderName = "IP_Data";

        /// <summary>
        /// Copy helper
        /// </summary>
        protected IFWCopyHelper m_refCopyHelper;

        /// <summary>
        /// Attribute of Cart
        /// </summary>
        protected IFWObservableCollection<IIFWExportable> m_refCart;

        /// <summary>
        /// Attribute of ExportSelectionList
        /// </summary>
        protected IFWExportSelectionList<IFWExportedUri> m_refExportSelectionList;

        /// <summary>
        /// Error type
        /// </summary>
        protected IFWUsbErrorType m_eErrorType = IFWUsbErrorType.None;

        /// <summary>
        /// Attribute of NotEmptyAndNoKey
        /// </summary>
        protected bool m_refNotEmptyAndNoKey;

        /// <summary>
        /// Attribute of IsOverloaded
        /// </summary>
        protected bool m_bIsOverloaded;

        /// <summary>
        /// Attribute of ExceedSize
        /// </summary>
        protected IFWFileSize m_refExceedSize = 0L;

        /// <summary>
        /// Attribute of IsUsbPlugged
        /// </summary>
        protected bool m_bIsUsbPlugged;

        /// <summary>
        /// Attribute of FreeSpace
        /// </summary>
        protected IFWFileSize m_refFreeSpace = 0L;

        /// <summary>
        /// Attribute of ContainsAtLeastOneItem
        /// </summary>
        protected bool m_bContainsAtLeastOneItem;

        /// <summary>
        /// Attribute of CancelledOrHasError
        /// </summary>
        protected bool m_refCancelledOrHasError;

        /// <summary>
        /// Attribute of Progress
        /// </summary>
        protected double m_refProgress;

        /// <summary>
        /// Attribute of IsCopyInProgress
        /// </summary>
        protected bool m_refIsCopyInProgress;

        /// <summary>
        /// Attribute of IsDone
        /// </summary>
        protected bool m_refIsDone;

        /// <summary>
        /// Attribute of IsDoneWithError
        /// </summary>
        protected bool m_refIsDoneWithError;

        /// <summary>
        /// Attribute of Speed
        /// </summary>
        protected IFWFileSize m_refSpeed = 0L;

        /// <summary>
        /// Attribute of TotalFileCount
        /// </summary>
        protected int m_refTotalFileCount;

        /// <summary>
        /// Attribute of TransferredFileCount
        /// </summary>
        protected int m_refTransferredFileCount;

        /// <summary>
        /// Attribute of ClearAfterCopy
        /// </summary>
        protected bool m_refClearAfterCopy;

        /// <summary>
        /// Attribute of IsClearedAfterInactivity
        /// </summary>
        protected bool m_refIsClearedAfterInactivity;

        /// <summary>
        /// Attribute of InactivityClearTimeout
        /// </summary>
        protected int m_refInactivityClearTimeout = 1000;

        /// <summary>
        /// Attribute of SelectionSize
        /// </summary>
        protected IFWFileSize m_refSelectionSize = 0L;

        /// <summary>
        /// Exported URIs whose sources are currently held in the cart
        /// </summary>
        private readonly List<IFWExportedUri> m_refCartUris = new List<IFWExportedUri>();

        /// <summary>
        /// Event raised when the export has been completed
        /// </summary>
        public static IFWTreeEvent ExportCompletedTreeEvent = new IFWTreeEvent("ExportCompleted", IFWRoutingMode.Bubbling);

        /// <summary>
        /// Event raised when the USB export has been cleared
        /// </summary>
        public static IFWTreeEvent ClearedTreeEvent = new IFWTreeEvent("Cleared", IFWRoutingMode.Bubbling);

        #endregion Fields

        #region Properties

        #region Cart

        /// <summary>
        /// Cart (Write accessor)
        /// </summary>
        /// <value>List of datas to export</value>
        /// <remarks>Value: List of datas to export</remarks>
        [IFWComposer(DisplayedName = "Cart", IsBrowsable = false, Description = "List of datas to export")]
        public IFWObservableCollection<IIFWExportable> Cart
        {
            get
            {
                return m_refCart;
            }

            set
            {
                IFWObservableCollection<IIFWExportable> refOldValue = m_refCart;

                // Reference comparison: assigning the same collection instance does nothing, so
                // ItemAdded is never hooked twice on one collection.
                if (m_refCart != value)
                {
                    m_refCart = value;

                    // Moves the ItemAdded subscription before anyone is told, so a listener that
                    // adds items from PropertyChanged or CartChanged already gets the ItemAdded
                    // tree event.
                    HandleCartChanged(refOldValue, m_refCart);

                    NotifyPropertyChanged("Cart");

                    RaiseCartChanged(refOldValue, m_refCart);
                }
            }
        }

        /// Declaring prototype
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<IIFWExportable>> CartChanged;

        /// <summary>Raising ExportActivityContract.CartChanged event.</summary>        
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseCartChanged(IFWObservableCollection<IIFWExportable> refOldValue, IFWObservableCollection<IIFWExportable> refNewValue)
        {
            // Raised after PropertyChanged; handlers receive both the previous and the new
            // collection, either of which may be null.
            if (CartChanged != null)
            {
                CartChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<IIFWExportable>>(refOldValue, refNewValue));
            }
        }

        /// <summary>Handling Cart.CartChanged event.</summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleCartChanged(IFWObservableCollection<IIFWExportable> refOldValue, IFWObservableCollection<IIFWExportable> refNewValue)
        {
            // Unhooking the old collection keeps a replaced or nulled cart (Dispose sets it to
            // null) from still raising ItemAdded through this object.
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnCartItemAdded;
            }
            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnCartItemAdded;
            }
        }

        /// <summary>
        /// On cart item added handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        protected void OnCartItemAdded(object sender, SellaNex.Events.IFWGenericEventArgs<object> e)
        {
            // The event argument is cast with as, so an added object that is not an IIFWExportable
            // is reported with a null item instead of throwing.
            RaiseItemAdded(e.Param as IIFWExportable);
        }
        #endregion

        #region ExportSelectionList

        /// <summary>
        /// ExportSelectionList
        /// </summary>
        /// <value>List of datas to export</value>
        /// <remarks>Value: List of datas to export</remarks>
        public IFWExportSelectionList<IFWExportedUri> ExportSelectionList
        {
            get
            {
                return m_refExportSelectionList;
            }

            protected set
            {
                IFWExportSelectionList<IFWExportedUri> refOldValue = m_refExportSelectionList;

                // Only the validation hook decides whether the change happens; if it refuses, the
                // field, the Items subscription and the reference counts all stay as they were.
                if (ValidateExportSelectionListChange(refOldValue, value))
                {
                    m_refExportSelectionList = value;

                    HandleExportSelectionListChanged(refOldValue, m_refExportSelectionList);

                    NotifyPropertyChanged("ExportSelectionList");

                    RaiseExportSelectionListChanged(refOldValue, m_refExportSelectionList);
                }
            }
        }

        /// Declaring prototype
        public event IFWPropertyChangedEventHandler<IFWExportSelectionList<IFWExportedUri>> ExportSelectionListChanged;

        /// <summary>Raising ExportActivityContract.ExportSelectionListChanged event.</summary>        
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseExportSelectionListChanged(IFWExportSelectionList<IFWExportedUri> refOldValue, IFWExportSelectionList<IFWExportedUri> refNewValue)
        {
            if (ExportSelectionListChanged != null)
            {
                ExportSelectionListChanged(this, new IFWPropertyChangedEventArgs<IFWExportSelectionList<IFWExportedUri>>(refOldValue, refNewValue));
            }
        }

        /// Checking ExportSelectionList validity.
        protected virtual bool ValidateExportSelectionListChange(IFWExportSelectionList<IFWExportedUri> refOldValue, IFWExportSelectionList<IFWExportedUri> refRequestedValue)
        {
            // Rejects only a second assignment of the same instance; null is accepted, and Dispose
            // relies on that to release the list.
            return refOldValue != refRequestedValue;
        }

        /// <summary>Handling ExportActivityContract.ExportSelectionListChanged event.</summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleExportSelectionListChanged(IFWExportSelectionList<IFWExportedUri> refOldValue, IFWExportSelectionList<IFWExportedUri> refNewValue)
        {
            if (refOldValue != null)
            {
                // Unsubscribes before releasing the reference, so changes in a list this object no
                // longer holds cannot reach the cart.
                refOldValue.Items.CollectionChanged -= OnInternalExportSelectionItemsCollectionChanged;
                refOldValue.RemoveReference();
            }
            if (refNewValue != null)
            {
                // Takes a reference on the new list for as long as it is assigned here; the
                // matching RemoveReference happens when it is replaced, including the null
                // assignment in Dispose.
                refNewValue.AddReference();
                refNewValue.Items.CollectionChanged += OnInternalExportSelectionItemsCollectionChanged;
            }
        }

        /// <summary>
        /// On internal export selection items collection changed handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">NotifyCollectionChangedEventArgs</param>
        private void OnInternalExportSelectionItemsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            // Additions are handled first, then removals, then Reset. For a Replace, both NewItems
            // and OldItems are set, so the incoming URI is added before the outgoing one is
            // removed. Entries that are not IFWExportedUri become null, and PerformAddItem and
            // PerformRemoveItem ignore them.
            if (args.NewItems != null)
            {
                foreach (var item in args.NewItems)
                {
                    var uri = item as IFWExportedUri;

                    PerformAddItem(uri);
                }
            }

            if (args.OldItems != null)
            {
                foreach (var item in args.OldItems)
                {
                    var uri = item as IFWExportedUri;

                    PerformRemoveItem(uri);
                }
            }

            // A Reset carries no item lists, so the whole cart is dropped through PerformClear.
            // PerformClear only logs a warning and raises nothing when the cart is already empty.
            if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                PerformClear();
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets ExportFolderName
        /// </summary>
        /// <value>The folder name where to export datas</value>
        /// <remarks>Value: The folder name where to export datas</remarks>
        [IFWComposer(DisplayedName = "Export folder", IsBrowsable = true, Category = "Export")]
        [IFWViewModelInterfaceProperty]
        public string ExportFolderName
        {
            get
            {
                return m_refExportFolderName;
            }

            set
            {
                // Rooted values such as a drive-letter path are ignored without notice, because
                // Export appends the name to the drive to build the target folder. A relative
                // value like the default IP_Data, or a nested one such as exports\day, is kept.
                if (m_refExportFolderName != value && Path.IsPathRooted(value) == false)
                {
                    m_refExportFolderName = value;

                    NotifyPropertyChanged("ExportFolderName");
                }
            }
        }

        #region ErrorType

        /// <summary>
        /// ErrorType (Read accessor)
        /// </summary>
        /// <value>The error type</value>
        [IFWComposer(DisplayedName = "Error type", IsBrowsable = false, Description = "The error type")]
        public IFWUsbErrorType ErrorType
        {
            get
            {
                return m_eErrorType;
            }

            // Set through this setter by CancelExport, Reset and the cancellation branch of the
            // progress handler; each change runs HandleErrorTypeChanged, then PropertyChanged,
            // then ErrorTypeChanged.
            protected set
            {
                IFWUsbErrorType refOldValue = m_eErrorType;

                if (m_eErrorType != value)
                {
                    m_eErrorType = value;

                    HandleErrorTypeChanged(refOldValue, m_eErrorType);

                    NotifyPropertyChanged("ErrorType");

                    RaiseErrorTypeChanged(refOldValue, m_eErrorType);
                }
            }
        }

        /// Declaring prototype
        public event IFWPropertyChangedEventHandler<IFWUsbErrorType> ErrorTypeChanged;

        /// <summary>Raising IFWExportToUSBActivityDCVM.ErrorTypeChanged event.</summary>        
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseErrorTypeChanged(IFWUsbErrorType refOldValue, IFWUsbErrorType refNewValue)
        {
            if (ErrorTypeChanged != null)
            {
                ErrorTypeChanged(this, new IFWPropertyChangedEventArgs<IFWUsbErrorType>(refOldValue, refNewValue));
            }
        }

        /// <summary>Handling IFWExportToUSBActivityDCVM.ErrorTypeChanged event.</summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleErrorTypeChanged(IFWUsbErrorType refOldValue, IFWUsbErrorType refNewValue)
        {
        }
        #endregion

        #region NotEmptyAndNoKey

        /// <summary>
        /// NotEmptyAndNoKey (Read accessor)
        /// </summary>
        /// <value>Indicates if the cart isn't empty and if there is no key</value>
        [IFWComposer(DisplayedName = "Not empty and no key", IsBrowsable = false, Description = "Indicates if the cart isn't empty and if there is no key")]
        public bool NotEmptyAndNoKey
        {
            get
            {
                return m_refNotEmptyAndNoKey;
            }

            // Assigned only by UpdateNotEmptyAndNoKey in this class: two items and no key gives
            // true, while two items with a key plugged, or an empty cart, gives false.
            protected set
            {
                bool refOldValue = m_refNotEmptyAndNoKey;

                if (m_refNotEmptyAndNoKey != value)
                {
                    m_refNotEmptyAndNoKey = value;

                    HandleNotEmptyAndNoKeyChanged(refOldValue, m_refNotEmptyAndNoKey);

                    NotifyPropertyChanged("NotEmptyAndNoKey");

                    RaiseNotEmptyAndNoKeyChanged(refOldValue, m_refNotEmptyAndNoKey);
                }
            }
        }

        /// Declaring prototype
        public event IFWPropertyChangedEventHandler<bool> NotEmptyAndNoKeyChanged;

        /// <summary>Raising IFWExportToUSBActivityDCVM.NotEmptyAndNoKeyChanged event.</summary>        
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseNotEmptyAndNoKeyChanged(bool refOldValue, bool refNewValue)
        {
            if (NotEmptyAndNoKeyChanged != null)
            {
                NotEmptyAndNoKeyChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>Handling IFWExportToUSBActivityDCVM.NotEmptyAndNoKeyChanged event.</summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleNotEmptyAndNoKeyChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        #region IsOverloaded

        /// <summary>
        /// IsOverloaded (Read accessor)
        /// </summary>
        /// <value>Indicates if the usb key is overloaded</value>
        [IFWComposer(DisplayedName = "Is overloaded", IsBrowsable = false, Description = "Indicates if the usb key is overloaded")]
        public bool IsOverloaded
        {
            get
            {
                return m_bIsOverloaded;
            }

            // Assigned only by UpdateIsOverloaded in this class, which also runs from
            // HandleSelectionSizeChanged, so it follows both selection and drive changes.
            protected set
            {
                bool refOldValue = m_bIsOverloaded;

                if (m_bIsOverloaded != value)
                {
                    m_bIsOverloaded = value;

                    HandleIsOverloadedChanged(refOldValue, m_bIsOverloaded);

                    NotifyPropertyChanged("IsOverloaded");

                    RaiseIsOverloadedChanged(refOldValue, m_bIsOverloaded);
                }
            }
        }

        /// Declaring prototype
        public event IFWPropertyChangedEventHandler<bool> IsOverloadedChanged;

        /// <summary>Raising IFWExportToUSBActivityDCVM.IsOverloadedChanged event.</summary>        
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseIsOverloadedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsOverloadedChanged != null)
            {
                IsOverloadedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>Handling IFWExportToUSBActivityDCVM.IsOverloadedChanged event.</summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleIsOverloadedChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        #region ExceedSize

        /// <summary>
        /// ExceedSize (Read accessor)
        /// </summary>
        /// <value>The exceed size</value>
        [IFWComposer(DisplayedName = "Exceed size", IsBrowsable = false, Description = "The exceed size")]
        public IFWFileSize ExceedSize
        {
            get
            {
                return m_refExceedSize;
            }

            // Recomputed by UpdateExceedSize whenever SelectionSize or the drive changes; it
            // stores the plain difference SelectionSize minus FreeSpace, with no clamping here.
            protected set
            {
                IFWFileSize refOldValue = m_refExceedSize;

                if (m_refExceedSize != value)
                {
                    m_refExceedSize = value;

                    HandleExceedSizeChanged(refOldValue, m_refExceedSize);

                    NotifyPropertyChanged("ExceedSize");

                    RaiseExceedSizeChanged(refOldValue, m_refExceedSize);
                }
            }
        }

        /// Declaring prototype
        public event IFWPropertyChangedEventHandler<IFWFileSize> ExceedSizeChanged;

        /// <summary>Raising IFWExportToUSBActivityDCVM.ExceedSizeChanged event.</summary>        
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseExceedSizeChanged(IFWFileSize refOldValue, IFWFileSize refNewValue)
        {
            if (ExceedSizeChanged != null)
            {
                ExceedSizeChanged(this, new IFWPropertyChangedEventArgs<IFWFileSize>(refOldValue, refNewValue));
            }
        }

        /// <summary>Handling IFWExportToUSBActivityDCVM.ExceedSizeChanged event.</summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleExceedSizeChanged(IFWFileSize refOldValue, IFWFileSize refNewValue)
        {
        }
        #endregion

        #region IsUsbPlugged

        /// <summary>
        /// IsUsbPlugged (Read accessor)
        /// </summary>
        /// <value>Indicates if a usb key is plugged</value>
        [IFWComposer(DisplayedName = "Is usb plugged", IsBrowsable = false, Description = "Indicates if a usb key is plugged")]
        public bool IsUsbPlugged
        {
            get
            {
                return m_bIsUsbPlugged;
            }

            // Derived from whether the copy helper currently holds a drive. UpdateNotEmptyAndNoKey
            // and UpdateIsOverloaded read this property, so it must be refreshed before them after
            // a drive change.
            protected set
            {
                bool refOldValue = m_bIsUsbPlugged;

                if (m_bIsUsbPlugged != value)
                {
                    m_bIsUsbPlugged = value;

                    HandleIsUsbPluggedChanged(refOldValue, m_bIsUsbPlugged);

                    NotifyPropertyChanged("IsUsbPlugged");

                    RaiseIsUsbPluggedChanged(refOldValue, m_bIsUsbPlugged);
                }
            }
        }

        /// Declaring prototype
        public event IFWPropertyChangedEventHandler<bool> IsUsbPluggedChanged;

        /// <summary>Raising IFWExportToUSBActivityDCVM.IsUsbPluggedChanged event.</summary>        
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseIsUsbPluggedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsUsbPluggedChanged != null)
            {
                IsUsbPluggedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>Handling IFWExportToUSBActivityDCVM.IsUsbPluggedChanged event.</summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleIsUsbPluggedChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        #region FreeSpace

        /// <summary>
        /// FreeSpace (Read accessor)
        /// </summary>
        /// <value>Free space on the usb key</value>
        [IFWComposer(DisplayedName = "Free space", IsBrowsable = false, Description = "Free space on the usb key")]
        public IFWFileSize FreeSpace
        {
            get
            {
                return m_refFreeSpace;
            }

            // Refreshed from the copy helper at construction, on every progress report, on drive
            // changes and after each cart change, so it tracks the space consumed while copying.
            protected set
            {
                IFWFileSize refOldValue = m_refFreeSpace;

                if (m_refFreeSpace != value)
                {
                    m_refFreeSpace = value;

                    HandleFreeSpaceChanged(refOldValue, m_refFreeSpace);

                    NotifyPropertyChanged("FreeSpace");

                    RaiseFreeSpaceChanged(refOldValue, m_refFreeSpace);
                }
            }
        }

        /// Declaring prototype
        public event IFWPropertyChangedEventHandler<IFWFileSize> FreeSpaceChanged;

        /// <summary>Raising IFWExportToUSBActivityDCVM.FreeSpaceChanged event.</summary>        
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseFreeSpaceChanged(IFWFileSize refOldValue, IFWFileSize refNewValue)
        {
            if (FreeSpaceChanged != null)
            {
                FreeSpaceChanged(this, new IFWPropertyChangedEventArgs<IFWFileSize>(refOldValue, refNewValue));
            }
        }

        /// <summary>Handling IFWExportToUSBActivityDCVM.FreeSpaceChanged event.</summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleFreeSpaceChanged(IFWFileSize refOldValue, IFWFileSize refNewValue)
        {
        }
        #endregion

        #region ContainsAtLeastOneItem

        /// <summary>
        /// ContainsAtLeastOneItem (Read accessor)
        /// </summary>
        /// <value>Indicates if at least one item is in the cart</value>
        [IFWComposer(DisplayedName = "Contains at least one item", IsBrowsable = false, Description = "Indicates if at least one item is in the cart")]
        public bool ContainsAtLeastOneItem
        {
            get
            {
                return m_bContainsAtLeastOneItem;
            }

            // The constructor does not refresh it; it starts false, which matches the empty cart
            // created there, and is then updated by each add, remove and clear.
            protected set
            {
                bool refOldValue = m_bContainsAtLeastOneItem;

                if (m_bContainsAtLeastOneItem != value)
                {
                    m_bContainsAtLeastOneItem = value;

                    HandleContainsAtLeastOneItemChanged(refOldValue, m_bContainsAtLeastOneItem);

                    NotifyPropertyChanged("ContainsAtLeastOneItem");

                    RaiseContainsAtLeastOneItemChanged(refOldValue, m_bContainsAtLeastOneItem);
                }
            }
        }

        /// Declaring prototype
        public event IFWPropertyChangedEventHandler<bool> ContainsAtLeastOneItemChanged;

        /// <summary>Raising IFWExportToUSBActivityDCVM.ContainsAtLeastOneItemChanged event.</summary>        
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseContainsAtLeastOneItemChanged(bool refOldValue, bool refNewValue)
        {
            if (ContainsAtLeastOneItemChanged != null)
            {
                ContainsAtLeastOneItemChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>Handling IFWExportToUSBActivityDCVM.ContainsAtLeastOneItemChanged event.</summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleContainsAtLeastOneItemChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        #region CancelledOrHasError

        /// <summary>
        /// CancelledOrHasError (Read accessor)
        /// </summary>
        /// <value>Has error or cancelled</value>
        [IFWComposer(DisplayedName = "Cancelled or Has error", IsBrowsable = false, Description = "Has error or cancelled")]
        public bool CancelledOrHasError
        {
            get
            {
                return m_refCancelledOrHasError;
            }

            // Recomputed only by UpdateCancelledOrHasError. That runs after CancelExport, Reset
            // and the key-removed or access-denied branches of the progress handler, not on every
            // state change.
            protected set
            {
                bool refOldValue = m_refCancelledOrHasError;

                if (m_refCancelledOrHasError != value)
                {
                    m_refCancelledOrHasError = value;

                    HandleCancelledOrHasErrorChanged(refOldValue, m_refCancelledOrHasError);

                    NotifyPropertyChanged("CancelledOrHasError");

                    RaiseCancelledOrHasErrorChanged(refOldValue, m_refCancelledOrHasError);
                }
            }
        }

        /// Declaring prototype
        public event IFWPropertyChangedEventHandler<bool> CancelledOrHasErrorChanged;

        /// <summary>Raising IFWExportToUSBActivityDCVM.CancelledOrHasErrorChanged event.</summary>        
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseCancelledOrHasErrorChanged(bool refOldValue, bool refNewValue)
        {
            if (CancelledOrHasErrorChanged != null)
            {
                CancelledOrHasErrorChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>Handling IFWExportToUSBActivityDCVM.CancelledOrHasErrorChanged event.</summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleCancelledOrHasErrorChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        #region Progress

        /// <summary>
        /// Gets Progress
        /// </summary>
        /// <value>Copy Progress</value>
        [IFWComposer(DisplayedName = "Progress", IsBrowsable = false, Description = "Copy Progress")]
        public double Progress
        {
            get
            {
                return m_refProgress;
            }

            protected set
            {
                // The change test goes through IFWMathHelper.Equal instead of the equality
                // operator. Only PropertyChanged is raised: there is no ProgressChanged event or
                // Handle hook for this property.
                if (!IFWMathHelper.Equal(m_refProgress, value))
                {
                    m_refProgress = value;
                    NotifyPropertyChanged("Progress");
                }
            }
        }
        #endregion

        #region IsCopyInProgress

        /// <summary>
        /// IsCopyInProgress (Read accessor)
        /// </summary>
        /// <value>Indicates if the Copy is in progress</value>
        [IFWComposer(DisplayedName = "Is copy in progress", IsBrowsable = false, Description = "Indicates if the Copy is in progress")]
        public bool IsCopyInProgress
        {
            get
            {
                return m_refIsCopyInProgress;
            }

            // True while the helper is InProgress or Cancelling, so a cancel request still counts
            // as a running copy until the helper reports its final state.
            protected set
            {
                bool refOldValue = m_refIsCopyInProgress;

                if (m_refIsCopyInProgress != value)
                {
                    m_refIsCopyInProgress = value;

                    HandleIsCopyInProgressChanged(refOldValue, m_refIsCopyInProgress);

                    NotifyPropertyChanged("IsCopyInProgress");

                    RaiseIsCopyInProgressChanged(refOldValue, m_refIsCopyInProgress);
                }
            }
        }

        /// Declaring prototype
        public event IFWPropertyChangedEventHandler<bool> IsCopyInProgressChanged;

        /// <summary>Raising IFWExportToUSBActivityDCVM.IsCopyInProgressChanged event.</summary>        
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseIsCopyInProgressChanged(bool refOldValue, bool refNewValue)
        {
            if (IsCopyInProgressChanged != null)
            {
                IsCopyInProgressChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>Handling IFWExportToUSBActivityDCVM.IsCopyInProgressChanged event.</summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleIsCopyInProgressChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        #region IsDone

        /// <summary>
        /// IsDone (Read accessor)
        /// </summary>
        /// <value>Indicates if the copy is done</value>
        [IFWComposer(DisplayedName = "Is done", IsBrowsable = false, Description = "Indicates if the copy is done")]
        public bool IsDone
        {
            get
            {
                return m_refIsDone;
            }

            // Every change, including a drop from true back to false after a reset or a new
            // export, passes through HandleIsDoneChanged and so raises the ExportCompleted tree
            // event.
            protected set
            {
                bool refOldValue = m_refIsDone;

                if (m_refIsDone != value)
                {
                    m_refIsDone = value;

                    HandleIsDoneChanged(refOldValue, m_refIsDone);

                    NotifyPropertyChanged("IsDone");

                    RaiseIsDoneChanged(refOldValue, m_refIsDone);
                }
            }
        }

        /// Declaring prototype
        public event IFWPropertyChangedEventHandler<bool> IsDoneChanged;

        /// <summary>Raising IFWExportToUSBActivityDCVM.IsDoneChanged event.</summary>        
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseIsDoneChanged(bool refOldValue, bool refNewValue)
        {
            if (IsDoneChanged != null)
            {
                IsDoneChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>Handling IFWExportToUSBActivityDCVM.IsDoneChanged event.</summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleIsDoneChanged(bool refOldValue, bool refNewValue)
        {
            // Raised on any change of IsDone, not only when a copy finishes, so a handler that
            // needs the finished case should check IsDone. In the progress handler this fires
            // before ClearAfterCopy is applied, so handlers still see the cart contents.
            RaiseExportCompleted();
        }
        #endregion

        #region IsDoneWithError

        /// <summary>
        /// IsDoneWithError (Read accessor)
        /// </summary>
        /// <value>Indicates if the copy is done with errors</value>
        [IFWComposer(DisplayedName = "Is done with error", IsBrowsable = false, Description = "Indicates if the copy is done with errors")]
        public bool IsDoneWithError
        {
            get
            {
                return m_refIsDoneWithError;
            }

            // Mirrors the helper's DoneWithError state. A copy that ends with errors leaves IsDone
            // false and therefore does not trigger ClearAfterCopy.
            protected set
            {
                bool refOldValue = m_refIsDoneWithError;

                if (m_refIsDoneWithError != value)
                {
                    m_refIsDoneWithError = value;

                    HandleIsDoneWithErrorChanged(refOldValue, m_refIsDoneWithError);

                    NotifyPropertyChanged("IsDoneWithError");

                    RaiseIsDoneWithErrorChanged(refOldValue, m_refIsDoneWithError);
                }
            }
        }

        /// Declaring prototype
        public event IFWPropertyChangedEventHandler<bool> IsDoneWithErrorChanged;

        /// <summary>Raising IFWExportToUSBActivityDCVM.IsDoneWithErrorChanged event.</summary>        
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseIsDoneWithErrorChanged(bool refOldValue, bool refNewValue)
        {
            if (IsDoneWithErrorChanged != null)
            {
                IsDoneWithErrorChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>Handling IFWExportToUSBActivityDCVM.IsDoneWithErrorChanged event.</summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleIsDoneWithErrorChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        #region Speed

        /// <summary>
        /// Speed (Read accessor)
        /// </summary>
        /// <value>Copy speed</value>
        [IFWComposer(DisplayedName = "Speed", IsBrowsable = false, Description = "Copy speed")]
        public IFWFileSize Speed
        {
            get
            {
                return m_refSpeed;
            }

            // Copied from the helper on every progress report, whatever the helper's
            // IsSpeedCalculated setting, which the constructor sets to false.
            protected set
            {
                IFWFileSize refOldValue = m_refSpeed;

                if (m_refSpeed != value)
                {
                    m_refSpeed = value;

                    HandleSpeedChanged(refOldValue, m_refSpeed);

                    NotifyPropertyChanged("Speed");

                    RaiseSpeedChanged(refOldValue, m_refSpeed);
                }
            }
        }

        /// Declaring prototype
        public event IFWPropertyChangedEventHandler<IFWFileSize> SpeedChanged;

        /// <summary>Raising IFWExportToUSBActivityDCVM.SpeedChanged event.</summary>        
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseSpeedChanged(IFWFileSize refOldValue, IFWFileSize refNewValue)
        {
            if (SpeedChanged != null)
            {
                SpeedChanged(this, new IFWPropertyChangedEventArgs<IFWFileSize>(refOldValue, refNewValue));
            }
        }

        /// <summary>Handling IFWExportToUSBActivityDCVM.SpeedChanged event.</summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleSpeedChanged(IFWFileSize refOldValue, IFWFileSize refNewValue)
        {
        }
        #endregion

        #region TotalFileCount

        /// <summary>
        /// TotalFileCount (Read accessor)
        /// </summary>
        /// <value>Total files in the cart</value>
        [IFWComposer(DisplayedName = "Total file count", IsBrowsable = false, Description = "Total files in the cart")]
        public int TotalFileCount
        {
            get
            {
                return m_refTotalFileCount;
            }

            // Read from the helper at construction and on copy state changes only, not on each
            // progress tick.
            protected set
            {
                int refOldValue = m_refTotalFileCount;

                if (m_refTotalFileCount != value)
                {
                    m_refTotalFileCount = value;

                    HandleTotalFileCountChanged(refOldValue, m_refTotalFileCount);

                    NotifyPropertyChanged("TotalFileCount");

                    RaiseTotalFileCountChanged(refOldValue, m_refTotalFileCount);
                }
            }
        }

        /// Declaring prototype
        public event IFWPropertyChangedEventHandler<int> TotalFileCountChanged;

        /// <summary>Raising IFWExportToUSBActivityDCVM.TotalFileCountChanged event.</summary>        
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseTotalFileCountChanged(int refOldValue, int refNewValue)
        {
            if (TotalFileCountChanged != null)
            {
                TotalFileCountChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        /// <summary>Handling IFWExportToUSBActivityDCVM.TotalFileCountChanged event.</summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleTotalFileCountChanged(int refOldValue, int refNewValue)
        {
        }
        #endregion

        #region TransferredFileCount

        /// <summary>
        /// TransferredFileCount (Read accessor)
        /// </summary>
        /// <value>Total files transferred</value>
        [IFWComposer(DisplayedName = "Transferred file count", IsBrowsable = false, Description = "Total files transferred")]
        public int TransferredFileCount
        {
            get
            {
                return m_refTransferredFileCount;
            }

            // Holds the helper count plus one (see UpdateTransferredFileCount), so it already
            // reads 1 before any file has been transferred.
            protected set
            {
                int refOldValue = m_refTransferredFileCount;

                if (m_refTransferredFileCount != value)
                {
                    m_refTransferredFileCount = value;

                    HandleTransferredFileCountChanged(refOldValue, m_refTransferredFileCount);

                    NotifyPropertyChanged("TransferredFileCount");

                    RaiseTransferredFileCountChanged(refOldValue, m_refTransferredFileCount);
                }
            }
        }

        /// Declaring prototype
        public event IFWPropertyChangedEventHandler<int> TransferredFileCountChanged;

        /// <summary>Raising IFWExportToUSBActivityDCVM.TransferredFileCountChanged event.</summary>        
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseTransferredFileCountChanged(int refOldValue, int refNewValue)
        {
            if (TransferredFileCountChanged != null)
            {
                TransferredFileCountChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        /// <summary>Handling IFWExportToUSBActivityDCVM.TransferredFileCountChanged event.</summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleTransferredFileCountChanged(int refOldValue, int refNewValue)
        {
        }
        #endregion

        #region ClearAfterCopy

        /// <summary>
        /// ClearAfterCopy (Write accessor)
        /// </summary>
        /// <value>Clear the cart after copy</value>
        /// <remarks>Value: Clear after copy</remarks>
        [IFWComposer(DisplayedName = "Clear after copy", IsBrowsable = true, Category = "Export")]
        [IFWViewModelInterfaceProperty]
        public bool ClearAfterCopy
        {
            get
            {
                return m_refClearAfterCopy;
            }

            // Bound from the view, as in the XAML example. When true, the progress handler calls
            // Clear once the helper reaches Done, which empties the selection list and, through
            // the list's change notification, the cart.
            set
            {
                bool refOldValue = m_refClearAfterCopy;

                if (m_refClearAfterCopy != value)
                {
                    m_refClearAfterCopy = value;

                    HandleClearAfterCopyChanged(refOldValue, m_refClearAfterCopy);

                    NotifyPropertyChanged("ClearAfterCopy");

                    RaiseClearAfterCopyChanged(refOldValue, m_refClearAfterCopy);
                }
            }
        }

        /// Declaring prototype
        public event IFWPropertyChangedEventHandler<bool> ClearAfterCopyChanged;

        /// <summary>Raising IFWExportToUSBActivityDCVM.ClearAfterCopyChanged event.</summary>        
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseClearAfterCopyChanged(bool refOldValue, bool refNewValue)
        {
            if (ClearAfterCopyChanged != null)
            {
                ClearAfterCopyChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>Handling IFWExportToUSBActivityDCVM.ClearAfterCopyChanged event.</summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleClearAfterCopyChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        #region IsClearedAfterInactivity

        /// <summary>
        /// IsClearedAfterInactivity (Write accessor)
        /// </summary>
        /// <value>Clear the cart after inactivity</value>
        /// <remarks>Value: Clear after inactivity</remarks>
        [IFWComposer(DisplayedName = "Clear after inactivity", IsBrowsable = true, Category = "Export")]
        [IFWViewModelInterfaceProperty]
        public bool IsClearedAfterInactivity
        {
            get
            {
                return m_refIsClearedAfterInactivity;
            }

            // Bound from a checkbox in the declaring XAML; the setter only stores the value and
            // announces it through PropertyChanged and IsClearedAfterInactivityChanged.
            set
            {
                bool refOldValue = m_refIsClearedAfterInactivity;

                if (m_refIsClearedAfterInactivity != value)
                {
                    m_refIsClearedAfterInactivity = value;

                    HandleIsClearedAfterInactivityChanged(refOldValue, m_refIsClearedAfterInactivity);

                    NotifyPropertyChanged("IsClearedAfterInactivity");

                    RaiseIsClearedAfterInactivityChanged(refOldValue, m_refIsClearedAfterInactivity);
                }
            }
        }

        /// Declaring prototype
        public event IFWPropertyChangedEventHandler<bool> IsClearedAfterInactivityChanged;

        /// <summary>Raising IFWExportToUSBActivityDCVM.IsClearedAfterInactivityChanged event.</summary>        
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseIsClearedAfterInactivityChanged(bool refOldValue, bool refNewValue)
        {
            if (IsClearedAfterInactivityChanged != null)
            {
                IsClearedAfterInactivityChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>Handling IFWExportToUSBActivityDCVM.IsClearedAfterInactivityChanged event.</summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleIsClearedAfterInactivityChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        #region InactivityClearTimeout

        /// <summary>
        /// InactivityClearTimeout (Write accessor)
        /// </summary>
        /// <value>Clear the cart after inactivity timeout</value>
        /// <remarks>Value: Clear after inactivity timeout</remarks>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Inactivity clear timeout", IsBrowsable = true, Category = "Export")]
        public int InactivityClearTimeout
        {
            get
            {
                return m_refInactivityClearTimeout;
            }

            // Defaults to 1000; the setter accepts any int, including zero or negative values,
            // with no range check.
            set
            {
                int refOldValue = m_refInactivityClearTimeout;

                if (m_refInactivityClearTimeout != value)
                {
                    m_refInactivityClearTimeout = value;

                    HandleInactivityClearTimeoutChanged(refOldValue, m_refInactivityClearTimeout);

                    NotifyPropertyChanged("InactivityClearTimeout");

                    RaiseInactivityClearTimeoutChanged(refOldValue, m_refInactivityClearTimeout);
                }
            }
        }

        /// Declaring prototype
        public event IFWPropertyChangedEventHandler<int> InactivityClearTimeoutChanged;

        /// <summary>Raising IFWExportToUSBActivityDCVM.InactivityClearTimeoutChanged event.</summary>        
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseInactivityClearTimeoutChanged(int refOldValue, int refNewValue)
        {
            if (InactivityClearTimeoutChanged != null)
            {
                InactivityClearTimeoutChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        /// <summary>Handling IFWExportToUSBActivityDCVM.InactivityClearTimeoutChanged event.</summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleInactivityClearTimeoutChanged(int refOldValue, int refNewValue)
        {
        }
        #endregion

        #region SelectionSize

        /// <summary>
        /// SelectionSize (Read accessor)
        /// </summary>
        /// <value>The size of the selection</value>
        [IFWComposer(DisplayedName = "Selection size", IsBrowsable = false, Description = "The size of the selection")]
        public IFWFileSize SelectionSize
        {
            get
            {
                return m_refSelectionSize;
            }

            // Kept by PerformAddItem, PerformRemoveItem and PerformClear as the sum of FileSize
            // over the URIs whose source entered the cart. HandleSelectionSizeChanged runs before
            // PropertyChanged, so ExceedSize and IsOverloaded are already updated when listeners
            // read them.
            protected set
            {
                IFWFileSize refOldValue = m_refSelectionSize;

                if (m_refSelectionSize != value)
                {
                    m_refSelectionSize = value;

                    HandleSelectionSizeChanged(refOldValue, m_refSelectionSize);

                    NotifyPropertyChanged("SelectionSize");

                    RaiseSelectionSizeChanged(refOldValue, m_refSelectionSize);
                }
            }
        }

        /// Declaring prototype
        public event IFWPropertyChangedEventHandler<IFWFileSize> SelectionSizeChanged;

        /// <summary>Raising IFWExportToUSBActivityDCVM.SelectionSizeChanged event.</summary>        
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseSelectionSizeChanged(IFWFileSize refOldValue, IFWFileSize refNewValue)
        {
            if (SelectionSizeChanged != null)
            {
                SelectionSizeChanged(this, new IFWPropertyChangedEventArgs<IFWFileSize>(refOldValue, refNewValue));
            }
        }
        #endregion

        /// <summary>
        /// Icon of the USB export activity
        /// </summary>
        public IFWIcon Icon
        {
            // The same static icon is returned for every instance.
            get { return IFWActivitiesIcons.UsbExport; }
        }
        #endregion Properties

        #region Contructor & destructor
        /// <summary>
        /// Constructor
        /// </summary>
        public IFWExportToUSBActivityDCVM()
        {
            // Binds the helper to the first removable drive found now, or to none when there is no
            // removable drive (FirstOrDefault). Existing files are not overwritten.
            // ServicesLocator is passed as it stands at this point; later replacements are
            // forwarded by HandleServicesLocatorChanged.
            m_refCopyHelper = new IFWCopyHelper(null, IFWCopyHelper.GetDrives(DriveType.Removable).FirstOrDefault(), ServicesLocator) { Overwrite = false, IsSpeedCalculated = false };
            // Assigning through the setter takes a reference on the new list and subscribes to its
            // Items, which is how every later cart change arrives.
            ExportSelectionList = new IFWExportSelectionList<IFWExportedUri>();

            UpdateFreeSpace();

            // From here on, helper events update this object; Dispose removes both subscriptions
            // again.
            m_refCopyHelper.UsbChanged += OnCopyHelperUsbChanged;
            m_refCopyHelper.ProgressChanged += OnCopyHelperProgressChanged;

            // The cart must exist before UpdateNotEmptyAndNoKey runs below, because that method
            // reads its Count with no null check; setting it through the property also hooks
            // ItemAdded.
            Cart = new IFWObservableCollection<IIFWExportable>();

            // Initial values are pulled in dependency order: FreeSpace and IsUsbPlugged come
            // first, since NotEmptyAndNoKey, IsOverloaded and ExceedSize are computed from them.
            UpdateFreeSpace();
            UpdateIsUsbPlugged();
            UpdateNotEmptyAndNoKey();
            UpdateProgress();
            UpdateTransferredFileCount();
            UpdateSpeed();
            UpdateTotalFileCount();
            UpdateIsCopyInProgress();
            UpdateIsDone();
            UpdateIsDoneWithError();
            UpdateIsOverloaded();
            UpdateExceedSize();
        }

        /// <summary>
        /// On copy helper progress changed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void OnCopyHelperProgressChanged(object sender, IFWProgressEventArgs e)
        {
            // Runs on each helper progress report: free space, progress, transferred count and
            // speed are refreshed every time, while the state-based values wait for a state
            // transition.
            UpdateFreeSpace();
            UpdateProgress();
            UpdateTransferredFileCount();
            UpdateSpeed();

            // State-derived flags are refreshed only when the helper reports a state transition,
            // not on plain progress ticks.
            if (e.StateChanged)
            {
                UpdateTotalFileCount();
                UpdateIsCopyInProgress();
                // UpdateIsDone comes before the ClearAfterCopy test below, which reads IsDone; its
                // setter also raises ExportCompleted at this point, before any clearing.
                UpdateIsDone();
                UpdateIsDoneWithError();

                // Clears the selection only for a copy that reached Done with ClearAfterCopy set;
                // DoneWithError and Cancelled leave the items in place.
                if (IsDone && ClearAfterCopy)
                {
                    Clear();
                }

                // On cancellation, the helper's last recorded error sets the reported ErrorType:
                // KEY_REMOVED gives KeyRemovedDuringTransfer and ACCESS_DENIED gives AccessDenied.
                // Both tests read the same last entry, so at most one applies. With neither, the
                // ErrorType set earlier, such as RequestAborted from CancelExport, is kept, and
                // CancelledOrHasError is not refreshed here.
                if (e.NewState == IFWCopyState.Cancelled)
                {
                    if (m_refCopyHelper.Errors.Count != 0)
                    {
                        var last = m_refCopyHelper.Errors.Last();

                        if (last.Value == IFWSystemErrors.KEY_REMOVED)
                        {
                            ErrorType = IFWUsbErrorType.KeyRemovedDuringTransfer;

                            UpdateCancelledOrHasError();
                        }

                    }

                    if (m_refCopyHelper.Errors.Count != 0)
                    {
                        if (m_refCopyHelper.Errors.Last().Value == IFWSystemErrors.ACCESS_DENIED)
                        {
                            ErrorType = IFWUsbErrorType.AccessDenied;

                            UpdateCancelledOrHasError();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On copy helper usb changed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void OnCopyHelperUsbChanged(object sender, IFWUsbEventArgs e)
        {
            // When a key is plugged, only the first newly reported drive is considered. If it has
            // the same name as the drive already in use, the event is ignored, so the helper is
            // neither switched nor reset.
            if (e.IsPlugged)
            {
                var newUsb = e.NewDrives.FirstOrDefault();

                if (newUsb != null &&
                    m_refCopyHelper.Drive != null &&
                    newUsb.Name == m_refCopyHelper.Drive.Name)
                {
                    return;
                }

                // Otherwise the helper switches to the new drive, which is null if the event lists
                // none, and the drive-derived properties are refreshed; the helper is not reset on
                // this path.
                m_refCopyHelper.Drive = newUsb;
                NotifyDriveChanged();
            }
            else
            {
                // On removal, if the drive in use still appears exactly once in the event's
                // NewDrives, the event is ignored. A drive listed twice or not at all is treated
                // as removed.
                var currentDrive = m_refCopyHelper.Drive;
                if (currentDrive != null && e.NewDrives.Where(drive => drive.Name == currentDrive.Name).Count() == 1)
                {
                    return;
                }

                if (m_refCopyHelper.Errors.Count != 0)
                {
                    if (m_refCopyHelper.Errors.Last().Value == IFWSystemErrors.KEY_REMOVED)
                    {
                        // The field is written directly, so no ErrorTypeChanged, PropertyChanged
                        // or HandleErrorTypeChanged call happens for this change.
                        m_eErrorType = IFWUsbErrorType.KeyRemovedDuringTransfer;
                    }
                }

                // Drops the drive and resets the helper before the derived properties are
                // recomputed, so IsUsbPlugged turns false and IsDone is re-read from the helper's
                // state after the reset.
                m_refCopyHelper.Drive = null;

                m_refCopyHelper.Reset();
                
                NotifyDriveChanged();
            }
        }

        /// <summary>
        /// Keeps the copy helper on the same services locator as this activity. The null check
        /// covers a call made before the constructor body has created the helper.
        /// </summary>
        protected override void HandleServicesLocatorChanged(ServicesLocator.Interfaces.IIFWServicesLocator refOldValue, ServicesLocator.Interfaces.IIFWServicesLocator refNewValue)
        {
            if (m_refCopyHelper != null)
            {
                m_refCopyHelper.ServicesLocator = refNewValue;
            }

            base.HandleServicesLocatorChanged(refOldValue, refNewValue);
        }

        #endregion Contructor & destructor

        #region Methods

        /// <summary>
        /// Notify drive changed
        /// </summary>
        private void NotifyDriveChanged()
        {
            // Only drive-related values are refreshed. Order matters: IsOverloaded, ExceedSize and
            // NotEmptyAndNoKey read FreeSpace and IsUsbPlugged, which are set just before them.
            UpdateFreeSpace();
            UpdateIsUsbPlugged();
            UpdateIsDone();
            UpdateIsOverloaded();
            UpdateExceedSize();
            UpdateNotEmptyAndNoKey();
        }

        /// <summary>Handling selection size change</summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleSelectionSizeChanged(IFWFileSize refOldValue, IFWFileSize refNewValue)
        {
            // ExceedSize and IsOverloaded depend on SelectionSize, so they follow every selection
            // size change from adding, removing or clearing items.
            UpdateExceedSize();
            UpdateIsOverloaded();
        }

        #region Update methods
        /// <summary>
        /// Update free space
        /// </summary>
        protected void UpdateFreeSpace()
        {
            // Reads the helper's value for its current drive, so it changes as copies consume
            // space and when the drive is swapped.
            FreeSpace = m_refCopyHelper.FreeSpace;
        }

        /// <summary>
        /// Update is done
        /// </summary>
        protected void UpdateIsDone()
        {
            // Only the Done state counts; DoneWithError, Cancelled and every other state give
            // false.
            IsDone = m_refCopyHelper.State == IFWCopyState.Done;
        }

        /// <summary>
        /// Update is done with error
        /// </summary>
        protected void UpdateIsDoneWithError()
        {
            // Only the DoneWithError state sets it. A plain Cancelled copy leaves it false and is
            // covered by CancelledOrHasError instead.
            IsDoneWithError = m_refCopyHelper.State == IFWCopyState.DoneWithError;
        }

        /// <summary>
        /// Update progress
        /// </summary>
        protected void UpdateProgress()
        {
            // A zero total, for example before anything is queued, gives 0 instead of dividing by
            // zero.
            if (m_refCopyHelper.TotalSize == 0)
            {
                Progress = 0;
            }
            else
            {
                // The percentage counts finished files plus the part of the current file already
                // written: 30 finished, 10 of the current file and a total of 200 give (30 + 10) /
                // 200 * 100 = 20.
                Progress = (double)(m_refCopyHelper.CompletedTransferredSize + m_refCopyHelper.CurrentFileSizeTransferred) / m_refCopyHelper.TotalSize * 100;
            }
        }

        /// <summary>
        /// Update is copy in progress
        /// </summary>
        protected void UpdateIsCopyInProgress()
        {
            // The null check lets this run without a helper, in which case no copy is reported.
            if (m_refCopyHelper != null)
            {
                IsCopyInProgress = m_refCopyHelper.State == IFWCopyState.InProgress || m_refCopyHelper.State == IFWCopyState.Cancelling;
            }
            else
            {
                IsCopyInProgress = false;
            }
        }

        /// <summary>
        /// Update speed
        /// </summary>
        protected void UpdateSpeed()
        {
            Speed = m_refCopyHelper.Speed;
        }

        /// <summary>
        /// Update total file count
        /// </summary>
        protected void UpdateTotalFileCount()
        {
            TotalFileCount = m_refCopyHelper.TotalFileCount;
        }

        /// <summary>
        /// Update transferred file count
        /// </summary>
        protected void UpdateTransferredFileCount()
        {
            // Reports the helper count plus one: with 2 files transferred it shows 3, and before
            // any transfer it shows 1.
            TransferredFileCount = m_refCopyHelper.TransferredFileCount + 1;
        }

        /// <summary>
        /// Update is usb plugged
        /// </summary>
        protected void UpdateIsUsbPlugged()
        {
            // A key counts as plugged whenever the helper holds a drive, whether that drive was
            // set at construction or by a USB event.
            IsUsbPlugged = m_refCopyHelper.Drive != null;
        }

        /// <summary>
        /// Update contains at least one item
        /// </summary>
        protected void UpdateContainsAtLeastOneItem()
        {
            // A null cart (after Dispose) and an empty cart both give false.
            ContainsAtLeastOneItem = m_refCart != null && m_refCart.Count != 0;
        }

        /// <summary>
        /// Update cancelled or has error
        /// </summary>
        protected void UpdateCancelledOrHasError()
        {
            // Any recorded helper error is enough, even if the copy later finished; the Cancelled
            // and DoneWithError states count as well.
            CancelledOrHasError = m_refCopyHelper.Errors.Count != 0 || m_refCopyHelper.State == IFWCopyState.Cancelled ||
                                  m_refCopyHelper.State == IFWCopyState.DoneWithError;
        }

        /// <summary>
        /// Update is usb key plugged
        /// </summary>
        protected void UpdateNotEmptyAndNoKey()
        {
            // Reads m_refCart.Count with no null check, so a cart must be set. It also reads
            // IsUsbPlugged, which must already be current.
            NotEmptyAndNoKey = m_refCart.Count != 0 && !IsUsbPlugged;
        }

        /// <summary>
        /// Update is overloaded
        /// </summary>
        protected void UpdateIsOverloaded()
        {
            // Overloaded only when a key is present and the selection is at least as large as the
            // free space. For example, 4 GB selected against 4 GB free gives true, against 5 GB
            // free gives false, and without a key the result is false.
            IsOverloaded = IsUsbPlugged && SelectionSize >= FreeSpace ? true : false;
        }

        /// <summary>
        /// Update exceed size
        /// </summary>
        protected void UpdateExceedSize()
        {
            // Plain difference, for example 6 GB selected and 4 GB free give 2 GB. It is computed
            // whether or not a key is plugged, using the last FreeSpace read.
            ExceedSize = SelectionSize - FreeSpace;
        }
        #endregion
        #endregion

        #region IIFWExportToUSBActivityContract members

        /// <summary>
        /// Check if folder name is valid
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <returns>true if folder is valid, otherwise false</returns>
        protected bool CheckIfFolderNameIsValid(string fileName)
        {
            // Without a drive, no name is valid. With one, the name is appended to the drive and
            // parsed into a FileInfo, which checks only the path text and does not touch the disk.
            // An invalid character, an overlong path or an unsupported form such as an embedded
            // colon makes the name invalid.
            if (m_refCopyHelper.Drive != null)
            {
                try
                {
                    new FileInfo(m_refCopyHelper.Drive + fileName);
                    return true;
                }
                catch (ArgumentException)
                {
                }
                catch (PathTooLongException)
                {
                }
                catch (NotSupportedException)
                {
                }
            }

            return false;
        }

        /// <summary>Defines the Clear method.</summary>
        protected void PerformClear()
        {
            // When the cart is null or empty, this only logs a warning; Cleared is raised only
            // when something was actually removed.
            if (Cart != null && Cart.Count > 0)
            {
                // SelectionSize is zeroed first, which through HandleSelectionSizeChanged already
                // refreshes ExceedSize and IsOverloaded.
                SelectionSize = 0;

                // Snapshots are needed because Cart.Clear and m_refCartUris.Clear empty the
                // collections before the references are released.
                var releasedItems = Cart.ToList();
                var releasedUris = m_refCartUris.ToList();
                m_refCartUris.Clear();

                Cart.Clear();

                // Each source and each tracked URI gives back the one reference taken in
                // PerformAddItem, keeping the counts balanced with the adds.
                foreach (var releasedItem in releasedItems)
                {
                    releasedItem.RemoveReference();
                }

                foreach (var releasedUri in releasedUris)
                {
                    releasedUri.RemoveReference();
                }

                UpdateFreeSpace();
                UpdateNotEmptyAndNoKey();
                UpdateContainsAtLeastOneItem();
                UpdateIsOverloaded();

                // Raised after all flags are updated, so Cleared handlers read the empty state.
                RaiseCleared();
            }
            else
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "There is no item in USB cart", IFWLogPriority.Medium);
            }
        }

        /// <summary>Defines the AddItem method.</summary>
        /// <param name="refItem">The item to add on the USB cart</param>
        public void PerformAddItem(IFWExportedUri refItem)
        {
            // Null entries, including selection items that are not IFWExportedUri, are ignored
            // without logging.
            if (refItem == null)
            {
                return;
            }

            // The cart holds the URI's first source, not the URI itself. Two URIs sharing a first
            // source therefore count once: the second is rejected and its size is not added.
            IIFWExportable objItem = refItem.GetSources().FirstOrDefault();
            
            // A URI with no source also lands in the else branch and logs the same already-in-cart
            // warning.
            if (objItem != null && Cart.Contains(objItem) == false)
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Add " + refItem.Data + " to usb cart", IFWLogPriority.Medium);

                // Both the URI and its source gain a reference while they sit in the cart.
                // PerformRemoveItem or PerformClear releases both.
                refItem.AddReference();
                objItem.AddReference();
                m_refCartUris.Add(refItem);

                // Adding to Cart raises its ItemAdded, which this object turns into the ItemAdded
                // tree event.
                Cart.Add(objItem);

                // Adds the URI's FileSize; the SelectionSize setter then updates ExceedSize and
                // IsOverloaded before the refreshes below.
                SelectionSize += refItem.FileSize;

                // FreeSpace is refreshed first because UpdateIsOverloaded compares against it;
                // NotEmptyAndNoKey and ContainsAtLeastOneItem then follow the new cart count.
                UpdateFreeSpace();
                UpdateNotEmptyAndNoKey();
                UpdateContainsAtLeastOneItem();
                UpdateIsOverloaded();
            }
            else
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Item already in the usb cart", IFWLogPriority.Medium);
            }
        }

        /// <summary>Defines the PerformRemoveItem method.</summary>
        /// <param name="refItem">The item to remove from the USB cart</param>
        public void PerformRemoveItem(IFWExportedUri refItem)
        {
            if (refItem == null)
            {
                return;
            }

            // The source is found the same way as in PerformAddItem, so a URI is matched to the
            // cart through its first source.
            IIFWExportable objItem = refItem.GetSources().FirstOrDefault();

            if (objItem == null)
            {
                return;
            }
            
            if (Cart.Contains(objItem))
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Remove " + refItem.Data + " from usb cart", IFWLogPriority.Medium);

                // The size comes off before the source leaves the cart, so the derived flags
                // already see the smaller selection.
                SelectionSize -= refItem.FileSize;

                Cart.Remove(objItem);

                // Releases the references taken in PerformAddItem, then stops tracking the URI so
                // PerformClear will not release it a second time.
                objItem.RemoveReference();
                refItem.RemoveReference();
                m_refCartUris.Remove(refItem);

                UpdateFreeSpace();
                UpdateNotEmptyAndNoKey();
                UpdateContainsAtLeastOneItem();
                UpdateIsOverloaded();
            }
            else
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Item was not in the usb cart", IFWLogPriority.Medium);
            }
        }

        /// <summary>
        /// Gets default file name
        /// </summary>
        /// <param name="fileUri">file uri</param>
        /// <returns>default file name</returns>
        private string GetDefaultFileName(Uri fileUri)
        {
            if (fileUri.IsAbsoluteUri && fileUri.IsFile)
            {
                return Path.GetFileNameWithoutExtension(fileUri.LocalPath);
            }
            else
            {
                // Object was created manually and can be created in any way
                // The best approach is to remove invalid path chars to avoid
                // later computation errors
                string fileName = fileUri.OriginalString;

                var INVALID_FILE_NAME_CHARS = Path.GetInvalidFileNameChars();

                foreach (char c in INVALID_FILE_NAME_CHARS)
                {
                    fileName = fileName.Replace(c, '_');
                }

                return fileName;
            }
        }

        /// <summary>
        /// Gets data stream for the given uri
        /// </summary>
        /// <param name="fileUri">file uri</param>
        /// <returns>data stream for the given uri</returns>
        private Stream GetDataStream(Uri fileUri)
        {
            // Opens the URI for reading through WebClient, which accepts file and web URIs alike.
            // Any failure, including a relative URI whose AbsoluteUri throws, yields null instead
            // of an exception.
            try
            {
                System.Net.WebClient client = new System.Net.WebClient();
                
                Stream dataStream = client.OpenRead(fileUri.AbsoluteUri);

                client.Dispose();

                return dataStream;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>Defines the AddItem method.</summary>
        /// <param name="strItemName">The item name to add on the USB cart</param>
        public void AddItem(string strItemName)
        {
            // Looks the name up through IIFWVisualNamingService; the visual must be an
            // IFWContainableVisualVM whose container nests an IIFWExportable domain component. The
            // item goes into the selection list, and the cart follows through the list's Items
            // notifications.
            if (ServicesLocator != null && ServicesLocator.HasServiceForInterface<IIFWVisualNamingService>())
            {
                IIFWVisualNamingService visualNamingService = ServicesLocator.Resolve<IIFWVisualNamingService>();

                var visual = visualNamingService.GetVisualByName(strItemName) as IFWContainableVisualVM;

                if (visual != null)
                {
                    var container = visual.ContainerInterface;

                    // A visual without a container is skipped without any log entry.
                    if (container != null)
                    {
                        var item = container.NestedDomainComponent as IIFWExportable;

                        if (item != null)
                        {
                            ExportSelectionList.AddToSelection(item);
                        }
                        else
                        {
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "AddItem (USB export): the visual called '" + strItemName + "' is not exportable", IFWLogPriority.Medium);
                        }
                    }
                }
                else
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "AddItem (USB export): can't find a visual called '" + strItemName + "'", IFWLogPriority.Medium);
                }
            }
            else
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "AddItem (USB export): you have to add 'IIFWVisualNamingService' service to be able to find the visual called '" + strItemName + "'", IFWLogPriority.Medium);
            }
        }

        /// <summary>Defines the RemoveItem method.</summary>
        /// <param name="strItemName">The item name to remove from the USB cart</param>
        public void RemoveItem(string strItemName)
        {
            // Mirrors AddItem, but removes the resolved component from the selection list instead
            // of adding it.
            if (ServicesLocator != null && ServicesLocator.HasServiceForInterface<IIFWVisualNamingService>())
            {
                IIFWVisualNamingService visualNamingService = ServicesLocator.Resolve<IIFWVisualNamingService>();

                var visual = visualNamingService.GetVisualByName(strItemName) as IFWContainableVisualVM;

                if (visual != null)
                {
                    var container = visual.ContainerInterface;

                    if (container != null)
                    {
                        var item = container.NestedDomainComponent as IIFWExportable;

                        if (item != null)
                        {
                            ExportSelectionList.RemoveFromSelection(item);
                        }
                        else
                        {
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "RemoveItem (USB export): the visual called '" + strItemName + "' is not exportable", IFWLogPriority.Medium);
                        }
                    }
                }
                else
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "RemoveItem (USB export): can't find a visual called '" + strItemName + "'", IFWLogPriority.Medium);
                }
            }
            else
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "RemoveItem (USB export): you have to add 'IIFWVisualNamingService' service to be able to find the visual called '" + strItemName + "'", IFWLogPriority.Medium);
            }
        }

        /// <summary>Defines the AddToCart method.</summary>
        /// <param name="objToAdd">The object to add</param>
        public void AddToCart(IIFWExportable objToAdd)
        {
            // Goes through the selection list rather than the cart, so the cart changes through
            // the list's notifications with its reference counting and size updates. After Dispose
            // the list is null and the call does nothing.
            if (ExportSelectionList != null)
            {
                ExportSelectionList.AddToSelection(objToAdd);
            }
        }

        /// <summary>Defines the RemoveFromCart method.</summary>
        /// <param name="objToRemove">The object to remove</param>
        public void RemoveFromCart(IIFWExportable objToRemove)
        {
            // Counterpart of AddToCart; it also does nothing once the selection list has been set
            // to null.
            if (ExportSelectionList != null)
            {
                ExportSelectionList.RemoveFromSelection(objToRemove);
            }
        }

        /// <summary>
        /// Export
        /// </summary>
        /// <returns>is export success or not</returns>
        public bool Export()
        {
            // The helper is reset before every attempt, whether or not a key is present. This call
            // leaves ErrorType and CancelledOrHasError as they were, unlike the public Reset
            // method.
            m_refCopyHelper.Reset();

            if (m_refCopyHelper.Drive != null)
            {
                IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Starting export", IFWLogPriority.Medium);

                // An invalid folder name stops the export without a log entry, and the method
                // still returns true, as it does on every path.
                if (CheckIfFolderNameIsValid(ExportFolderName))
                {
                    // The folder is created under the drive if it is missing; the helper then
                    // receives only the relative name as DirectoryPath.
                    if (Directory.Exists(m_refCopyHelper.Drive + ExportFolderName) == false)
                    {
                        Directory.CreateDirectory(m_refCopyHelper.Drive + ExportFolderName);
                    }

                    m_refCopyHelper.DirectoryPath = ExportFolderName;

                    // Copies the selection, so later selection changes do not alter the sequence
                    // being queued.
                    var cart = ExportSelectionList.Items.ToList();

                    foreach (var item in cart)
                    {
                        // Each URI becomes one queued stream, named by GetDefaultFileName with
                        // percent escapes decoded (scan%20one becomes scan one). A stream that
                        // could not be opened is queued as null, together with the URI's FileSize.
                        m_refCopyHelper.AddToStreamQueue(GetDataStream(item.Uri), Uri.UnescapeDataString(GetDefaultFileName(item.Uri)), item.FileSize);
                    }

                    // Starts the copy; progress and state then come back through
                    // OnCopyHelperProgressChanged.
                    m_refCopyHelper.CopyStreamQueue();
                }
            }
            else
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "There is no USB key !", IFWLogPriority.Medium);
            }

            return true;
        }

        /// <summary>
        /// Clear
        /// </summary>
        public void Clear()
        {
            // Empties the selection list; the cart follows through the list's Items notification,
            // which reaches PerformClear when it is a Reset.
            if (ExportSelectionList != null)
            {
                ExportSelectionList.ClearSelection();
            }
        }

        #region Obsolete methods

        ///<summary>
        /// Clear Cart
        /// </summary>
        [Obsolete("'ClearCart' method is deprecated, use 'Clear' method instead.")]
        public void ClearCart()
        {
            Clear(); 
        }

        #endregion

        /// <summary>Defines the CancelCopy method.</summary>
        /// <remarks>Call this method to CancelExport the copy</remarks>
        public void CancelExport()
        {
            // ErrorType is set before the cancel, so the progress handler can replace it with
            // KeyRemovedDuringTransfer or AccessDenied when the helper's last error matches;
            // CancelledOrHasError is refreshed after the helper has been asked to stop.
            ErrorType = IFWUsbErrorType.RequestAborted;

            m_refCopyHelper.CancelCopy();

            UpdateCancelledOrHasError();
        }

        /// <summary>Defines the Reset method.</summary>
        /// <remarks>Call this method to reset the IsDone and progress</remarks>
        public void Reset()
        {
            // ErrorType is cleared only when the helper accepts the reset; when it returns false,
            // both ErrorType and CancelledOrHasError keep their values.
            if (m_refCopyHelper.Reset())
            {
                ErrorType = IFWUsbErrorType.None;

                UpdateCancelledOrHasError();
            }
        }

        /// <summary>
        /// Dispose object
        /// </summary>
        public override void Dispose()
        {
            // Unhooks the helper events before disposing the helper, so no later report updates
            // this object.
            if (m_refCopyHelper != null)
            {
                m_refCopyHelper.UsbChanged -= OnCopyHelperUsbChanged;
                m_refCopyHelper.ProgressChanged -= OnCopyHelperProgressChanged;
                m_refCopyHelper.Dispose();
            }

            // Clear must run while ExportSelectionList is still set and before Cart is nulled,
            // because the cart is emptied through the list's notifications and PerformClear works
            // on Cart; the source and URI references are released there.
            Clear();

            // Nulling Cart unhooks ItemAdded, and nulling the list releases its reference and its
            // Items subscription through the setter handlers.
            Cart = null;
            ExportSelectionList = null;

            base.Dispose();
        }

        #region Exported event methods

        #region ExportCompleted

        /// <summary>Raising IFWExportToUSBActivityDCVM.ExportCompleted event.</summary>
        protected void RaiseExportCompleted()
        {
            // ExportCompletedTreeEvent is declared with bubbling routing, so the event is raised
            // from this component upward through the tree.
            RaiseEvent(new IFWTreeEventArgs(ExportCompletedTreeEvent, this));
        }

        /// <summary>
        /// Export completed event
        /// </summary>
        public event IFWTreeEventHandler ExportCompleted
        {
            add
            {
                // Handlers are stored by the tree event system under the shared static
                // ExportCompletedTreeEvent, not in a delegate field of this class.
                AddTreeEventHandler(ExportCompletedTreeEvent, value);
            }

            remove
            {
                RemoveTreeEventHandler(ExportCompletedTreeEvent, value);
            }
        }
        #endregion

        #region Cleared

        /// <summary>Raising IFWExportToUSBActivityDCVM.Cleared event.</summary>
        protected void RaiseCleared()
        {
            // Raised only from PerformClear, after a non-empty cart has been emptied.
            RaiseEvent(new IFWTreeEventArgs(ClearedTreeEvent, this));
        }

        /// <summary>Event raised when the USB export has been cleared.</summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWComposer(Category = "USB Export", SubCategory = " ", Family = " ", DisplayedName = "Is cleared", Description = "Raised when the USB export has been cleared.", IsBrowsable = true)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the USB export has been cleared.")]
        public event IFWTreeEventHandler Cleared
        {
            add
            {
                AddTreeEventHandler(ClearedTreeEvent, value);
            }

            remove
            {
                RemoveTreeEventHandler(ClearedTreeEvent, value);
            }
        }
        #endregion

        #region ItemAdded

        /// <summary>Raising IFWExportToUSBActivityDCVM.ItemAdded event.</summary>
        protected void RaiseItemAdded(IIFWExportable refItem)
        {
            // Carries the added item, which is null when the cart received an object that is not
            // an IIFWExportable.
            RaiseEvent(new IFWExportItemAddedTreeEventArgs(this, refItem));
        }

        /// <summary>Event raised when an item has been add to the USB cart.</summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWComposer(Category = "USB Export", SubCategory = " ", Family = " ", DisplayedName = "Item is added", Description = "Raised when an item has been added to USB export.", IsBrowsable = true)]
        [IFWViewModelInterfaceEvent(Description = "Raise when an item has been added to USB export.")]
        public event IFWExportItemAddedTreeEventHandler ItemAdded
        {
            add
            {
                // Keyed on IFWExportItemAddedTreeEventArgs.ITEM_ADDED rather than on a static
                // event field of this class.
                AddTreeEventHandler(IFWExportItemAddedTreeEventArgs.ITEM_ADDED, value);
            }

            remove
            {
                RemoveTreeEventHandler(IFWExportItemAddedTreeEventArgs.ITEM_ADDED, value);
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
