/*
 * Collects exceptions reported by other modules and, when enabled, raises an event that carries
 * every exception gathered since the last reset together with the latest message. InformFileError
 * stores the exception before checking IsEnabled. A disabled service therefore still accumulates
 * exceptions, which callers can read through GetNewExceptions or HasNewFileExceptions until
 * ResetFileExceptions swaps in a fresh list.
 */
using System;
using System.Collections.Generic;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Services
{
    public class FileExceptionService : IFileExceptionService, IIFWService
    {
        #region Properties

        public event FileExceptionEventHandler FileException;
        public bool IsEnabled { get; set; }

        #endregion

        #region Attributes

        /// <summary>
        /// This list is handed out by reference through both the event arguments and
        /// GetNewExceptions. ResetFileExceptions replaces it instead of clearing it, so references
        /// obtained earlier keep their old contents.
        /// </summary>
        private List<Exception> m_refListExceptions = new List<Exception>();

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the service, enabled by default.
        /// </summary>
        public FileExceptionService()
        {
            this.IsEnabled = true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Inform that the associated module found a file exception.
        /// </summary>
        public void InformFileError(String message, SystemException exception)
        {
            // Recording comes before the enabled check, so disabling the service only suppresses
            // the event, not the collection.
            this.m_refListExceptions.Add(exception);

            if (!this.IsEnabled) return;

            if (this.FileException != null)
            {
                // Handlers get the live list, not just this exception, so they see everything
                // reported since the last reset.
                FileExceptionEventArgs refArgs = new FileExceptionEventArgs()
                    {
                        FileException = this.m_refListExceptions,
                        Message = message
                    };

                this.FileException(this, refArgs);
            }
        }

        /// <summary>
        /// Clears the collected file exceptions.
        /// </summary>
        public void ResetFileExceptions()
        {
            this.m_refListExceptions = new List<Exception>();
        }

        public IEnumerable<Exception> GetNewExceptions()
        {
            return m_refListExceptions;
        }

        public Boolean HasNewFileExceptions { get { return this.m_refListExceptions.Count != 0; } }

        #endregion
    }

    public class FileExceptionEventArgs : EventArgs
    {
        public List<Exception> FileException { get; set; }
        public string Message { get; set; }
    }
}
