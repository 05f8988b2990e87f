/*
 * Exposes a wrapped external collection as a 1-based, paged data source whose items come back as
 * per-item object wrappers. It reads the collection through IList, ICollection or
 * IEnumerable<object>, keeps Count in step with it, and turns INotifyCollectionChanged
 * notifications into DataAdded, DataRemoved and CountChanged tree events raised on the UI thread.
 * GetData snapshots the collection, then fills the requested page in parallel from a cache of item
 * wrappers, each holding one reference that is released when its item leaves the collection, on
 * reset, or on Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using SellaNex.Assets.Attributes;
using System.Windows.Threading;
using SellaNex.Assets.Contracts.EventArgs;
using SellaNex.Assets.Contracts;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using SellaNex.Assets.ExternalAssets.Protocols;

namespace SellaNex.Assets.ExternalAssets.Protocols.Dll
{
    [IFWDomainComponentDefinition(Name = "IFWExternalDllCollectionWrapper", DefaultContractType = typeof(IIFWContract))]
    public class IFWExternalDllCollectionWrapper : IFWAbstractExternalObjectWrapper, IIFWDataSourceContract
    {
        #region Fields

        /// <summary>
        /// Single shared wrapper for null items, built lazily under lock(this); it is needed
        /// because ConcurrentDictionary rejects null keys, so nulls cannot go into
        /// m_refWrappedItems.
        /// </summary>
        protected IFWAbstractExternalObjectWrapper m_refNullObjectWrapper;
        /// <summary>
        /// Item-to-wrapper cache keyed by the item object through its Equals and GetHashCode; each
        /// stored wrapper carries one reference taken when GetData created it.
        /// </summary>
        protected ConcurrentDictionary<object, IFWAbstractExternalObjectWrapper> m_refWrappedItems = new ConcurrentDictionary<object, IFWAbstractExternalObjectWrapper>();
        #endregion

        #region Count Property 

        protected long m_refCount;

        public long Count
        {
            get { return m_refCount; }
            // Assignments equal to the current value are rejected by ValidateCountChange, so no
            // notifications are raised for them.
            protected set
            {
                long tmpOldValue = m_refCount;
                if (this.ValidateCountChange(tmpOldValue, value))
                {
                    m_refCount = value;

                    this.HandleCountChanged(tmpOldValue, m_refCount);

                    NotifyPropertyChanged("Count");
                    this.RaiseCountChanged();
                }
            }
        }

        /// <summary>
        /// Ask the derived class instance if we can modify the m_refCount after CountChanged from m_refOldValue to m_refRequestedValue
        /// </summary>
        protected virtual bool ValidateCountChange(long refOldValue, long refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }

        /// <summary>
        /// Notify the derived class instance that the m_refCount has been modified
        /// Usefull for dependant properties (When the value is not in the setter in order to avoid endless loop)
        /// </summary>
        protected virtual void HandleCountChanged(long refOldValue, long refNewValue)
        {
        }

        #endregion

        /// <summary>
        /// Indices accepted by the public GetData overloads and GetItemAt are 1-based; the
        /// protected GetData subtracts this value to reach the 0-based list position.
        /// </summary>
        public long StartIndex
        {
            get { return 1; }
        }

        public event IFWTreeEventHandler<IFWCountChangedEventArgs> CountChanged
        {
            add { base.AddTreeEventHandler(IFWCountChangedEventArgs.Event, value); }
            remove { base.RemoveTreeEventHandler(IFWCountChangedEventArgs.Event, value); }
        }

        protected void RaiseCountChanged()
        {
            // The lambda reads this.Count when it runs on the UI thread, not when it is queued, so
            // the event carries the count current at dispatch time.
            this.InvokeOnUIThread(() => base.RaiseEvent(new IFWCountChangedEventArgs(this, this.Count))
                , DispatcherPriority.DataBind);
        }

        public event IFWTreeEventHandler<IFWDataAddedEventArgs> DataAdded
        {
            add { base.AddTreeEventHandler(IFWDataAddedEventArgs.Event, value); }
            remove { base.RemoveTreeEventHandler(IFWDataAddedEventArgs.Event, value); }
        }

        protected void RaiseDataAdded(long nStartIndex, long nItemsCount)
        {
            // Start index and item count are passed through unchanged; OnSourceCollectionChanged
            // supplies the 0-based positions from the collection's own notification.
            this.InvokeOnUIThread(() => base.RaiseEvent(new IFWDataAddedEventArgs(this, nStartIndex, nItemsCount))
                , DispatcherPriority.DataBind);
        }

        public event IFWTreeEventHandler<IFWDataRemovedEventArgs> DataRemoved
        {
            add { base.AddTreeEventHandler(IFWDataRemovedEventArgs.Event, value); }
            remove { base.RemoveTreeEventHandler(IFWDataRemovedEventArgs.Event, value); }
        }

        protected void RaiseDataRemoved(long nStartIndex, long nItemsCount)
        {
            this.InvokeOnUIThread(() => base.RaiseEvent(new IFWDataRemovedEventArgs(this, nStartIndex, nItemsCount))
                , DispatcherPriority.DataBind);
        }

        public event IFWTreeEventHandler<IFWDataResetEventArgs> DataReset
        {
            add { base.AddTreeEventHandler(IFWDataResetEventArgs.Event, value); }
            remove { base.RemoveTreeEventHandler(IFWDataResetEventArgs.Event, value); }
        }


        protected void RaiseDataReset()
        {
            this.InvokeOnUIThread(() => base.RaiseEvent(new IFWDataResetEventArgs(this))
                , DispatcherPriority.DataBind);
        }

        protected ConcurrentDictionary<long, CancellationTokenSource> m_refCancellationTokens = new ConcurrentDictionary<long, CancellationTokenSource>();

        public IFWExternalDllCollectionWrapper(SystemCore.Reflection.IFWTypeDescriptor wrappedObjectType, object wrappedCollection,
            IFWAbstractExternalAssetProtocol protocol, ServicesLocator.Interfaces.IIFWServicesLocator servicesLocator)
            : base(wrappedObjectType, wrappedCollection, protocol, servicesLocator)
        {
            // An unsupported collection is only logged; construction continues and
            // GetInternalCount reports 0 for it.
            if (!IsValidCollection())
            {
                Helpers.IFWLoggerHelper.WriteErrorEntry(servicesLocator, "Invalid list type '" + wrappedCollection.GetType() + "'. Interface Asset dll can use only ILst, ICollection or IEnumerable<object>", SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
            }

            var tmpNotify = wrappedCollection as INotifyCollectionChanged;
            // Dispose removes this handler, so the source collection stops holding a reference to
            // this wrapper.
            if (tmpNotify != null)
                tmpNotify.CollectionChanged += new NotifyCollectionChangedEventHandler(OnSourceCollectionChanged);

            // Setting Count from 0 raises CountChanged only when the collection is not empty.
            Count = GetInternalCount();
        }

        protected virtual void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Captured before the recount so a Reset can report how many items were removed.
            long oldCount = Count;
            Count = GetInternalCount();

            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    RaiseDataAdded(args.NewStartingIndex, args.NewItems.Count);
                    break;
                case NotifyCollectionChangedAction.Remove:
                // A replace is reported as a removal of the old items followed by an addition of the
                // new ones; their cached wrappers are released so new items get fresh wrappers.
                case NotifyCollectionChangedAction.Replace:
                    // Only removed items lose their cached wrapper; the wrapper's own reference is
                    // dropped after it leaves the cache.
                    foreach (var itemToRemove in args.OldItems)
                    {
                        IFWAbstractExternalObjectWrapper tmpWrapper;
                        if (m_refWrappedItems.TryRemove(itemToRemove, out tmpWrapper))
                            tmpWrapper.RemoveReference();
                    }

                    RaiseDataRemoved(args.OldStartingIndex, args.OldItems.Count);
                    if (args.Action == NotifyCollectionChangedAction.Replace)
                        RaiseDataAdded(args.NewStartingIndex, args.NewItems.Count);
                    break;
                // Moved items stay in the collection, so their cached wrappers are kept.
                case NotifyCollectionChangedAction.Move:
                    // A move is reported as a removal from the old position, followed by an
                    // addition at the new position.
                    RaiseDataRemoved(args.OldStartingIndex, args.OldItems.Count);
                    RaiseDataAdded(args.NewStartingIndex, args.NewItems.Count);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Values are copied before Clear so each wrapper is released exactly once,
                    // outside the dictionary.
                    var tmpToClear = m_refWrappedItems.Values.ToList();
                    m_refWrappedItems.Clear();
                    foreach (var item in tmpToClear)
                        item.RemoveReference();

                    // Example: 5 items reset to 2 raises DataRemoved(0, 5) then DataAdded(0, 2).
                    RaiseDataRemoved(0, oldCount);
                    RaiseDataAdded(0, Count);
                    break;
            }
        }

        /// <summary>
        /// Nothing to prepare here; item wrappers are created on demand in GetData.
        /// </summary>
        public override void InitializeWrapperFromTypeDescriptor()
        {
        }

        internal override void ChangeWrappedObject(object newObject)
        {
            // A collection wrapper stays bound to the collection it was built with.
            throw new NotSupportedException();
        }

        public List<IIFWContract> GetData(long nStartIndex, long nItemsCount)
        {
            return this.GetData(nStartIndex, nItemsCount, CancellationToken.None);
        }

        public object GetItemAt(long nIndex)
        {
            // nIndex is 1-based; returns null when the index is outside the collection.
            return this.GetData(nIndex, 1)?.FirstOrDefault();
        }

        public void GetData(long nQueryId, long nStartIndex, long nItemsCount, DataRetrievedDelegate dlgCallback)
        {
            // Detect if we can query the data or if we are out of the range
            if (nStartIndex - StartIndex < Count)
            {
                // Example with Count 3: nStartIndex 3 gives 2 < 3 and succeeds; nStartIndex 4
                // gives 3 < 3 and reports eOutOfRange. The data is fetched synchronously before
                // the callback returns.
                dlgCallback.Invoke(nQueryId, GetDataResults.eSuccess, nStartIndex, this.GetData(nStartIndex, nItemsCount, CancellationToken.None));
                return;
            }
            else
                dlgCallback.Invoke(nQueryId, GetDataResults.eOutOfRange, nStartIndex, null);
        }

        /// <summary>
        /// Requests complete inside GetData before it returns, so there is nothing pending to
        /// cancel.
        /// </summary>
        public void CancelRequest(long nQueryId)
        {
        }


        protected List<IIFWContract> GetData(long nStartIndex, long nItemsCount, CancellationToken token)
        {
            // Converts the 1-based start into a 0-based position.
            nStartIndex -= StartIndex;

            if (nStartIndex >= 0 && nStartIndex < Count)
            {
                // Sized by the requested count; slots past the end of the collection stay null and
                // are filtered out below.
                var retrievedData = new IIFWContract[nItemsCount];
                // A copy is taken so the parallel loop reads a fixed list even if the source
                // changes meanwhile.
                var source = GetInternalList();

                // The upper bound is exclusive and clipped to Count. Example: start 2, 5 items,
                // Count 4 gives positions 1 to 3, filling slots 0 to 2 of the 5-slot array.
                Parallel.For(nStartIndex, Math.Min(nStartIndex + nItemsCount, Count),
                    (index, state) =>
                {
                    // Stop prevents further iterations from starting; iterations already running
                    // check IsStopped and leave early.
                    if (token.IsCancellationRequested)
                        state.Stop();

                    if (state.IsStopped)
                        return;

                    object tmpWrappedObject;
                    // Guards against the snapshot being shorter than Count if the collection
                    // shrank after Count was last set.
                    if (index < source.Count)
                    {
                        tmpWrappedObject = source[(int)index];
                        IFWAbstractExternalObjectWrapper tmpWrapper;
                        if (tmpWrappedObject != null)
                        {
                            // First request for an item creates its wrapper through the protocol
                            // with the collection's item type and takes a reference; later
                            // requests reuse the cached one.
                            tmpWrapper = m_refWrappedItems.GetOrAdd(tmpWrappedObject,
                                key => 
                                {
                                    var object_wrapper =this.Protocol.CreateObjectWrapper(WrappedObjectType.GetCollectionItemsType(), key);
                                    object_wrapper.AddReference();


                                    return object_wrapper;
                                });
                        }
                        else
                        {
                            // Same lock as Dispose, so the shared null wrapper is created at most
                            // once and not released while being created.
                            lock (this)
                            {
                                if (m_refNullObjectWrapper == null)
                                {
                                    m_refNullObjectWrapper = new IFWExternalAssetDllWrapper(WrappedObjectType.GetCollectionItemsType(), null, Protocol, ServicesLocator);
                                    m_refNullObjectWrapper.AddReference();
                                }
                            }

                            tmpWrapper = m_refNullObjectWrapper;
                        }

                        if (state.IsStopped)
                            return;

                        // Writing by offset keeps results in collection order despite the parallel
                        // loop.
                        var tmpIndex = index - nStartIndex;
                        retrievedData[tmpIndex] = tmpWrapper;
                    }
                });

                // A cancelled request yields null rather than a partial page.
                if (token.IsCancellationRequested)
                    return null;


                var tmpRetrievedList = new List<IIFWContract>(retrievedData);
                // Removes the unfilled slots, so the list can be shorter than nItemsCount.
                return tmpRetrievedList.Where(i => i != null).ToList();
            }

            return null;
        }

        /// <summary>
        /// A null collection counts as valid and behaves as empty.
        /// </summary>
        protected bool IsValidCollection()
        {
            if (WrappedObject == null)
                return true;

            if (WrappedObject is IList)
                return true;

            if (WrappedObject is ICollection)
                return true;

            if (WrappedObject is IEnumerable<object>)
                return true;

            return false;
        }

        protected int GetInternalCount()
        {
            // The checks run in the same order as IsValidCollection; any other type counts as 0.
            if (WrappedObject == null)
                return 0;

            if (WrappedObject is IList)
                return ((IList)WrappedObject).Count;

            if (WrappedObject is ICollection)
                return ((ICollection)WrappedObject).Count;

            // Count() enumerates the whole sequence on each call.
            if (WrappedObject is IEnumerable<object>)
                return ((IEnumerable<object>)WrappedObject).Count();

            return 0;
        }


        protected IList GetInternalList()
        {
            if (WrappedObject == null)
                return null;

            // IEnumerable<object> is tested first, so a covariant list of reference types such as
            // List<string> is copied with ToList rather than into an ArrayList.
            if (WrappedObject is IEnumerable<object>)
                return ((IEnumerable<object>)WrappedObject).ToList();

            if (WrappedObject is IList)
                return new ArrayList((IList)WrappedObject);

            if (WrappedObject is ICollection)
                return new ArrayList((ICollection)WrappedObject);

            return null;
        }

        public override void Dispose()
        {
            // Unsubscribes first so no collection notification arrives while the cache is being
            // emptied.
            var tmpNotify = WrappedObject as INotifyCollectionChanged;
            if (tmpNotify != null)
                tmpNotify.CollectionChanged -= new NotifyCollectionChangedEventHandler(OnSourceCollectionChanged);

            // Each cached wrapper releases the reference taken in GetData.
            var tmpItemsToRemove = m_refWrappedItems.Values.ToList();
            m_refWrappedItems.Clear();
            foreach (var item in tmpItemsToRemove)
                item.RemoveReference();

            m_refWrappedItems = null;

            // Takes the lock used by GetData when creating the shared null wrapper.
            lock (this)
            {
                if (m_refNullObjectWrapper != null)
                {
                    m_refNullObjectWrapper.RemoveReference();
                    m_refNullObjectWrapper = null;
                }
            }

            // The base Dispose then clears WrappedObject, WrappedObjectType and Protocol.
            base.Dispose();
        }
    }
}
