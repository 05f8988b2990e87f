using SellaNex.Assets.AssetViews;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Infos;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;

namespace SellaNex.Assets.Services
{
    /// <summary>
    /// Defining an interface for a library containing asset views
    /// </summary>
    [IFWViewModelInterface(Description = "IIFWAssetViewsLibrary", Version = 1.0)]
    public interface IIFWAssetViewsLibrary : IIFWService, IIFWServicesClient
    {
        #region Methods

        /// <summary>
        ///  Returns all existing asset views.
        /// </summary>
        List<IFWAssetViewInfos> ListAvailableAssetViews();

        /// <summary>
        /// Returns all existing asset viewx for a given contract.
        /// </summary>
        /// <param name="refContractInfos">Informations on the requested contract</param>
        /// <returns>List of all available asset views that support the required contract</returns>
        List<IFWAssetViewInfos> ListAvailableAssetViewsForContract(IFWContractInfos refContractInfos);

        /// <summary>
        /// Returns all asset views available for a given domain component.
        /// </summary>
        /// <param name="refDomainComponentInfos">Informations on the domain component</param>
        /// <returns>A list containing information on the available asset views in the context of the domain component requested</returns>
        List<IFWAssetViewInfos> ListAvailableAssetViewsForDomainComponent(IFWDomainComponentInfos refDomainComponentInfos);

        /// <summary>
        /// Returns all advised'available asset views for a given domain component.
        /// </summary>
        /// <param name="refDomainComponentInfos">Informations on the domain component</param>
        /// <returns>A list containing information on the advised available asset views in the context of the domain component requested</returns>
        List<IFWAssetViewInfos> ListAdvisedAssetViewsForDomainComponent(IFWDomainComponentInfos refDomainComponentInfos);
        
        /// <summary>
        /// Returns all existing asset views for a given domain component.
        /// </summary>
        /// <param name="refDomainComponent">Concerned domain component</param>
        /// <returns>List of all available asset views for the domain component</returns>
        List<IFWAssetViewInfos> ListAvailableAssetViewsForDomainComponent(IFWDomainComponentVM refDomainComponent);

        /// <summary>
        /// Returns the default asset view for a given contract.
        /// </summary>
        /// <param name="refContractInfos">Contract on which the default asset view must support</param>
        /// <returns>The default asset view supporting the wanted contract</returns>
        IFWAssetViewInfos GetDefaultAssetViewsForContract(IFWContractInfos refContractInfos);
        
        /// <summary>
        /// Gets the informations on the default asset view 
        /// </summary>
        /// <param name="refDomainComponentInfo">Information on doamin component concerned</param>
        /// <returns>Information on the default asset view</returns>
        IFWAssetViewInfos GetDefaultAssetViewsForDomainComponent(IFWDomainComponentInfos refDomainComponentInfo);

        /// <summary>
        /// Returns the default asset view corresponding to a given domain component
        /// </summary>
        /// <param name="refDomainComponent">Concerned domain component</param>
        /// <returns>Information on the default asset view</returns>
        IFWAssetViewInfos GetDefaultAssetViewsForDomainComponent(IFWDomainComponentVM refDomainComponent);

        /// <summary>
        /// Create an instance of a asset view view model.
        /// </summary>
        /// <param name="refAssetViewInfos">Informations on the asset view view model to create</param>
        /// <returns>A new instance of the required asset view view model</returns>
        IFWAssetViewVM Create(IFWAssetViewInfos refAssetViewInfos);

        /// <summary>
        /// Returns informations for a asset view given its type.
        /// </summary>
        /// <param name="typAssetView">AssetView type</param>
        /// <returns>Informations on the concerned asset view</returns>
        IFWAssetViewInfos GetInfos(Type typAssetView);

        /// <summary>
        /// Returns informations for a asset view given its name.
        /// </summary>
        /// <param name="strName">AssetView name (name of its type)</param>
        /// <returns>Informations on the concerned asset view</returns>
        IFWAssetViewInfos GetInfos(string strName);

        #endregion
    }
}
