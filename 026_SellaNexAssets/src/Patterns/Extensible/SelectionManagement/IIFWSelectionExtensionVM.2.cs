using SellaNex.Assets.Advanced.ResizeGrip;
using SellaNex.Assets.Contracts.Viewers;
using SellaNex.Assets.Patterns.Extensible.SelectionManagement;
using SellaNex.DataModel.CompositionDocument;
using SellaNex.MVVM.Services.InteractionBroker;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Patterns.Extensible.SelectionManagement
{
  /// <summary>
  /// Receives the requested IsSelected value and the extension, and returns a bool.
  /// </summary>
  public delegate bool IFWSelectionExtensionEvaluateIsSelectedDelegate(bool bNewIsSelectedValue, IIFWSelectionExtensionVM refSource);


  /// <summary>
  /// Selection state stored as an extension on an object.
  /// </summary>
  public interface IIFWSelectionExtensionVM : IIFWExtension
  {
    /// <summary>
    /// Read-only here; selection changes go through the methods below.
    /// </summary>
    bool IsSelected { get; }
    event IFWPropertyChangedEventHandler<bool> IsSelectedChanged;

    /// <summary>
    /// Evaluation delegate that can be replaced at runtime; the change event reports a new
    /// delegate.
    /// </summary>
    IFWSelectionExtensionEvaluateIsSelectedDelegate EvaluateIsSelectedDelegate { get; set; }
    event IFWPropertyChangedEventHandler<IFWSelectionExtensionEvaluateIsSelectedDelegate> EvaluateIsSelectedDelegateChanged;

    /// <summary>
    /// The model parameter is optional and defaults to null.
    /// </summary>
    void AddToSelection(DataModel.IFWAbstractModel refModel = null);
    void RemoveFromSelection(DataModel.IFWAbstractModel refModel = null);
    void ClearFromSelection(DataModel.IFWAbstractModel refModel = null);
  }
}
