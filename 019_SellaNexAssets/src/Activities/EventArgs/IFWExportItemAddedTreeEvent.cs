using SellaNex.Assets.ExternalAssets.Export;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System;

namespace SellaNex.Assets.Activities.EventArgs
{
    /// <summary>
    /// <see cref="IIFWTreeViewModel"/> event callback.
    /// </summary>
    /// <param name="refSource"><see cref="IIFWTreeViewModel"/> reference.</param>
    /// <param name="e"><see cref="IFWExportItemAddedTreeEventArgs"/> instance containing the event data.</param>
    public delegate void IFWExportItemAddedTreeEventHandler(IFWTreeViewModel refSource, IFWExportItemAddedTreeEventArgs e);
}
