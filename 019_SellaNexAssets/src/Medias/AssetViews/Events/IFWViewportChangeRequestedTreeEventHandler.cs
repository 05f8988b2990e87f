/*
 * Delegate for viewport change requests, taking the IFWTreeViewModel source and matching args.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.Medias.AssetViews.Events;

namespace SellaNex.Assets.Medias.AssetViews.Events
{

    public delegate void IFWViewportChangeRequestedTreeEventHandler(IFWTreeViewModel refSource, IFWViewportChangeRequestedTreeEventArgs e);

}
