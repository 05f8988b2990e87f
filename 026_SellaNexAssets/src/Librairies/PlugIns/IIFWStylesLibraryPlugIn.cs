using System;
using System.Collections.Generic;
using SellaNex.Assets.Infos;

namespace SellaNex.Assets.Librairies.PlugIns
{
  /// <summary>
  /// Interface de base des plugIn permettant de charger des Styles pour les vues
  /// </summary>
  public interface IIFWStylesLibraryPlugIn : IIFWLibraryPlugIn
  {
    /// <summary>
    /// Styles are looked up per view type; a name selects one of the listed styles.
    /// </summary>
    IFWStyleInfos GetDefaultStyle(Type refViewType);
    List<IFWStyleInfos> ListStylesForView(Type refViewType);
    IFWStyleInfos GetStyleByName(Type refViewType, string strStyleName);
  }


}
