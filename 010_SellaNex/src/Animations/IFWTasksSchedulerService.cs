/*
 * Runs time-based tasks from a rendering callback registered with the invocation service. AddTask
 * stamps each task with an ID and a StartTime and inserts it into the pending list in StartTime
 * order. Each OnRendering tick moves due tasks into the running list and gives them an EndTime,
 * then makes a final call for those whose EndTime has passed and a normal call for the rest. A
 * second map records which target/property pairs each animation task drives, so a new animation of
 * a pair cancels the old one. Batch and execution reference times let tasks added together, or
 * from inside a task, share a base time.
 */
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Animations
{
    public class IFWTasksSchedulerService : IIFWTasksSchedulerService, IIFWService, IDisposable
    {
        protected bool m_bHasBeenDisposed = false;

        public IIFWServicesLocator ServicesLocator { get; set; }

        protected System.Threading.Timer m_refTimer = null;
        /// <summary>
        /// Base StartTime for tasks added between StartBatchTasksRegistrations and
        /// StopBatchTasksRegistrations; it takes precedence over the execution time.
        /// </summary>
        public long? m_timTasksBatchReferenceTime = null;
        /// <summary>
        /// Set only while OnRendering runs tasks: the EndTime of the task getting its final call,
        /// or the tick time for ordinary calls. Tasks added from inside a task start from it.
        /// </summary>
        public long? m_timTasksExecutionReferenceTime = null;

        public long m_nNextTaskID = 0;
        /// <summary>
        /// Kept sorted by StartTime by RegisterTask; OnRendering relies on that to stop at the
        /// first task not yet due.
        /// </summary>
        public List<IFWScheduledTask> m_refPendingTasks = new List<IFWScheduledTask>();
        public List<IFWScheduledTask> m_refRunningTasks = new List<IFWScheduledTask>();
        public Dictionary<long, IFWScheduledTask> m_mapIDToTasks = new Dictionary<long, IFWScheduledTask>();
        /// <summary>
        /// For each animation task, the target/property pairs it has registered through
        /// RegisterAnimationProperty.
        /// </summary>
        public Dictionary<IFWScheduledTask,List<Tuple<object,string>>> m_mapRegisteredAnimationTargets = new Dictionary<IFWScheduledTask,List<Tuple<object,string>>>();

        /// <summary>
        /// Whether OnRendering is currently registered with the invocation service; keeps it from
        /// being registered twice.
        /// </summary>
        protected bool m_bRenderingActionRegistered = false;


        public IFWTasksSchedulerService(IIFWServicesLocator refServicesLocator)
        {
            this.ServicesLocator = refServicesLocator;
        }

        protected virtual bool OnRendering(object objParam)
        {
            if (!m_bHasBeenDisposed)
            {
                List<IFWScheduledTask> lstPendingTasksToExecute = null;

                long nSchedulerCurrentTime = 0;
                nSchedulerCurrentTime = GetSchedulerTime();

                List<IFWScheduledTask> lstNewRunningTasks = new List<IFWScheduledTask>();
                int nCopyTo = -1;
                // Walks from the front and stops at the first task not yet due, since the list is
                // sorted; all tasks before that point are removed in one RemoveRange.
                foreach(var refPendingTask in m_refPendingTasks)
                {
                    if (refPendingTask == null || nSchedulerCurrentTime < refPendingTask.StartTime)
                        break;

                    lstNewRunningTasks.Add(refPendingTask);
                    // A null Duration leaves EndTime null, so the task stays running until
                    // cancelled.
                    if (refPendingTask.Duration != null)
                        refPendingTask.EndTime = refPendingTask.StartTime + refPendingTask.Duration;
                    else
                        refPendingTask.EndTime = null;
                    ++nCopyTo;
                }
                if (nCopyTo != -1)
                    m_refPendingTasks.RemoveRange(0,nCopyTo + 1);

                m_refRunningTasks.AddRange(lstNewRunningTasks);
            
                // Snapshot, because tasks run below may add or cancel tasks and so change
                // m_refRunningTasks.
                lstPendingTasksToExecute = m_refRunningTasks.ToList();
                foreach(var refPendingTask in lstPendingTasksToExecute)
                {
                    // Tasks whose EndTime has come leave the running list now; they still get
                    // their final call below, from the snapshot.
                    if(refPendingTask != null && refPendingTask.EndTime != null && refPendingTask.EndTime.Value <= nSchedulerCurrentTime)
                    {
                        m_refRunningTasks.Remove(refPendingTask);
                    }
                }

                if (lstPendingTasksToExecute.Count() != 0)
                {
                    try
                    {
                        // Finished tasks run in EndTime order, so callbacks chained off earlier
                        // ends run first; cancelled tasks are left out of both lists.
                        var refEndTasks = lstPendingTasksToExecute.Where(item => item != null && !item.Cancelled && item.EndTime != null && item.EndTime.Value <= nSchedulerCurrentTime).OrderBy(item => item.EndTime.Value).ToList();
                        var refPendingTasks = lstPendingTasksToExecute.Where(item => item != null && !item.Cancelled && (item.EndTime == null || item.EndTime.Value > nSchedulerCurrentTime)).ToList();

                        if (refEndTasks != null)
                        {
                            foreach (var refEndTask in refEndTasks)
                            {
                                // Tasks added from this final call start from this EndTime, not
                                // from the tick time. E.g. a task ending at 1000 that is seen at
                                // tick 1040 and adds a task with Delay 50 gives it StartTime 1050,
                                // not 1090.
                                this.m_timTasksExecutionReferenceTime = refEndTask.EndTime.Value;
                                long nRefExecutionTime = GetSchedulerTime();
                                // An exception from one task is swallowed, so the other tasks
                                // still run and this task is still unregistered and disposed.
                                try { refEndTask.Execute(this, refEndTask.EndTime.Value, nRefExecutionTime, true); }
                                catch (Exception) { }
                                UnregisterTask(refEndTask);
                                refEndTask.Dispose();
                            }
                        }

                        // Ordinary calls share the tick time as the base for any tasks they add.
                        this.m_timTasksExecutionReferenceTime = nSchedulerCurrentTime;
                        if (refPendingTasks != null)
                        {
                            foreach (var refPendingTask in refPendingTasks)
                            {
                                long nRefExecutionTime = GetSchedulerTime();
                                try { refPendingTask.Execute(this, nSchedulerCurrentTime, nRefExecutionTime, false); }
                                catch (Exception) { }
                            }
                        }

                        this.m_timTasksExecutionReferenceTime = null;
                    }
                    catch (Exception) { }
                    finally { this.m_timTasksExecutionReferenceTime = null; }
                }
                else if(m_refPendingTasks.Count() == 0 && m_refRunningTasks.Count() == 0)
                {
                    m_bRenderingActionRegistered = false;
                    return false;
                }
            }
            return true;
        }

        protected virtual long GetSchedulerTime()
        {
            // Scheduler time is DateTime.Now in 100 ns ticks; Delay, Duration and StartTime are in
            // these units unless a subclass overrides this method.
            return DateTime.Now.Ticks;
        }

        #region Protected methods
        protected virtual void RegisterTask(IFWScheduledTask refTask)
        {
            // Inserts after every task with an equal or earlier StartTime, so tasks with the same
            // StartTime keep the order they were added in.
            long nInsertAt = 0;
            foreach(var refPendingTask in m_refPendingTasks)
            {
                if(refPendingTask.StartTime > refTask.StartTime)
                    break;
                ++nInsertAt;
            }
            m_refPendingTasks.Insert((int)nInsertAt,refTask);
            this.m_mapIDToTasks[refTask.ID] = refTask;

            // The first task after an idle period registers the rendering callback.
            if (!m_bRenderingActionRegistered)
            {
                ServicesLocator.Resolve<IIFWInvokationService>().RegisterRenderingTimeAction(OnRendering);
                m_bRenderingActionRegistered = true;
            }
        }

        protected virtual void UnregisterTask(IFWScheduledTask refTask)
        {
            m_refPendingTasks.Remove(refTask);
            m_refRunningTasks.Remove(refTask);
            this.m_mapIDToTasks.Remove(refTask.ID);
        }
        #endregion

        #region Public methods
        public long AddTask(IFWScheduledTask refTask)
        {
            // IDs count up from 0 for each scheduler instance.
            refTask.ID = m_nNextTaskID++;
            // Base time precedence: open batch first, then the task being executed, then the
            // current time.
            if (this.m_timTasksBatchReferenceTime != null)
            {
                refTask.StartTime = this.m_timTasksBatchReferenceTime.Value + refTask.Delay;
            }
            else if (this.m_timTasksExecutionReferenceTime != null)
            {
                refTask.StartTime = this.m_timTasksExecutionReferenceTime.Value + refTask.Delay;
            }
            else
            {
                refTask.StartTime =  GetSchedulerTime() + refTask.Delay;
            }

            RegisterTask(refTask);
            return refTask.ID;
        }

        public void CancelTask(long nTask)
        {
            // Unknown or already removed IDs are ignored.
            if (this.m_mapIDToTasks.ContainsKey(nTask))
            {
                var refTask = this.m_mapIDToTasks[nTask];

                // Marked cancelled before removal, so if it is still queued in the current
                // OnRendering pass, Execute skips it.
                refTask.Cancelled = true;
                this.UnregisterTask(refTask);
                refTask.Dispose();

                // Also drops its target/property registrations, so a later animation of the same
                // property finds no holder left behind.
                UnregisterAnimationTask(refTask);
            }
        }

        public void CancelAllTasks()
        {
            // The IDs are copied first because CancelTask removes entries from the map during the
            // loop.
            var lstTaskIDs = this.m_mapIDToTasks.Keys.ToList();
            foreach (var refTaskID in lstTaskIDs)
                this.CancelTask(refTaskID);
        }
        
        public void CancelAllAnimationTasks(object refTarget)
        {
            // The jobs are flagged as cancelled and removed from the lists right away.
            var lstTasksToCancel = m_mapIDToTasks.Where(item => item.Value is IIFWAnimationTask && (item.Value as IIFWAnimationTask).Target == refTarget).Select(item => item.Value).ToList();
            foreach (var refTask in lstTasksToCancel)
            {
                refTask.Cancel();
                this.CancelTask(refTask.ID);
            }
        }

        /// <summary>
        /// Only the outermost call sets the base time; while a batch is open, further calls change
        /// nothing. The base is the given time, else the running task's time, else now.
        /// </summary>
        public void StartBatchTasksRegistrations(long? nReferenceTime = null)
        {
            if(this.m_timTasksBatchReferenceTime == null)
            {
                this.m_timTasksBatchReferenceTime = null;
                if(nReferenceTime != null)
                    this.m_timTasksBatchReferenceTime = nReferenceTime.Value;
                if (this.m_timTasksBatchReferenceTime == null)
                {
                    if (this.m_timTasksExecutionReferenceTime != null)
                        this.m_timTasksBatchReferenceTime = this.m_timTasksExecutionReferenceTime;
                    else
                        this.m_timTasksBatchReferenceTime = GetSchedulerTime();
                }
            }            
        }

        public void StopBatchTasksRegistrations()
        {
            // Later AddTask calls fall back to the execution time or the current time.
            this.m_timTasksBatchReferenceTime = null;
        }

        public void RegisterAnimationProperty(IFWScheduledTask task, object target, string propertyName)
        {
            // Finds a task already holding this target/property pair; the target is compared by
            // reference and the name by string value.
            var refTaskToRemove = 
                m_mapRegisteredAnimationTargets
                    .Where(pair => pair.Value != null)
                    .Where(pair => pair.Value.Any(tuple => tuple.Item1 == target && tuple.Item2 == propertyName))
                    .Select(pair => pair.Key)
                    .FirstOrDefault();

            // The newer animation wins: the older task is cancelled, so it gets no final call and
            // its property keeps the value it last wrote.
            if(refTaskToRemove != null)
            {
                m_mapRegisteredAnimationTargets.Remove(refTaskToRemove);
                this.CancelTask(refTaskToRemove.ID);
            }

            List<Tuple<object, string>> lstTasks = null;
            // Creates this task's pair list on its first registration.
            if (!m_mapRegisteredAnimationTargets.TryGetValue(task, out lstTasks))
            {
                lstTasks = new List<Tuple<object, string>>();
                m_mapRegisteredAnimationTargets[task] = lstTasks;
            }
            lstTasks.Add(new Tuple<object,string>(target,propertyName));
        }

        /// <summary>
        /// Called from a final call and from CancelTask; a task with no registrations is ignored.
        /// </summary>
        public void UnregisterAnimationTask(IFWScheduledTask task)
        {
            List<Tuple<object, string>> lstTasks = null;
            if (m_mapRegisteredAnimationTargets.TryGetValue(task, out lstTasks))
            {
                lstTasks.Clear();
                m_mapRegisteredAnimationTargets.Remove(task);
            }
        }
        #endregion

        public void Dispose()
        {
            // Makes any later OnRendering call do nothing.
            m_bHasBeenDisposed = true;

            this.ServicesLocator.Resolve<IIFWInvokationService>().UnregisterRenderingTimeAction(OnRendering);

            m_refPendingTasks.Clear();
            m_refRunningTasks.Clear();
            m_mapIDToTasks.Clear();
        }
    }

}
