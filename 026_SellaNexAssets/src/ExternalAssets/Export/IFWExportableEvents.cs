using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.ExternalAssets.Export
{
    public static class IFWExportableEvents
    {
        /// <summary>
        /// Tree event used when an asset has been authorized to be put into the sharing queue.
        /// </summary>
        public static IFWTreeEvent HasBeenSelectedForExportTreeEvent = new IFWTreeEvent("HasBeenSelectedForExport", IFWRoutingMode.Bubbling);

        /// <summary>
        /// Tree event used when an asset has been forbidden to be put into the sharing queue.
        /// </summary>
        public static IFWTreeEvent HasBeenUnselectedForExportTreeEvent = new IFWTreeEvent("HasBeenUnselectedForExport", IFWRoutingMode.Bubbling);
    }
}
