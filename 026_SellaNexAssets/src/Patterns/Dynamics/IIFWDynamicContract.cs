using System.Collections.Generic;
using SellaNex.Assets.Contracts;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Patterns.Dynamics
{
  /// <summary>
  /// Un contrat dynamique est un contrat permet la gestion de propriétés additionnelles propre à chaque instance et non à chaque classe comme pour les contrats basés sur la classe AbstractContractVM
  /// Cela donne entre autres, la possibilité de gérer les modèles de conteneur dynamique de construction de document
  /// </summary>
  [System.Obsolete]
  public interface IIFWDynamicContract : IIFWContract
  {
    /// <summary>
    /// A tree event exposed through the view-model interface.
    /// </summary>
    [IFWViewModelInterfaceEvent]
    [IFWViewModelInterfaceTreeEvent]
    event MVVM.ViewModel.TreeViewModel.IFWTreeEventHandler DynamicEvent;

    /// <summary>
    /// The event argument carries the name of the dynamic property involved.
    /// </summary>
    event System.EventHandler<IFWGenericEventArgs<string>> DynamicPropertyAdded;

    event System.EventHandler<IFWGenericEventArgs<string>> DynamicPropertyRemoved;

    event System.EventHandler<IFWGenericEventArgs<string>> DynamicPropertyValueChanged;

    /// <summary>
    /// Returns the names of the dynamic properties on this instance.
    /// </summary>
    List<string> GetDynamicProperties();

    bool HasDynamicProperty(string strPropertyName);

    /// <summary>
    /// Returns whether a value was found and passes it back through the out parameter.
    /// </summary>
    bool GetDynamicPropertyValue(string strPropertyName, out object refValue);
  }
}
