/*
 * Mirrors a source IFWObservableCollection<T> into this observable collection of U. Each accepted
 * source item passes an optional filter and becomes a target through an optional factory; with no
 * factory the source item itself is reused. Source ItemAdded and ItemRemoved events drive adds and
 * removals, and a dictionary from source item to target lets a removal find the target to drop and
 * then dispose or finalize it. The source is bound either directly or by a property name on an
 * owner object, and a PropertyChanged for that name rebinds it. Every internal edit opens
 * m_bModificationsAllowed around the change, because OnCollectionChanged throws for any change
 * made while it is closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;

using System.ComponentModel;
using SellaNex.Events;
using System.Windows;
using System.Xml.Linq;

namespace SellaNex.SystemCore
{


    /// <summary>
    /// T is the source item type and U the item type held here. With no factory both must be the
    /// same type, and the items are shared with the source.
    /// </summary>
    public class IFWSynchronizedCollection<T, U> : IFWObservableCollection<U>
    {
        protected INotifyPropertyChanged m_refSourceObject;
        /// <summary>
        /// Reference to object owning the source collection
        /// </summary>
        public INotifyPropertyChanged SourceObject
        {
            get { return m_refSourceObject; }
            protected set
            {
                // The handler moves from the old owner to the new one, so only the current owner
                // can trigger a rebind.
                if(m_refSourceObject != null)
                    SourceObject.PropertyChanged -= OnSourceObjectPropertyChanged;


                m_refSourceObject = value;

                if(m_refSourceObject != null)
                    SourceObject.PropertyChanged += OnSourceObjectPropertyChanged;
            }
        }
        /// <summary>
        /// Property name of the observable collection on source object
        /// </summary>
        public string SourceCollectionName { get; protected set; }


        protected IFWObservableCollection<T> m_refSourceCollection;


        public IFWObservableCollection<T> SourceCollection
        {
            get { return m_refSourceCollection; }
            protected set
            {
                // Rebinding first detaches from the old source and empties this collection. It
                // then attaches to the new source and refills from it.
                if(m_refSourceCollection != null)
                {
                    m_refSourceCollection.ItemAdded -= OnSourceItemAdded;
                    m_refSourceCollection.ItemRemoved -= OnSourceItemRemoved;

                    // With m_bDoNotSynchronize set, the old targets stay in place.
                    if(!m_bDoNotSynchronize)
                    {
                        // Shared items belong to the source, so they are only cleared here and not
                        // disposed.
                        if(m_bRecycleSourceItems)
                        {
                            m_bModificationsAllowed  = true;

                            Clear();

                            m_bModificationsAllowed = false;
                        }
                        else
                        {
                            m_bModificationsAllowed = true;

                            if(m_dlgItemRemovingFinalizer != null)
                            {
                                Clear();
                            }
                            else
                            {
                                ClearDisposingItems();
                            }

                            m_bModificationsAllowed = false;

                            // The map is emptied so that entries keyed by the old source's items
                            // cannot match items of the new source.
                            m_mapSourceToTargetItems.Clear();
                        }
                    }
                }

                // The field is set before the refill so AddItemWithOrder can look up each item's
                // index in the new source.
                m_refSourceCollection = value;

                if(m_refSourceCollection != null)
                {
                    m_refSourceCollection.ItemAdded += OnSourceItemAdded;
                    m_refSourceCollection.ItemRemoved += OnSourceItemRemoved;

                    // Existing items go through the same filter, factory and ordering as items
                    // added later.
                    foreach(T item in m_refSourceCollection)
                    {
                        AddItemForSourceItem(item);
                    }
                }
            }
        }

        /// <summary>
        /// Factory from source item to target. Null selects shared-item mode.
        /// </summary>
        protected ItemCreatorDelegate<T, U> m_dlgItemCreator;
        /// <summary>
        /// Filter deciding which source items get a target. Null accepts every item.
        /// </summary>
        protected ItemEvaluationDelegate<T> m_dlgItemEvaluation;

        /// <summary>
        /// Optional cleanup called for removed targets instead of disposing them. When it is set,
        /// RemoveItemForSourceItem and ReplaceItemForSourceItem skip Dispose.
        /// </summary>
        protected FinalizeRemoveItemDelegate<U> m_dlgItemRemovingFinalizer;

        /// <summary>
        /// Gate read by OnCollectionChanged. Every internal edit sets it true and then back to
        /// false.
        /// </summary>
        protected bool m_bModificationsAllowed;

        /// <summary>
        /// If true, we are sure that the item U is the same as source item T but we cannot change some feature to fit the manipulated object ...
        /// </summary>
        protected bool m_bRecycleSourceItems;

        /// <summary>
        /// If true, the target collection don't change if source changes. This mode is useful to have the assurance that items will never synchronize !
        /// </summary>
        protected bool m_bDoNotSynchronize;

        /// <summary>
        /// Turning ordering on rebuilds the current order from the source. Turning it off keeps the
        /// current order, and later additions are appended.
        /// </summary>
        protected bool m_bOrderedAsSource = true;
        public bool OrderedAsSource
        {
            get { return m_bOrderedAsSource; }
            set
            {
                if(m_bOrderedAsSource != value)
                {
                    m_bOrderedAsSource = value;

                    if(m_bDoNotSynchronize)
                        return;

                    if(m_bOrderedAsSource)
                    {
                        ReorderTargetCollection();
                    }
                }
            }
        }

        /// <summary>
        /// Used only when a factory exists. Keys are source items, so lookups rely on their Equals
        /// and GetHashCode.
        /// </summary>
        protected Dictionary<T, U> m_mapSourceToTargetItems = new Dictionary<T, U>();

        /// <summary>
        /// The shorter constructors fill the missing delegates with null and forward to one of the
        /// two full constructors.
        /// </summary>
        public IFWSynchronizedCollection(INotifyPropertyChanged _refSourceObject, string _strSourceCollectionName) :
            this(_refSourceObject, _strSourceCollectionName, default(ItemEvaluationDelegate<T>), default(ItemCreatorDelegate<T, U>), default(FinalizeRemoveItemDelegate<U>))
        {

        }


        public IFWSynchronizedCollection(IFWObservableCollection<T> _refSourceCollection) :
            this(_refSourceCollection, default(ItemEvaluationDelegate<T>), default(ItemCreatorDelegate<T, U>), default(FinalizeRemoveItemDelegate<U>))
        {

        }

        public IFWSynchronizedCollection(INotifyPropertyChanged _refSourceObject, string _strSourceCollectionName, ItemEvaluationDelegate<T> _dlgItemEvaluation) :
            this(_refSourceObject, _strSourceCollectionName, _dlgItemEvaluation, default(ItemCreatorDelegate<T, U>), default(FinalizeRemoveItemDelegate<U>))
        {

        }


        public IFWSynchronizedCollection(IFWObservableCollection<T> _refSourceCollection, ItemEvaluationDelegate<T> _dlgItemEvaluation) :
            this(_refSourceCollection, _dlgItemEvaluation, default(ItemCreatorDelegate<T, U>), default(FinalizeRemoveItemDelegate<U>))
        {

        }

        public IFWSynchronizedCollection(INotifyPropertyChanged _refSourceObject, string _strSourceCollectionName, ItemCreatorDelegate<T, U> _dlgItemCreator, FinalizeRemoveItemDelegate<U> _dlgItemRemovingFinalizer) :
            this(_refSourceObject, _strSourceCollectionName, default(ItemEvaluationDelegate<T>), _dlgItemCreator, _dlgItemRemovingFinalizer)
        {

        }


        public IFWSynchronizedCollection(IFWObservableCollection<T> _refSourceCollection, ItemCreatorDelegate<T, U> _dlgItemCreator, FinalizeRemoveItemDelegate<U> _dlgItemRemovingFinalizer) :
            this(_refSourceCollection, default(ItemEvaluationDelegate<T>), _dlgItemCreator, _dlgItemRemovingFinalizer)
        {

        }

        /// <summary>
        /// RetrieveSourceCollection runs in the chained call. The source is therefore bound and
        /// filled before SourceObject is set and its PropertyChanged subscribed.
        /// </summary>
        public IFWSynchronizedCollection(INotifyPropertyChanged _refSourceObject, string _strSourceCollectionName, ItemEvaluationDelegate<T> _dlgItemEvaluation, ItemCreatorDelegate<T, U> _dlgItemCreator, FinalizeRemoveItemDelegate<U> _dlgItemRemovingFinalizer) :
            this(RetrieveSourceCollection(_refSourceObject, _strSourceCollectionName), _dlgItemEvaluation, _dlgItemCreator, _dlgItemRemovingFinalizer)
        {
            SourceObject = _refSourceObject;
            SourceCollectionName = _strSourceCollectionName;
        }


        public IFWSynchronizedCollection(IFWObservableCollection<T> _refSourceCollection, ItemEvaluationDelegate<T> _dlgItemEvaluation, ItemCreatorDelegate<T, U> _dlgItemCreator, FinalizeRemoveItemDelegate<U> _dlgItemRemovingFinalizer)
        {
            // Requiring T and U to be the same type cannot be written as a generic constraint, so
            // it is checked at run time.
            if(_dlgItemCreator == null)
            {
                if(typeof(T) != typeof(U))
                    throw new Exception("When using IFWSynchronizedCollection without factory delegate, types must be identicals !");

                m_bRecycleSourceItems = true;
            }
            else
            {
                m_dlgItemCreator = _dlgItemCreator;
                m_bRecycleSourceItems = false;
            }

            m_dlgItemEvaluation = _dlgItemEvaluation;


            if(_dlgItemRemovingFinalizer != null)
            {
                m_dlgItemRemovingFinalizer = _dlgItemRemovingFinalizer;

                // OnItemRemoved is subscribed only when there is a finalizer to call.
                ItemRemoved += OnItemRemoved;
            }

            SourceCollection = _refSourceCollection;
        }
        /// <summary>
        /// Creates an unsynchronized collection with no source. Every sync method returns early,
        /// and OnCollectionChanged returns before the base call, so changes raise no
        /// CollectionChanged notifications.
        /// </summary>
        public IFWSynchronizedCollection()
        {
            m_bDoNotSynchronize = true;
        }


        protected void OnSourceObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(m_bDoNotSynchronize) 
                return;

            // Only a change of the named property rebinds. A null property value unbinds and
            // leaves this collection empty.
            if(e.PropertyName == SourceCollectionName)
            {
                SourceCollection = RetrieveSourceCollection(SourceObject, SourceCollectionName);
            }
        }

        protected virtual void OnSourceItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            // e.Param is cast to T, so an event carrying another type throws InvalidCastException.
            AddItemForSourceItem((T)e.Param);
        }

        protected virtual void OnSourceItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            RemoveItemForSourceItem((T)e.Param);
        }

        protected virtual void OnItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            // In shared-item mode the items belong to the source, so the finalizer is not run on
            // them.
            if(!m_bRecycleSourceItems)
            {
                if(m_dlgItemRemovingFinalizer != null)
                    m_dlgItemRemovingFinalizer((U)e.Param);
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if(m_bDoNotSynchronize) 
                return;

            // Any change made while the gate is closed throws here.
            if(m_bModificationsAllowed)
            {
                base.OnCollectionChanged(e);
            }
            else
            {
                throw new Exception("Direct modifications are not allowed on an IFWSynchronizedCollection !");
            }
        }

        protected virtual void AddItemForSourceItem(T refItem)
        {
            if(m_bDoNotSynchronize) 
                return;

            // Items rejected by the filter get no target and no map entry, so a later removal of
            // them is ignored.
            if(m_dlgItemEvaluation == null || m_dlgItemEvaluation(refItem))
            {
                if(!m_bRecycleSourceItems)
                {
                    U refitem = m_dlgItemCreator(refItem);

                    if(refitem != null)
                    {
                        // Indexer assignment means a source item added twice maps only to its
                        // newest target.
                        m_mapSourceToTargetItems[refItem] = refitem;
                        AddItemWithOrder(refItem, refitem);
                    }
                    else
                    {
                        throw new Exception("The IFWSynchronizedCollection factory delegate must not return null ! Use Evaluator callback to filter items !");
                    }
                }
                else
                {
                    AddItemWithOrder(refItem);
                }
            }
        }

        protected virtual void RemoveItemForSourceItem(T refItem)
        {
            if(m_bDoNotSynchronize) 
                return;

            if(!m_bRecycleSourceItems)
            {
                // Unmapped items, such as ones the filter rejected, are skipped.
                if(m_mapSourceToTargetItems.ContainsKey(refItem))
                {
                    U refitem = m_mapSourceToTargetItems[refItem];

                    m_bModificationsAllowed = true;
                    Remove(refitem);
                    m_bModificationsAllowed = false;


                    m_mapSourceToTargetItems.Remove(refItem);

                    // The target is disposed only when no finalizer is set; with a finalizer,
                    // cleanup is left to OnItemRemoved.
                    if(refitem is IDisposable && m_dlgItemRemovingFinalizer == null)
                        ((IDisposable)refitem).Dispose();
                }
            }
            else
            {
                m_bModificationsAllowed = true;
                // In shared mode the source item is the target, so it is removed through an
                // identity cast.
                Remove((U)(object)refItem);
                m_bModificationsAllowed = false;
            }
        }

        /// <summary>
        /// Refreshes one item's target in factory mode. A mapped item that still passes the filter
        /// gets a new target at the same position, a mapped item that now fails is removed, and an
        /// unmapped item goes through AddItemForSourceItem. Shared mode does nothing.
        /// </summary>
        protected virtual void ReplaceItemForSourceItem(T refItem)
        {
            if(m_bDoNotSynchronize) 
                return;

            if(!m_bRecycleSourceItems)
            {
                U refitem = default(U);

                if(m_mapSourceToTargetItems.ContainsKey(refItem))
                {
                    refitem = m_mapSourceToTargetItems[refItem];

                    if(m_dlgItemEvaluation == null || m_dlgItemEvaluation(refItem))
                    {
                        bool bFinalize = false;

                        // The finalizer is called here directly for the old target.
                        if(m_dlgItemRemovingFinalizer != null)
                        {
                            m_dlgItemRemovingFinalizer(refitem);

                            bFinalize = true;
                        }


                        U refNewItem = m_dlgItemCreator(refItem);

                        if(refNewItem != null)
                        {
                            m_mapSourceToTargetItems[refItem] = refNewItem;

                            // OnItemRemoved is detached during the swap so the finalizer already
                            // run above cannot run again for the old target.
                            if(bFinalize)
                                ItemRemoved -= OnItemRemoved;

                            ReplaceItem(refitem, refNewItem);

                            if(bFinalize)
                                ItemRemoved += OnItemRemoved;
                        }
                        else
                        {
                            throw new Exception("The IFWSynchronizedCollection factory delegate must not return null ! Use Evaluator callback to filter items !");
                        }

                        if(refitem is IDisposable && m_dlgItemRemovingFinalizer == null)
                            ((IDisposable)refitem).Dispose();
                    }
                    else
                    {
                        RemoveItemForSourceItem(refItem);
                    }
                }
                else
                {
                    AddItemForSourceItem(refItem);
                }
            }
        }


        /// <summary>
        /// Placement example: source [a, b, c, d] with b filtered out gives targets [A, C]. Adding
        /// d (index 3) walks back to c, finds C at index 1 and inserts at 2. If no earlier source
        /// item has a target, or the item is first in the source, it goes to index 0.
        /// </summary>
        protected virtual void AddItemWithOrder(T refSourceItem, U refTargetItem)
        {
            m_bModificationsAllowed = true;

            if(OrderedAsSource)
            {
                int iTargetIndex = 0;

                // IndexOf returns the first occurrence, so a duplicated source item is placed
                // relative to its first copy.
                int iIndex = SourceCollection.IndexOf(refSourceItem);

                while(iIndex != 0)
                {
                    iIndex--;

                    T refCurrent = SourceCollection[iIndex];

                    if(m_mapSourceToTargetItems.ContainsKey(refCurrent))
                    {
                        iTargetIndex = this.IndexOf(m_mapSourceToTargetItems[refCurrent]) + 1;
                        break;
                    }
                }


                Insert(iTargetIndex, refTargetItem);
            }
            else
            {
                Add(refTargetItem);
            }

            m_bModificationsAllowed = false;
        }


        /// <summary>
        /// Same placement for shared mode. Because there is no map, presence is checked with
        /// Contains on this collection.
        /// </summary>
        protected virtual void AddItemWithOrder(T refSourceItem)
        {
            m_bModificationsAllowed = true;

            U refTarget = (U)(object)refSourceItem;

            if(OrderedAsSource)
            {
                int iTargetIndex = 0;

                int iIndex = SourceCollection.IndexOf(refSourceItem);

                while(iIndex != 0)
                {
                    iIndex--;

                    T refCurrent = SourceCollection[iIndex];

                    U refCurrentTargetItem = (U)(object)refCurrent;
                    if(Contains(refCurrentTargetItem))
                    {
                        iTargetIndex = this.IndexOf(refCurrentTargetItem) + 1;
                        break;
                    }
                }


                Insert(iTargetIndex, refTarget);
            }
            else
            {
                Add(refTarget);
            }

            m_bModificationsAllowed = false;
        }

        /// <summary>
        /// Writes to the same index, so the new target keeps the old one's position.
        /// </summary>
        protected virtual void ReplaceItem(U refOldTargetItem, U refTargetItem)
        {
            m_bModificationsAllowed = true;

            int iIndex = this.IndexOf(refOldTargetItem);

            this[iIndex] = refTargetItem;

            m_bModificationsAllowed = false;
        }


        protected virtual void ReorderTargetCollection()
        {
            if(m_bDoNotSynchronize) 
                return;


            m_bModificationsAllowed = true;

            if(OrderedAsSource)
            {
                // The snapshot is taken before Clear. In shared mode it records which source items
                // were present, so filtered-out items stay out.
                List<U> refItemsList = new List<U>(this.ToList());

                // OnItemRemoved is detached while clearing, so targets that are about to be
                // re-added are not finalized.
                if(m_dlgItemRemovingFinalizer != null)
                    ItemRemoved -= OnItemRemoved;

                Clear();

                if(m_dlgItemRemovingFinalizer != null)
                    ItemRemoved += OnItemRemoved;

                foreach(T refItem in SourceCollection)
                {
                    if(!m_bRecycleSourceItems)
                    {
                        // In factory mode the map already holds exactly the placed targets.
                        if(m_mapSourceToTargetItems.ContainsKey(refItem))
                            Add(m_mapSourceToTargetItems[refItem]);
                    }
                    else
                    {
                        U refTargetItem = (U)(object)refItem;

                        if(refItemsList.Contains(refTargetItem))
                            Add(refTargetItem);
                    }
                }
            }

            m_bModificationsAllowed = false;
        }


        /// <summary>
        /// Brings the contents in line with the filter after its answers change. An item that now
        /// passes but is absent is added at its ordered place, and one that now fails but is
        /// present is removed; all others are left alone. Without a filter nothing happens.
        /// </summary>
        public virtual void Reevaluate()
        {
            if(m_dlgItemEvaluation != null)
            {
                foreach(T refItem in SourceCollection)
                {
                    bool bFound = m_bRecycleSourceItems ? Contains((U)(object)refItem) : m_mapSourceToTargetItems.ContainsKey(refItem);

                    if(m_dlgItemEvaluation(refItem) && !bFound)
                    {
                        AddItemForSourceItem(refItem);
                    }
                    else if(!m_dlgItemEvaluation(refItem))
                    {
                        if(bFound)
                        {
                            RemoveItemForSourceItem(refItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Has an effect only in factory mode; see ReplaceItemForSourceItem.
        /// </summary>
        public virtual void UpdateItemSynchronisation(T refItem)
        {
            ReplaceItemForSourceItem(refItem);
        }

        /// <summary>
        /// Rebuilds every item one at a time by removing and re-adding it. In factory mode each
        /// item gets a fresh target from the factory, while the old target is disposed or left to
        /// the finalizer.
        /// </summary>
        public virtual void UpdateItemsSynchronisation()
        {
            if(SourceCollection == null)
                return;

            foreach(T item in SourceCollection)
            {
                RemoveItemForSourceItem(item);
                AddItemForSourceItem(item);
            }
        }


        /// <summary>
        /// Detaching the source first empties the collection through the SourceCollection setter.
        /// The gate is then opened for ClearDisposingItems, and the handler is removed before the
        /// base dispose.
        /// </summary>
        public override void Dispose()
        {
            SourceCollection = null;
            SourceObject = null;

            m_bModificationsAllowed = true;

            ClearDisposingItems();

            ItemRemoved -= OnItemRemoved;

            base.Dispose();

            m_bModificationsAllowed = false;
        }


        protected static IFWObservableCollection<T> RetrieveSourceCollection(INotifyPropertyChanged _refSourceObject, string _strSourceCollectionName)
        {
            // The property is read by reflection on the owner's runtime type.
            object refCollectionObj = _refSourceObject.GetType().GetProperty(_strSourceCollectionName).GetValue(_refSourceObject, null);

            if(refCollectionObj != null)
            {
                if(refCollectionObj is IFWObservableCollection<T>)
                    return (IFWObservableCollection<T>)refCollectionObj;
                else
                    throw new Exception("An IFWMergedCollection < T, U > can only be bound to IFWObservableCollection < T > !");
            }

            // A null property value means no source, and the setter then leaves this collection
            // empty.
            return null;
        }
    }


    /// <summary>
    /// Without a factory this variant always runs in shared-item mode, so targets are the source
    /// items themselves.
    /// </summary>
    public class IFWSynchronizedCollection<T> : IFWSynchronizedCollection<T, T>
    {
        public IFWSynchronizedCollection(INotifyPropertyChanged refSourceObject, string strSourceCollectionName) : base(refSourceObject, strSourceCollectionName)
        {
        }

        public IFWSynchronizedCollection(INotifyPropertyChanged refSourceObject, string strSourceCollectionName, ItemEvaluationDelegate<T> _dlgItemEvaluation) : base(refSourceObject, strSourceCollectionName, _dlgItemEvaluation)
        {

        }
    }



    /// <summary>
    /// T must be a class so items can be tested and cast with is and as.
    /// </summary>
    public class IFWSynchronizedCollectionEx<T, U> : IFWSynchronizedCollection<T, U> where T : class
    {
        /// <summary>
        /// Targets whose removal was requested through IIFWDeferredRemovableObject but not yet
        /// carried out. They remain in this collection until then.
        /// </summary>
        protected List<U> m_lstDeferredRemovedItems = new List<U>();


        public IFWSynchronizedCollectionEx(INotifyPropertyChanged _refSourceObject, string _strSourceCollectionName, ItemCreatorDelegate<T, U> _dlgItemCreator, FinalizeRemoveItemDelegate<U> _dlgItemRemovingFinalizer) : base(_refSourceObject, _strSourceCollectionName, _dlgItemCreator, _dlgItemRemovingFinalizer)
        {

        }


        public IFWSynchronizedCollectionEx(IFWObservableCollection<T> _refSourceCollection, ItemCreatorDelegate<T, U> _dlgItemCreator, FinalizeRemoveItemDelegate<U> _dlgItemRemovingFinalizer) : base(_refSourceCollection, _dlgItemCreator, _dlgItemRemovingFinalizer)
        {

        }


        public IFWSynchronizedCollectionEx(INotifyPropertyChanged _refSourceObject, string _strSourceCollectionName, ItemEvaluationDelegate<T> _dlgItemEvaluation, ItemCreatorDelegate<T, U> _dlgItemCreator, FinalizeRemoveItemDelegate<U> _dlgItemRemovingFinalizer) : base(_refSourceObject, _strSourceCollectionName, _dlgItemEvaluation, _dlgItemCreator, _dlgItemRemovingFinalizer)
        {

        }


        public IFWSynchronizedCollectionEx(IFWObservableCollection<T> _refSourceCollection, ItemEvaluationDelegate<T> _dlgItemEvaluation, ItemCreatorDelegate<T, U> _dlgItemCreator, FinalizeRemoveItemDelegate<U> _dlgItemRemovingFinalizer) : base(_refSourceCollection, _dlgItemEvaluation, _dlgItemCreator, _dlgItemRemovingFinalizer)
        {

        }


        protected override void OnSourceItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            // A source item re-added while its old target still awaits deferred removal has that
            // removal done now, and the base handler then gives it a new target. A mapped item
            // that is not pending is a genuine duplicate and throws.
            if(e.Param is T && !m_bRecycleSourceItems)
            {
                if(m_mapSourceToTargetItems.ContainsKey(e.Param as T))
                {
                    if(m_lstDeferredRemovedItems.Contains(m_mapSourceToTargetItems[e.Param as T]))
                    {
                        RemoveItemForSourceItem(e.Param as T);
                    }
                    else
                    {
                        throw new Exception("An item cannot be added twice in an IFWSynchronizedCollectionEx !");
                    }
                }
            }

            base.OnSourceItemAdded(sender, e);
        }


        protected override void OnSourceItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            bool add = false;

            T item = (T)e.Param;
            if(!m_bRecycleSourceItems)
            {
                if(m_mapSourceToTargetItems.ContainsKey(item))
                {
                    var targetItem = m_mapSourceToTargetItems[item];

                    if(targetItem is IIFWDeferredRemovableObject)
                    {
                        // The callback re-checks the map because, by the time it runs, the item
                        // may have been removed, or re-added with a newer target that must not be
                        // removed.
                        Action todo = () =>
                        {
                            if(m_mapSourceToTargetItems.ContainsKey(item) && EqualityComparer<U>.Default.Equals(m_mapSourceToTargetItems[item], targetItem))
                                RemoveItemForSourceItem(item);
                        };

                        // The target is recorded as pending and handed the callback through
                        // RequestRemove; the target decides when to run it.
                        m_lstDeferredRemovedItems.Add(targetItem);

                        (targetItem as IIFWDeferredRemovableObject).RequestRemove(todo);

                        add = true;
                    }
                }
            }

            // Only items without a deferred target are removed right away.
            if(!add)
                base.OnSourceItemRemoved(sender, e);
        }

        protected override void RemoveItemForSourceItem(T refItem)
        {
            if(!m_bRecycleSourceItems)
            {
                if(m_mapSourceToTargetItems.ContainsKey(refItem))
                {
                    var targetItem = m_mapSourceToTargetItems[refItem];

                    // The pending entry is dropped before the base removal, so a removed target is
                    // not left in the pending list.
                    if(m_lstDeferredRemovedItems.Contains(targetItem))
                    {
                        m_lstDeferredRemovedItems.Remove(targetItem);
                    }
                }
            }


            base.RemoveItemForSourceItem(refItem);
        }
    }
}
