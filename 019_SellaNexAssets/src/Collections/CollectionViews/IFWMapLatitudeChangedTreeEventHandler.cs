/*
 * Handler signature for map latitude change tree events, taking the source tree view model and its
 * args.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Collections.CollectionViews
{
    public delegate void IFWMapLatitudeChangedTreeEventHandler(IFWTreeViewModel refSource, IFWMapLatitudeChangedTreeEventArgs e);
}
