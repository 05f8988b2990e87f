/*
 * Declares a network service contract that is also an IIFWService and IIFWServicesClient, with
 * settable server and web-service URLs, a get-only full URL, an identifier, a mock mode and a
 * request-failure event.
 */
using System;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Network.Services
{
    public interface IIFWNetworkService : 
        IIFWService, 
        IIFWServicesClient
    {
        bool UseMockMode { get; set; }
        IFWMockRestClientConfiguration MockConfiguration { get; set; }
        
        string ServerUrl { get; set; }
        string WebServiceUrl { get; set; }

        string FullWebServiceUrl { get; }

        string UID { get; set; }

        event EventHandler<IFWNetworkRequestFailedEventArgs> RequestFailed;
    }
}
