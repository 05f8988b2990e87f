/*
 * Tree event handler variant carrying IFWTreeEventArgs parameterized by two reference types.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.MVVM.ViewModel.TreeViewModel
{
    public delegate void IFWTreeEventHandler<T, U>(IFWTreeViewModel refSource, IFWTreeEventArgs<T, U> refArgs) where T : class where U : class;
}
