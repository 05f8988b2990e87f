/*
 * Adapts the logger service interface to a single callback supplied by the caller. Each entry is
 * tagged with a MessageKind, so one handler can route debug, error, warning and general messages
 * itself.
 */
using System;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.ServicesLocator.Loggers
{
    public class DelegateLogger : IIFWLoggerService
    {
        /// <summary>
        /// Receives every entry. The priority is passed through untouched.
        /// </summary>
        public delegate void MessageHandler(MessageKind kind, string message, IFWLogPriority priority);
        public enum MessageKind
        {
            DebugMessage, ErrorMessage, WarningMessage, GeneralMessage
        }

        private MessageHandler m_refMessageHandler = null;

        /// <summary>
        /// The handler must be non-null, because every write method invokes it directly without a
        /// check.
        /// </summary>
        public DelegateLogger(MessageHandler refMessageHandler)
        {
            m_refMessageHandler = refMessageHandler;
        }

        public void WriteDebugEntry(string message, IFWLogPriority priority)
        {
            m_refMessageHandler(MessageKind.DebugMessage, message, priority);
        }

        public void WriteErrorEntry(string message, IFWLogPriority priority)
        {
            m_refMessageHandler(MessageKind.ErrorMessage, message, priority);
        }

        public void WriteErrorEntry(string message, IFWLogPriority priority, Exception ex)
        {
            if (ex == null)
            {
                m_refMessageHandler(MessageKind.ErrorMessage, message, priority);
                return;
            }
            // When an exception is given, the message and the exception details are joined into
            // one string, e.g. "Save failed : Access denied, <stack trace>".
            m_refMessageHandler(MessageKind.ErrorMessage, message + " : " + ex.Message + ", " + ex.StackTrace, priority);
        }

        public void WriteGeneralEntry(string message, IFWLogPriority priority)
        {
            m_refMessageHandler(MessageKind.GeneralMessage, message, priority);
        }

        public void WriteWarningEntry(string message, IFWLogPriority priority)
        {
            m_refMessageHandler(MessageKind.WarningMessage, message, priority);
        }        
    }
}
