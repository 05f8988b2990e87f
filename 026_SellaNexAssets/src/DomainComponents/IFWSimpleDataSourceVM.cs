using System;
using System.Linq;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Contracts.EventArgs;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces.Logger;
using System.Collections.Generic;
using System.Collections.Specialized;
using SellaNex.SystemCore;


namespace SellaNex.Assets.DomainComponents
{
    [IFWDomainComponentDefinition(Name = "IFWSimpleDataSourceVM", DefaultContractType = typeof(IIFWDataSourceContract))]
    public class IFWSimpleDataSourceVM : IFWDomainComponentVM, IIFWDataSourceContract
    {
        /// <summary>
        /// Swapping the collection through the Items setter moves every item's reference from the
        /// old collection to the new one and moves the event hooks with it.
        /// </summary>
        protected IFWObservableCollection<IIFWContract> m_refItems;
        public IFWObservableCollection<IIFWContract> Items
        {
            get { return m_refItems; }
            set
            {
                IFWObservableCollection<IIFWContract> refOldValue = m_refItems;
                if (m_refItems != value)
                {
                    m_refItems = value;
                    HandleItemsChanged(refOldValue, m_refItems);
                    NotifyPropertyChanged("Items");
                    RaiseItemsChanged(refOldValue, m_refItems);
                }
            }
        }
        /// The event is raised when the "Items" property changed.
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<IIFWContract>> ItemsChanged;
        /// Raises the event ItemsChanged.
        /// <param name="refOldValue">Old value.</param>
        /// <param name="refNewValue">New value.</param>
        protected void RaiseItemsChanged(IFWObservableCollection<IIFWContract> refOldValue, IFWObservableCollection<IIFWContract> refNewValue)
        {
            if (ItemsChanged != null)
                ItemsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<IIFWContract>>(refOldValue, refNewValue));
        }

        #region IIFWDataSourceContract Members

        #region Events
        /// <summary>
        /// Corresponds to the Assets Data Source CountChanged event.
        /// </summary>
        public event IFWTreeEventHandler<IFWCountChangedEventArgs> CountChanged
        {
            add { AddTreeEventHandler(IFWCountChangedEventArgs.Event, value); }
            remove { RemoveTreeEventHandler(IFWCountChangedEventArgs.Event, value); }
        }
        /// <summary>
        /// Raises the CountChanged event.
        /// </summary>
        protected void RaiseCountChanged()
        {
            RaiseEvent(new IFWCountChangedEventArgs(this, Count));
        }

        /// <summary>
        /// Corresponds to the Assets Data Source DataAdded event.
        /// </summary>
        public event IFWTreeEventHandler<IFWDataAddedEventArgs> DataAdded
        {
            add { AddTreeEventHandler(IFWDataAddedEventArgs.Event, value); }
            remove { RemoveTreeEventHandler(IFWDataAddedEventArgs.Event, value); }
        }
        /// <summary>
        /// Raises the DataAdded event.
        /// </summary>
        /// <param name="nStartIndex">Start index in the queue/stack where the new items have been added.</param>
        /// <param name="nItemsCount">Number of new items.</param>
        protected void RaiseDataAdded(long nStartIndex, long nItemsCount)
        {
            RaiseEvent(new IFWDataAddedEventArgs(this, nStartIndex, nItemsCount));
        }

        /// <summary>
        /// Corresponds to the Assets Data Source DataRemoved event.
        /// </summary>
        public event IFWTreeEventHandler<IFWDataRemovedEventArgs> DataRemoved
        {
            add { AddTreeEventHandler(IFWDataRemovedEventArgs.Event, value); }
            remove { RemoveTreeEventHandler(IFWDataRemovedEventArgs.Event, value); }
        }
        /// <summary>
        /// Raises the DataRemoved event.
        /// </summary>
        /// <param name="nStartIndex">Start index in the queue/stack where items have been removed.</param>
        /// <param name="nItemsCount">Number of new items.</param>
        protected void RaiseDataRemoved(long nStartIndex, long nItemsCount)
        {
            RaiseEvent(new IFWDataRemovedEventArgs(this, nStartIndex, nItemsCount));
        }

        /// <summary>
        /// Corresponds to the Assets Data Source DataReset event.
        /// </summary>
        public event IFWTreeEventHandler<IFWDataResetEventArgs> DataReset
        {
            add { AddTreeEventHandler(IFWDataResetEventArgs.Event, value); }
            remove { RemoveTreeEventHandler(IFWDataResetEventArgs.Event, value); }
        }
        /// <summary>
        /// Raises the DataReset event.
        /// </summary>
        protected void RaiseDataReset()
        {
            RaiseEvent(new IFWDataResetEventArgs(this));
        }
        #endregion

        /// <summary>
        /// Gets the number of items contained in the collection.
        /// </summary>
        public long Count
        {
            get { return Items.Count; }
        }
        /// <summary>
        /// Gets the index of the first data. This is used to shift the request indices passed
        /// as parameters to the different methods.
        /// </summary>
        public long  StartIndex { get { return m_refStartIndex; } protected set { m_refStartIndex = value; } }
        /// <summary>
        /// Protected member variable holding the start index for the queue/stack operations.
        /// </summary>
        protected long m_refStartIndex;

        /// <summary>
        /// The setter hooks the new empty collection, so every later Items change is tracked.
        /// </summary>
        public IFWSimpleDataSourceVM()
        {
            Items = new IFWObservableCollection<IIFWContract>();
        }

