using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using SellaNex.Base.Deferring;
using SellaNex.Events;
using SellaNex.SystemCore;

namespace SellaNex.Collections
{
    /// <summary>
    /// This class defers addition of items from a source collection
    /// to the current one in a Dispatcher, resulting in the current
    /// collection not mimicking the source collection.
    /// This purpose of such behavior is to reduce redraw stress
    /// by deferring items that are recently added to a large collection.
    /// </summary>
    public class IFWDeferredCollection<T> : IFWObservableCollection<T>
        where T : class
    {
        // Members

        #region Members

        protected bool m_refIsSynchronized = false;
        /// <summary>
        /// All updates to this collection are applied through deferred actions on this dispatcher's
        /// pool.
        /// </summary>
        protected System.Windows.Threading.Dispatcher m_refDispatcher;
        protected IFWObservableCollection<T> m_refSourceCollection;
        protected object m_refSourceCollectionLock;

        public System.Windows.Threading.Dispatcher Dispatcher
        {
            get { return m_refDispatcher; }
        }
        public IFWObservableCollection<T> SourceCollection
        {
            get { return m_refSourceCollection; }
        }
        /// <summary>
        /// Without a lock from the caller, a private one is created. It then only serializes with
        /// code that uses this property.
        /// </summary>
        public object SourceCollectionLock
        {
            get
            {
                if (m_refSourceCollectionLock == null)
                {
                    m_refSourceCollectionLock = new object();
                }

                return m_refSourceCollectionLock;
            }
        }
        public bool IsSynchronized
        {
            get { return m_refIsSynchronized; }
            protected set
            {
                if (m_refIsSynchronized != value)
                {
                    m_refIsSynchronized = value;
                    if (m_refIsSynchronized)
                    {
                        RaiseSynchronized();
                    }
                    else
                    {
                        RaiseDesynchronized();
                    }
                }
            }
        }

        /// <summary>
        /// Event is raised when the collection has no items to defer. Both collections now are
        /// holding the same items
        /// </summary>
        public event EventHandler Synchronized;
        protected void RaiseSynchronized()
        {
            if (Synchronized != null)
            {
                Synchronized(this, new EventArgs());
            }
        }

        /// <summary>
        /// Event is raised when the collection has new items to defer. Both collections now are
        /// not holding the same items
        /// </summary>
        public event EventHandler Desynchronized;
        protected void RaiseDesynchronized()
        {
            if (Desynchronized != null)
            {
                Desynchronized(this, new EventArgs());
            }
        }
        public DispatcherPriority Priority { get; protected set; }
        #endregion
        /// <summary>
        /// All deferred collections on one dispatcher share this pool unless a token is given, so
        /// Pause and Restart affect them together.
        /// </summary>
        protected string m_strPoolToken = "COLLECTIONS";
        // Methods
        #region Constructor
        public IFWDeferredCollection(
            System.Windows.Threading.Dispatcher refDispatcher,
            IFWObservableCollection<T> refSourceCollection,
            object sourceCollectionLock = null,
            DispatcherPriority priority = DispatcherPriority.Input,
            string strPoolToken = null,
            bool bDeferInitialItems = false)
        {
            m_refDispatcher = refDispatcher;
            m_refSourceCollection = refSourceCollection;
            m_refSourceCollectionLock = sourceCollectionLock;
            Priority = priority;

            if (strPoolToken != null)
            {
                m_strPoolToken = strPoolToken;
            }

            // Subscribing and taking the snapshot under one lock means that any item added after
            // the snapshot arrives through ItemAdded, once.
            lock (SourceCollectionLock)
            {
                m_refSourceCollection.ItemAdded +=
                    new EventHandler<IFWGenericEventArgs<object>>(OnSourceCollectionItemAdded);
                m_refSourceCollection.ItemRemoved +=
                    new EventHandler<IFWGenericEventArgs<object>>(OnSourceCollectionItemRemoved);


                // With this flag, each item is its own action at its source index, so other pool
                // work can run between items. Without it, one action inserts the whole snapshot at
                // index 0.
                if (bDeferInitialItems)
                {
                    // Enqueue actions to add items from source collection to current collection
                    // Defer all the items of the source collection
                    int i = 0;
                    foreach (T item in m_refSourceCollection)
                    {
                        IFWDeferredActionAddCollectionItem refDeferredItemAdd = new IFWDeferredActionAddCollectionItem(this, i++, item);
                        refDeferredItemAdd.Priority = Priority;
                        IFWDeferredActionsPool.GetPoolForDispatcher(m_refDispatcher, m_strPoolToken).Add(refDeferredItemAdd);
                    }
                }
                else
                {
                    // Defer all the items of the source collection
                    List<T> items = m_refSourceCollection.ToList();
                    IFWDeferredActionAddCollectionItem refDeferredItemAdd = new IFWDeferredActionAddCollectionItem(this, items);
                    refDeferredItemAdd.Priority = Priority;
                    IFWDeferredActionsPool.GetPoolForDispatcher(m_refDispatcher, m_strPoolToken).Add(refDeferredItemAdd);
                }
            }

            // An add action is pending here even for an empty source, so IsSynchronized stays
            // false until it has run. No Desynchronized event is raised because the value does not
            // change.
            UpdateIsSynchronized();
        }
        #endregion
        #region Methods

        protected void OnSourceCollectionItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            // The index is read when the event is handled. A duplicate item yields its first
            // index, and a missing or non-T item yields -1, which Execute clamps to 0.
            int i = m_refSourceCollection.IndexOf(e.Param as T);

            IFWDeferredActionAddCollectionItem refDeferredItemAdd =
                new IFWDeferredActionAddCollectionItem(this, i, e.Param as T);
            refDeferredItemAdd.Priority = Priority;
            IFWDeferredActionsPool.GetPoolForDispatcher(m_refDispatcher, m_strPoolToken).Add(refDeferredItemAdd);

            // Keep track of synchronizations
            UpdateIsSynchronized();
        }

        protected void OnSourceCollectionItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            // First execute the pending deferred actions of this collection
            IFWDeferredActionsPool.GetPoolForDispatcher(m_refDispatcher, m_strPoolToken).FlushListItems(this);
            // Then remove it
            Remove(e.Param as T);

            // Keep track of synchronizations
            UpdateIsSynchronized();
        }

        /// <summary>
        /// The deferred inserts also pass through here, so the last one to run raises Synchronized.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            UpdateIsSynchronized();
        }

        private void UpdateIsSynchronized()
        {
            // A null source, as after Dispose, counts as matching. Equal counts alone are not
            // enough while inserts are still pending.
            IsSynchronized =
                (m_refSourceCollection == null || m_refSourceCollection.Count == this.Count) &&
                !IFWDeferredActionsPool.GetPoolForDispatcher(m_refDispatcher, m_strPoolToken).HasItemsPending(this);
        }

        public override void Dispose()
        {
            // Pending inserts are dropped before unsubscribing, so none of them runs against a
            // disposed collection.
            IFWDeferredActionsPool.GetPoolForDispatcher(m_refDispatcher, m_strPoolToken).RemoveListItems(this);

            // Removing works with new delegate instances because delegates compare equal by target
            // and method.
            m_refSourceCollection.ItemAdded -=
                new EventHandler<IFWGenericEventArgs<object>>(OnSourceCollectionItemAdded);
            m_refSourceCollection.ItemRemoved -=
                new EventHandler<IFWGenericEventArgs<object>>(OnSourceCollectionItemRemoved);
            m_refSourceCollection = null;

            base.Dispose();
        }
        #endregion
    }
}
