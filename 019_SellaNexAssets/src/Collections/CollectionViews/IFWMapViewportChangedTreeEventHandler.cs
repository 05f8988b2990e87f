/*
 * Handler signature for tree events raised after a map viewport changed.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Collections.CollectionViews
{
    public delegate void IFWMapViewportChangedTreeEventHandler(IFWTreeViewModel refSource, IFWMapViewportChangedTreeEventArgs e);
}
