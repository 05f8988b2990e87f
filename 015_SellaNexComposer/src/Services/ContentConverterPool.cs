/*
 * Runs content conversions one at a time from a process-wide pool. AddTask wraps a converter and
 * its paths in a PooledConvertTask, pushes it, and tries to start work. When a running task's
 * converter signals completion, the wrapper raises Completed, and the pool clears the current slot
 * and starts the next task. Pending tasks sit on a stack, so the most recently added waiting task
 * runs first: adding A, B and C while nothing runs starts A at once, then runs C, then B.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using SellaNex.Composer.Contracts.Services;

namespace SellaNex.Composer.Services
{
    public class ContentConverterPool
    {
        /// <summary>
        /// Wraps a converter so that its completion event is observed for this one run only and
        /// re-raised as a plain Completed event.
        /// </summary>
        internal class PooledConvertTask
        {
            IContentConverter Task;
            string Origin;
            string Target;

            public event EventHandler Completed;
	        public void raiseCompleted()
	        {
		        if (this.Completed != null)
			        this.Completed(this, new EventArgs());
           }

            public PooledConvertTask(IContentConverter task, string origin, string target)
            {
                Task = task;
                Origin = origin;
                Target = target;
            }

            private void Task_AsyncTaskCompleted(object sender, AsyncTaskCompletedEventArgs e)
            {
                // Unsubscribing first keeps a reused converter from completing this wrapper again
                // on a later run.
                Task.AsyncTaskCompleted -= new EventHandler<AsyncTaskCompletedEventArgs>(Task_AsyncTaskCompleted);
                raiseCompleted();
            }

            public void Start()
            {
                Task.AsyncTaskCompleted += new EventHandler<AsyncTaskCompletedEventArgs>(Task_AsyncTaskCompleted);
                Task.Convert(Origin, Target);
            }
        }

        #region Singleton

      
        private Stack<PooledConvertTask> m_stkPool;
        private PooledConvertTask m_refCurrentTask;

        private static ContentConverterPool instance;


        private ContentConverterPool()
        {
            m_stkPool = new Stack<ContentConverterPool.PooledConvertTask>();
        }

        public static ContentConverterPool Instance
        {
            get
            {
                // The pool is created on first access, with no locking.
                if (instance == null)
                {
                    instance = new ContentConverterPool();
                }
                return instance;
            }
        }

        #endregion

        public void AddTask(IContentConverter task, string origin, string target)
        {
            PooledConvertTask pooledTask = new PooledConvertTask(task, origin, target);
            m_stkPool.Push(pooledTask);
            DoNext();
        }

        private void OnCurrentTask_Completed(object sender, EventArgs e)
        {
            m_refCurrentTask.Completed -= new EventHandler(OnCurrentTask_Completed);
            m_refCurrentTask = null;
            DoNext();

        }

        private void DoNext()
        {
            // Only one task runs at a time; a call while a task is active leaves the new task on
            // the stack.
            if (m_refCurrentTask == null && m_stkPool.Count > 0)
            {
                m_refCurrentTask = m_stkPool.Pop();
                m_refCurrentTask.Completed += new EventHandler(OnCurrentTask_Completed);
                try
                {
                    m_refCurrentTask.Start();
                }
                catch
                {
                    // If Start throws, the handler and current slot are cleared so that later
                    // AddTask calls can still start work, and the exception goes to the caller.
                    // The remaining stacked tasks wait for the next AddTask.
                    m_refCurrentTask.Completed -= new EventHandler(OnCurrentTask_Completed);
                    m_refCurrentTask = null;
                    throw;
                }
            }
        }

    }
}
