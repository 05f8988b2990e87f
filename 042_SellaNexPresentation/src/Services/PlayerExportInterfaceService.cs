/*
 * Keeps an ordered set of ExternalAssetVM registered as export interfaces. Registering an asset
 * twice has no effect, unregistering an unknown asset does nothing, and readers get a snapshot
 * copy.
 */
using SellaNex.Assets.ExternalAssets.Export;
using SellaNex.Presentation.ViewModel.Visuals.ExternalAsset;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Presentation.Services
{
    /// <summary>
    /// This service keeps the list of the external assets registered as export interfaces
    /// </summary>
    public class PlayerExportInterfaceService : IFWExportInterfaceService, IPlayerExportInterfaceService
    {
        protected List<ExternalAssetVM> m_lstExportInterfaces = new List<ExternalAssetVM>();

        #region IPlayerExportInterfaceService

        public List<ExternalAssetVM> GetExportInterfaces()
        {
            // ToList returns a copy, so callers can iterate while interfaces are registered or
            // removed.
            return m_lstExportInterfaces.ToList();
        }

        public void RegisterExportInterface(ExternalAssetVM externalAsset)
        {
            // The Contains check keeps each asset listed once, in first-registration order.
            if (!m_lstExportInterfaces.Contains(externalAsset))
            {
                m_lstExportInterfaces.Add(externalAsset);
            }
        }

        public void UnregisterExportInterface(ExternalAssetVM externalAsset)
        {
            m_lstExportInterfaces.Remove(externalAsset);
        }

        #endregion
    }
}
