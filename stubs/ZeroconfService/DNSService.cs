// Stands in for ZeroconfService.DNSService of the Bonjour .NET wrapper: the base of published,
// resolved and browsed services, whose callbacks are marshalled through InvokeableObject.
using System;
using System.ComponentModel;

namespace ZeroconfService
{
    public abstract class DNSService : IDisposable
    {
        /// <summary>
        /// Object through which callbacks are invoked (the UI thread of its owner).
        /// </summary>
        public ISynchronizeInvoke InvokeableObject { get; set; }

        public virtual void Stop()
        {
        }

        public virtual void Dispose()
        {
            Stop();
        }

        internal static DNSServiceException NotAvailable()
        {
            return new DNSServiceException("Bonjour is not available on this system.");
        }
    }
}
