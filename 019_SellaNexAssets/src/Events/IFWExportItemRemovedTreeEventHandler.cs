/*
 * Handler signature for tree events raised when an export item is removed.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel;
using SellaNex.Interfaces;
using SellaNex.Assets.Contracts;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Events
{
    public delegate void IFWExportItemRemovedTreeEventHandler(IFWTreeViewModel refSource, IFWExportItemRemovedTreeEventArgs e);
}
