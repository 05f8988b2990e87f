/*
 * Reports a whole map viewport in one tree event. The constructor hands the shared
 * VIEWPORT_CHANGED event, named "MapViewportChanged", and the source view model to the
 * IFWTreeEventArgs base, then stores latitude, longitude and zoom. Unlike the latitude and zoom
 * change args, it keeps only the new position and no previous values.
 */
using SellaNex.Assets.Composites;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Collections.CollectionViews
{
    public class IFWMapViewportChangedTreeEventArgs : IFWTreeEventArgs
    {
        #region IFWTreeEvent

        /// <summary>
        /// Created once for the type and passed to the base constructor by every instance, so all
        /// viewport change args share this one event object.
        /// </summary>
        public static IFWTreeEvent VIEWPORT_CHANGED = new IFWDispatchableTreeEvent
            ("MapViewportChanged", IFWRoutingMode.Unspecified, IFWDispatchingModes.ByRoutedEventArgs);

        #endregion

        #region Methods

        /// <summary>
        /// The parameter order is latitude, longitude, zoom; all three are doubles, so swapping the
        /// first two still compiles but stores each coordinate in the other property. No range
        /// check is made.
        /// </summary>
        public IFWMapViewportChangedTreeEventArgs(IFWTreeViewModel refSource, double latitude, double longitude, double zoom)
            : base(VIEWPORT_CHANGED, refSource)
        {
            Latitude = latitude;
            Longitude = longitude;
            Zoom = zoom;
        }

        #endregion

        #region Properties

        #region Zoom

        [IFWComposer(Description = "Indicates the new zoom.",
               DisplayedName = "Zoom",
               Category = " ",
               IsBrowsable=true)]
        [IFWViewModelInterfaceProperty]
        public double Zoom { get; protected set; }

        #endregion

        #region Latitude

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the new latitude.",
               DisplayedName = "Latitude",
               Category = " ",
               IsBrowsable=true)]
        public double Latitude { get; protected set; }

        #endregion

        #region Longitude

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the new longitude.",
               DisplayedName = "Longitude",
               Category = " ",
               IsBrowsable=true)]
        public double Longitude { get; protected set; }

        /// <summary>
        /// Heading has no constructor parameter, so it stays at the default 0 unless a subclass
        /// assigns it through the protected setter.
        /// </summary>
        [IFWComposer(Description="Indicates the new heading.",
               DisplayedName="Heading",
               Category=" ",
               IsBrowsable=false)]
        [IFWViewModelInterfaceProperty]
        public double Heading { get; protected set; }
        #endregion

        #endregion
    }
}
