using System;

namespace SellaNex.Base.Deferring
{
    /// <summary>
    /// Bundles a task id with its completion and progress handlers and a Cancelled event. T is the
    /// result type handed to the completion handler.
    /// </summary>
    public class IFWBackgroundTaskCancellationToken<T> : IIFWCancellationToken, IDisposable
    {
        #region Events

        /// <summary>
        /// Fired when the task must be cancelled
        /// </summary>
        public event EventHandler Cancelled;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the id or the name of the task
        /// </summary>
        internal string TaskId { get; private set; }

        /// <summary>
        /// Get the delegate that must be called when a task is completed
        /// </summary>
        internal Action<IFWBackgroundTaskResult<T>> TaskCompletedHandler { get; private set; }

        /// <summary>
        /// Get the handler that must be called when a progress changed must be notified 
        /// </summary>
        internal Action<long> TaskProgressChangedHandler { get; private set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Instantiate a new instance
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="resultHandler"></param>
        /// <param name="progressHandler"></param>
        public IFWBackgroundTaskCancellationToken(string taskId,
            Action<IFWBackgroundTaskResult<T>> resultHandler,
            Action<long> progressHandler)
        {
            TaskId = taskId;
            TaskCompletedHandler = resultHandler;
            TaskProgressChangedHandler = progressHandler;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Free resources
        /// </summary>
        public void Dispose()
        {
            // Dropping the handlers and every Cancelled subscriber means a later Cancel raises
            // nothing and these handlers can no longer be called through this token.
            TaskCompletedHandler = null;
            TaskProgressChangedHandler = null;
            Cancelled = null;
        }

        #endregion

        #region Action

        /// <summary>
        /// Cancel the task
        /// </summary>
        public void Cancel()
        {
            // Raised synchronously on the caller's thread. With no subscribers it does nothing,
            // and each call raises the event again.
            if (null != Cancelled) Cancelled(this, EventArgs.Empty);
        }
        #endregion
    }
}
