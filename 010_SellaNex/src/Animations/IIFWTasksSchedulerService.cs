using SellaNex.ServicesLocator.Interfaces;
using System;

namespace SellaNex.Animations
{
    /// <summary>
    /// Represent a tasks scheduler with time management
    /// </summary>
    public interface IIFWTasksSchedulerService : IIFWService, IDisposable
    {
        /// <summary>
        /// Schedules a new task
        /// </summary>
        /// <param name="refTask">Task to schedule</param>
        /// <returns>Task's id</returns>
        long AddTask(IFWScheduledTask refTask);

        /// <summary>
        /// Cancel a specific task
        /// </summary>
        /// <param name="nTask">Task id</param>
        void CancelTask(long nTask);

        /// <summary>
        /// Cancels all scheduled tasks
        /// </summary>
        void CancelAllTasks();

        /// <summary>
        /// Cancels all animation tasks targeting a specific object
        /// </summary>
        void CancelAllAnimationTasks(object refTarget);

        /// <summary>
        /// Starts to modify tasks without updating system properties.
        /// </summary>
        /// <param name="nReferenceTime">Reference system time from wich to calculate elapsed time</param>
        void StartBatchTasksRegistrations(long? nReferenceTime = null);

        /// <summary>
        /// Stops modifying tasks, calculates remaining animation durations and updates system properties.
        /// </summary>
        void StopBatchTasksRegistrations();

        /// <summary>
        /// Registers a property to be updated
        /// </summary>
        /// <param name="task">Task containing new property value</param>
        void RegisterAnimationProperty(IFWScheduledTask task, object target, string propertyName);

        /// <summary>
        /// Unregister a property from updating and updates last values
        /// </summary>
        /// <param name="task">Task holding animation properties</param>
        void UnregisterAnimationTask(IFWScheduledTask task);
    }
}
