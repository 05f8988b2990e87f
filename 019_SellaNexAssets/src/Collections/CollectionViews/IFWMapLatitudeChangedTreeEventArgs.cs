/*
 * Carries a latitude change through the tree event system. The constructor hands the shared
 * LATITUDE_CHANGED event and the source view model to the IFWTreeEventArgs base, then stores the
 * latitude before and after the change as plain doubles.
 */
using SellaNex.Assets.Composites;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Collections.CollectionViews
{
    public class IFWMapLatitudeChangedTreeEventArgs : IFWTreeEventArgs
    {
        #region IFWTreeEvent

        /// <summary>
        /// Created once for the type and passed to the base constructor by every instance, so all
        /// latitude change args share this one event object.
        /// </summary>
        public static IFWTreeEvent LATITUDE_CHANGED = new IFWDispatchableTreeEvent
            ("LatitudeChanged", IFWRoutingMode.Unspecified, IFWDispatchingModes.ByRoutedEventArgs);

        #endregion

        #region Methods

        /// <summary>
        /// Neither value is range-checked, so a latitude outside -90 to 90, NaN, or equal old and
        /// new values are stored exactly as passed.
        /// </summary>
        public IFWMapLatitudeChangedTreeEventArgs(IFWTreeViewModel refSource, double dOldLatitude, double dNewLatitude)
            : base(LATITUDE_CHANGED, refSource)
        {
            OldLatitude = dOldLatitude;
            NewLatitude = dNewLatitude;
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
        public double OldLatitude { get; protected set; }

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
        public double NewLatitude { get; protected set; }

        #endregion

        #endregion
    }
}
