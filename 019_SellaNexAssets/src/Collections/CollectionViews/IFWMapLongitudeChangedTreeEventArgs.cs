/*
 * Carries a longitude change as a tree event that is routed in cascading mode. The event is
 * declared as dispatchable with the eDispatchedUntilUsed mode. The constructor ties every instance
 * to the one static LONGITUDE_CHANGED event and records both the previous and the new longitude.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.Composites;
using IFW = SellaNex;
using IFW_IF_ViewModel_Property = SellaNex.MVVM.ViewModel.Attributes.IFWViewModelInterfacePropertyAttribute;

namespace SellaNex.Assets.Collections.CollectionViews
{
    /// <summary>
    /// Represents the service arguments of LongitudeChanged event.
    /// </summary>
    public class IFWMapLongitudeChangedTreeEventArgs : IFWTreeEventArgs
    {
        #region Public static events
        /// <summary>
        /// Identify the LongitudeChanged event.
        /// </summary>
        public static IFWTreeEvent LONGITUDE_CHANGED = new IFW.Assets.Composites.IFWDispatchableTreeEvent("LongitudeChanged", IFWRoutingMode.Cascading, IFWDispatchingModes.eDispatchedUntilUsed);
        #endregion

        #region Public methods
        /// <summary>
        /// Only the constructor or a subclass can set this value. Handlers read it and cannot
        /// change it.
        /// </summary>
        [IFW.Attributes.IFWComposerAttribute(Description = "Indicates the old value.", DisplayedName = "Old value", Category = " ", IsBrowsable = true)]
        [IFW_IF_ViewModel_Property]
        public double OldLongitude { get; protected set; }

        [IFW.Attributes.IFWComposerAttribute(Description = "Indicates the new value.", DisplayedName = "New value", Category = " ", IsBrowsable = true)]
        [IFW_IF_ViewModel_Property]
        public double NewLongitude { get; protected set; }
        #endregion


        #region Constructors
        /// <summary>
        /// Creates a new instance of <see cref="IFWMapLongitudeChangedTreeEventArgs"/>.
        /// </summary>
        /// <param name="refSource">The source of the event.</param>
        public IFWMapLongitudeChangedTreeEventArgs(IFWTreeViewModel refSource, double dOldLongitude, double dNewLongitude)
            : base(IFWMapLongitudeChangedTreeEventArgs.LONGITUDE_CHANGED, refSource)
        {
            // Both values are stored exactly as passed. They are not range checked or normalized,
            // so the caller decides which units and bounds apply.
            this.OldLongitude = dOldLongitude;
            this.NewLongitude = dNewLongitude;
        }
        #endregion
    }
}
