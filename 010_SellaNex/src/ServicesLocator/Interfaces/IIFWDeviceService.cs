/*
 * Service contract exposing a read-write flag named IsAutoplayAllowed.
 */
namespace SellaNex.ServicesLocator.Interfaces
{
    public interface IIFWDeviceService : IIFWService
    {
        bool IsAutoplayAllowed
        {
            get;
            set;
        }
    }
}
