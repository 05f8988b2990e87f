/*
 * Carries a zoom change through the tree event system. The constructor hands the shared
 * ZOOM_CHANGED event and the source view model to the IFWTreeEventArgs base, then stores the zoom
 * before and after the change.
 */
using SellaNex.Assets.Composites;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Collections.CollectionViews
{
    public class IFWMapZoomChangedTreeEventArgs : IFWTreeEventArgs
    {
        #region IFWTreeEvent

        /// <summary>
        /// Created once for the type and passed to the base constructor by every instance, so all
        /// zoom change args share this one event object.
        /// </summary>
        public static IFWTreeEvent ZOOM_CHANGED = new IFWDispatchableTreeEvent
            ("ZoomChanged", IFWRoutingMode.Unspecified, IFWDispatchingModes.ByRoutedEventArgs);

        #endregion

        #region Methods

        /// <summary>
        /// Both zoom values are stored as given, with no range check and no check that they differ;
        /// for example old 3 and new 3 still yield a ZOOM_CHANGED args object.
        /// </summary>
        public IFWMapZoomChangedTreeEventArgs(IFWTreeViewModel refSource, double dOldZoom, double dNewZoom)
            : base(ZOOM_CHANGED, refSource)
        {
            OldZoom = dOldZoom;
            NewZoom = dNewZoom;
        }

        #endregion

        #region Properties

        #region OldValue

        /// <summary>
        /// Gets the old value.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the old value.",
               DisplayedName = "Old value",
               Category = " ",
               IsBrowsable=true)]
        public double OldZoom { get; protected set; }

        #endregion

        #region NewValue

        /// <summary>
        /// Gets the new value.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the new value.",
               DisplayedName = "New value",
               Category = " ",
               IsBrowsable=true)]
        public double NewZoom { get; protected set; }

        #endregion

        #endregion
    }
}