        public IFWSimpleDataSourceVM(long startIndex) : this()
        {
            StartIndex = startIndex;
        }
        
        /// <summary>
        /// The old collection is unhooked and released before the new one is hooked and referenced.
        /// Each item's reference count therefore follows the collection that currently holds it.
        /// </summary>
        protected virtual void HandleItemsChanged(IFWObservableCollection<IIFWContract> refOldValue, IFWObservableCollection<IIFWContract> refNewValue)
        {
            if (refOldValue != null)
            {
                // Add/Remove events will be raised by attachment events on underlying collection in OnItemsCollectionChanged or OnItemAdded/OnItemRemoved below (overrides)
                refOldValue.ItemAdded -= OnItemAdded;
                refOldValue.ItemRemoved -= OnItemRemoved;
                refOldValue.CollectionChanged -= OnItemsCollectionChanged;
                foreach (var item in refOldValue)
                {
                    item.RemoveReference();
                }
            }

            if (refNewValue!= null)
            {
                foreach (var item in refNewValue)
                {
                    item.AddReference();
                }

                refNewValue.ItemAdded += OnItemAdded;
                refNewValue.ItemRemoved += OnItemRemoved;
                refNewValue.CollectionChanged += OnItemsCollectionChanged;
            }
        }

        protected virtual void OnItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            IIFWContract item = e.Param as IIFWContract;
            if (item == null) return;

            // The reference count rises once per item added, matching the RemoveReference call on
            // removal or on collection swap.
            item.AddReference(); // CountChanged event will be raised for all collection updates by OnItemsCollectionChanged handler
        }

        protected virtual void OnItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            IIFWContract item = e.Param as IIFWContract;
            if (item == null) return;

            item.RemoveReference(); // CountChanged event will be also raised by OnItemsCollectionChanged for collections that implement INotifyCollectionChanged
        }
        protected void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // CountChanged fires on every collection change, before the more specific Added,
            // Removed or Reset event.
            RaiseCountChanged(); // This "runtime" source only supports all following events

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                RaiseDataAdded(e.NewStartingIndex, e.NewItems.Count);   
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                RaiseDataRemoved(e.OldStartingIndex, e.OldItems.Count);
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset || e.Action == NotifyCollectionChangedAction.Replace || e.Action == NotifyCollectionChangedAction.Move)
            {
                RaiseDataReset();
            }
        }

        /// <summary>
        /// Gets results starting at a given index.
        /// <see cref="SellaNex.Assets.Contracts.DataRetrievedDelegate"/> describes the behavior and signature
        /// of the callback method passed as a parameter to <see cref="GetData"/>.
        /// </summary>
        /// <param name="nQueryId">The query ID used to associate the results to a specific query.</param>
        /// <param name="nStartIndex">Start index based on the collection length.</param>
        /// <param name="nItemsCount">Number of items requested.</param>
        /// <param name="dlgCallback">Method to call when the results are ready.</param>
        public void GetData(long nQueryId, long nStartIndex, long nItemsCount, DataRetrievedDelegate dlgCallback)
        {
            // The bound is absolute: StartIndex + Items.Count. With StartIndex 100 and 5 items,
            // index 104 succeeds and 105 reports eOutOfRange with a null result.
            if (nStartIndex < (StartIndex + Items.Count))
            {
                List<IIFWContract> refResult = GetData(nStartIndex, nItemsCount);
                dlgCallback(nQueryId, GetDataResults.eSuccess, nStartIndex, refResult);
            }
            else
            {
                dlgCallback(nQueryId, GetDataResults.eOutOfRange, nStartIndex, null);
            }
        }

        /// <summary>
        /// Gets results between a start index and an end index.
        /// <param name="nStartIndex">The start index based on the total collection length.</param>
        /// <param name="nItemsCount">Number of items requested.</param>
        /// <returns>IList&lt;IIFWContract&gt; containing the results or null if not available.</returns>
        /// </summary>
        public List<IIFWContract> GetData(long nStartIndex, long nItemsCount)
        {
            // Update to relative range.
            nStartIndex -= StartIndex;

            // The range is checked on both sides. A request below StartIndex gives a negative
            // relative index, which fails this test.
            if (nStartIndex >= 0 && nStartIndex < Items.Count)
            {
                List<IIFWContract> refResult = new List<IIFWContract>();
                // The end is clamped to the item count, so a request that runs past the end
                // returns a shorter list. Asking for 10 items from relative index 3 of 5 returns
                // items 3 and 4.
                for (long i = nStartIndex; i < Math.Min((nStartIndex + nItemsCount), Items.Count); ++i)
                {
                    refResult.Add(Items[(int) i]);
                }

                return refResult;
            }
            else return null;
        }

        /// <summary>
        /// Gets the item at a given index.
        /// </summary>
        /// <param name="nIndex">The start index based on the total collection length.</param>
        /// <returns>Item located at the requested index or null if outside the current dataset.</returns>
        public object GetItemAt(long nIndex)
        {
            List<IIFWContract> refResult = GetData(nIndex, 1);
            return refResult != null ? refResult.FirstOrDefault() : null;
        }

        /// <summary>
        /// Do nothing because the data is always available.
        /// </summary>
        public void CancelRequest(long nQueryId)
        {
            return;
        }

        #endregion

        public override void Dispose()
        {
            // Clearing first triggers the removal handlers, so each item's reference is released.
            // Setting Items to null then unhooks the collection.
            if (Items != null)
            {
                // Ownership is transfered to this
                Items.Clear();
                Items = null;
            }

            base.Dispose();
        }
    }
}
