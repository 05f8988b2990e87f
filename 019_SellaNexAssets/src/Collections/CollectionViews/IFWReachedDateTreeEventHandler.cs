/*
 * Handler signature for tree events raised when a date is reached.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Collections.CollectionViews
{
    public delegate void IFWReachedDateTreeEventHandler(IFWTreeViewModel refSource, IFWReachedDateTreeEventArgs e);
}
