using System.ComponentModel;
using SellaNex.Interfaces;

namespace SellaNex.Assets.Patterns.Extensible
{
  /// <summary>
  /// Un IFWExtender est une classe génératrice d'extension
  /// </summary>
  public interface IIFWExtender :
    IIFWReferencable,
    INotifyPropertyChanged
  {
    /// <summary>
    /// Enregistre un objet extensible auquel on assigne des extensions
    /// </summary>
    /// <param name="refExtensible">L'objet auquel on assigne des extensions</param>
    /// <returns>true si l'enregistrement a été un succès false sinon</returns>
    bool RegisterExtensible(IIFWExtensible refExtensible);

    /// <summary>
    /// Dés enregistre un objet extensible auquel on assigne des extensions
    /// </summary>
    /// <param name="refExtensible">L'objet auquel on assigne des extensions</param>
    /// <returns>true si la dés enregistrement a été un succès false sinon</returns>
    bool UnregisterExtensible(IIFWExtensible refExtensible);
  }
}
