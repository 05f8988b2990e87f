using System;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Inputs.EventArgs
{
  /// <summary>
  /// Delegate for input requests, receiving the tree view model that raised the request.
  /// </summary>
  public delegate void IFWInputRequestedEventHandler(IFWTreeViewModel refSource, IFWInputRequestedEventArgs e);
}
