using System;

namespace SellaNex.Network.RemoteServiceDiscovery
{
    /// <summary>
    /// A remote service that was found or lost.
    /// </summary>
    public class IFWRemoteServiceDiscoveryEventArgs : EventArgs
    {
        public IFWRemoteServiceDiscoveryEventArgs(IFWRemoteService remoteService)
        {
            RemoteService = remoteService;
        }

        public IFWRemoteService RemoteService { get; private set; }
    }
}
