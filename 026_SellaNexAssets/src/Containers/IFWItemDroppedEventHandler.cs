/*
 * Handler signature for an item dropped within the view model tree.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Containers
{
    public delegate void IFWItemDroppedEventHandler(IFWTreeViewModel refSource, IFWItemDroppedEventArgs e);
}
