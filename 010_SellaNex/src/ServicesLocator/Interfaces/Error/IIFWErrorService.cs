using System;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.ServicesLocator.Interfaces.Error
{
    /// <summary>
    /// Defines an ErrorService
    ///
    /// <remarks>
    /// Used to log, notify and/or manage errors.
    /// </remarks>
    /// </summary>
    public interface IIFWErrorService : IIFWService
    {
        /// <summary>
        /// NotifyError an error
        /// </summary>
        /// <param name="message">a error message</param>
        /// <param name="ex">an exception</param>
        void NotifyError(string message, Exception ex);

        /// <summary>
        /// NotifyError an error
        /// </summary>
        /// <param name="message">a error message</param>
        void NotifyError(string message);

        /// <summary>
        /// NotifyError an error
        /// </summary>
        /// <param name="ex">an exception</param>
        void NotifyError(Exception ex);
    }
}
