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
  [IFWViewModelInterface(Description = "IIFWInputVisualViewsLibraryPlugIn", Version = 1.0)]
  public interface IIFWInputVisualViewsLibraryPlugIn : IIFWLibraryPlugIn
  {
    /// <summary>
    /// Lists input visual views, families and variations separately; GetInfos looks up one view by
    /// type.
    /// </summary>
    List<IFWInputVisualViewInfos> ListAvailableInputVisualViews();
    List<IFWInputVisualFamilyInfos> ListAvailableInputVisualFamilies();
    List<IFWInputVisualVariationInfos> ListAvailableInputVisualVariations();
    IFWInputVisualViewInfos GetInfos(Type typInputVisualView);
  }
}
