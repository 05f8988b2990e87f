using SellaNex.Assets.Contracts;
using SellaNex.DataModel;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Patterns.Extensible
{
  /// <summary>
  /// An hold an IFWModelWrapperExtensionVM linked to one or multiple IIFWModelWrapper types
  /// </summary>
  public interface IIFWModelWrapperExtender :
    IIFWActivityContract,
    IIFWExtender
  {
    /// <summary>
    /// Creates an extension for a model without linking it to an extensible;
    /// UnregisterExtensionWithoutExtensible undoes this.
    /// </summary>
    IFWModelWrapperExtensionVM PrepareExtensionWithoutExtensible(IFWAbstractModel refModel);
    void UnregisterExtensionWithoutExtensible(IFWModelWrapperExtensionVM refExtension);

    /// <summary>
    /// Tells whether an extension already exists for the model.
    /// </summary>
    bool ExistsExtensionForModel(IFWAbstractModel refModel);
  }



  /// <summary>
  /// An hold an IFWModelWrapperExtensionVM linked to one or multiple IIFWModelWrapper types
  /// </summary>
  public interface IIFWModelWrapperExtender<T, U, V> : 
    IIFWModelWrapperExtender,
    Patterns.DataListener.IIFWListener<U> 
    where T : IFWAbstractModel
    where U : class, IIFWModelWrapper<T>
    where V :  IFWModelWrapperExtensionVM, new()
  {
    /// <summary>
    /// V must have a parameterless constructor, so the extender can create extensions itself.
    /// </summary>
    V GetExtensionForModel(T refModel);
  }

  /// <summary>
  /// un projet regroupe une liste de document, ayant tous un même modèle
  /// </summary>
  public interface IIFWModelWrapper<T> : 
    IIFWContract,
    IIFWExtensible
    where T : IFWAbstractModel
  {
    /// <summary>
    /// modèle du document, défini ses caractéristiques
    /// </summary>
    [IFWViewModelInterfaceProperty]
    T Model { get; set; }


    /// <summary>
    /// Raised through the view-model tree when Model changes.
    /// </summary>
    [IFWViewModelInterfaceEvent]
    event IFWTreeEventHandler ModelChanged;
  }
}
