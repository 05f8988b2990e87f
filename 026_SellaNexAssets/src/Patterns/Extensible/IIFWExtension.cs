using System.ComponentModel;
using SellaNex.Interfaces;

namespace SellaNex.Assets.Patterns.Extensible
{

  /// <summary>
  /// Une extension est un composant ajouté à un objet ultérieurement qui ajoute
  /// des propriétés ou des fonctionnalités. Cela permet l'utilisation de plusieurs
  /// extensions potentiellement incompatibles
  /// </summary>
  public interface IIFWExtension :
    IIFWReferencable, 
    INotifyPropertyChanged
  {

    /// <summary>
    /// The extender that produced this extension.
    /// </summary>
    IIFWExtender Extender { get; set; }
    
  }
}
