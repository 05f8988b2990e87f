/*
 * Records the order in which the extended observable collection raises its events for insert,
 * remove, move and clear. Each step logs the standard collection-changed event first, then the
 * plain item event, then the event carrying the position.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using SellaNex.SystemCore;
using Xunit;

namespace Program.Tests
{
    public class ObservableCollectionTests
    {
        [Fact]
        public void Changes_RaiseItemEventsWithExtendedInfos()
        {
            var collection = new IFWObservableCollectionEx<string> { "a", "b" };
            var log = new List<string>();
            collection.ItemAdded += (s, e) => log.Add("added " + e.Param);
            collection.ItemRemoved += (s, e) => log.Add("removed " + e.Param);
            collection.ItemAddedWithExtendedInfos += (s, e) => log.Add("added " + e.Item + "@" + e.Position);
            collection.ItemRemovedWithExtendedInfos += (s, e) => log.Add("removed " + e.Item + "@" + e.Position);
            collection.CollectionItemsChanged += (s, e) => log.Add(e.Action + (e.Action == NotifyCollectionChangedAction.Remove ? " " + e.OldItems[0] + "@" + e.OldStartingIndex : ""));

            // Inserting at 1 into [a, b] gives [a, c, b], so the extended event reports position
            // 1.
            collection.Insert(1, "c");
            Assert.Equal(new[] { "Add", "added c", "added c@1" }, log);

            log.Clear();
            collection.Remove("a");
            Assert.Equal(new[] { "Remove a@0", "removed a", "removed a@0" }, log);

            log.Clear();
            // The collection is [c, b] here, and moving index 0 to 1 gives [b, c]. A move raises
            // only the collection event and no item events.
            collection.Move(0, 1);
            Assert.Equal(new[] { "Move" }, log);
            Assert.Equal(new[] { "b", "c" }, collection);

            // A clear reports every item as a Remove, last to first, and no Reset; an empty clear reports nothing.
            log.Clear();
            collection.Clear();
            // The plain ItemRemoved events come first to last (b, then c), while the other two
            // event kinds come last to first.
            Assert.Equal(new[] { "Remove c@1", "Remove b@0", "removed b", "removed c", "removed c@1", "removed b@0" }, log);
            log.Clear();
            collection.Clear();
            Assert.Empty(log);
        }
    }
}
