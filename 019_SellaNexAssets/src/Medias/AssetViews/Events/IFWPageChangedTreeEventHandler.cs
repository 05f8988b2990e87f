/*
 * Delegate for page-changed tree events, taking the IFWTreeViewModel source and args.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.Medias.AssetViews.Events;

namespace SellaNex.Assets.Medias.AssetViews.Events
{

    public delegate void IFWPageChangedTreeEventHandler(IFWTreeViewModel refSource, IFWPageChangedTreeEventArgs e);
   
}
