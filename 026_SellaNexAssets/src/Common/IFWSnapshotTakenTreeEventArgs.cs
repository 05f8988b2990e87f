/*
 * Carries a captured snapshot through the view-model tree: the image object, its URI, source name,
 * size, position and orientation. The constructor sets every value and fixes the routed event to
 * SNAPSHOT_TAKEN. Setters are protected, so outside code can only read the values. The attributes
 * expose each property to the view-model interface and the composer. Only the URI, width and
 * height are marked browsable.
 */
using System;

using SellaNex.Assets.Composites;
using SellaNex.Attributes;

using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.SystemCore;

namespace SellaNex.Assets.Common
{
    public class IFWSnapshotTakenTreeEventArgs : IFWTreeEventArgs
    {
        [IFWComposer(Description = "Indicates the snapshot URI", DisplayedName = "Snapshot URI", Category = " ", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public Uri SnapshotUri
        {
            get;
            protected set;
        }

        /// <summary>
        /// The image is typed as Object, so consumers must cast it to whatever image type the
        /// producer supplied.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the snapshot image", DisplayedName = "Snapshot", Category = " ", IsBrowsable = false)]
        public Object Snapshot
        {
            get;
            protected set;
        }
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the snapshot source", DisplayedName = "SnapshotSourceName", Category = " ", IsBrowsable = false)]
        public String SnapshotSourceName
        {
            get;
            protected set;
        }

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the snapshot image width", DisplayedName = "Snapshot width", Category = " ", IsBrowsable = true)]
        public Double SnapshotWidth
        {
            get;
            protected set;
        }

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the snapshot image height", DisplayedName = "Snapshot height", Category = " ", IsBrowsable = true)]
        public Double SnapshotHeight
        {
            get;
            protected set;
        }

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the snapshot position X", DisplayedName = "X", Category = " ", IsBrowsable = false)]
        public Double X
        {
            get;
            protected set;
        }

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the snapshot position Y", DisplayedName = "Y", Category = " ", IsBrowsable = false)]
        public Double Y
        {
            get;
            protected set;
        }

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the snapshot orientation", DisplayedName = "Orientation", Category = " ", IsBrowsable = false)]
        public Double Orientation
        {
            get;
            protected set;
        }

        #region Constructor

        /// <summary>
        /// Values are stored as given, with no checks, so null image, URI or name arguments stay
        /// null.
        /// </summary>
        public IFWSnapshotTakenTreeEventArgs(IFWTreeViewModel refSource, Object snapshot, Uri snapshotUri, String snapshotSource, Double width, Double height, Double x, Double y, Double orientation)
            : base(IFWSnapshotTakenTreeEventArgs.SNAPSHOT_TAKEN, refSource)
        {
            Snapshot = snapshot;
            SnapshotUri = snapshotUri;
            SnapshotSourceName = snapshotSource;
            SnapshotWidth = width;
            SnapshotHeight = height;
            X = x;
            Y = y;
            Orientation = orientation;
        }
        #endregion

        #region Constants

        /// <summary>
        /// One static event instance is shared by all snapshot args. It routes directly and stays
        /// dispatched until a handler uses it.
        /// </summary>
        public static IFWTreeEvent SNAPSHOT_TAKEN = new IFWDispatchableTreeEvent("SnapshotTaken", IFWRoutingMode.Direct, IFWDispatchingModes.eDispatchedUntilUsed);
        #endregion
    }
}
