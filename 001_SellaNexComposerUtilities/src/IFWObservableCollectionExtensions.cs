/*
 * Reorders an IFWObservableCollection in place by a Comparison delegate. It sorts a copy, then
 * moves each item to its target index, so the collection instance stays the same and only Move
 * calls change it.
 */
using System;
using System.Linq;
using SellaNex.SystemCore;
using System.Collections.Generic;

namespace SellaNex.Composer.Utilities
{
    public static class IFWObservableCollectionExtensions
    {
        public static void Sort<T>(this IFWObservableCollection<T> collection, Comparison<T> comparison)
        {
            // OrderBy needs an IComparer, so the delegate is wrapped in the nested adapter.
            var comparer = new Comparer<T>(comparison);
            
            var sorted = collection.OrderBy(x => x, comparer).ToList();
            
            // After step i, positions 0..i already hold their final items, so later moves never
            // disturb them.
            for (var i = 0; i < sorted.Count(); i++)
                collection.Move(collection.IndexOf(sorted[i]), i);
        }

        private class Comparer<T> : IComparer<T>
        {
            private readonly Comparison<T> comparison;
       
            public Comparer(Comparison<T> comparison)
            {
                this.comparison = comparison;
            }
       
            public int Compare(T x, T y)
            {
                return comparison(x, y);
            }
        }
    }
}
