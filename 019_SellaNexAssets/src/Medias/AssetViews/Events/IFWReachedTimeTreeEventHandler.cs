/*
 * Delegate for reached-time tree events, taking the IFWTreeViewModel source and args.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.Medias.AssetViews.Events;

namespace SellaNex.Assets.Medias.AssetViews.Events
{

    public delegate void IFWReachedTimeTreeEventHandler(IFWTreeViewModel refSource, IFWReachedTimeTreeEventArgs e);
}
