using System;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.ServicesLocator.Interfaces.Logger
{
    /// <summary>
    /// This is the interface which must be implemented by IFW logger service
    /// Any IFW application should implement/provide an IFW logger service.
    /// </summary>
    public interface IIFWLoggerService : IIFWService
    {
        #region Methods



        /// <summary>
        /// This method will be called in order to indicate a general purpose logger entry.
        /// </summary>
        /// <param name="message">The message to log</param>
        /// <param name="priority">The priority for the message</param>
        void WriteGeneralEntry(string message, IFWLogPriority priority);

        /// <summary>
        /// This method will be called in order to indicate a debug purpose logger entry.
        /// </summary>
        /// <param name="message">The message to log</param>
        /// <param name="priority">The priority for the message</param>
        void WriteDebugEntry(string message, IFWLogPriority priority);

        /// <summary>
        /// This method will be called in order to indicate a warning purpose logger entry.
        /// </summary>
        /// <param name="message">The message to log</param>
        /// <param name="priority">The priority for the message</param>
        void WriteWarningEntry(string message, IFWLogPriority priority);

        /// <summary>
        /// This method will be called in order to indicate an error purpose logger entry.
        /// </summary>
        /// <param name="message">The message to log</param>
        /// <param name="priority">The priority for the message</param>
        void WriteErrorEntry(string message, IFWLogPriority priority);

        /// <summary>
        /// This method will be called in order to indicate an error purpose logger entry with an exception.
        /// </summary>
        /// <param name="message">The message to log</param>
        /// <param name="ex">The exception containing informations about the error</param>
        /// <param name="priority">The priority for the message</param>
        void WriteErrorEntry(string message, IFWLogPriority priority, Exception ex);
        #endregion
    }


}
