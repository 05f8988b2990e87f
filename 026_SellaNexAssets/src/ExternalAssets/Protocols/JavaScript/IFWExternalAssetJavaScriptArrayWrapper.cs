/*
 * Presents an array that lives in a JavaScript context as a 1-based data source of wrapped items.
 * The array is known only by a string id held as the wrapped object, and every read goes through
 * Context.WrapperInterface; the context is picked up whenever a services locator is set. GetData
 * fetches a slice, wraps each element and caches the wrapper by 0-based index, taking one
 * reference per cached wrapper. UpdateItems must run before anything can be read, because Count
 * starts at 0 and GetData returns null until then; it refreshes the cached slots and raises the
 * count and data events. Dispose releases the cached references and the JavaScript-side wrapper.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Contracts.EventArgs;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.ExternalAssets.Protocols.JavaScript
{
    [IFWDomainComponentDefinition(
        Name = "IFWExternalAssetJavaScriptArrayWrapper",
        DefaultContractType = typeof(IIFWContract))]
    public class IFWExternalAssetJavaScriptArrayWrapper : IFWAbstractExternalObjectWrapper,
        IIFWDataSourceContract
    {
        /// <summary>
        /// Backing field for Context. It is assigned through the property, so the change hook and
        /// the notification both run.
        /// </summary>
        protected IFWJavaScriptContext m_refContext;

        /// <summary>
        /// Gets the context in which the JavaScript object is wrapped.
        /// The context acts as a Javascript script interpreter and is therefore responsible of the creation and modification
        /// of the Javascript object wrapped by this instance.
        /// </summary>
        public IFWJavaScriptContext Context
        {
            get
            {
                return m_refContext;
            }

            set
            {
                var refOldValue = m_refContext;

                // Assigning the value already held does nothing: the hook is not called and no
                // PropertyChanged is sent.
                if (refOldValue != value)
                {
                    m_refContext = value;
                    // The hook runs after the field is updated, so an override that reads Context
                    // sees the new value; the notification comes last.
                    HandleContextChanged(refOldValue, m_refContext);
                    NotifyPropertyChanged("Context");
                }
            }
        }

        /// <summary>
        /// Empty extension point for subclasses. The Context setter calls it with the previous and
        /// new contexts, and either may be null, since Dispose assigns null.
        /// </summary>
        protected virtual void HandleContextChanged(IFWJavaScriptContext refOldValue, IFWJavaScriptContext refNewValue)
        {

        }

        /// <summary>
        /// Gets the identifier of the wrapped JavaScript object.
        /// It corresponds to the evaluated <see cref="WrappedObject"/>.
        /// </summary>
        protected string WrappedArrayId
        {
            get
            {
                // A wrapped object that isn't a string yields null here, and that null is then
                // passed as the id to every WrapperInterface call.
                return WrappedObject as string;
            }
        }

        /// <summary>
        /// Cache of item wrappers keyed by 0-based array index, not by the 1-based positions
        /// callers use. Each entry holds one reference taken by this wrapper. That reference is
        /// released when the entry is replaced, when UpdateItems trims it, or in Dispose.
        /// </summary>
        protected ConcurrentDictionary<int, IFWAbstractExternalObjectWrapper> m_refWrappedItems = new ConcurrentDictionary<int,IFWAbstractExternalObjectWrapper>();

        public IFWExternalAssetJavaScriptArrayWrapper(
            IFWTypeDescriptor wrappedObjectType,
            object wrappedObject,
            IFWAbstractExternalAssetProtocol protocol,
            IIFWServicesLocator servicesLocator)
            : base(wrappedObjectType, wrappedObject, protocol, servicesLocator)
        {

        }

        /// <summary>
        /// Nothing is set up from the type descriptor; the item type is read from it on demand
        /// through GetCollectionItemsType.
        /// </summary>
        public override void InitializeWrapperFromTypeDescriptor()
        {

        }

        internal override void ChangeWrappedObject(object newObject)
        {
            // The wrapper stays bound to one array id for its lifetime, so re-pointing it isn't
            // supported.
            throw new NotSupportedException();
        }

        protected override void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            base.HandleServicesLocatorChanged(refOldValue, refNewValue);

            // A null locator leaves the current Context in place.
            if (refNewValue != null)
            {
                Context = IFWJavaScriptContext.GetContext(refNewValue);
            }
        }

        /// <summary>
        /// Only UpdateItems assigns this. The auto-property raises nothing on assignment, so
        /// UpdateItems raises the events itself.
        /// </summary>
        public long Count { get; protected set; }

        /// <summary>
        /// Positions seen by callers are 1-based; GetData subtracts this before it uses an index.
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
            // Converts to a 0-based index. For example, GetData(1, 3) reads array indexes 0 to 2
            // and caches them under keys 0, 1 and 2.
            nStartIndex -= StartIndex;

            // Only the start is checked against Count. The end passed on is the start plus the
            // requested count, and the loop then follows however many elements come back.
            if (nStartIndex >= 0 && nStartIndex < Count)
            {
                List<IIFWContract> refData = new List<IIFWContract>();
                object[] subsetArray = Context.WrapperInterface.GetJavascriptSubArray(WrappedArrayId, (int)nStartIndex, (int)(nStartIndex + nItemsCount));

                if (subsetArray != null)
                {
                    IFWTypeDescriptor itemType = WrappedObjectType.GetCollectionItemsType();

                    for (int i = 0; i < subsetArray.Length; i++)
                    {
                        object refItem = subsetArray[i];
                        // AddOrUpdate handles two cases. An empty slot gets a new wrapper with a
                        // reference taken on it. A cached wrapper holding a different element is
                        // replaced, dropping the old reference and taking a new one; one holding
                        // the same element gets an in-place Update(false).
                        IFWAbstractExternalObjectWrapper refWrapper = m_refWrappedItems.AddOrUpdate(
                            (int)(nStartIndex + i), j =>
                            {
                                var w = Protocol.CreateObjectWrapper(itemType, refItem);
                                w.AddReference();
                                return w;
                            },
                            (j, wrapper) =>
                           {
                               // Compared with object.Equals, so a cached wrapper whose
                               // wrapped object is null is compared without throwing.
                               if (!object.Equals(wrapper.WrappedObject, refItem))
                               {
                                   wrapper.RemoveReference();
                                   wrapper = Protocol.CreateObjectWrapper(itemType, refItem);
                                   wrapper.AddReference();
                               }
                               else if (wrapper is IFWExternalAssetJavaScriptWrapper)
                               {
                                   (wrapper as IFWExternalAssetJavaScriptWrapper).Update(false);
                               }

                               return wrapper;
                           });

                        // The list holds the cached wrapper itself; no extra reference is taken
                        // for the caller.
                        refData.Add(refWrapper);
                    }
                }

                return refData;
            }

            return null;
        }

        /// <summary>
        /// nIndex is 1-based, so GetItemAt(1) returns the wrapper cached at key 0.
        /// </summary>
        public object GetItemAt(long nIndex)
        {
            // GetData returns null out of range, so a bad index gives null.
            return GetData(nIndex, 1)?.FirstOrDefault();
        }

        public void GetData(long nQueryId, long nStartIndex, long nItemsCount, DataRetrievedDelegate dlgCallback)
        {
            // Uses the same 1-based shift as GetData. The callback is invoked synchronously,
            // before this method returns.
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
        /// Requests complete synchronously, so nothing is ever pending to cancel.
        /// </summary>
        public void CancelRequest(long nQueryId)
        {

        }

        public void UpdateItems(bool forceUpdate = false)
        {
            long nOldCount = Count;

            int newLength = Context.WrapperInterface.GetJavascriptArrayLength(WrappedArrayId);

            // The keys are snapshotted before any removal, so the min and max below still cover
            // indexes that get trimmed.
            var refKeys = m_refWrappedItems.Keys.ToList();
            bool bNeedsReset = false;

            if (refKeys.Count > 0)
            {
                IFWTypeDescriptor itemType = WrappedObjectType.GetCollectionItemsType();

                // Drops cached wrappers past the new end. For example, when the array shrinks from
                // 5 to 3 elements, keys 3 and 4 are removed.
                foreach (var i in refKeys.Where(i => i >= newLength))
                {
                    IFWAbstractExternalObjectWrapper refToDelete;

                    if (m_refWrappedItems.TryRemove(i, out refToDelete))
                        refToDelete.RemoveReference();
                }

                int nFirstKey = refKeys.Min();
                int nLastKey = refKeys.Max();

                // A single fetch spans the lowest to the highest cached key. Gaps between cached
                // indexes are read too, but only cached slots are compared.
                var array = Context.WrapperInterface.GetJavascriptSubArray(WrappedArrayId, nFirstKey, nLastKey + 1);

                for (int i = 0; array != null && i < array.Length; ++i)
                {
                    var nRealIndex = nFirstKey + i;
                    
                    IFWAbstractExternalObjectWrapper refExistingValue;
                    // Indexes removed above, and gaps, have no entry and are skipped.
                    if (m_refWrappedItems.TryGetValue(nRealIndex, out refExistingValue))
                    {
                        // An element equal to the cached wrapped object keeps its wrapper.
                        // JavaScript wrappers among these are refreshed with forceUpdate, whereas
                        // GetData always passes false.
                        if (!object.Equals(refExistingValue.WrappedObject, array[i]))
                        {
                            refExistingValue.RemoveReference();
                            refExistingValue = Protocol.CreateObjectWrapper(itemType, array[i]);
                            refExistingValue.AddReference();
                            m_refWrappedItems[nRealIndex] = refExistingValue;
                            // A replaced element means data handed out earlier may be stale at any
                            // position, so a full reset is raised instead of add or remove events.
                            bNeedsReset = true;
                        }
                        else if (refExistingValue is IFWExternalAssetJavaScriptWrapper)
                        {
                            (refExistingValue as IFWExternalAssetJavaScriptWrapper).Update(forceUpdate);
                        }
                    }

                }
            }
                


            
            Count = newLength;

            // A reset raises CountChanged even when the length is unchanged.
            if (bNeedsReset)
            {
                RaiseCountChanged();
                RaiseDataReset();
            }
            else if (nOldCount > Count)
            {
                RaiseCountChanged();
                // The start works out to the new Count. For example, shrinking from 5 to 3 reports
                // 2 items removed starting at 3.
                RaiseDataRemoved(nOldCount - (nOldCount - Count), nOldCount - Count);
            }
            else if (nOldCount < Count)
            {
                RaiseCountChanged();
                // For example, growing from 3 to 5 reports 2 items added starting at the old
                // count, 3.
                RaiseDataAdded(nOldCount, Count - nOldCount);
            }
        }

        public override void Dispose()
        {
            // The values are copied to a list first, so references are released over a fixed
            // snapshot.
            var lstWrappedItems = m_refWrappedItems.Values.ToList();

            foreach (var i in lstWrappedItems)
            {
                i.RemoveReference();
            }

            m_refWrappedItems.Clear();
            m_refWrappedItems = null;

            // The JavaScript-side wrapper is released before Context is cleared, because clearing
            // it removes the only route to the interpreter.
            if (Context.WrapperInterface != null)
            {
                Context.WrapperInterface.DisposeJavascriptWrapper(WrappedArrayId);
            }
            // Assigning null goes through the setter, so HandleContextChanged and a Context change
            // notification both fire during disposal.
            Context = null;

            base.Dispose();
        }
    }
}
