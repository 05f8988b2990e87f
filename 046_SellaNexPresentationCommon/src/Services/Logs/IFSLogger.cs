/*
 * Implements the ILogger interface on top of IFWLoggerHelper. Every call passes the services
 * locator given at construction, so the helper can reach the registered logger service. Every
 * level is written at Low priority.
 */
using System;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Helpers;
using LandeRa.Log;

namespace SellaNex.Presentation.Common.Services.Logs
{
    public class IFSLogger : ILogger
    {
        private IIFWServicesLocator m_refServicesLocator = null;

        public IFSLogger(IIFWServicesLocator servicesLocator)
        {
            m_refServicesLocator = servicesLocator;
        }

        public void Debug(string message)
        {
            IFWLoggerHelper.WriteDebugEntry(m_refServicesLocator, message, IFWLogPriority.Low);
        }

        public void Info(string message)
        {
            IFWLoggerHelper.WriteGeneralEntry(m_refServicesLocator, message, IFWLogPriority.Low);
        }

        public void Warning(string message, Exception ex = null)
        {
            string complementaryMessage = message;
            if (ex != null)
            {
                // The exception's message and stack trace are folded into the warning text, e.g.
                // "Load failed / Timeout" followed by a line break and the stack trace.
                complementaryMessage += " / " + ex.Message + "\r\n" + ex.StackTrace;
            }

            IFWLoggerHelper.WriteWarningEntry(m_refServicesLocator, complementaryMessage, IFWLogPriority.Low);
        }

        public void Error(string message, Exception ex = null)
        {
            // Errors pass the exception on separately, possibly null, for the helper to format.
            IFWLoggerHelper.WriteErrorEntry(m_refServicesLocator, message, ex, IFWLogPriority.Low);
        }
    }
}
