/*
 * Declares a library plugin that lists the asset views it provides, either all of them, filtered
 * by contract or by domain component, or as advised for a domain component, and returns the infos
 * for a given view type.
 */
using System;
using System.Collections.Generic;

using SellaNex.Attributes;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Infos;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Librairies.PlugIns
{
  /// <summary>
  /// Interface de base des plugIn permettant de charger des vues pour les composants système
  /// </summary>
  [IFWViewModelInterface(Description="IIFWAssetViewsLibraryPlugIn", Version=1.0)]
  public interface IIFWAssetViewsLibraryPlugIn : IIFWLibraryPlugIn
  {
    List<IFWAssetViewInfos> ListAvailableAssetViews();
    List<IFWAssetViewInfos> ListAvailableAssetViewsForContract(IFWContractInfos refContractInfos);
    List<IFWAssetViewInfos> ListAvailableAssetViewsForDomainComponent(IFWDomainComponentInfos refDomainComponentInfos);
    /// <summary>
    /// Overload that takes a domain component view model instead of its infos.
    /// </summary>
    List<IFWAssetViewInfos> ListAvailableAssetViewsForDomainComponent(IFWDomainComponentVM refDomainComponent);
    List<IFWAssetViewInfos> ListAdvisedAssetViewsForDomainComponent(IFWDomainComponentInfos refDomainComponentInfos);
    IFWAssetViewInfos GetInfos(Type typAssetView);
  }

}
