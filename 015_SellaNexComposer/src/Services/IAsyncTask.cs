using System;

namespace SellaNex.Composer.Services
{
    /// <summary>
    /// Represents a task running asynchronously.
    /// </summary>
    public interface IAsyncTask
    {
        /// <summary>
        /// Occurs when the task has completed.
        /// </summary>
        event EventHandler<AsyncTaskCompletedEventArgs> AsyncTaskCompleted;

        /// <summary>
        /// Occurs when the progress of the task has changed.
        /// </summary>
        event EventHandler<AsyncTaskProgressChangedEventArgs> AsyncTaskProgressChanged;

        /// <summary>
        /// Occurs when the status of the task has changed.
        /// </summary>
        event EventHandler<AsyncTaskStatusChangedEventArgs> AsyncTaskStatusChanged;

        /// <summary>
        /// Gets a value indicating whether the task is running.
        /// </summary>
        Boolean IsRunning { get; }

        /// <summary>
        /// Runs the task.
        /// </summary>
        /// <param name="args">The task arguments.</param>
        void DoTask(Object[] args);

        /// <summary>
        /// Cancels the task.
        /// </summary>
        void Cancel();
    }
}
