/*
 * Keeps a selection of exported-data wrappers of type T, each holding one data object and the
 * exportable sources that produce it, and exposes that selection both as a selection API and as a
 * one-based, indexed data source for tree views. AddToSelection asks an exportable for data in the
 * format tied to T, skips data already present, then matches the new wrapper against every
 * exportable listener the service locator knows, so the wrapper records all its sources. Every
 * change to the Items collection flows through CollectionChanged into count, added, removed and
 * reset tree events. Wrappers gain a reference when added and release it when removed or disposed.
 */
namespace SellaNex.Assets.ExternalAssets.Export
{
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.Contracts;
    using SellaNex.Assets.Contracts.EventArgs;
    using SellaNex.Assets.DomainComponents;
    using SellaNex.Assets.ExternalAssets.Export;
    using SellaNex.Attributes;
    using SellaNex.MVVM.Contracts;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.MVVM.ViewModel.Attributes;
    using SellaNex.MVVM.ViewModel.TreeViewModel;
    using SellaNex.SystemCore.Reflection;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;

    [IFWDomainComponentDefinition(Name = "IFWExportSelectionList", DefaultContractType = typeof(IIFWContract))]
    public class IFWExportSelectionList<T> : IFWAbstractDynamicDCVM , IIFWExportSelectionList, IIFWDataSourceContract where T : IFWAbstractExportedData, new()
    {
        /// <summary>
        /// Backing list; the property setter hooks its CollectionChanged, so assigning this field
        /// directly leaves the tree events unwired.
        /// </summary>
        protected ObservableCollection<T> m_refItems;
        /// <summary>
        /// Built lazily once by GetTypeDescriptor and reused afterwards.
        /// </summary>
        protected IFWTypeDescriptor m_refTypeDescriptor;
        public bool IsSplittedListByTypeEnabled { get; set; }

        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(Description = "Indicates items in this selection", DisplayedName = "Items", Category = " ", IsBrowsable = false)]
        public ObservableCollection<T> Items
        {
            get
            {
                return m_refItems;
            }

            set
            {
                ObservableCollection<T> refOldValue = m_refItems;
                // Assigning the same instance is a no-op because ValidateItemsChange compares
                // references; otherwise handlers are rewired before PropertyChanged and
                // ItemsChanged fire, so listeners already see the new collection hooked up.
                if (ValidateItemsChange(refOldValue, value))
                {
                    m_refItems = value;
                    HandleItemsChanged(refOldValue, m_refItems);
                    NotifyPropertyChanged("Items");
                    RaiseItemsChanged(refOldValue, m_refItems);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ObservableCollection<T>> ItemsChanged;
        protected void RaiseItemsChanged(ObservableCollection<T> refOldValue, ObservableCollection<T> refNewValue)
        {
            if (ItemsChanged != null)
            {
                ItemsChanged(this, new IFWPropertyChangedEventArgs<ObservableCollection<T>>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateItemsChange(ObservableCollection<T> refOldValue, ObservableCollection<T> refRequestedValue)
        {
            // Reference comparison only; derived classes can override this to veto a replacement.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleItemsChanged(ObservableCollection<T> refOldValue, ObservableCollection<T> refNewValue)
        {
            // Detaching the old collection stops a discarded list from still raising this object's
            // events; a null new value, as in Dispose, only detaches.
            if (refOldValue != null)
            {
                refOldValue.CollectionChanged -= OnItemsCollectionChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.CollectionChanged += OnItemsCollectionChanged;
            }
        }

        protected virtual void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // The count event is raised first for every action, before the action-specific event.
            RaiseCountChanged();
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    RaiseDataAdded(args.NewStartingIndex, args.NewItems.Count);
                    break;
                case NotifyCollectionChangedAction.Remove:
                // Replace and Move are reported only as a removal of the old items at their old
                // zero-based collection position, with no matching add; moving one item from
                // position 2 to 0 raises DataRemoved(2, 1).
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    RaiseDataRemoved(args.OldStartingIndex, args.OldItems.Count);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    RaiseDataReset();
                    break;
                default:
                    break;
            }
        }

        public IFWExportSelectionList()
        {
            // Assigning through the property, not the field, is what subscribes the new
            // collection.
            Items = new ObservableCollection<T>();
        }

        #region IIFWExportSelectionList

        public List<object> GetExportedData()
        {
            // Snapshot the wrappers and return their Data in list order.
            List<T> refItems = Items.ToList<T>();
            List<object> refData = new List<object>();
            foreach (T item in refItems)
            {
                refData.Add(item.Data);
            }

            return refData;
        }

        public void AddToSelection(IIFWExportable refExportable)
        {
            // An exportable already recorded as the source of any wrapper is not added again.
            if (Items.Any<T>((T item) => item.IsSource(refExportable)))
            {
                return;
            }

            // The format comes from the wrapper type T; a null result means the exportable has
            // nothing in that format, so nothing is added.
            IFWExportFormat refFormat = IFWAbstractExportedData.GetExportFormat(typeof(T));
            object refValue = refExportable.GetData(refFormat);
            if (refValue != null)
            {
                AddToSelection(refValue, refExportable);
            }
        }

        public void AddToSelection(object data)
        {
            AddToSelection(data, null);
        }

        protected void AddToSelection(object data, IIFWExportable source)
        {
            // Data equal by Equals to an existing wrapper's Data is ignored, as is null data.
            if (Items.Any<T>(item => item.Data.Equals(data)))
                return;

            if (data == null)
                return;

            T refNode = new T { Data = data };
            // This reference is paired with RemoveReference(null) in RemoveFromSelection and
            // Dispose.
            refNode.AddReference(null);

            if (source != null)
                refNode.AddSource(source);

            // Without a service locator only the passed source is recorded; with one, every
            // listener returning equal data in the wrapper's format is also attached, so data
            // added through the object overload still learns its sources.
            if (ServicesLocator != null)
            {
                List<IIFWExportable> exportableListeners  = ServicesLocator.Resolve<IIFWExportInterfaceService>().GetExportableListeners();
                foreach (IIFWExportable refListener in exportableListeners)
                {
                    object refValue = refListener.GetData(refNode.Format);
                    if ((refValue != null) && (refNode.Data.Equals(refValue)))
                    {
                        refNode.AddSource(refListener);
                    }
                }
            }

            // Added last, so CollectionChanged and the tree events fire only after the wrapper is
            // fully set up.
            Items.Add(refNode);
            
        }

        public void RemoveFromSelection(IIFWExportable refExportable)
        {
            // Removal is by value: the wrapper whose Data equals this exportable's data is
            // removed, whatever sources it holds.
            IFWExportFormat refFormat = IFWAbstractExportedData.GetExportFormat(typeof(T));
            object refValue = refExportable.GetData(refFormat);
            RemoveFromSelection(refValue);
        }

        public void RemoveFromSelection(object data)
        {
            List<T> refCopy = Items.ToList<T>();
            // Only the first match is removed; it is taken out of Items before its reference is
            // released.
            T refItem = refCopy.FirstOrDefault<T>(item => item.Data.Equals(data));
            if (refItem != null)
            {
                Items.Remove(refItem);
                refItem.RemoveReference(null);
            }
        }

        public void ClearSelection()
        {
            if (Items == null)
            {
                return;
            }

            // Copy first because each RemoveFromSelection mutates Items; every removal raises its
            // own events rather than a single reset.
            List<T> refItems = Items.ToList<T>();
            foreach (T item in refItems)
            {
                RemoveFromSelection(item.Data);
            }
        }

        public void RegisterSource(IIFWExportable refSource)
        {
            if (Items != null)
            {
                IFWExportFormat refFormat = IFWAbstractExportedData.GetExportFormat(typeof(T));
                object refValue = refSource.GetData(refFormat);
                // Every wrapper whose data equals this source's data in T's format gains the
                // source; when none match, nothing changes.
                IEnumerable<T> refSelectedItems = Items.Where(item => item.Data.Equals(refValue));
                foreach (T refNode in refSelectedItems)
                {
                    refNode.AddSource(refSource);
                }
            }
        }

        public void UnregisterSource(IIFWExportable refSource)
        {
            if (Items != null)
            {
                List<T> refCopy = Items.ToList<T>();
                // RemoveSource is called on every wrapper, whether or not it matched, and wrappers
                // stay in the list even when no sources remain.
                foreach (T refNode in refCopy)
                {
                    refNode.RemoveSource(refSource);
                }
            }
        }


        #endregion // IIFWExportSelectionList

        #region IIFWDataSourceContract

        public long Count
        {
            get
            {
                return Items.Count;
            }
        }

        public long StartIndex
        {
            get
            {
                // Data-source indices are one-based: index 1 maps to Items[0].
                return 1;
            }
        }

        public event IFWTreeEventHandler<IFWCountChangedEventArgs> CountChanged
        {
            add
            {
                // The handler is stored through the tree-event mechanism, keyed by the args type's
                // Event.
                AddTreeEventHandler(IFWCountChangedEventArgs.Event, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWCountChangedEventArgs.Event, value);
            }
        }

        protected void RaiseCountChanged()
        {
            RaiseEvent(new IFWCountChangedEventArgs(this, Count));
        }

        public event IFWTreeEventHandler<IFWDataAddedEventArgs> DataAdded
        {
            add
            {
                AddTreeEventHandler(IFWDataAddedEventArgs.Event, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWDataAddedEventArgs.Event, value);
            }
        }

        protected void RaiseDataAdded(long nStartIndex, long nItemsCount)
        {
            RaiseEvent(new IFWDataAddedEventArgs(this, nStartIndex, nItemsCount));
        }

        public event IFWTreeEventHandler<IFWDataRemovedEventArgs> DataRemoved
        {
            add
            {
                AddTreeEventHandler(IFWDataRemovedEventArgs.Event, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWDataRemovedEventArgs.Event, value);
            }
        }

        protected void RaiseDataRemoved(long nStartIndex, long nItemsCount)
        {
            RaiseEvent(new IFWDataRemovedEventArgs(this, nStartIndex, nItemsCount));
        }

        public event IFWTreeEventHandler<IFWDataResetEventArgs> DataReset
        {
            add
            {
                AddTreeEventHandler(IFWDataResetEventArgs.Event, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWDataResetEventArgs.Event, value);
            }
        }

        protected void RaiseDataReset()
        {
            RaiseEvent(new IFWDataResetEventArgs(this));
        }

        public virtual IFWTypeDescriptor GetTypeDescriptor()
        {
            if (m_refTypeDescriptor == null)
            {
                // The descriptor wraps IFWExportedUri's descriptor whatever T is.
                m_refTypeDescriptor = new IFWDynamicCollectionTypeDescriptor(IFWExportedUri.GetTypeDescriptor());
            }

            return m_refTypeDescriptor;
        }

        public void GetData(long nQueryId, long nStartIndex, long nItemsCount, DataRetrievedDelegate dlgCallback)
        {
            // Only the upper bound is checked here; with 3 items, start 3 succeeds and start 4
            // reports eOutOfRange.
            if (nStartIndex < StartIndex + Items.Count)
            {
                List<IIFWContract> refData = GetData(nStartIndex, nItemsCount);
                dlgCallback(nQueryId, GetDataResults.eSuccess, nStartIndex, refData);
            }
            else
            {
                dlgCallback(nQueryId, GetDataResults.eOutOfRange, nStartIndex, null);
            }
        }

        public List<IIFWContract> GetData(long nStartIndex, long nItemsCount)
        {
            // Convert to a zero-based position; with 5 items, start 4 and count 3 give position 3,
            // and the loop stops at min(6, 5) = 5, returning two items.
            nStartIndex -= StartIndex;
            if (nStartIndex >= 0 && nStartIndex < Items.Count)
            {
                List<IIFWContract> refSubItems = new List<IIFWContract>();
                for (long iIndex = nStartIndex; iIndex < Math.Min(nStartIndex + nItemsCount, Items.Count); ++iIndex)
                {
                    refSubItems.Add(Items[(int)iIndex]);
                }

                return refSubItems;
            }

            // A start before StartIndex or past the end returns null rather than an empty list,
            // so callers must check for null.
            return null;
        }

        public object GetItemAt(long nIndex)
        {
            // Uses the same one-based index, so GetItemAt(1) returns the first wrapper and any
            // out-of-range index returns null.
            List<IIFWContract> refData = GetData(nIndex, 1);
            return refData != null ? refData.FirstOrDefault<IIFWContract>() : null;
        }

        /// <summary>
        /// GetData answers requests synchronously, so no request is ever left pending.
        /// </summary>
        public void CancelRequest(long nQueryId)
        {
            // No async request to cancel
        }

        #endregion // IIFWDataSourceContract

        public override void Dispose()
        {
            if (Items != null)
            {
                // Snapshot before Clear so the references can still be released; Clear raises a
                // reset, and setting null then unhooks the collection before the wrappers let go.
                List<T> refItems = Items.ToList<T>();
                Items.Clear();
                Items = null;
                
                foreach (T refNode in refItems)
                {
                    refNode.RemoveReference(null);
                }
                
            }

            // The base class is disposed only after the items are released.
            base.Dispose();
        }

    } //IFWExportSelectionList

} //SellaNex.Assets.ExternalAssets.Export
