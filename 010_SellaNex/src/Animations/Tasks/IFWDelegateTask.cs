/*
 * Runs an Action once: with Duration 0 the scheduler sets EndTime equal to StartTime, so the first
 * tick after the delay makes the final call that invokes it.
 */
using System;
namespace SellaNex.Animations.Tasks
{
    public class IFWDelegateTask : IFWScheduledTask
    {
        public Action Action { get; protected set; }

        public IFWDelegateTask(long delay, Action action)
        {
            this.Action = action;
            this.Duration = 0;
            // The delay is given in milliseconds and converted to ticks, so 250 ms becomes
            // 2,500,000.
            this.Delay = TimeSpan.FromMilliseconds(delay).Ticks;
        }

        protected override void InternalExecute(IIFWTasksSchedulerService refScheduler, long nTheoricalnvokationTime, long nRealInvokationTime, bool bFinalCall)
        {
            if (bFinalCall && Action != null)
                Action();
        }

        public override void Dispose()
        {
            this.Action = null;
            base.Dispose();
        }
    }
}
