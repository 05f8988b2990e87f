using System;
using System.Collections.Generic;

using SellaNex.Attributes;
using SellaNex.Assets.Infos;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Librairies.PlugIns
{
  /// <summary>
  /// Interface de base des plugIn permettant de charger des vues pour les composants système
  /// </summary>
  [IFWViewModelInterface(Description = "IIFWDomainComponentsLibraryPlugIn", Version = 1.0)]
  public interface IIFWDomainComponentsLibraryPlugIn : IIFWLibraryPlugIn
  {
    /// <summary>
    /// Lists domain components, optionally narrowed to those that match a contract.
    /// </summary>
    List<IFWDomainComponentInfos> ListAvailableDomainComponents();
    List<IFWDomainComponentInfos> ListAvailableDomainComponentsForContract(IFWContractInfos refContractInfos);
    /// <summary>
    /// Looks up the infos for one domain component type.
    /// </summary>
    IFWDomainComponentInfos GetInfos(Type typDomainComponent);
  }
}
