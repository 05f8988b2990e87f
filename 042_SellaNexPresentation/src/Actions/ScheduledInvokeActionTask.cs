/*
 * Wraps an action and its arguments as a scheduled task that waits for the action's Delay and then
 * invokes the action once.
 */
using System;

using SellaNex.Animations;
using SellaNex.Presentation.Triggers.ActionArgumentsInterfaces;

namespace SellaNex.Presentation.Actions
{
    /// <summary>
    /// Class <see cref="ScheduledInvokeActionTask"/>.
    /// </summary>
    /// \ingroup RulesCommunGrp
    public class ScheduledInvokeActionTask : IFWScheduledTask
    {
        public AbstractActionVM Action
        {
            get;
            protected set;
        }

        public IActionArguments Arguments
        {
            get;
            protected set;
        }

        public bool HasBeenInvoked
        {
            get;
            protected set;
        }

        public ScheduledInvokeActionTask(AbstractActionVM refAction, IActionArguments refArguments)
        {
            Action = refAction;
            Arguments = refArguments;
            // The action's Delay is in seconds and is turned into ticks of 100 nanoseconds, so a
            // delay of 1.5 becomes 15,000,000 ticks. The inherited Duration is set to zero ticks.
            Delay = TimeSpan.FromSeconds(refAction.Delay).Ticks;
            Duration = 0;
        }

        protected override void InternalExecute(IIFWTasksSchedulerService refScheduler, long nTheoricalnvokationTime, long nRealInvokationTime, bool bFinalCall)
        {
            // The flag is set before invoking, so later calls from the scheduler, including a
            // final call, do not invoke the action again; an action disposed in the meantime is
            // skipped but still counts as handled.
            if (!HasBeenInvoked)
            {
                HasBeenInvoked = true;

                if (!Action.HasBeenDisposed)
                {
                    Action.Invoke(Arguments);
                }
            }
        }
    }
}
