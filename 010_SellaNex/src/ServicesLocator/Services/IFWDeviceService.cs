/*
 * Exposes IFWAutoplayHelper's static autoplay flag as an instance property; constructing a device
 * service resets that shared flag to true, overriding an earlier false.
 */
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.ServicesLocator.Services
{
    public class IFWDeviceService : IIFWDeviceService
    {
        public IFWDeviceService()
        {
            IsAutoplayAllowed = true;
        }

        public bool IsAutoplayAllowed
        {
            get { return IFWAutoplayHelper.IsAutoplayAllowed; }
            set { IFWAutoplayHelper.IsAutoplayAllowed = value; }
        }
    }
}
