using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using SellaNex.Events;
using SellaNex.SystemCore.Interfaces;

namespace SellaNex.SystemCore
{
    /// <summary>
    /// Observable collection that forwards every change through CollectionItemsChanged (a clear as
    /// one Remove per item) and also
    /// raises one ItemAdded or ItemRemoved event per item. All of them are raised from
    /// OnCollectionChanged (a clear's from ClearItems), in that order, after the standard notification, so a derived class that does not
    /// call the base OnCollectionChanged silences them. Clear raises ItemRemoved for every item
    /// that was in the collection.
    /// </summary>
    public class IFWObservableCollection<T> : ObservableCollection<T>, IIFWNotifyCollectionChanged, IDisposable
    {
        #region Properties

        /// <summary>
        /// Delegate called with the item before ItemAdded is raised.
        /// </summary>
        public Action<object> ItemAddedInitialAction { get; set; }

        /// <summary>
        /// Delegate called with the item before ItemRemoved is raised.
        /// </summary>
        public Action<object> ItemRemovedInitialAction { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// Raised for each item added to the collection.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<object>> ItemAdded;

        /// <summary>
        /// Raised for each item removed from the collection.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<object>> ItemRemoved;

        /// <summary>
        /// Raised for each change of the collection, with the same arguments as CollectionChanged.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionItemsChanged;

        #endregion

        #region Constructors

        public IFWObservableCollection()
        {
        }

        public IFWObservableCollection(List<T> list) : base(list)
        {
        }

        public IFWObservableCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        #endregion

        #region Raising

        protected void RaiseItemAdded(object refItem)
        {
            if (ItemAddedInitialAction != null)
                ItemAddedInitialAction(refItem);

            if (ItemAdded != null)
                ItemAdded(this, new IFWGenericEventArgs<object>(refItem));
        }

        protected void RaiseItemRemoved(object refItem)
        {
            if (ItemRemovedInitialAction != null)
                ItemRemovedInitialAction(refItem);

            if (ItemRemoved != null)
                ItemRemoved(this, new IFWGenericEventArgs<object>(refItem));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);

            // A clear is reported on CollectionItemsChanged by ClearItems, one Remove per item.
            if (CollectionItemsChanged != null && e.Action != NotifyCollectionChangedAction.Reset)
                CollectionItemsChanged(this, e);

            // Removals come before additions, so a Replace reads as a remove then an add. A Move
            // or a Reset adds or removes nothing here.
            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (object refItem in e.OldItems)
                    RaiseItemRemoved(refItem);
            }

            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (object refItem in e.NewItems)
                    RaiseItemAdded(refItem);
            }
        }

        /// <summary>
        /// The items are snapshotted before the clear. After the Reset notification, CollectionItemsChanged
        /// reports one Remove per item, from last to first as if removed one at a time, then ItemRemoved
        /// is raised for each of them in their order.
        /// </summary>
        protected override void ClearItems()
        {
            List<T> lstItems = this.Items.ToList();

            base.ClearItems();

            for (int i = lstItems.Count - 1; i >= 0 && CollectionItemsChanged != null; i--)
                CollectionItemsChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, lstItems[i], i));

            foreach (T refItem in lstItems)
                RaiseItemRemoved(refItem);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Clears the collection, then disposes the removed items that are disposable and not
        /// disposed yet.
        /// </summary>
        public virtual void ClearDisposingItems()
        {
            List<T> lstItems = this.Items.ToList();

            Clear();

            foreach (T refItem in lstItems)
            {
                if (refItem is SellaNex.Interfaces.IIFWDisposable && ((SellaNex.Interfaces.IIFWDisposable)refItem).HasBeenDisposed)
                    continue;

                if (refItem is IDisposable)
                    ((IDisposable)refItem).Dispose();
            }
        }

        /// <summary>
        /// Disposes the items with <see cref="ClearDisposingItems"/>, then the collection itself.
        /// </summary>
        public virtual void DisposeWithItems()
        {
            ClearDisposingItems();
            Dispose();
        }

        /// <summary>
        /// Drops every subscriber of the item events, so they are not kept alive by this
        /// collection. The items stay in the collection.
        /// </summary>
        public virtual void Dispose()
        {
            ItemAdded = null;
            ItemRemoved = null;
            CollectionItemsChanged = null;
            ItemAddedInitialAction = null;
            ItemRemovedInitialAction = null;
        }

        #endregion
    }
}
