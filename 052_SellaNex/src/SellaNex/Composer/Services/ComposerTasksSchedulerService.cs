/*
 * Extends the framework task scheduler with a list of preview watchers that follow how far a batch
 * of tasks has progressed. On each rendering pass, every watcher receives the milliseconds elapsed
 * since its start time. Once no tasks remain registered, each watcher gets its completion callback
 * and the auto-deleting watchers are dropped. That check runs both after rendering and after a
 * task is unregistered.
 */
namespace SellaNex.Composer.Services
{
    using SellaNex.Animations;
    using SellaNex.SystemCore;
    using SellaNex.Composer.Common.Perspective;
    using SellaNex.ServicesLocator.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class ComposerTasksSchedulerService : IFWTasksSchedulerService
    {
        public bool HasPendingTasks
        {
            get
            {
                // True while the inherited task map holds at least one entry.
                return m_mapIDToTasks.Count() != 0;
            }
        }

        protected List<RuntimeActionPreviewWatcher> m_lstTaskWatchers = new List<RuntimeActionPreviewWatcher>();

        public ComposerTasksSchedulerService(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        protected override bool OnRendering(object objParam)
        {
            bool bRes = base.OnRendering(objParam);
            long lNewSchedulerTime = GetSchedulerTime();

            // Watchers are iterated over a copy, so a progress callback can register or unregister
            // watchers without breaking the enumeration.
            List<RuntimeActionPreviewWatcher> watchers = m_lstTaskWatchers.ToList();
            foreach (RuntimeActionPreviewWatcher refCurWatcher in watchers)
            {
                // The difference is read as TimeSpan ticks of 100 ns, so a gap of 20,000,000 gives
                // 2000 ms to the progress callback.
                TimeSpan timeDiff = new TimeSpan(lNewSchedulerTime - refCurWatcher.StartTime);

                if (refCurWatcher.ProgressNotificationDelegate != null)
                    refCurWatcher.ProgressNotificationDelegate(timeDiff.TotalMilliseconds);
            }

            RemoveAutoDeleteTasksWatchers();

            return bRes;
        }

        protected override void RegisterTask(IFWScheduledTask refTask)
        {
            base.RegisterTask(refTask);
        }

        protected override void UnregisterTask(IFWScheduledTask refTask)
        {
            base.UnregisterTask(refTask);

            RemoveAutoDeleteTasksWatchers();
        }

        protected void RemoveAutoDeleteTasksWatchers()
        {
            // This acts only when the task map is empty. While it stays empty, a watcher without
            // AutoDelete gets its completed callback again on every later rendering pass.
            if (m_mapIDToTasks.Count() == 0)
            {
                List<RuntimeActionPreviewWatcher> watchers = m_lstTaskWatchers.ToList();
                foreach (RuntimeActionPreviewWatcher refCurWatcher in watchers)
                {
                    if (refCurWatcher.CompletedNotificationDelegate != null)
                        refCurWatcher.CompletedNotificationDelegate();

                    if (refCurWatcher.AutoDelete)
                        this.UnregisterTasksWatcher(refCurWatcher);
                }
            }
        }

        public void RegisterTasksWatcher(RuntimeActionPreviewWatcher refTasksWatcher)
        {
            this.m_lstTaskWatchers.Add(refTasksWatcher);

            // When a batch reference time is set, a watcher that joins a running batch measures
            // from the batch's start rather than from its own registration.
            if (m_timTasksBatchReferenceTime.HasValue)
                refTasksWatcher.StartTime = m_timTasksBatchReferenceTime.Value;
            else
                refTasksWatcher.StartTime = GetSchedulerTime();
        }

        public void UnregisterTasksWatcher(RuntimeActionPreviewWatcher refTasksWatcher)
        {
            this.m_lstTaskWatchers.Remove(refTasksWatcher);
        }
    }
}
