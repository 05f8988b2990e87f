/*
 * Defines the event arguments for the tree event "ItemRemoved", which carry the exportable item
 * that was removed. Apart from its event key it matches the "ItemAdded" arguments: the constructor
 * passes ITEM_REMOVED and the source to the base.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Attributes;
using SellaNex.Assets.ExternalAssets.Export;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Events
{
    public class IFWExportItemRemovedTreeEventArgs : IFWTreeEventArgs
    {
        /// <summary>
        /// Every instance uses this one shared key, so handlers registered against it receive these
        /// arguments.
        /// </summary>
        public static IFWTreeEvent ITEM_REMOVED = new IFWTreeEvent("ItemRemoved", IFWRoutingMode.Unspecified);

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Item", Category = " ", Description = "Indicates the item", IsBrowsable = true)]
        public IIFWExportable Item
        {
            get;
            protected set;
        }

        public IFWExportItemRemovedTreeEventArgs(IFWTreeViewModel refSource, IIFWExportable refItem)
            : base(ITEM_REMOVED, refSource)
        {
            Item = refItem;
        }
    }
}
