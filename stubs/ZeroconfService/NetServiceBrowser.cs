// Stands in for ZeroconfService.NetServiceBrowser of the Bonjour .NET wrapper: browses the
// network for services of a type. No Bonjour daemon is reachable here, so SearchForService
// throws DNSServiceException and no service is ever found.
namespace ZeroconfService
{
    public delegate void NetServiceBrowserServiceEventHandler(NetServiceBrowser browser, NetService service, bool moreComing);
    public delegate void NetServiceBrowserDomainEventHandler(NetServiceBrowser browser, string domainName, bool moreComing);

    public class NetServiceBrowser : DNSService
    {
        public event NetServiceBrowserServiceEventHandler DidFindService;
        public event NetServiceBrowserServiceEventHandler DidRemoveService;
        public event NetServiceBrowserDomainEventHandler DidFindDomain;

        public void SearchForService(string type, string domain)
        {
            throw NotAvailable();
        }
    }
}
