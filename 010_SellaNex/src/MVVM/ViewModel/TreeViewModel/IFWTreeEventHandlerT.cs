/*
 * Generic tree event handler whose argument type must derive from IFWTreeEventArgs.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.MVVM.ViewModel.TreeViewModel
{
    public delegate void IFWTreeEventHandler<T>(IFWTreeViewModel refSource, T refArgs) where T : IFWTreeEventArgs;
}
