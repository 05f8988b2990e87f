/*
 * Gives scripts a console whose methods write to the application log at rising severity: log as
 * debug and info as general entries at low priority, warn as a warning at medium priority and
 * error as an error at high priority. Each message is prefixed with "JavaScript: ".
 */
using System;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Assets.ExternalAssets.Protocols.JavaScript.Embedded
{
    /// <summary>
    /// The "console" global of the scripts: messages go to the application log.
    /// </summary>
    public class IFWJavaScriptConsole : IDisposable
    {
        private IIFWServicesLocator m_refServicesLocator;

        public IFWJavaScriptConsole(IIFWServicesLocator servicesLocator)
        {
            m_refServicesLocator = servicesLocator;
        }

        public void log(object message)
        {
            IFWLoggerHelper.WriteDebugEntry(m_refServicesLocator, "JavaScript: " + message, IFWLogPriority.Low);
        }

        public void info(object message)
        {
            IFWLoggerHelper.WriteGeneralEntry(m_refServicesLocator, "JavaScript: " + message, IFWLogPriority.Low);
        }

        public void warn(object message)
        {
            IFWLoggerHelper.WriteWarningEntry(m_refServicesLocator, "JavaScript: " + message, IFWLogPriority.Medium);
        }

        public void error(object message)
        {
            IFWLoggerHelper.WriteErrorEntry(m_refServicesLocator, "JavaScript: " + message, IFWLogPriority.High);
        }

        public void Dispose()
        {
            // Only drops the locator reference; later log calls then pass a null locator.
            m_refServicesLocator = null;
        }
    }
}
