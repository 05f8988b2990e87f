/*
 * Handler signature for collection export events from the view model tree.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Containers
{
    public delegate void IFWCollectionExportEventHandler(IFWTreeViewModel refSource, IFWCollectionExportEventArgs e);
}
