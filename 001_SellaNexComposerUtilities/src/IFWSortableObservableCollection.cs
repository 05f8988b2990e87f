/*
 * Adds sorting to IFWObservableCollection that reorders items within the same collection instance.
 * The key-based overloads build an ordered list and apply it through Move calls. The comparer
 * overload instead runs an insertion sort through the indexer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SellaNex.Composer.Utilities
{
    public class IFWSortableObservableCollection<T> : SystemCore.IFWObservableCollection<T>
    {
        public IFWSortableObservableCollection() : base()
        {
            
        }

        public IFWSortableObservableCollection(List<T> list) : base(list)
        {
            
        }
        
        public IFWSortableObservableCollection(IEnumerable<T> collection) : base(collection)
        {
            
        }

        /// <summary>
        /// Any direction value other than the two listed leaves the collection unchanged.
        /// </summary>
        public void Sort<TKey>(Func<T, TKey> keySelector, ListSortDirection direction)
        {
            switch (direction)
            {
                case ListSortDirection.Ascending:
                    ApplySort(Items.OrderBy(keySelector));
                    break;
                case ListSortDirection.Descending:
                    ApplySort(Items.OrderByDescending(keySelector));
                    break;
            }
        }

        public void Sort<TKey>(Func<T, TKey> keySelector, IComparer<TKey> comparer)
        {
            ApplySort(Items.OrderBy(keySelector, comparer));
        }  
        
        /// <summary>
        /// Stable insertion sort: [3,1,2] becomes [1,3,2] after i=1 shifts 3 right, then [1,2,3]
        /// after i=2. Comparisons grow quadratically with Count.
        /// </summary>
        public void Sort(IComparer<T> comparer)
        {
            int j;
            for (int i = 1; i < this.Count; i++)
            {
                T tmp = this[i];
                for (j = i; j > 0 && comparer.Compare(this[j - 1], tmp) > 0; j--)
                {
                    this[j] = this[j - 1];
                }
                this[j] = tmp;
            }
        }
        
        private void ApplySort(IEnumerable<T> sortedItems) 
        {
            // The ordering query reads Items lazily, so it is materialized before Move starts
            // changing Items.
            var sortedItemsList = sortedItems.ToList();

            foreach (var item in sortedItemsList)
            {
                // Items are placed in sorted order, so each Move leaves the positions already
                // filled untouched.
                Move(IndexOf(item), sortedItemsList.IndexOf(item));
            }
        }
    }
}
