/*
 * Event arguments for a bubbling "ItemSelected" tree event whose source and Item are the same
 * selected TreeItemVM.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Composer.ViewModel.Selector
{
    /// <summary>ItemSelectedEventArgs contains informations about the <see cref="TreeItemVM" /> item that's 
    /// selected</summary>	

    public class ItemSelectedEventArgs : IFWTreeEventArgs
    {
        public TreeItemVM Item { get; protected set; }

        /// <summary>Constructor</summary>
        public ItemSelectedEventArgs(TreeItemVM refItem) : base(Event, refItem) 
        {
            // Item holds the same object the base receives as source.
            Item = refItem;
        }

        public static IFWTreeEvent Event = new IFWTreeEvent("ItemSelected", IFWRoutingMode.Bubbling);
    }
}
