/*
 * Exposes a JSON array as a read-only, 1-based data source of wrapped items. The constructor wraps
 * every array element through the owning protocol's CreateObjectWrapper using the collection's
 * item type, takes a reference on each, and sets Count, which raises change notifications. GetData
 * and GetItemAt serve slices of that list, either directly or through a callback. Dispose releases
 * each item's reference. The wrapped array cannot be swapped afterwards, since ChangeWrappedObject
 * throws.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Contracts.EventArgs;
using SellaNex.Assets.ExternalAssets.Protocols.Format.JSON;
using SellaNex.Assets.ExternalAssets.Protocols.RestV1.DynamicJSON;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;

#endregion

namespace SellaNex.Assets.ExternalAssets.Protocols.Format.JSON
{
    [IFWDomainComponentDefinition(Name = "IFWExternalAssetJSONCollectionWrapper",
        DefaultContractType = typeof (IIFWContract))]
    public class IFWExternalAssetJSONCollectionWrapper : IFWAbstractExternalObjectWrapper, IIFWDataSourceContract
    {
        /// <summary>
        /// Backs Count and changes only through its setter, so notifications stay in step with the
        /// value.
        /// </summary>
        protected long m_refCount;
        /// <summary>
        /// Holds one counted reference per item. The references are taken in the constructor or
        /// FinalizeWrappingTasks and released in Dispose.
        /// </summary>
        protected List<IFWAbstractExternalObjectWrapper> m_refWrappedItems = new List<IFWAbstractExternalObjectWrapper>();

        public IFWExternalAssetJSONCollectionWrapper(IFWTypeDescriptor wrappedObjectType,
            DynamicJsonArray wrappedJsonArray, IFWAbstractExternalAssetProtocol protocol,
            IIFWServicesLocator servicesLocator) : base(wrappedObjectType, wrappedJsonArray, protocol, servicesLocator)
        {
            var refEnumer = wrappedJsonArray.GetEnumerator();
            // Rewinds the enumerator so wrapping starts at the first element.
            refEnumer.Reset();
            // A single item type descriptor is used for every element of the array.
            var refItemDescriptor = wrappedObjectType.GetCollectionItemsType();

            while (refEnumer.MoveNext())
            {
                var refInner = Protocol.CreateObjectWrapper(refItemDescriptor, refEnumer.Current);
                // CreateObjectWrapper can return a cached wrapper that is also held elsewhere. The
                // reference taken here keeps it alive until Dispose releases it.
                refInner.AddReference();
                m_refWrappedItems.Add(refInner);
            }

            // Count starts at 0, so an empty array changes nothing and raises no events. Three
            // elements move Count from 0 to 3 and raise PropertyChanged and CountChanged.
            Count = m_refWrappedItems.Count();
        }

        #region Overrides of IFWAbstractExternalObjectWrapper

        /// <summary>
        /// Does nothing, because the items were already wrapped in the constructor.
        /// </summary>
        public override void InitializeWrapperFromTypeDescriptor()
        {
        }

        internal override void ChangeWrappedObject(object newObject)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region For [IIFWDataSourceContract]

        #region member Count

        public long Count
        {
            get { return m_refCount; }
            protected set
            {
                var refOldValue = m_refCount;
                // Order: store the value, run the derived hook, raise PropertyChanged, then raise
                // CountChanged. Handlers therefore see the new value.
                if (ValidateCountChange(refOldValue, value))
                {
                    m_refCount = value;
                    HandleCountChanged(refOldValue, m_refCount);
                    NotifyPropertyChanged("Count");
                    RaiseCountChanged();
                }
            }
        }

        protected virtual bool ValidateCountChange(long refOldValue, long refRequestedValue)
        {
            // Suppresses assignments that leave the value unchanged, so no notification fires for
            // them.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleCountChanged(long refOldValue, long refNewValue)
        {
        }

        #endregion

        public long StartIndex
        {
            // Indices handed to callers are 1-based; GetData subtracts this value before indexing
            // the list.
            get { return 1; }
        }

        public event IFWTreeEventHandler<IFWCountChangedEventArgs> CountChanged
        {
            add { AddTreeEventHandler(IFWCountChangedEventArgs.Event, value); }
            remove { RemoveTreeEventHandler(IFWCountChangedEventArgs.Event, value); }
        }

        protected void RaiseCountChanged()
        {
            RaiseEvent(new IFWCountChangedEventArgs(this, Count));
        }

        public event IFWTreeEventHandler<IFWDataAddedEventArgs> DataAdded
        {
            add { AddTreeEventHandler(IFWDataAddedEventArgs.Event, value); }
            remove { RemoveTreeEventHandler(IFWDataAddedEventArgs.Event, value); }
        }

        protected void RaiseDataAdded(long nStartIndex, long nItemsCount)
        {
            RaiseEvent(new IFWDataAddedEventArgs(this, nStartIndex, nItemsCount));
        }

        public event IFWTreeEventHandler<IFWDataRemovedEventArgs> DataRemoved
        {
            add { AddTreeEventHandler(IFWDataRemovedEventArgs.Event, value); }
            remove { RemoveTreeEventHandler(IFWDataRemovedEventArgs.Event, value); }
        }

        protected void RaiseDataRemoved(long nStartIndex, long nItemsCount)
        {
            RaiseEvent(new IFWDataRemovedEventArgs(this, nStartIndex, nItemsCount));
        }

        public event IFWTreeEventHandler<IFWDataResetEventArgs> DataReset
        {
            add { AddTreeEventHandler(IFWDataResetEventArgs.Event, value); }
            remove { RemoveTreeEventHandler(IFWDataResetEventArgs.Event, value); }
        }

        protected void RaiseDataReset()
        {
            RaiseEvent(new IFWDataResetEventArgs(this));
        }

        /// <summary>
        /// Returns items in range; for example with Count 5, start 4 and count 10 gives items 4 and
        /// 5. A start past the end or below StartIndex returns null.
        /// </summary>
        public List<IIFWContract> GetData(long nStartIndex, long nItemsCount)
        {
            // Converts to a 0-based list index. Start 1 with nItemsCount 0 gives an empty list
            // rather than null, while start 0 gives -1 and returns null.
            nStartIndex -= StartIndex;
            if (nStartIndex >= 0 && nStartIndex < Count)
            {
                var refWrapped = new List<IIFWContract>();
                for (var nIndex = nStartIndex; nIndex < Math.Min(nStartIndex + nItemsCount, Count); ++nIndex)
                {
                    // The index is narrowed to int for the list indexer; it is already bounded by
                    // Count.
                    var refWrapper = m_refWrappedItems[(int) nIndex];
                    refWrapped.Add(refWrapper);
                }
                return refWrapped;
            }
            return null;
        }

        public object GetItemAt(long nIndex)
        {
            var refData = GetData(nIndex, 1);
            // Uses the same 1-based index. An out-of-range index gives null instead of throwing.
            return refData != null ? refData.FirstOrDefault() : null;
        }

        public void GetData(long nQueryId, long nStartIndex, long nItemsCount,
            DataRetrievedDelegate dlgCallback)
        {
            // Only the upper bound is checked here. A start below StartIndex passes, and the
            // callback then receives eSuccess with a null list from GetData.
            if (nStartIndex - StartIndex < Count)
            {
                var refWrapped = GetData(nStartIndex, nItemsCount);
                // The callback runs synchronously, before this method returns, with the caller's
                // query id and start index.
                dlgCallback(nQueryId, GetDataResults.eSuccess, nStartIndex, refWrapped);
            }
            else
            {
                dlgCallback(nQueryId, GetDataResults.eOutOfRange, nStartIndex, null);
            }
        }

        /// <summary>
        /// Does nothing, because every request completes synchronously inside GetData.
        /// </summary>
        public void CancelRequest(long nQueryId)
        {
        }

        /// <summary>
        /// Only reads each task's status and never waits on it. Tasks that ran to completion with a
        /// non-null wrapper are referenced and appended in array order; faulted, cancelled or
        /// unfinished tasks are skipped. Count is then recomputed, which raises notifications if it
        /// changed.
        /// </summary>
        private void FinalizeWrappingTasks(Task<IFWAbstractExternalObjectWrapper>[] tasks)
        {
            for (var i = 0; i < tasks.Length; ++i)
            {
                if (tasks[i].Status == TaskStatus.RanToCompletion)
                {
                    var wrapper = tasks[i].Result;
                    if (wrapper != null)
                    {
                        wrapper.AddReference();
                        m_refWrappedItems.Add(wrapper);
                    }
                }
            }
            Count = m_refWrappedItems.Count;
        }

        #endregion

        public override void Dispose()
        {
            // After the first call the list is null, so a second Dispose skips releasing
            // references and goes straight to the base.
            if (m_refWrappedItems != null)
            {
                foreach (var refChildObject in m_refWrappedItems)
                {
                    refChildObject.RemoveReference();
                }
                m_refWrappedItems.Clear();
                m_refWrappedItems = null;
            }
            base.Dispose();
        }
    }
}
