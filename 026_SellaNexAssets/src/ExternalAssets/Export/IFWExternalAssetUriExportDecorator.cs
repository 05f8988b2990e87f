/*
 * Keeps a sharing queue of URIs on top of an export selection list and reports the queue's total
 * file size in a chosen unit. Callers add or remove URIs through the two public methods, which
 * forward to the selection list. When the base class reports a change in item count, the total is
 * recomputed by summing the file sizes of the listed entries. Both the stored byte total and the
 * selected unit raise change notifications for the computed size property, so a view bound to it
 * refreshes when either changes.
 */
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Attributes;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Interfaces;
using SellaNex.ServicesLocator.Interfaces;

using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace SellaNex.Assets.ExternalAssets.Export
{
    [IFWDomainComponentDefinition(Name = "IFWExternalAssetUriExportDecorator", DefaultContractType = typeof(IIFWContract))]
    public class IFWExternalAssetUriExportDecorator : IFWExternalAssetExportDecorator
    {
        #region private attributes

        /// <summary>
        /// Byte total of the queue, starting at zero; it is written through the protected setter of
        /// ItemsTotalFileSize, which UpdateTotalFileSize uses.
        /// </summary>
        protected IFWFileSize m_refItemsTotalFileSize = 0;
        /// <summary>
        /// Default unit for the computed size, so a new instance reports megabytes until the unit
        /// is changed.
        /// </summary>
        protected StorageUnit m_refStorageUnit = StorageUnit.megabytes;

        #endregion

        #region public attributes
        /// <summary>
        /// ConvertSizeToStorageUnit handles gigabytes, megabytes and kilobytes explicitly; bytes,
        /// or any other value, falls through and returns the raw byte count.
        /// </summary>
        public enum StorageUnit { bytes, kilobytes, megabytes, gigabytes }

        #region Size

        /// <summary>
        /// Indicates total file size of the sharing queue.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates total file size of the sharing queue.",
            DisplayedName = "Total file size", Category = "Sharing queue", IsBrowsable = false)]
        public IFWFileSize ItemsTotalFileSize
        {
            get { return m_refItemsTotalFileSize; }
            protected set
            {
                // The old value goes through long and back to IFWFileSize through the type's
                // implicit conversions, so handlers and events get a value equal to the previous
                // total.
                long iRefOldValue = m_refItemsTotalFileSize;
                // Steps run in a fixed order: validate, store, run the change hook, notify the
                // property, then raise the typed event, so hooks and listeners already see the new
                // value in the field.
                if (ValidateItemsTotalFileSizeChange(iRefOldValue, value))
                {
                    m_refItemsTotalFileSize = value;
                    HandleItemsTotalFileSizeChanged(iRefOldValue, m_refItemsTotalFileSize);
                    NotifyPropertyChanged("ItemsTotalFileSize");
                    RaiseItemsTotalFileSizeChanged(iRefOldValue, m_refItemsTotalFileSize);
                }
            }
        }

        /// <summary>
        /// ItemsTotalFileSizeChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWFileSize> ItemsTotalFileSizeChanged;

        /// <summary>
        /// Raise property changed event.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseItemsTotalFileSizeChanged(IFWFileSize refOldValue, IFWFileSize refNewValue)
        {
            // With no subscribers the event is skipped and no argument object is built.
            if (ItemsTotalFileSizeChanged != null)
            {
                ItemsTotalFileSizeChanged(this, new IFWPropertyChangedEventArgs<IFWFileSize>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate property change.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refRequestedValue"></param>
        /// <returns>True if changing the property value is considered as valid.</returns>
        protected virtual bool ValidateItemsTotalFileSizeChange(IFWFileSize refOldValue, IFWFileSize refRequestedValue)
        {
            // Rejecting equal values means recomputing an unchanged total raises no notifications
            // or events.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Handle property change.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleItemsTotalFileSizeChanged(IFWFileSize refOldValue, IFWFileSize refNewValue)
        {
            // ItemsTotalSizeInStorageUnit has no setter of its own, so it must be announced here
            // whenever the byte total it is derived from changes.
            NotifyPropertyChanged("ItemsTotalSizeInStorageUnit");
        }
        #endregion

        #region Storage unit

        /// <summary>
        /// Unit used to transform of the sharing queue size.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Unit used for size of the sharing queue.",
            DisplayedName = "Sharing storage unit", Category = "Sharing queue", IsBrowsable = true)]
        public StorageUnit ItemsSizeStorageUnit
        {
            get { return m_refStorageUnit; }
            set
            {
                StorageUnit refOldValue = m_refStorageUnit;
                // Same order as the size setter; an assignment of the current unit does nothing.
                if (ValidateItemsSizeStorageUnitChange(refOldValue, value))
                {
                    m_refStorageUnit = value;
                    HandleItemsSizeStorageUnitChanged(refOldValue, m_refStorageUnit);
                    NotifyPropertyChanged("ItemsSizeStorageUnit");
                    RaiseItemsSizeStorageUnitChanged(refOldValue, m_refStorageUnit);
                }
            }
        }

        /// <summary>
        /// ItemsSizeStorageUnitChanged event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<StorageUnit> ItemsSizeStorageUnitChanged;

        /// <summary>
        /// Raise property changed event.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected void RaiseItemsSizeStorageUnitChanged(StorageUnit refOldValue, StorageUnit refNewValue)
        {
            if (ItemsSizeStorageUnitChanged != null)
            {
                ItemsSizeStorageUnitChanged(this, new IFWPropertyChangedEventArgs<StorageUnit>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate property change.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refRequestedValue"></param>
        /// <returns>True if changing the property value is considered as valid.</returns>
        protected virtual bool ValidateItemsSizeStorageUnitChange(StorageUnit refOldValue, StorageUnit refRequestedValue)
        {
            // Only an actual unit change passes, so re-selecting the same unit does not refresh
            // bindings.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Handle property change.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleItemsSizeStorageUnitChanged(StorageUnit refOldValue, StorageUnit refNewValue)
        {
            // The computed size depends on the unit too, so switching from megabytes to kilobytes
            // must refresh it even though the byte total is unchanged.
            NotifyPropertyChanged("ItemsTotalSizeInStorageUnit");
        }

        #endregion

        #region Computed properties 
        /// <summary>
        /// Indicates total size of the sharing queue.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates total size of the sharing queue.",
            DisplayedName = "Total queue size", Category = "Sharing queue", IsBrowsable = true)]
        public double ItemsTotalSizeInStorageUnit
        {
            // Derived on every read from the byte count and the current unit; nothing is cached,
            // so it is always consistent with both fields.
            get { return ConvertSizeToStorageUnit((long)m_refItemsTotalFileSize.B); }
        }
        #endregion
        #endregion

        #region constructors
        /// <summary>
        /// The services locator and the selection list are handed to the base class; the selection
        /// list may still be null later, which the methods below check for.
        /// </summary>
        public IFWExternalAssetUriExportDecorator(IIFWServicesLocator refServicesLocator,
            IIFWExportSelectionList refExportSelectionList) :
            base(refServicesLocator, refExportSelectionList)
        {
        }
        #endregion

        #region public methods

        #region events handlers
        /// <summary>
        /// Add data to the sharing queue.
        /// </summary>
        /// <param name="data"></param>
        [IFWViewModelInterfaceMethod(Description = "Add the item referenced by the following URI to the sharing queue.")]
        [IFWComposer(Category = "Sharing queue", SubCategory = "", Family = " ",
            DisplayedName = "Add item to sharing queue",
            Description = "Add the item referenced by the following URI to the sharing queue.", IsBrowsable = true)]
        public void AddDataToExport(
        [IFWViewModelInterfaceMethodArgument(Description = "URI")]
        [IFWComposer(DisplayedName = "URI", Description = "URI", IsBrowsable = true)] Uri data)
        {
            // A null URI, or a decorator with no selection list, makes the call a silent no-op
            // rather than an error.
            if (data != null && m_refExportSelectionList != null)
            {
                m_refExportSelectionList.AddToSelection(data);
            }
        }

        /// <summary>
        /// Remove data from the sharing queue.
        /// </summary>
        /// <param name="data"></param>
        [IFWViewModelInterfaceMethod(Description = "Remove the item referenced by the following URI from the sharing queue.")]
        [IFWComposer(Category = "Sharing queue", SubCategory = "", Family = " ",
            DisplayedName = "Remove item from sharing queue",
            Description = "Remove the item referenced by the following URI from the sharing queue.", IsBrowsable = true)]
        public void RemoveDataFromExport(
            [IFWViewModelInterfaceMethodArgument(Description = "URI")]
            [IFWComposer(DisplayedName = "URI", Description = "URI", IsBrowsable = true)] Uri data)
        {
            // Same guard as adding; removal itself, including what happens for a URI not in the
            // queue, is left to the selection list.
            if (data != null && m_refExportSelectionList != null)
            {
                m_refExportSelectionList.RemoveFromSelection(data);
            }
        }

        #endregion

        #endregion

        #region protected methods
        /// <summary>
        /// Calls the base hook first so its own count handling runs, then recomputes the total; in
        /// this class this hook is where UpdateTotalFileSize is called.
        /// </summary>
        protected override void HandleItemsCountChanged(int refOldValue, int refNewValue)
        {
            base.HandleItemsCountChanged(refOldValue, refNewValue);
            UpdateTotalFileSize();
        }

        /// <summary>
        /// Update the total size of the sharing queue.
        /// </summary>
        protected virtual void UpdateTotalFileSize()
        {
            // Without a selection list the previous total is kept unchanged.
            if(m_refExportSelectionList == null)
            {
                // export is not initialized
                return;
            }

            // Reads ItemsCount entries starting at the list's StartIndex, so the sum covers that
            // window of the selection.
            List<IIFWContract> lstAssets = m_refExportSelectionList.GetData(m_refExportSelectionList.StartIndex, ItemsCount);

            // Starts from zero, so an empty or null result sets the total to zero.
            IFWFileSize iTotalFileSize = 0;

            if (lstAssets != null)
            {
                IFWExportedUri refExportedAsset;

                foreach (IIFWContract refAsset in lstAssets)
                {
                    // Entries that are not IFWExportedUri are skipped and add nothing to the
                    // total.
                    refExportedAsset = refAsset as IFWExportedUri;
                    if (refExportedAsset != null)
                    {
                        iTotalFileSize += refExportedAsset.FileSize;
                    }
                }
            }

            // Assigned through the property so the equality check and change notifications apply.
            ItemsTotalFileSize = iTotalFileSize;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Transform bytes to an other storage unit.
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private double ConvertSizeToStorageUnit(long bytes)
        {
            if (m_refStorageUnit == StorageUnit.gigabytes)
            {
                // Multiplying by 100 before the integer division keeps two decimals, truncated
                // rather than rounded; for 3,221,225,472 bytes this is 322,122,547,200 /
                // 1,073,741,824 = 300, giving 3.0.
                return bytes * 100 / 1073741824 / 100.0;
            }
            else if (m_refStorageUnit == StorageUnit.megabytes)
            {
                // Example: 1,000,000 bytes gives 100,000,000 / 1,048,576 = 95 after integer
                // division, so 0.95 megabytes; 1,572,864 bytes gives exactly 150, so 1.5.
                return bytes * 100 / 1048576 / 100.0;
            }
            else if (m_refStorageUnit == StorageUnit.kilobytes)
            {
                // Example: 1,536 bytes gives 153,600 / 1,024 = 150, so 1.5 kilobytes; 1,000 bytes
                // gives 97, so 0.97.
                return bytes * 100 / 1024 / 100.0;
            }

            // Reached for the bytes unit, returning the count unchanged as a double.
            return (bytes);
        }
        #endregion
    }
}
