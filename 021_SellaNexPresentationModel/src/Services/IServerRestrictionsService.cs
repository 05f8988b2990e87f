/*
 * Loads restrictions and exposes a named window of the CyleRex type, buy and watermark URLs, and
 * integer play timeout and countdown durations.
 */
using CyleRex;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Services
{
    public interface IServerRestrictionsService : IIFWService, IIFWServicesClient
    {
        void LoadRestrictions();

        NetPainWindow GetPainWindow(string strPainWindowName);
        string GetBuyURL();
        string GetWatermarkURL();
        int GetPlayTimeout();
        int GetPlayCountDownDuration();
    }
}
