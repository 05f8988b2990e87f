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
            collection.CollectionItemsChanged += (s, e) => log.Add(e.Action.ToString());

            collection.Insert(1, "c");
            Assert.Equal(new[] { "Add", "added c", "added c@1" }, log);

            log.Clear();
            collection.Remove("a");
            Assert.Equal(new[] { "Remove", "removed a", "removed a@0" }, log);

            log.Clear();
            collection.Move(0, 1);
            Assert.Equal(new[] { "Move" }, log);
            Assert.Equal(new[] { "b", "c" }, collection);

            // A reset reports every item, last to first in the extended infos.
            log.Clear();
            collection.Clear();
            Assert.Equal(new[] { "Reset", "removed b", "removed c", "removed c@1", "removed b@0" }, log);
        }
    }
}
