/*
 * Declares two tree event delegates, for 3D viewport changes and change requests, each taking the
 * IFWTreeViewModel source.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.Medias.AssetViews.Events;

namespace SellaNex.Assets.Medias.AssetViews.Events
{

    public delegate void IFW3DViewportChangedTreeEventHandler(IFWTreeViewModel refSource, IFW3DViewportChangedTreeEventArgs e);

    public delegate void IFW3DViewportChangeRequestedTreeEventHandler(IFWTreeViewModel refSource, IFW3DViewportChangeRequestedTreeEventArgs e);

}
