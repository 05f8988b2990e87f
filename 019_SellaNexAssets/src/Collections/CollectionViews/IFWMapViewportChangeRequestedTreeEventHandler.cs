/*
 * Handler signature for tree events that ask a map to change its viewport, taking the source tree
 * view model and the request args.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Collections.CollectionViews
{
    public delegate void IFWMapViewportChangeRequestedTreeEventHandler(IFWTreeViewModel refSource, IFWMapViewportChangeRequestedTreeEventArgs e);
}
