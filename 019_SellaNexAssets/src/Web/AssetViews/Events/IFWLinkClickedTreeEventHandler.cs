/*
 * Handler signature for link-clicked tree events, receiving the source tree view model.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Web.AssetViews.Events
{
    public delegate void IFWLinkClickedTreeEventHandler(IFWTreeViewModel refSource, IFWLinkClickedTreeEventArgs e);
}
