/*
 * Fetches and caches the remote configuration for the running client and derives the default
 * storage name from it. GetMCConfiguration builds a client against the configured sharing URL and
 * sends the device, user, license, application and version details from the resolved client
 * service. It stores the answer in a static field, which later calls return unless forced.
 */
using System;
using System.Linq;
using LandeRa;
using LandeRa.Log;
using SellaNex.Presentation.Common.Services.Logs;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.Network;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Common.Helpers
{
    public class TelveFenMCHelper
    {
        #region Fields

        public const string SECURITY_KEY = "YOUR-MC-SECURITY-KEY";
        private static TelveFenMCConfiguration m_refConfiguration;

        #endregion

        #region Properties

        /// <summary>
        /// Written only by GetMCConfiguration; empty until a configuration with at least one
        /// storage has been fetched.
        /// </summary>
        public static string DefaultBoxName { get; protected set; }

        public static bool IsStorageConfigured
        {
            get { return !String.IsNullOrEmpty(DefaultBoxName); }
        }

        #endregion

        #region  Methods

        public static TelveFenMCConfiguration GetMCConfiguration(IIFWServicesLocator refServicesLocator, bool force = false)
        {
            if (m_refConfiguration != null && !force)
            {
                return m_refConfiguration;
            }
            // Cleared before the fetch, so a failed or storage-less result leaves
            // IsStorageConfigured false.
            DefaultBoxName = String.Empty;
            using (var refExperienceClient = new ExperienceClient(100))
            {
                try
                {
                    refExperienceClient.Logger = new IFSLogger(refServicesLocator);
                    refExperienceClient.ServerUrl = IFWApplicationConfiguration.GetConfig().TelveFenServerConfiguration.SharingUrl;

                    var refClientService = refServicesLocator.Resolve<IIFSClientService>();
                    m_refConfiguration = refExperienceClient.GetConfiguration(SECURITY_KEY, refClientService.DeviceId, refClientService.UserId.ToString(), refClientService.LicenseId.ToString(), refClientService.ApplicationName, refClientService.Version);

                    // Prefers the first storage flagged default, otherwise the first in the list.
                    // For example, storages [A, B default, C default] give B, and [A, B] with no
                    // default give A.
                    if (m_refConfiguration != null && m_refConfiguration.Storages != null && m_refConfiguration.Storages.Any())
                    {
                        var hasDefault = false;
                        foreach (var storage in m_refConfiguration.Storages)
                        {
                            if (storage.IsDefault)
                            {
                                DefaultBoxName = storage.Name;
                                hasDefault = true;
                                break;
                            }
                        }
                        if (!hasDefault)
                        {
                            DefaultBoxName = m_refConfiguration.Storages[0].Name;
                        }
                    }

                    return m_refConfiguration;
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(refServicesLocator, "The MC configuration could not be retrieved", ex);
                    // Clearing the cache on failure means the next call fetches again even without
                    // force.
                    m_refConfiguration = null;
                    return null;
                }
            }
        }
        #endregion
    }
}
