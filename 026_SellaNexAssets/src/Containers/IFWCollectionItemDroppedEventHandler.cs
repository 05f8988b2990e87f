/*
 * Handler signature for a collection item dropped within the view model tree.
 */
using SellaNex.Assets.Visuals;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Containers
{
    public delegate void IFWCollectionItemDroppedEventHandler(IFWTreeViewModel refSource, IFWCollectionItemDroppedEventArgs e);
}
