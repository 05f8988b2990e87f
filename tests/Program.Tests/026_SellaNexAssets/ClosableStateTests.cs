/*
 * Checks how a container's resulting opening state combines its own state with the state it
 * inherits. A parent's Closing does not override the container's own Opened state, but an
 * inherited Not_Dispatched does.
 */
using SellaNex.Assets.Containers;
using SellaNex.Common;
using Xunit;

namespace Program.Tests
{
    public class ClosableStateTests
    {
        [Fact]
        public void ParentClosingIsNotTakenForNotDispatched()
        {
            var container = new IFWContainerVM { OpeningState = IFWClosableState.Opened };

            container.InheritedOpeningState = IFWClosableState.Closing;
            Assert.Equal(IFWClosableState.Opened, container.ResultingOpeningState);

            // The same container, still Opened on its own, now reports the inherited
            // Not_Dispatched, so the two inherited states are handled differently.
            container.InheritedOpeningState = IFWClosableState.Not_Dispatched;
            Assert.Equal(IFWClosableState.Not_Dispatched, container.ResultingOpeningState);
        }
    }
}
