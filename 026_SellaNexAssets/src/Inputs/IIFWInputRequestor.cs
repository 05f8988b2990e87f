using System.ComponentModel;

using SellaNex.Common;
using SellaNex.Attributes;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel.Attributes;

using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Inputs.Commands;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Inputs
{
  /// <summary>
  /// Interface commune à tous les assets demandant des inputs
  /// </summary>
  public interface IIFWInputRequestor
  {
    /// <summary>
    /// Has a setter as well as StartEdition and StopEdition, so edition can be toggled either way.
    /// </summary>
    bool IsInEdition { get; set; }

    /// <summary>
    /// FlowDirection of the input host area
    /// </summary>
    [IFWViewModelInterfaceProperty]
    [IFWComposer(Description = "Indicates the flow direction for input texts", DisplayedName = " ", Category = " ", IsBrowsable = false)]
    IFWFlowDirection FlowDirection { get; set; }

    /// <summary>
    /// Raised when an input is requested
    /// </summary>
    [IFWViewModelInterfaceEvent(Description = "Event raised when an input is requested")]
    [IFWViewModelInterfaceTreeEvent]
    event IFWTreeEventHandler InputRequested;

    /// <summary>
    /// Paired with InputRequested and raised when the input is given back.
    /// </summary>
    event IFWTreeEventHandler InputReleased;
    /// <summary>
    /// Returns whether the command was handled.
    /// </summary>
    bool HandleInputCommand(IIFWInputCommand refCommand);

    /// <summary>
    /// Starts and stops editing on the requestor.
    /// </summary>
    void StartEdition();
    void StopEdition();
  }

}
