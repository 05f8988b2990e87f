using System;
using SellaNex.Events;

namespace SellaNex.Base.Deferring
{
    /// <summary>
    /// Represent the result of a background task
    /// </summary>
    public class IFWBackgroundTaskResult<T>
    {
        #region Properties

        /// <summary>
        /// Gets the operation's result
        /// </summary>
        public IFWBackgroundTaskStatus Status { get; private set; }

        /// <summary>
        /// Gets exception that occured during process
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// Gets the process result if any
        /// </summary>
        public T Result { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Instantiate the current object with given data
        /// </summary>
        /// <param name="status"></param>
        /// <param name="result"></param>
        /// <param name="exception"></param>
        public IFWBackgroundTaskResult(IFWBackgroundTaskStatus status, T result, Exception exception)
        {
            // The three values are stored as given, with no check that status, result and
            // exception agree.
            Status = status;
            Result = result;
            Exception = exception;
        }

        #endregion
    }
}
