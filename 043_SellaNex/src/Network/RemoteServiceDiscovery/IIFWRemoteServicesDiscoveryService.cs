/*
 * Declares a discovery service that describes itself by name, protocol, port and extra key-value
 * data. It browses for peers between StartBrowsing and StopBrowsing, raises found and lost events,
 * and lists the remote services currently available.
 */
using System;
using System.Collections.Generic;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Network.RemoteServiceDiscovery
{
    public interface IIFWRemoteServicesDiscoveryService : IIFWService
    {  
        string Name { get; set; }
        string Protocol { get; set; }
        int Port { get; set; }
        Dictionary<String, String> AdditionalData { get; set; }
        string InternalGUID { get; }
        
        event EventHandler<IFWRemoteServiceDiscoveryEventArgs> RemoteServiceFound;
        event EventHandler<IFWRemoteServiceDiscoveryEventArgs> RemoteServiceLost;
        
        void StartBrowsing();
        void StopBrowsing();

        List<IFWRemoteService> GetAvailableRemoteServices();
    }
}
