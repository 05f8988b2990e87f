/*
 * Handler signature for activity notifications raised from a tree view model.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Composites
{
    public delegate void IFWActivityNotifiedHandler(IFWTreeViewModel source, IFWActivityNotifiedEventArgs refActivityNotifiedEventArgs);
}
