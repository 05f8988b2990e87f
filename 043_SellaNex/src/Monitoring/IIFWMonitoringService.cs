/*
 * Declares a startable and stoppable monitoring service that sends reports, with an optional
 * bOnlyForFreeUsers flag that defaults to false.
 */
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Monitoring
{
    public interface IIFWMonitoringService : IIFWService
    {
        string StopSource { get; set; }
        void Start();
        void Stop();
        void SendIFSReport(string strAction, int nValueInt, string strValueString, bool bOnlyForFreeUsers = false);
    }
}
