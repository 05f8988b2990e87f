/*
 * Handler signature for interaction mode change tree events, receiving the source tree view model.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Web.AssetViews.Events
{
    public delegate void IFWInteractionModeChangedTreeEventHandler(IFWTreeViewModel refSource, IFWInteractionModeChangedTreeEventArgs e);
}
