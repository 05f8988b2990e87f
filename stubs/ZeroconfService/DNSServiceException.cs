// Stands in for ZeroconfService.DNSServiceException of the Bonjour .NET wrapper: a failure
// reported by the DNS service discovery daemon.
using System;

namespace ZeroconfService
{
    public class DNSServiceException : Exception
    {
        public DNSServiceException(string message)
            : base(message)
        {
        }
    }
}
