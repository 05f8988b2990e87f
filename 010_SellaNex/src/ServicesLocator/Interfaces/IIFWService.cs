namespace SellaNex.ServicesLocator.Interfaces
{
    /// <summary>
    /// Marks a class as a service that an <see cref="IIFWServicesLocator"/> can hold and resolve.
    /// </summary>
    public interface IIFWService
    {
    }
}
