/*
 * Carries the new number of selected items as a tree event argument, bound to one static cascading
 * SelectedItemsCountChanged tree event that the selection view model raises and registers handlers
 * against.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Patterns.Extensible.SelectionManagement.Events
{
    public class IFWSelectedItemsCountChangedEventArgs : IFWTreeEventArgs<int>
    {
        public static IFWTreeEvent SelectedItemsCountChangedEvent = new IFWTreeEvent("SelectedItemsCountChanged", IFWRoutingMode.Cascading);

        public IFWSelectedItemsCountChangedEventArgs(IFWTreeViewModel refSource, int refItemsCount)
            : base(SelectedItemsCountChangedEvent, refSource, refItemsCount)
        {
        }
    }
}
