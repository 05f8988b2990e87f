/*
 * Declares a tree view-model event handler taking the source view model and its arguments.
 */
namespace SellaNex.MVVM.ViewModel.TreeViewModel
{
    public delegate void IFWTreeEventHandler(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs);
}
