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
  [IFWViewModelInterface(Description = "IIFWCollectionViewsLibraryPlugIn", Version = 1.0)]
  public interface IIFWCollectionViewsLibraryPlugIn : IIFWLibraryPlugIn
  {
    /// <summary>
    /// Lists the collection views the plug-in provides; GetInfos looks up one of them by type.
    /// </summary>
    List<IFWCollectionViewInfos> ListAvailableCollectionViews();
    IFWCollectionViewInfos GetInfos(Type typCollectionView);
  }
}
