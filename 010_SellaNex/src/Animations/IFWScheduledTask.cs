/*
 * Base for tasks run by the scheduler: the scheduler stamps StartTime and EndTime, and Execute
 * forwards each call to the subclass's InternalExecute unless the task is cancelled, which Dispose
 * also does.
 */
namespace SellaNex.Animations
{
    public abstract class IFWScheduledTask
    {
        public long ID { get; set; }

        public long Delay { get; set; }

        /// <summary>
        /// Null means the task has no end and runs until cancelled; 0 yields a single final call.
        /// </summary>
        public long? Duration { get; set; }

        public long StartTime { get; internal set; }
        public long? EndTime { get; internal set; }
        public bool Cancelled { get; internal set; }

        public void Execute(IIFWTasksSchedulerService refScheduler, long nTheoricalnvokationTime, long nRealInvokationTime, bool bFinalCall)
        {
            if (!Cancelled)
            {
                this.InternalExecute(refScheduler, nTheoricalnvokationTime, nRealInvokationTime, bFinalCall);
            }
        }

        internal void Cancel()
        {
            this.Cancelled = true;
        }

        public virtual void Dispose()
        {
            this.Cancel();
        }


        protected abstract void InternalExecute(IIFWTasksSchedulerService refScheduler, long nTheoricalnvokationTime, long nRealInvokationTime, bool bFinalCall);
    }
}
