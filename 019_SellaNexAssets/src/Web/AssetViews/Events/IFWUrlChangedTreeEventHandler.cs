/*
 * Handler signature for URL-changed tree events, receiving the source tree view model.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Web.AssetViews.Events
{
    public delegate void IFWUrlChangedTreeEventHandler(IFWTreeViewModel refSource, IFWUrlChangedTreeEventArgs e);
}
