/*
 * Fetches the current user's restriction data once through IIFSClientService and caches it.
 * Getters read that cache and fall back when nothing was loaded: null URLs and windows, -1 play
 * timeout and 0 countdown. LoadRestrictions must therefore run before the getters return real
 * values.
 */
using SellaNex.Network;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using System.Linq;
using CyleRex;

namespace SellaNex.Presentation.Model.Services
{
    public class ServerRestrictionsService : IServerRestrictionsService
    {
        public IIFWServicesLocator ServicesLocator { get; set; }

        public ServerRestrictionsService(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;
        }

        public void LoadRestrictions()
        {
            // Does nothing when there is no locator or no client service is registered, leaving
            // the cache as it was.
            if (ServicesLocator != null &&
                ServicesLocator.HasService<IIFSClientService>())
            {
                IIFSClientService refIFSClientService = ServicesLocator.Resolve<IIFSClientService>();
                try
                {
                    m_refUserRestrictionInfos = refIFSClientService.GetPainInfo();
                }
                catch (System.Exception refException)
                {
                    ServicesLocator.Resolve<IIFSClientService>().SendReport( "PAIN_ERROR", 0, refException.Message );
                    SellaNex.Helpers.IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "INFO : Unable to get restriction infos for the current user", IFWLogPriority.Low);
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive name match; null when nothing is cached, the cache has no Windows,
        /// or no window has that name.
        /// </summary>
        public NetPainWindow GetPainWindow(string strPainWindowName)
        {
            if (m_refUserRestrictionInfos != null && m_refUserRestrictionInfos.Windows != null)
                return m_refUserRestrictionInfos.Windows.FirstOrDefault(window => window.Name == strPainWindowName);
            return null;
        }

        /// <summary>
        /// Returns null when nothing is cached or BuyUrl is empty. Otherwise the URL goes through
        /// GetMCAutoLoginUrl when a client service exists, and is returned raw when it does not.
        /// </summary>
        public string GetBuyURL()
        {
            string strBuyURL = null;
            if (m_refUserRestrictionInfos != null &&
                !string.IsNullOrEmpty(m_refUserRestrictionInfos.BuyUrl))
            {
                strBuyURL = m_refUserRestrictionInfos.BuyUrl;
                if (ServicesLocator != null &&
                    ServicesLocator.HasService<IIFSClientService>())
                {
                    strBuyURL = ServicesLocator.Resolve<IIFSClientService>().GetMCAutoLoginUrl( m_refUserRestrictionInfos.BuyUrl );
                }
            }
            return strBuyURL;
        }

        /// <summary>
        /// Same flow as GetBuyURL, applied to WatermarkUrl.
        /// </summary>
        public string GetWatermarkURL()
        {
            string strWatermarkURL = null;
            if (m_refUserRestrictionInfos != null &&
                !string.IsNullOrEmpty(m_refUserRestrictionInfos.WatermarkUrl))
            {
                strWatermarkURL = m_refUserRestrictionInfos.WatermarkUrl;
                if (ServicesLocator != null &&
                    ServicesLocator.HasService<IIFSClientService>())
                {
                    strWatermarkURL = ServicesLocator.Resolve<IIFSClientService>().GetMCAutoLoginUrl( m_refUserRestrictionInfos.WatermarkUrl );
                }
            }
            return strWatermarkURL;
        }

        public int GetPlayTimeout()
        {
            // -1 is what callers receive when no restriction data has been loaded.
            if (m_refUserRestrictionInfos == null)
                return -1;
            
            return m_refUserRestrictionInfos.PlayTimeout;
        }

        public int GetPlayCountDownDuration()
        {
            // Returns 0 when nothing is loaded, unlike GetPlayTimeout's -1.
            if (m_refUserRestrictionInfos == null)
                return 0;

            return m_refUserRestrictionInfos.PlayTimeoutStartCountDown;
        }

        /// <summary>
        /// Null until LoadRestrictions succeeds; written only there.
        /// </summary>
        protected NetPain m_refUserRestrictionInfos;
    }
}
