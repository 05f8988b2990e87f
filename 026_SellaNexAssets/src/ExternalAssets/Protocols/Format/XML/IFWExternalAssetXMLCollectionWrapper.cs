/*
 * Presents a list of XML nodes as a read-only, 1-based data source of item wrappers. Both
 * constructors build one wrapper per item through Protocol.CreateObjectWrapper using the
 * collection's item type, take a reference on each, and store it in m_refWrappedItems. They then
 * set Count, which raises the change notifications. The synchronous and callback forms of GetData
 * page through that list, and Dispose releases every item reference.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Contracts.EventArgs;
using SellaNex.Dynamic;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.ExternalAssets.Protocols.Format.XML
{
    [IFWDomainComponentDefinition(Name = "IFWExternalAssetXMLCollectionWrapper", DefaultContractType = typeof(IIFWContract))]
    public class IFWExternalAssetXMLCollectionWrapper : IFWAbstractExternalObjectWrapper, IIFWDataSourceContract
    {
        /// <summary>
        /// This is the backing store for Count. Because it starts at 0, setting a non-empty Count
        /// in a constructor passes ValidateCountChange and fires the notifications, while an empty
        /// collection stays at 0 and raises no event.
        /// </summary>
        protected long m_refCount = 0;

        /// <summary>
        /// Holds the item wrappers this collection owns. Each one had AddReference called when it
        /// was added, which Dispose balances with RemoveReference.
        /// </summary>
        protected List<IFWAbstractExternalObjectWrapper> m_refWrappedItems = new List<IFWAbstractExternalObjectWrapper>();

        #region Constructor

        /// <summary>
        /// Wraps every child of a single container node, comment nodes included, because ChildNodes
        /// is not filtered by node type.
        /// </summary>
        public IFWExternalAssetXMLCollectionWrapper(IFWTypeDescriptor wrappedObjectType, XmlNode wrappedXmlNode, IFWAbstractExternalAssetProtocol protocol, IIFWServicesLocator servicesLocator): base(wrappedObjectType, wrappedXmlNode, protocol, servicesLocator)
        {
            // Create wrapped list
            var wrappedItemsObjectType = wrappedObjectType.GetCollectionItemsType();
            foreach (var wrappedItemObject in wrappedXmlNode.ChildNodes)
            {
                var childNodeObjectWrapper = Protocol.CreateObjectWrapper(wrappedItemsObjectType, wrappedItemObject);
                childNodeObjectWrapper.AddReference();
                m_refWrappedItems.Add(childNodeObjectWrapper);
            }

            Count = m_refWrappedItems.Count();
        }

        /// <summary>
        /// Wraps a list of sibling nodes gathered by name, for example several &lt;Item&gt;
        /// children of one parent. For a primitive item type, each wrapper is built from the node's
        /// InnerXml string rather than from the node, so &lt;Item&gt;42&lt;/Item&gt; is passed as
        /// "42".
        /// </summary>
        public IFWExternalAssetXMLCollectionWrapper(IFWTypeDescriptor wrappedObjectType, List<XmlNode> wrappedXmlNodes, IFWAbstractExternalAssetProtocol protocol, IIFWServicesLocator servicesLocator) : base(wrappedObjectType, wrappedXmlNodes, protocol, servicesLocator)
        {
            // Type of the collection items
            var wrappedItemsObjectType = wrappedObjectType.GetCollectionItemsType();

            // If type Primitive then we must take item InnerXml, if not then we take item Node
            if (wrappedItemsObjectType.CheckIsPrimitive())
            {
                // Create wrapped list
                foreach (var wrappedItemObject in wrappedXmlNodes)
                {

                    var childNodeObjectWrapper = Protocol.CreateObjectWrapper(wrappedItemsObjectType, wrappedItemObject.InnerXml);
                    childNodeObjectWrapper.AddReference();
                    m_refWrappedItems.Add(childNodeObjectWrapper);
                }
            }
            else
            {
                // Create wrapped list
                foreach (var wrappedItemObject in wrappedXmlNodes)
                {

                    var childNodeObjectWrapper = Protocol.CreateObjectWrapper(wrappedItemsObjectType, wrappedItemObject);
                    childNodeObjectWrapper.AddReference();
                    m_refWrappedItems.Add(childNodeObjectWrapper);
                }
            }

            Count = m_refWrappedItems.Count();
        }

        #endregion Constructor

        #region IFWAbstractExternalObjectWrapper

        /// <summary>
        /// Does nothing because the items are wrapped eagerly in the constructors.
        /// </summary>
        public override void InitializeWrapperFromTypeDescriptor()
        {

        }

        #endregion IFWAbstractExternalObjectWrapper

        #region IIFWDataSourceContract

        #region Properties

        public long Count
        {
            get { return m_refCount; }
            protected set
            {
                var nOldValue = m_refCount;
                // Count changes, and events fire, only when the virtual check allows it. The
                // default check rejects an equal value, so assigning the same count is silent.
                if (ValidateCountChange(nOldValue, value))
                {
                    m_refCount = value;

                    // The order is fixed: the subclass hook runs first, then the property-changed
                    // notification, then the tree CountChanged event carrying the new Count.
                    HandleCountChanged(nOldValue, m_refCount);

                    NotifyPropertyChanged("Count");
                    RaiseCountChanged();
                }
            }
        }

        protected virtual bool ValidateCountChange(long refOldValue, long refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleCountChanged(long refOldValue, long refNewValue)
        {
        }

        /// <summary>
        /// Indexes taken by the paging methods are 1-based, so the first item is at index 1.
        /// </summary>
        public long StartIndex
        {
            get { return 1; }
        }

        #endregion Properties

        #region Events

        /// <summary>
        /// Handlers are stored in the tree event registry, keyed by the args type's static Event
        /// field, rather than in a delegate field.
        /// </summary>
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
            remove { RemoveTreeEventHandler(IFWDataAddedEventArgs.Event, value);}
        }

        protected void RaiseDataAdded(long nStartIndex, long nItemsCount)
        {
            RaiseEvent(new IFWDataAddedEventArgs(this, nStartIndex, nItemsCount));
        }

        public event IFWTreeEventHandler<IFWDataRemovedEventArgs> DataRemoved
        {
            add { AddTreeEventHandler(IFWDataRemovedEventArgs.Event, value); }
            remove { RemoveTreeEventHandler(IFWDataRemovedEventArgs.Event, value);}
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

        #endregion Events

        #region Methods

        /// <summary>
        /// Returns null when the start is past the end. The end is clamped to Count, so GetData(3,
        /// 10) on 4 items returns items 3 and 4. A start below StartIndex returns null too.
        /// </summary>
        public List<IIFWContract> GetData(long nStartIndex, long nItemsCount)
        {
            // Converts to a 0-based list index, so a start of 3 becomes 2.
            nStartIndex -= StartIndex;

            if(nStartIndex >= 0 && nStartIndex  < Count)
            {
                var lstResults = new List<IIFWContract>();
                // The loop's upper bound is min(start + count, Count). A count of 0 or less leaves
                // the loop empty, so an in-range start returns an empty list rather than null.
                for (long nCurrentIndex = nStartIndex; nCurrentIndex < System.Math.Min(nStartIndex + nItemsCount, Count); nCurrentIndex++)
                {
                    var refItem = m_refWrappedItems[(int)nCurrentIndex];
                    lstResults.Add(refItem);
                }
                return lstResults;
            }

            return null;
        }

        /// <summary>
        /// The index is 1-based as in GetData. An out-of-range index yields null through the
        /// null-conditional operator.
        /// </summary>
        public object GetItemAt(long nIndex)
        {
            return GetData(nIndex, 1)?.FirstOrDefault();
        }

        /// <summary>
        /// Calls the callback on the calling thread before returning. The range test checks only
        /// the upper end, so a start below StartIndex reports eSuccess with the null list that
        /// GetData returns.
        /// </summary>
        public void GetData(long nQueryId, long nStartIndex, long nItemsCount, DataRetrievedDelegate dlgCallback)
        {
            if (nStartIndex - StartIndex < Count)
            {
                var lstData = GetData(nStartIndex, nItemsCount);
                dlgCallback(nQueryId, GetDataResults.eSuccess, nStartIndex, lstData);
            }
            else
            {
                dlgCallback(nQueryId, GetDataResults.eOutOfRange, nStartIndex, null);
            }
        }

        /// <summary>
        /// There is nothing to cancel, because GetData invokes its callback before it returns.
        /// </summary>
        public void CancelRequest(long nQueryId)
        {
        }

        #endregion Methods

        #region Private methods

        private void FinalizeWrappingTasks(Task<IFWAbstractExternalObjectWrapper>[] tasks)
        {
            for (int i = 0; i < tasks.Length; i++)
            {
                if (tasks[i].Status == TaskStatus.RanToCompletion)
                {
                    var wrappedObject = tasks[i].Result;
                    if (wrappedObject != null)
                    {
                        wrappedObject.AddReference();
                        m_refWrappedItems.Add(wrappedObject);
                    }
                }
            }

            Count = m_refWrappedItems.Count;
        }

        #endregion Private methods
        /// <summary>
        /// Releases the reference taken on each item when it was added, then sets the list to null
        /// so a second Dispose skips the loop. The base cleanup runs last.
        /// </summary>
        public override void Dispose()
        {
            if (m_refWrappedItems != null)
            {
                foreach (var refChild in m_refWrappedItems)
                {
                    refChild.RemoveReference();
                }
                m_refWrappedItems.Clear();
                m_refWrappedItems = null;
            }
            
            base.Dispose();
        }

        #endregion IIFWDataSourceContract
    }
}
