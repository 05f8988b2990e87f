/*
 * Hands out dispatcher-based timers with interval in milliseconds and tick count set through their
 * property setters; the returned timer is not started.
 */
using SellaNex.ServicesLocator.Interfaces.Timers;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Services.Timers
{
    public class IFWDispatcherTimerService : IIFWTimerService
    {
        #region IIFWTimerService
        public IIFWTimer CreateTimer(double dInterval = 1000, int nNumberOfTicks = 1)
        {
            return new IFWDispatcherTimer() { Interval = dInterval, NumberOfTicks = nNumberOfTicks };
        }
        #endregion IIFWTimerService
    }
}
