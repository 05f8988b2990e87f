using System.ComponentModel;
using SellaNex.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Assets.Patterns.Extensible
{

  /// <summary>
  /// Un objet extensible est un objet ou plusieurs objets IFWExtension
  /// sont ajouté afin de donner des propriétés dynamiques supplémentaires
  /// </summary>
  public interface IIFWExtensible :
    IIFWReferencable,
    INotifyPropertyChanged
  {

    /// <summary>
    /// Liste des extensions contenues par l'extensible
    /// </summary>
    IFWObservableCollection<IIFWExtension> Extensions
    { get; }

  }
}
