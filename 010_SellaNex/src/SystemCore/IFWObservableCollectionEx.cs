/*
 * Extends an observable collection with per-item add and remove events that carry the item and its
 * position. Add, Remove and Replace notifications are turned into these events after the base
 * handling runs. Clearing is reported separately by replaying the cleared items from last to
 * first. Dispose detaches every subscriber of both events before the base disposal.
 */
using System;
using System.Collections.Specialized;
using System.Linq;

namespace SellaNex.SystemCore
{
    public class IFWObservableCollectionEx<T> : IFWObservableCollection<T>
    {
        #region ItemAddedWithExtendedInfos Event
        public event EventHandler<IFWItemAddedWithExtendedInfosEventArgs> ItemAddedWithExtendedInfos;
        protected void RaiseItemAddedWithExtendedInfos(T refItem, int nItemPosition)
        {
            if (ItemAddedWithExtendedInfos != null)
                ItemAddedWithExtendedInfos(this, new IFWItemAddedWithExtendedInfosEventArgs(refItem, nItemPosition));
        }
        #endregion

        #region ItemRemovedWithExtendedInfos Event
        public event EventHandler<IFWItemRemovedWithExtendedInfosEventArgs> ItemRemovedWithExtendedInfos;
        protected void RaiseItemRemovedWithExtendedInfos(T refItem, int nItemPosition)
        {
            if (ItemRemovedWithExtendedInfos != null)
                ItemRemovedWithExtendedInfos(this, new IFWItemRemovedWithExtendedInfosEventArgs(refItem, nItemPosition));
        }
        #endregion

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);

            // A Replace fills both lists, so subscribers get a removal for the old item first and
            // then an addition for the new one.
            if (e.Action == NotifyCollectionChangedAction.Add ||
                e.Action == NotifyCollectionChangedAction.Remove || 
                e.Action == NotifyCollectionChangedAction.Replace)
            {
                //remove
                if (e.OldItems != null)
                {
                    foreach (T item in e.OldItems)
                    {
                         // Every old item is reported at OldStartingIndex rather than at its own
                         // offset within a multi-item removal.
                         RaiseItemRemovedWithExtendedInfos(item, e.OldStartingIndex);
                    }
                }
                //add
                if (e.NewItems != null)
                {
                    foreach (T item in e.NewItems)
                    {
                        // The position is looked up after the change, and IndexOf returns the
                        // first equal element, so a duplicate reports the earlier index.
                        RaiseItemAddedWithExtendedInfos(item, this.IndexOf(item));
                    }
                }
                
            }
        }


        protected override void ClearItems()
        {
            int currentIndex = this.Items.Count() - 1;
            // The snapshot is taken before base.ClearItems empties the collection, so the cleared
            // items can still be reported.
            var list = this.Items.ToList();

            //inverse order
            list.Reverse();

            base.ClearItems();

            foreach (var element in list)
            {
                // Indices count down from the last slot, so for [a,b,c] the events are c at 2, b
                // at 1 and a at 0.
                RaiseItemRemovedWithExtendedInfos(element, currentIndex);
                currentIndex--;
            }
        }

        public override void Dispose()
        {
            ItemAddedWithExtendedInfos = null;
            ItemRemovedWithExtendedInfos = null;

            base.Dispose();
        }
    }
}
