/*
 * Handler signatures for snapshot, gesture and tap events; three take the tree view model as
 * source, while the tap-detection one takes a plain object sender.
 */
#region

using SellaNex.MVVM.ViewModel.TreeViewModel;

#endregion

namespace SellaNex.Assets.Common
{
    public delegate void IFWSnapshotTakenTreeEventHandler(IFWTreeViewModel refSource, IFWSnapshotTakenTreeEventArgs e);

    public delegate void IFWGestureDetectedTreeEventHandler(IFWTreeViewModel refSource, IFWGestureDetectedTreeEventArgs e);

    public delegate void IFWTapDetectionEventHandler(object sender, IFWTapDetectionEventArgs args);

    public delegate void IFWTappedTreeEventHandler(IFWTreeViewModel refSource, IFWTappedTreeEventArgs e);
}
