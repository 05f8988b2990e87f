using System;
using System.Collections.Generic;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Services
{
    /// <summary>
    /// Represents the method providing service to inform for a file exception.
    /// </summary>
    public delegate void FileExceptionEventHandler(Object sender,
        FileExceptionEventArgs e);

    /// <summary>
    /// Represents the service to use for informing for a file exception.
    /// </summary>
    public interface IFileExceptionService : IIFWService
    {
        /// <summary>
        /// Occurs after a file exception has been informed and recorded for a file exception.
        /// </summary>
        event FileExceptionEventHandler FileException;

        /// <summary>
        /// Informs for a file error and records it.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception related with the error.</param>
        void InformFileError(String message, SystemException exception);

        /// <summary>
        /// Resets the file exceptions.
        /// </summary>
        void ResetFileExceptions();

        /// <summary>
        /// Gets the new exceptions since the last reset.
        /// </summary>
        /// <returns>The exceptions.</returns>
        IEnumerable<Exception> GetNewExceptions();

        /// <summary>
        /// Gets a value indicating whether there are new file exceptions reported
        /// since the ResetFileException call.
        /// </summary>
        Boolean HasNewFileExceptions { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the file exceptions are enabled
        /// or not.
        /// </summary>
        Boolean IsEnabled { get; set; }
    }
}
