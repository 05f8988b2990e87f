/*
 * Registers a view model as the default view for assets meeting the thumbnailable contract, hidden
 * from the composer's browsable lists. It turns snapshots off when built, and re-declares the
 * snapshot event and method only to attach interface attributes, leaving the behaviour to the base
 * class.
 */
using System.Diagnostics.CodeAnalysis;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Common;
using SellaNex.Assets.Features.Contracts;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Medias.AssetViews
{
    [IFWAssetViewDefinition(Name= "DefaultThumbnail", ContractType = typeof(IIFWThumbnailable))]
    [IFWComposer(DisplayedName = "Default thumbnail", IsBrowsable = false)]
    public class IFWDefaultThumbnailableViewVM : IFWAssetViewVM<IIFWThumbnailable>
    {
        // Constructor
        public IFWDefaultThumbnailableViewVM()
        {
            // Each instance starts with snapshots off; what the flag gates lies in the base class.
            IsSnapshotEnabled = false;
        }

        #region Snapshot
        /// <summary>
        /// The override adds no logic, so the suppression silences the redundant-member warning
        /// while the attributes mark the event for bubbling tree routing.
        /// </summary>
        [SuppressMessage("ReSharper", "RedundantOverridenMember")]
        [IFWComposer(DisplayedName = "Snapshot is taken", Description = "Raised when a snapshot is taken", Category = "Snapshot", IsBrowsable = false)]
        [IFWViewModelInterfaceEvent(Description = "a snapshot is taken")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        public override event IFWSnapshotTakenTreeEventHandler SnapshotTaken
        {
            // Add and remove must use the same routed-event key, or a removed handler would stay
            // registered.
            add { AddTreeEventHandler(IFWSnapshotTakenTreeEventArgs.SNAPSHOT_TAKEN, value); }
            remove { RemoveTreeEventHandler(IFWSnapshotTakenTreeEventArgs.SNAPSHOT_TAKEN, value); }
        }

        [IFWComposer(DisplayedName = "Take Snapshot", Description = "Save a snapshot of the thumbnail for export.", Category = "Snapshot", SubCategory = " ", Family = " ", IsBrowsable = false)]
        [IFWViewModelInterfaceMethod(Description = "Take a snapshot")]
        public override void TakeSnapshot()
        {
            // Delegates entirely to the base implementation.
            base.TakeSnapshot();
        }
        #endregion
    }
}
