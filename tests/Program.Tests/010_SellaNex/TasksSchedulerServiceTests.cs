/*
 * Checks that the tasks scheduler keeps running the tasks of a frame when one throws. A stub
 * invocation service captures the rendering callback the scheduler registers, and the test calls
 * it once to stand for a frame.
 */
using System;
using SellaNex.Animations;
using SellaNex.Animations.Tasks;
using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces;
using Xunit;

namespace Program.Tests
{
    public class TasksSchedulerServiceTests
    {
        /// <summary>
        /// The stub runs main-thread work at once, and its unregister does nothing.
        /// </summary>
        private class TestInvokationService : IIFWInvokationService
        {
            public Predicate<object> RenderingAction;
            public void RegisterRenderingTimeAction(Predicate<object> actAction) { RenderingAction = actAction; }
            public void UnregisterRenderingTimeAction(Predicate<object> actAction) { }
            public void InvokeOnMainThread(Action actAction) { actAction(); }
            public void InvokeOnMainThread(Action actAction, IFWInvokationPriorities ePriority) { actAction(); }
            public void Dispose() { }
        }

        [Fact]
        public void FailingTask_DoesNotStopTheOtherTasksOfTheFrame()
        {
            var locator = new IFWServicesLocator();
            var invokation = new TestInvokationService();
            locator.Add<IIFWInvokationService>(invokation);
            var scheduler = new IFWTasksSchedulerService(locator);
            bool bSecondRan = false;

            scheduler.AddTask(new IFWDelegateTask(0, () => { throw new InvalidOperationException(); }));
            scheduler.AddTask(new IFWDelegateTask(0, () => bSecondRan = true));
            // The scheduler registers this callback when it is created; calling it once runs one
            // frame of the queued tasks.
            invokation.RenderingAction(null);

            Assert.True(bSecondRan);
            // The throwing task is also taken out of the task map, along with the finished one.
            Assert.Empty(scheduler.m_mapIDToTasks);
        }
    }
}
