/*
 * Presents a JSON array from a REST response as a 1-based data source whose items are all wrapped
 * up front. The constructor wraps each element through the protocol, takes one reference per
 * wrapper and keeps the wrappers in list order. It then sets Count, whose setter sends a
 * notification and raises CountChanged. GetData and the callback overload only read that list, and
 * Dispose releases the references it holds.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using SellaNex.SystemCore.Reflection;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Assets.Contracts;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts.EventArgs;
using SellaNex.Helpers;

namespace SellaNex.Assets.ExternalAssets.Protocols.RestV1
{
    [IFWDomainComponentDefinition(
        Name = "IFWExternalAssetRestCollectionWrapper",
        DefaultContractType = typeof(IIFWContract))]
    public class IFWExternalAssetRestCollectionWrapper : IFWAbstractExternalObjectWrapper,
        IIFWDataSourceContract
    {
        /// <summary>
        /// Backing field for Count, written only through the Count setter.
        /// </summary>
        protected long m_refCount;
        /// <summary>
        /// Item wrappers in array order, with the list index as the 0-based position. Each holds
        /// one reference owned by this wrapper.
        /// </summary>
        protected List<IFWAbstractExternalObjectWrapper> m_refWrappedItems = new List<IFWAbstractExternalObjectWrapper>();

        public IFWExternalAssetRestCollectionWrapper(
            IFWTypeDescriptor wrappedObjectType,
            DynamicJSON.DynamicJsonArray wrappedJsonArray,
            IFWAbstractExternalAssetProtocol protocol,
            IIFWServicesLocator servicesLocator)
            : base(wrappedObjectType, wrappedJsonArray, protocol, servicesLocator)
        {
            var itr = wrappedJsonArray.GetEnumerator();
            // Positions the enumerator before the first element, so MoveNext starts from item one.
            itr.Reset();

            IFWTypeDescriptor itemType = wrappedObjectType.GetCollectionItemsType();

            while (itr.MoveNext())
            {
                IFWAbstractExternalObjectWrapper wrapper = Protocol.CreateObjectWrapper(itemType, itr.Current);
                wrapper.AddReference();
                m_refWrappedItems.Add(wrapper);
            }

            // Count only changes from 0 for a non-empty array, so an empty array raises no
            // CountChanged here.
            Count = m_refWrappedItems.Count();
        }

        public override void InitializeWrapperFromTypeDescriptor()
        {

        }

        internal override void ChangeWrappedObject(object newObject)
        {
            // The items are fixed at construction, so re-pointing the wrapper isn't supported.
            throw new NotSupportedException();
        }

        public long Count
        {
            get
            {
                return m_refCount;
            }

            protected set
            {
                var refOldValue = m_refCount;

                // The hook decides whether the change happens at all. By default, equal values are
                // ignored and no notification or event is raised.
                if (ValidateCountChange(refOldValue, value))
                {
                    m_refCount = value;
                    HandleCountChanged(refOldValue, m_refCount);
                    NotifyPropertyChanged("Count");
                    // CountChanged is raised from the setter itself, after the property
                    // notification.
                    RaiseCountChanged();
                }
            }
        }

        /// <summary>
        /// Override this to allow or refuse count changes. Returning true for equal values would
        /// raise the notifications again.
        /// </summary>
        protected virtual bool ValidateCountChange(long refOldValue, long refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleCountChanged(long refOldValue, long refNewValue)
        {

        }

        /// <summary>
        /// Callers address items from 1, and GetData subtracts this.
        /// </summary>
        public long StartIndex { get { return 1; } }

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

        public List<IIFWContract> GetData(long nStartIndex, long nItemsCount)
        {
            nStartIndex -= StartIndex;

            if (nStartIndex >= 0 && nStartIndex < Count)
            {
                List<IIFWContract> refData = new List<IIFWContract>();

                // The end is clamped to Count. For example, with 4 items, GetData(3, 5) reads list
                // indexes 2 and 3 and returns two wrappers.
                for (long i = nStartIndex; i < Math.Min(nStartIndex + nItemsCount, Count); ++i)
                {
                    IFWAbstractExternalObjectWrapper refItem = m_refWrappedItems[(int)i];

                    // The cached wrapper is returned without taking an extra reference for the
                    // caller.
                    refData.Add(refItem);
                }

                return refData;
            }

            return null;
        }

        public object GetItemAt(long nIndex)
        {
            return GetData(nIndex, 1)?.FirstOrDefault();
        }

        public void GetData(long nQueryId, long nStartIndex, long nItemsCount, DataRetrievedDelegate dlgCallback)
        {
            // The callback runs synchronously, before this method returns.
            if (nStartIndex - StartIndex < Count)
            {
                List<IIFWContract> data = GetData(nStartIndex, nItemsCount);

                dlgCallback(nQueryId, GetDataResults.eSuccess, nStartIndex, data);
            }
            else
            {
                dlgCallback(nQueryId, GetDataResults.eOutOfRange, nStartIndex, null);
            }
        }

        /// <summary>
        /// Nothing is asynchronous, so there is no request to cancel.
        /// </summary>
        public void CancelRequest(long nQueryId)
        {

        }

        /// <summary>
        /// Appends the results of wrapping tasks in task order. It skips tasks that faulted or were
        /// cancelled, and any null results, then updates Count, which raises CountChanged if the
        /// total changed.
        /// </summary>
        private void FinalizeWrappingTasks(Task<IFWAbstractExternalObjectWrapper>[] tasks)
        {

            for (int i = 0; i < tasks.Length; i++)
            {
                // Only completed tasks are read, so Result here neither blocks nor rethrows a task
                // fault.
                if (tasks[i].Status == TaskStatus.RanToCompletion)
                {
                    IFWAbstractExternalObjectWrapper wrapper = tasks[i].Result;
                    if (wrapper != null)
                    {
                        wrapper.AddReference();
                        m_refWrappedItems.Add(wrapper);
                    }
                }
            }

            Count = m_refWrappedItems.Count;
        }

        #region IIFWDisposable Members

        public override void Dispose()
        {
            // The null check makes a second call skip the release loop, so references are not
            // released twice.
            if (m_refWrappedItems != null)
            {
                foreach (var item in m_refWrappedItems)
                {
                    item.RemoveReference();
                }

                m_refWrappedItems.Clear();
                m_refWrappedItems = null;
            }

            base.Dispose();
        }

        #endregion
    }
}
