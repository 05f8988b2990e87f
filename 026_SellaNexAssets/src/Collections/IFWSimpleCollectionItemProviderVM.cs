using System;
using System.Collections.Generic;
using SellaNex.Assets.Assets;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Contracts.EventArgs;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Visuals;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore.Interfaces;

namespace SellaNex.Assets.Collections
{
    /// <summary>
    /// Provider that exposes a whole notifying collection, wrapping every element as a generated
    /// asset view model.
    /// </summary>
    public class IFWSimpleCollectionItemProviderVM
        : IFWDataCollectionItemProviderVM
    {
        #region Data

        // The datasource
        protected IIFWNotifyCollectionChanged m_refDataSource;

        #endregion

        #region Public properties

        public IIFWNotifyCollectionChanged DataSource
        {
            get { return m_refDataSource; }

            set
            {
                // Record the old value
                IIFWNotifyCollectionChanged refOldValue = m_refDataSource;
                if (!ReferenceEquals(m_refDataSource, value))
                {
                    // Set the new value
                    m_refDataSource = value;

                    // Let derived classes react to the change
                    HandleDataSourceChanged(refOldValue, m_refDataSource);

                    // Notify the change
                    NotifyPropertyChanged("DataSource");

                    // Notify listeners
                    RaiseDataSourceChanged(refOldValue, m_refDataSource);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IIFWNotifyCollectionChanged> DataSourceChanged;

        protected void RaiseDataSourceChanged(
            IIFWNotifyCollectionChanged refOldValue, 
            IIFWNotifyCollectionChanged refNewValue)
        {
            if (DataSourceChanged != null)
            {
                DataSourceChanged(
                    this, 
                    new IFWPropertyChangedEventArgs<IIFWNotifyCollectionChanged>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Virtual methods

        /// <summary>
        /// Moves the item subscriptions from the old source to the new one, so events from a
        /// replaced source no longer reach this provider. The count becomes the full source count,
        /// or 0 with no source, and a reset is always raised because the earlier items no longer
        /// apply.
        /// </summary>
        protected virtual void HandleDataSourceChanged(
            IIFWNotifyCollectionChanged refOldValue, 
            IIFWNotifyCollectionChanged refNewValue)
        {
            // Unsubscribe from the old datasource events
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnItemAdded;
                refOldValue.ItemRemoved -= OnItemRemoved;
            }
            // Subscribe to the new datasource events
            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnItemAdded;
                refNewValue.ItemRemoved += OnItemRemoved;

                // By default, give the entire content of the datasource
                ProvidedItemsCount = refNewValue.Count;
            }
            else
            {
                ProvidedItemsCount = 0;
            }

            // Notify listeners that the data has been reset
            RaiseDataReset(new IFWDataResetEventArgs(this));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Any start index below the count succeeds; at or past it the callback gets eOutOfRange
        /// with no data. With a count of 0 every request is out of range.
        /// </summary>
        public override void GetItems(
            Int64 nQueryId, 
            Int64 nStartIndex, 
            Int64 nItemsCount, 
            CollectionItemRetrievedDelegate dlgCallback)
        {
            // Make sure we can provide items starting at that index
            if (nStartIndex < ProvidedItemsCount)
            {
                // Make sure the datasource is not null
                if (DataSource != null)
                {
                    // Construct the list of data
                    var providedData = new List<IFWContainableVisualVM>();

                    // Only the elements from nStartIndex onwards are wrapped, at most nItemsCount
                    // of them, and new wrappers are made on each call; for a source of 5 and a
                    // request of 2 items from index 3, the elements at 3 and 4 are returned.
                    Int64 nIndex = 0;
                    foreach (object refDataItem in DataSource)
                    {
                        if (nIndex++ < nStartIndex)
                        {
                            continue;
                        }
                        if (providedData.Count >= nItemsCount)
                        {
                            break;
                        }
                        // Elements that are not domain components get a null DomainComponent
                        // rather than being skipped, so list positions still match the source.
                        var refAssetVM = new IFWAssetVM
                            {
                                ServicesLocator = ServicesLocator,
                                DomainComponent = refDataItem as IFWDomainComponentVM,
                                HasBeenGenerated = true,
                                IsTemporary = IsTemporary
                            };
                        providedData.Add(refAssetVM);
                    }

                    // Invoke the callback function
                    dlgCallback(
                        nQueryId, 
                        this, 
                        GetDataResults.eSuccess, 
                        nStartIndex,
                        providedData);
                }
            }
            else
            {
                // Invoke the callback function
                dlgCallback(
                    nQueryId, 
                    this, 
                    GetDataResults.eOutOfRange, 
                    nStartIndex, 
                    null);
            }
        }

        /// <summary>
        /// Results are delivered within GetItems itself, so there is never a pending request to
        /// cancel.
        /// </summary>
        public override void CancelRequest(Int64 nQueryId)
        {
        }

        /// <summary>
        /// Clearing the source first detaches the item handlers and raises a final reset before
        /// base disposal.
        /// </summary>
        public override void Dispose()
        {
            DataSource = null;
            base.Dispose();
        }

        #endregion

        #region Event handlers from datasource

        protected void OnItemAdded(object sender, IFWGenericEventArgs<object> args)
        {
        }

        protected void OnItemRemoved(object sender, IFWGenericEventArgs<object> args)
        {
        }

        #endregion
    }
}
