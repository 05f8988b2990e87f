/*
 * Captures a target list, a start index and a private copy of one or more items, then inserts them
 * into the list when Execute runs. Execute places the items in their stored order starting at that
 * index, clamped to the list's size at that moment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Threading;
using SellaNex.Collections;

namespace SellaNex.Base.Deferring
{
    public class IFWDeferredActionAddCollectionItem : IFWAbstractDeferredAction
    {
        #region Members

        protected IList Collection { get; set; }
        protected int ItemIndex { get; set; }
        protected System.Collections.ObjectModel.Collection<object> Items { get; set; }
        #endregion
        // Methods
        #region Constructor
        public IFWDeferredActionAddCollectionItem(IList refCollection, int nItemIndex, object refItem)
            : base(refCollection)
        {
            Collection = refCollection;
            ItemIndex = nItemIndex;

            Items = new System.Collections.ObjectModel.Collection<object>();
            Items.Add(refItem);
        }

        public IFWDeferredActionAddCollectionItem(IList refCollection, ICollection refItems, object collectionLock = null)
            : base(refCollection)
        {
            Collection = refCollection;
            ItemIndex = 0;

            Items = new System.Collections.ObjectModel.Collection<object>();
            // Copying under collectionLock keeps the snapshot consistent while other threads
            // change refItems; with no lock given, the copy is taken unguarded. ItemIndex 0 puts
            // the whole batch at the front of the list.
            if (collectionLock != null)
            {
                lock (collectionLock)
                {
                    foreach (object item in refItems)
                    {
                        Items.Add(item);
                    }
                }
            }
            else
            {
                foreach (object item in refItems)
                {
                    Items.Add(item);
                }
            }
        } 
        #endregion
        #region Methods

        public override void Execute()
        {
            // Locking here is not required, since this operation is made in Dispatcher thread

            // Insert operations take place in client thread
            int nIndex = Math.Min(ItemIndex, Collection.Count);
            // Clamps the start into 0..Count: ItemIndex 5 with Count 3 gives 3, so items A, B land
            // at 3 and 4; ItemIndex -2 gives 0.
            nIndex = Math.Max(nIndex, 0);
            foreach (object item in Items)
            {
                // insert elements from first to last (preserving order)
                Collection.Insert(Math.Min(nIndex, Collection.Count), item);
                nIndex++;
            }
        }
        #endregion
    }
}
