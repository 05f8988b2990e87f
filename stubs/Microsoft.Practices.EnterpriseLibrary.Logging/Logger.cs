// Stands in for Microsoft.Practices.EnterpriseLibrary.Logging.Logger of Enterprise Library: the
// static facade writing log entries. This stand-in hands each entry to System.Diagnostics.Trace,
// with its category, so the trace listeners of the application configuration receive it.
using System;
using System.Diagnostics;
using System.Globalization;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public static class Logger
    {
        /// <summary>
        /// Logging is enabled while at least one trace listener is configured.
        /// </summary>
        public static bool IsLoggingEnabled()
        {
            return Trace.Listeners.Count > 0;
        }

        public static void Write(object message, string category, int priority)
        {
            Write(message, category, priority, 0, TraceEventType.Information);
        }

        public static void Write(object message, string category, int priority, int eventId, TraceEventType severity)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss} {1} [priority {2}, event {3}] {4}",
                                          DateTime.Now, severity, priority, eventId, message), category);
        }
    }
}
