/*
 * Player-side export interface service that extends the framework export contract with a list of
 * external asset view models, which can be registered, unregistered and read back.
 */
using SellaNex.Assets.ExternalAssets.Export;
using SellaNex.Presentation.ViewModel.Visuals.ExternalAsset;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections.Generic;

namespace SellaNex.Presentation.Services
{
    public interface IPlayerExportInterfaceService : IIFWExportInterfaceService, IIFWService, IIFWServicesClient
    {
        List<ExternalAssetVM> GetExportInterfaces();

        void RegisterExportInterface(ExternalAssetVM externalAsset);
        void UnregisterExportInterface(ExternalAssetVM externalAsset);
    }
}
