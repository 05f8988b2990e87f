/*
 * Declares a library plugin that creates a view control for a given view and renderer name.
 */
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;

using SellaNex.Assets.Common;
using SellaNex.Assets.Controls;

namespace SellaNex.Assets.Librairies.PlugIns
{
  /// <summary>
  /// Versioned 1.0 through IFWViewModelInterface, like the other described library plugins.
  /// </summary>
  [IFWViewModelInterface(Description = "IIFWViewControlsLibraryPlugIn", Version = 1.0)]
  public interface IIFWViewControlsLibraryPlugIn : IIFWLibraryPlugIn
  {
    IIFWViewControl CreateViewControlInstance(IFWAbstractViewVM refView, string strPlugInRenderer);
  }
}
