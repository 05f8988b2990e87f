/*
 * Defines the event arguments sent with the tree event "ItemAdded", which carry the exportable
 * item that was added. The constructor always passes the static ITEM_ADDED key to the base, so
 * every instance is raised under that key.
 */
using System;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Attributes;
using SellaNex.Assets.ExternalAssets.Export;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Activities.EventArgs
{
    public class IFWExportItemAddedTreeEventArgs : IFWTreeEventArgs
    {
        public static IFWTreeEvent ITEM_ADDED = new IFWTreeEvent("ItemAdded", IFWRoutingMode.Unspecified);

        
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Item", Category = " ", Description = "Indicates the item", IsBrowsable = true)]
        public IIFWExportable Item
        {
            get;
            protected set;
        }

        public IFWExportItemAddedTreeEventArgs(IFWTreeViewModel refSource, IIFWExportable refItem)
            : base(ITEM_ADDED, refSource)
        {
            // The item is stored as given, with no null check; the protected setter lets only this
            // class and subclasses change it afterwards.
            Item = refItem;
        }
    }
}
