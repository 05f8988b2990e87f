/*
 * Declares a host that takes input requests and exposes the input visual shown for them. A request
 * arrives through HandleInputRequest, whose bool result tells whether it was handled.
 * RequestContext and CurrentInputVisual are read-only, and CurrentInputVisualChanged announces a
 * new visual.
 */
using System.ComponentModel;
using SellaNex.Assets.AssetViews;
using SellaNex.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Inputs
{
  public interface IIFWInputHost : IIFWServicesClient
  {
    /// <summary>
    /// IsBrowsable = false keeps this flag off the composer's browsable list while it stays exposed
    /// to view models.
    /// </summary>
    [IFWComposer(Description = "Indicates if the input host is enabled or not", DisplayedName = "Input host enabled", Category = "Input", IsBrowsable = false)]
    [IFWViewModelInterfaceProperty]
    bool InputHostIsEnabled { get; set; }

    IFWInputRequestContext RequestContext { get; }

    /// <summary>
    /// Expose directly la vue de l'input visual actif
    /// </summary>
    IFWInputVisualVM CurrentInputVisual { get; }

    /// <summary>
    /// Raised when CurrentInputVisual changed
    /// </summary>
    [IFWViewModelInterfaceEvent(Description = "Raised when CurrentInputVisual property changed")]
    event IFWPropertyChangedEventHandler<IFWInputVisualVM> CurrentInputVisualChanged;

    bool HandleInputRequest(IFWInputRequestContext refContext);
  }
}
