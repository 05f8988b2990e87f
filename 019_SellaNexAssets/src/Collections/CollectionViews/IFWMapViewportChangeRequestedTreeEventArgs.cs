/*
 * Describes a request to move a map viewport, sent as a cascading tree event. The event is
 * dispatchable with the eDispatchedUntilUsed mode. Each instance names the requested area by two
 * corners, top left and bottom right, each given as a latitude and a longitude. All four values
 * are set once in the constructor and can only be read from outside.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.Composites;
using IFW = SellaNex;
using IFW_IF_ViewModel_Property = SellaNex.MVVM.ViewModel.Attributes.IFWViewModelInterfacePropertyAttribute;

namespace SellaNex.Assets.Collections.CollectionViews
{
    /// <summary>
    /// Represents the service arguments of viewport change request event.
    /// </summary>
    public class IFWMapViewportChangeRequestedTreeEventArgs : IFWTreeEventArgs
    {
        #region Public static events
        /// <summary>
        /// Identify the viewport change request event.
        /// Raised when a viewport change is requested.
        /// </summary>
        public static IFWTreeEvent VIEWPORT_CHANGE_REQUESTED = new IFW.Assets.Composites.IFWDispatchableTreeEvent("ViewportChangeRequested", IFWRoutingMode.Cascading, IFWDispatchingModes.eDispatchedUntilUsed);
        #endregion

        #region Public methods
        /// <summary>
        /// The top left corner is made of this latitude and LongitudeTopLeft. The bottom right
        /// corner is made of LatitudeBottomRight and LongitudeBottomRight.
        /// </summary>
        [IFW.Attributes.IFWComposerAttribute(Description = "Indicates the latitude (top left).", DisplayedName = "Top left latitude", Category = " ", IsBrowsable = true)]
        [IFW_IF_ViewModel_Property]
        public double LatitudeTopLeft { get; protected set; }

        [IFW.Attributes.IFWComposerAttribute(Description = "Indicates the longitude (top left).", DisplayedName = "Top left longitude", Category = " ", IsBrowsable = true)]
        [IFW_IF_ViewModel_Property]
        public double LongitudeTopLeft { get; protected set; }


        /// <summary>
        /// Nothing here checks that this latitude is below the top left one. Receivers get the
        /// corners exactly as the sender passed them.
        /// </summary>
        [IFW.Attributes.IFWComposerAttribute(Description = "Indicates the latitude (bottom right).", DisplayedName = "Bottom right latitude", Category = " ", IsBrowsable = true)]
        [IFW_IF_ViewModel_Property]
        public double LatitudeBottomRight { get; protected set; }

        /// <summary>
        /// Like the other three corner values, this one can be set only by the constructor or by a
        /// subclass.
        /// </summary>
        [IFW.Attributes.IFWComposerAttribute(Description = "Indicates the longitude (bottom right).", DisplayedName = "Bottom right longitude", Category = " ", IsBrowsable = true)]
        [IFW_IF_ViewModel_Property]
        public double LongitudeBottomRight { get; protected set; }
        #endregion


        #region Constructors
        /// <summary>
        /// Creates a new instance of <see cref="IFWMapViewportChangeRequestedTreeEventArgs"/>.
        /// </summary>
        /// <param name="refSource">The source of the event.</param>
        public IFWMapViewportChangeRequestedTreeEventArgs(IFWTreeViewModel refSource, double dLatitudeTopLeft, double dLongitudeTopLeft, double dLatitudeBottomRight, double dLongitudeBottomRight)
            : base(IFWMapViewportChangeRequestedTreeEventArgs.VIEWPORT_CHANGE_REQUESTED, refSource)
        {
            // The four arguments map one to one onto the four properties. The order of the
            // parameters is latitude then longitude for the top left corner, and then the same for
            // the bottom right corner, so swapped arguments go through without any error.
            this.LatitudeTopLeft = dLatitudeTopLeft;
            this.LongitudeTopLeft = dLongitudeTopLeft;
            this.LatitudeBottomRight = dLatitudeBottomRight;
            this.LongitudeBottomRight = dLongitudeBottomRight;
        }
        #endregion
    }
}
