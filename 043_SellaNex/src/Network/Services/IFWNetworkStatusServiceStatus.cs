namespace SellaNex.Network.Services
{
    /// <summary>
    /// Whether the network status service reaches its server.
    /// </summary>
    public enum IFWNetworkStatusServiceStatus
    {
        Unknown,
        Online,
        Offline
    }
}
