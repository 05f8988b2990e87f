// Stands in for Microsoft.Surface.ApplicationServices of the Microsoft Surface SDK 2.0 (Microsoft.Surface.dll),
// through which the Surface shell tells an application about its lifetime. No Surface shell runs here, so
// its events are never raised.
using System;
using System.ComponentModel;

namespace Microsoft.Surface
{
    public static class ApplicationServices
    {
        /// <summary>
        /// Raised by the Surface shell before it times the application out for inactivity; a handler
        /// may cancel it.
        /// </summary>
        public static event EventHandler<CancelEventArgs> InactivityTimeoutOccurring;
    }
}
