using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Collections.CollectionAssetViews.Events
{
    /// <summary>
    /// <see cref="IIFWTreeViewModel"/> event handler.
    /// </summary>
    /// <param name="refSource"><see cref="IIFWTreeViewModel"/> reference.</param>
    /// <param name="e">IFWReachedIndexTreeEventArgs instance containing the event data.</param>
    public delegate void IFWReachedIndexTreeEventHandler(IFWTreeViewModel refSource, IFWReachedIndexTreeEventArgs e);
}
