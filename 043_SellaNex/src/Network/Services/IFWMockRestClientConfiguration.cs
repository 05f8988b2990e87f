namespace SellaNex.Network.Services
{
    /// <summary>
    /// Configuration of the network service when it runs in mock mode (UseMockMode).
    /// </summary>
    public class IFWMockRestClientConfiguration
    {
    }
}
