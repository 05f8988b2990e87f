using System;
using System.Collections.Generic;

namespace SellaNex.Network.RemoteServiceDiscovery
{
    /// <summary>
    /// A service found on the local network, with the data it publishes.
    /// </summary>
    public class IFWRemoteService
    {
        public IFWRemoteService(string name, string type, string hostName, string ipAddress, int port)
        {
            Name = name;
            Type = type;
            HostName = hostName;
            IPAddress = ipAddress;
            Port = port;
        }

        public string Name { get; private set; }
        public string Type { get; private set; }
        public string HostName { get; private set; }
        public string IPAddress { get; private set; }
        public int Port { get; private set; }

        /// <summary>
        /// Key/value pairs published by the service.
        /// </summary>
        public Dictionary<string, string> AdditionalData { get; set; }

        /// <summary>
        /// The published value for the key, or null.
        /// </summary>
        public string GetAdditionalDataByKey(string key)
        {
            string value = null;
            if (AdditionalData != null && key != null)
            {
                AdditionalData.TryGetValue(key, out value);
            }
            return value;
        }

        public override string ToString()
        {
            return String.Format("{0} ({1}) on {2} [{3}:{4}]", Name, Type, HostName, IPAddress, Port);
        }
    }
}
