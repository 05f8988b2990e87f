/*
 * Checks that a synchronized collection without an item factory filters its source with a
 * predicate. Calling Reevaluate after the predicate's input changes adds or drops entries while
 * keeping the source order.
 */
using SellaNex.SystemCore;
using Xunit;

namespace Program.Tests
{
    public class SynchronizedCollectionTests
    {
        [Fact]
        public void Reevaluate_WithoutFactory_KeepsOneEntryPerPassingItem()
        {
            var source = new IFWObservableCollection<string> { "a", "b", "c" };
            bool bKeepB = false;
            // The predicate reads bKeepB when it runs, so changing the flag has an effect only
            // when Reevaluate runs it again.
            var collection = new IFWSynchronizedCollection<string, string>(source, item => item != "b" || bKeepB);
            Assert.Equal(new[] { "a", "c" }, collection);

            bKeepB = true;
            collection.Reevaluate();
            // b comes back between a and c, in its source position, not at the end.
            Assert.Equal(new[] { "a", "b", "c" }, collection);

            bKeepB = false;
            collection.Reevaluate();
            Assert.Equal(new[] { "a", "c" }, collection);
        }
    }
}
