/*
 * Writes entries through the Enterprise Library static Logger, using one category per entry kind:
 * "Debug", "Error", "Warning" and "General". Each kind has its own on/off switch, and all switches
 * start on. An entry is written only when its switch is on and Logger.IsLoggingEnabled() reports
 * that logging is enabled in the configuration. Priority enum values are cast to int to serve as
 * the Enterprise Library priority.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.ServicesLocator.Loggers
{
    public class IFWEnterpriseLibraryLoggerService : IIFWLoggerService
    {
        /// <summary>
        /// These per-kind switches can be flipped at run time. They do not change the Logger
        /// configuration; they only decide whether this class forwards an entry.
        /// </summary>
        private bool m_bHasToLogWarnings = true;
        private bool m_bHasToLogErrors = true;
        private bool m_bHasToLogDebugInfos = true;
        private bool m_bHasToLogGeneralInfos = true;

        public bool HasToLogWarnings
        {
            get { return m_bHasToLogWarnings; }
            set { m_bHasToLogWarnings = value; }
        }

        public bool HasToLogErrors
        {
            get { return m_bHasToLogErrors; }
            set { m_bHasToLogErrors = value; }
        }

        public bool HasToLogDebugInfos
        {
            get { return m_bHasToLogDebugInfos; }
            set { m_bHasToLogDebugInfos = value; }
        }

        public bool HasToLogGeneralInfos
        {
            get { return m_bHasToLogGeneralInfos; }
            set { m_bHasToLogGeneralInfos = value; }
        }

        public void WriteDebugEntry(string message, IFWLogPriority priority)
        {
            if (this.HasToLogDebugInfos && Logger.IsLoggingEnabled())
            {
                // Debug entries are written with Information severity and event id 0.
                Logger.Write(message, "Debug", (int)priority, 0, System.Diagnostics.TraceEventType.Information);
            }
        }

        public void WriteErrorEntry(string message, IFWLogPriority priority)
        {
            if (this.HasToLogErrors && Logger.IsLoggingEnabled())
            {
                Logger.Write(message, "Error", (int)priority, 0, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// Please null the exception if it's not used, no need to log "null" data
        /// </summary>
        /// <param name="message"></param>
        /// <param name="priority"></param>
        /// <param name="ex">this exception can be null</param>
        public void WriteErrorEntry(string message, IFWLogPriority priority, Exception ex)
        {
            if (this.HasToLogErrors && Logger.IsLoggingEnabled())
            {
                // The message and the exception go out as two separate entries in the same
                // category. A listener sees the text first, then "exception message :stack trace".
                Logger.Write(message, "Error", (int)priority, 0, System.Diagnostics.TraceEventType.Error);
                if (ex != null)
                    Logger.Write(ex.Message + " :" + ex.StackTrace, "Error", (int)priority, 0, System.Diagnostics.TraceEventType.Error);
            }
        }

        public void WriteGeneralEntry(string message, IFWLogPriority priority)
        {
            if (this.HasToLogGeneralInfos && Logger.IsLoggingEnabled())
            {
                // This overload leaves the event id and severity to the Enterprise Library
                // defaults.
                Logger.Write(message, "General", (int)priority);
            }
        }

        public void WriteWarningEntry(string message, IFWLogPriority priority)
        {
            if (this.HasToLogWarnings && Logger.IsLoggingEnabled())
            {
                Logger.Write(message, "Warning", (int)priority, 0, System.Diagnostics.TraceEventType.Warning);
            }
        }
    }
}
