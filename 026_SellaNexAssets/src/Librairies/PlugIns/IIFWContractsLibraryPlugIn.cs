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
  [IFWViewModelInterface(Description = "IIFWContractsLibraryPlugIn", Version = 1.0)]
  public interface IIFWContractsLibraryPlugIn : IIFWLibraryPlugIn
  {
    /// <summary>
    /// Lists contracts; GetInfos looks up one contract by type.
    /// </summary>
    List<IFWContractInfos> ListAvailableContracts();
    IFWContractInfos GetInfos(Type typContract);
  }
}
