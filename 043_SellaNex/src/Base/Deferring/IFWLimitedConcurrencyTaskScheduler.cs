/*
 * Runs queued tasks on thread-pool workers, in queue order, with never more workers alive than the
 * limit given to the constructor. QueueTask appends under the list's lock and starts a new worker
 * only while fewer than the limit run. Each worker takes tasks from the front until it finds the
 * list empty, then exits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SellaNex.Base.Deferring
{
    /// <summary>
    /// Task scheduler that runs its tasks on the thread pool, at most a given number at once, in
    /// the order they were queued.
    /// </summary>
    public class IFWLimitedConcurrencyTaskScheduler : TaskScheduler
    {
        /// <summary>
        /// Thread-static, so each pool thread sees its own value; it is true only while that thread
        /// is inside a worker loop.
        /// </summary>
        [ThreadStatic]
        private static bool s_bCurrentThreadIsProcessingItems;

        private readonly LinkedList<Task> m_lstTasks = new LinkedList<Task>();
        private readonly int m_nMaxDegreeOfParallelism;
        /// <summary>
        /// Workers started and not yet exited; it is read and changed only under the lock on
        /// m_lstTasks.
        /// </summary>
        private int m_nRunningWorkers;

        public IFWLimitedConcurrencyTaskScheduler(int maxDegreeOfParallelism)
        {
            if (maxDegreeOfParallelism < 1)
                throw new ArgumentOutOfRangeException("maxDegreeOfParallelism");
            m_nMaxDegreeOfParallelism = maxDegreeOfParallelism;
        }

        public sealed override int MaximumConcurrencyLevel
        {
            get { return m_nMaxDegreeOfParallelism; }
        }

        protected sealed override void QueueTask(Task task)
        {
            lock (m_lstTasks)
            {
                m_lstTasks.AddLast(task);
                if (m_nRunningWorkers < m_nMaxDegreeOfParallelism)
                {
                    ++m_nRunningWorkers;
                    StartWorker();
                }
            }
        }

        /// <summary>
        /// A worker runs queued tasks until the queue is empty.
        /// </summary>
        private void StartWorker()
        {
            ThreadPool.UnsafeQueueUserWorkItem(_ =>
            {
                s_bCurrentThreadIsProcessingItems = true;
                try
                {
                    while (true)
                    {
                        Task item;
                        lock (m_lstTasks)
                        {
                            if (m_lstTasks.Count == 0)
                            {
                                // The decrement happens inside the same lock QueueTask takes, so a
                                // task added just after this check sees the lower count and starts
                                // a new worker instead of waiting in the list.
                                --m_nRunningWorkers;
                                break;
                            }
                            item = m_lstTasks.First.Value;
                            m_lstTasks.RemoveFirst();
                        }
                        TryExecuteTask(item);
                    }
                }
                finally
                {
                    s_bCurrentThreadIsProcessingItems = false;
                }
            }, null);
        }

        protected sealed override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Inline only on a thread already running this scheduler's tasks.
            if (!s_bCurrentThreadIsProcessingItems)
                return false;

            // A task still in the list must come out first, or a worker would run it a second
            // time; failure means a worker already took it.
            if (taskWasPreviouslyQueued && !TryDequeue(task))
                return false;

            return TryExecuteTask(task);
        }

        protected sealed override bool TryDequeue(Task task)
        {
            lock (m_lstTasks)
            {
                return m_lstTasks.Remove(task);
            }
        }

        protected sealed override IEnumerable<Task> GetScheduledTasks()
        {
            lock (m_lstTasks)
            {
                // A copy made under the lock, so callers can enumerate it while workers change the
                // list.
                return m_lstTasks.ToArray();
            }
        }
    }
}
