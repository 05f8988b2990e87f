/*
 * Checks that composing a catalog holding one exported IComposable part calls Composed on it
 * exactly once. MEF creates the part instance, not the test, so a static counter records the call.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using SellaNex.Composer.Utilities;
using Xunit;

namespace Program.Tests
{
    public class CompositionStarterTests
    {
        [Export(typeof(IComposable))]
        public class ComposedPart : IComposable
        {
            public static int Calls;
            public void Composed() { Calls++; }
        }

        [Fact]
        public void Compose_TellsEveryComposableExport()
        {
            var starter = new CompositionStarter(new TypeCatalog(typeof(ComposedPart)));

            starter.Compose();
            starter.Dispose();

            Assert.Equal(1, ComposedPart.Calls);
        }
    }
}
