/*
 * Checks the in-place sorting of the observable collections. These are sorting by a key in either
 * direction or by a key comparer, sorting by a comparer, and the Sort extension that takes a
 * comparison. The tests expect equal keys to keep their order, so they check that the sorts are
 * stable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SellaNex.Composer.Utilities;
using SellaNex.SystemCore;
using Xunit;

namespace Program.Tests
{
    public class SortableObservableCollectionTests
    {
        [Fact]
        public void SortByKey_ReordersInPlace_KeepingEqualKeysInOrder()
        {
            var items = new IFWSortableObservableCollection<string>(new List<string> { "bb", "a", "cc", "d" });

            // Descending by length, "bb" and "cc" (length 2) come first in their original order,
            // then "a" and "d" (length 1), also in order.
            items.Sort(s => s.Length, ListSortDirection.Descending);
            Assert.Equal(new[] { "bb", "cc", "a", "d" }, items);

            items.Sort(s => s, StringComparer.Ordinal);
            Assert.Equal(new[] { "a", "bb", "cc", "d" }, items);
        }

        [Fact]
        public void SortByComparer_IsAStableAscendingInsertionSort()
        {
            var items = new IFWSortableObservableCollection<string>(new[] { "ccc", "b", "aa", "d" });

            // Ascending by length, "b" and "d" (length 1) tie and keep the order they had, ahead
            // of "aa" (2) and "ccc" (3).
            items.Sort(Comparer<string>.Create((x, y) => x.Length.CompareTo(y.Length)));

            Assert.Equal(new[] { "b", "d", "aa", "ccc" }, items);
        }

        [Fact]
        public void SortExtension_MovesItemsByTheComparison()
        {
            var items = new IFWObservableCollection<int>(new List<int> { 3, 1, 2 });

            // The comparison is reversed, so the items end up in descending order.
            items.Sort((x, y) => y.CompareTo(x));

            Assert.Equal(new[] { 3, 2, 1 }, items);
        }
    }
}
