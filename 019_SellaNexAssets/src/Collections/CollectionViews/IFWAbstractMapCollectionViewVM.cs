/*
 * A map collection view model that keeps an IFWMapViewport (latitude, longitude, zoom, heading)
 * and turns changes on it into property notifications and tree events. When a viewport is
 * assigned, HandleViewportChanged moves the latitude, longitude and zoom subscriptions from the
 * old object to the new one. Each change handler notifies its property, raises its own tree event,
 * then calls RaiseMapViewportChanged, which uses a timer so MapViewportChanged fires only after
 * the viewport has stayed unchanged for at least 500 ms, and only if an invocation service can
 * post it to the main thread. Tap events carry geographic coordinates that
 * StoreLastTappedCoordinates must have stored beforehand.
 */
using SellaNex.Assets.Common;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Visuals;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System.Timers;

namespace SellaNex.Assets.Collections.CollectionViews
{
    /// <summary>
    /// Describes a view model of a collection.
    /// </summary>
    [IFWViewModelInterface(Description = "A map collection.")]
    public abstract class IFWAbstractMapCollectionViewVM : IFWAbstractViewportCollectionViewVM<IFWMapViewport>
    {
        #region variables & constantes

        /// <summary>
        /// Guards m_refLastViewportChanged and m_refViewportChangedTimer, which
        /// RaiseMapViewportChanged, the timer's Elapsed callback and Dispose all read and write,
        /// and which can run on different threads.
        /// </summary>
        protected object m_refViewportChangedLock = new object();
        /// <summary>
        /// Quiet period in milliseconds that the viewport must stay unchanged before
        /// MapViewportChanged is raised; the timer itself ticks every ViewportChangedTimerDelay +
        /// 50 = 550 ms.
        /// </summary>
        protected const int ViewportChangedTimerDelay = 500;

        /// <summary>
        /// Indicates if the map is responsive to double tap.
        /// Double tap has an influence on the map zoom.
        /// It is useful to activate or deactivate the zoom gesture.
        /// You need to set IsActionEnabled properly.
        /// </summary>
        protected bool m_refIsDoubleTapToZoomEnabled;
        /// <summary>
        /// Raised by the IsDoubleTapToZoomEnabled setter only when validation accepts the new
        /// value, after the tap listener has been added or removed and after NotifyPropertyChanged.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsDoubleTapToZoomEnabledChanged;

        /// <summary>
        /// Holds an Environment.TickCount value; every RaiseMapViewportChanged overwrites it, and
        /// the timer compares the current tick count against it.
        /// </summary>
        protected long m_refLastViewportChanged; // TickCount of the last viewport changed call
        /// <summary>
        /// Null when no MapViewportChanged is pending; created by the first RaiseMapViewportChanged
        /// of a cycle and cleared when the event is dispatched or on Dispose.
        /// </summary>
        protected Timer m_refViewportChangedTimer; // Max 1 event per OnViewportChangedTimerlapsed cycle
        /// <summary>
        /// Written only by StoreLastTappedCoordinates and read by RaiseTapped and
        /// RaiseDoubleTapped; both stay 0 until the first store.
        /// </summary>
        protected double m_refLastTappedLatitude;
        protected double m_refLastTappedLongitude;

        #endregion variables & constantes

        #region constructors

        /// <summary>
        /// Create instance of "IFWAbstractMapCollectionViewVM".\n
        /// By default Latitude = 43; Longitude = 2; Zoom = 2; DoubleTapToZoom enabled.
        /// </summary>
        protected IFWAbstractMapCollectionViewVM()
        {
            // Assigned through the Viewport property rather than a field, so the overridden
            // HandleViewportChanged can subscribe to the new viewport's change events; with no
            // previous viewport, no bulk change events are raised.
            Viewport = new IFWMapViewport
                       {
                           Latitude = 43,
                           Longitude = 2,
                           Zoom = 2
                       };

            // The backing field starts false, so assigning true passes
            // ValidateIsDoubleTapToZoomEnabledChange and runs
            // HandleIsDoubleTapToZoomEnabledChanged, which calls AddTapListener during
            // construction.
            IsDoubleTapToZoomEnabled = true; // default value
        }

        #endregion constructors

        #region properties

        /// <summary>
        /// Drag and drop is fixed off for maps: the getter always returns false and the setter
        /// discards the value.
        /// </summary>
        [IFWComposer(Description = "Drag and drop an item to open it outside of the collection", DisplayedName = "Drag and drop item to open", Category = "Item behavior", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public override bool IsDragDropEnabled
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Adds only the map-specific interface and composer attributes; storage and change
        /// handling stay in the base property.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the viewport of the collection", DisplayedName = "Viewport", Category = "Appearance", SubCategory = "Viewport", IsBrowsable = false)]
        public override IFWMapViewport Viewport
        {
            get { return base.Viewport; }
            set { base.Viewport = value; }
        }

        #endregion properties

        #region public methods

        /// <summary>
        /// Center map on specific coordinate
        /// </summary>
        /// <param name="latitude">Latitude to center</param>
        /// <param name="longitude">Longitude to center</param>
        public void CenterOnCoordinate(double latitude, double longitude)
        {
            // Does nothing when there is no viewport yet, unlike SetMapViewport, which creates
            // one.
            if (Viewport == null) return;
            // Zoom and heading are passed as NaN, so this call supplies new values only for the
            // centre coordinates.
            Viewport.ChangeViewport(latitude, longitude, double.NaN, double.NaN);
        }

        /// <summary>
        /// When viewport is null, use the given viewport
        /// </summary>
        /// <param name="refViewport"></param>
        [IFWComposer(Category = "Collection", SubCategory = " ", Family = " ", DisplayedName = "Set viewport", Description = "Sets the viewport", IsBrowsable = false)]
        [IFWViewModelInterfaceMethod(Description = "Sets the viewport")]
        public override void SetViewport([IFWViewModelInterfaceMethodArgument(Description = "the viewport"), IFWComposer(DisplayedName = "Viewport")]IFWMapViewport refViewport)
        {
            // An existing viewport is updated in place through ChangeViewport, so the event
            // subscriptions set up in HandleViewportChanged remain attached; all four values,
            // heading included, are copied from the argument.
            if (Viewport != null)
            {
                Viewport.ChangeViewport(refViewport.Latitude, refViewport.Longitude, refViewport.Zoom, refViewport.Heading);
            }
            else
            {
                // Only when no viewport exists does the argument itself become the viewport, which
                // goes through HandleViewportChanged with a null old value.
                Viewport = refViewport;
            }		
        }

        /// <summary>
        /// Sets map viewport with raw parameters (Latitude, Longitude, Zoom)
        /// </summary>
        /// <param name="latitude">Latitude</param>
        /// <param name="longitude">Longitude</param>
        /// <param name="zoom">Zoom</param>
        [IFWComposer(Category = "Map", SubCategory = " ", Family = " ", DisplayedName = "Set viewport", Description = "Sets the viewport", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Sets the viewport")]
        public void SetMapViewport(
            [IFWViewModelInterfaceMethodArgument(Description = "Latitude"), IFWComposer(DisplayedName = "Latitude")]IFWLatitude latitude,
            [IFWViewModelInterfaceMethodArgument(Description = "Longitude"), IFWComposer(DisplayedName = "Longitude")]IFWLongitude longitude,
            [IFWViewModelInterfaceMethodArgument(Description = "Zoom"), IFWComposer(DisplayedName = "Zoom"), IFWComposerRangeConstraint(Min = 1, Max = 50, Precision = 0.1)]double zoom)
        {
            // Same update-in-place rule as SetViewport, but heading is passed as NaN, so this call
            // gives no new heading.
            if (Viewport != null)
            {
                Viewport.ChangeViewport(latitude.Value, longitude.Value, zoom, double.NaN);
            }
            else
            {
                // With no viewport yet, a new one is built from the three values and Heading keeps
                // the type's default.
                Viewport = new IFWMapViewport
                {
                    Latitude = latitude.Value,
                    Longitude = longitude.Value,
                    Zoom = zoom
                };
            }
        }

        /// <summary>
        /// Sets map viewport using latitude/longitude coordinate boundaries.
        /// </summary>
        /// <param name="latitudeTopLeft">Latitude of the top left coordinate.</param>
        /// <param name="longitudeTopLeft">Longitude of the top left coordinate.</param>
        /// <param name="latitudeBottomRight">Latitude of the bottom right coordinate.</param>
        /// <param name="longitudeBottomRight">Longitude of the bottom right coordinate.</param>
        [IFWComposer(Category = "Map", SubCategory = " ", Family = " ", DisplayedName = "Set viewport boundary", Description = "Set current viewport boundary.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Sets the viewport")]
        public void SetMapViewportWithRect(
            [IFWViewModelInterfaceMethodArgument(Description = "Latitude (top left)"), IFWComposer(DisplayedName = "Top left latitude"), IFWComposerRangeConstraint(Min = -90, Max = 90, Precision = 1E-007)] double latitudeTopLeft,
            [IFWViewModelInterfaceMethodArgument(Description = "Longitude (top left)"), IFWComposer(DisplayedName = "Top left longitude"), IFWComposerRangeConstraint(Min = -180, Max = 180, Precision = 1E-007)] double longitudeTopLeft,
            [IFWViewModelInterfaceMethodArgument(Description = "Latitude (top left)"), IFWComposer(DisplayedName = "Bottom right latitude"), IFWComposerRangeConstraint(Min = -90, Max = 90, Precision = 1E-007)] double latitudeBottomRight,
            [IFWViewModelInterfaceMethodArgument(Description = "Longitude (top left)"), IFWComposer(DisplayedName = "Bottom right longitude"), IFWComposerRangeConstraint(Min = -180, Max = 180, Precision = 1E-007)] double longitudeBottomRight)
        {
            // Does not modify Viewport here; it only raises ViewportChangeRequested carrying the
            // two corner coordinates for handlers to act on.
            RaiseViewportChangeRequested(latitudeTopLeft, longitudeTopLeft, latitudeBottomRight, longitudeBottomRight);
        }

        /// <summary>
        /// Store last tapped coordinates in order to be transmitted on tapped/double tapped events.
        /// </summary>
        /// <remarks>
        /// Because of Windows Phone plateform limitations, we have to store tapped coordinate to be available for WP8.0 as we can't compute coordinates from (X,Y) parameters.
        /// </remarks>
        /// <param name="latitude"></param>
        /// <param name="longitude"></param>
	    public void StoreLastTappedCoordinates(double latitude, double longitude)
	    {
	        // Plain field writes with no lock and no notification; the values are used by the next
	        // RaiseTapped or RaiseDoubleTapped.
	        m_refLastTappedLatitude = latitude;
            m_refLastTappedLongitude = longitude;
	    }

        #endregion public methods

        #region internal methods

        /// <summary>
        /// Combines the screen position with the last stored geographic coordinates, so
        /// StoreLastTappedCoordinates must run first; otherwise the event carries the previous
        /// tap's coordinates, or 0,0 if none was stored.
        /// </summary>
        public override void RaiseTapped(double x, double y)
        {
            RaiseEvent(
                new IFWTappedTreeEventArgs(
                    TappedTreeEvent,
                    this,
                    x,
                    y,
                    m_refLastTappedLatitude,
                    m_refLastTappedLongitude));
        }

	    /// <summary>
	    /// Same pairing as RaiseTapped, but under DoubleTappedTreeEvent, so it depends on the same
	    /// prior call to StoreLastTappedCoordinates.
	    /// </summary>
	    public override void RaiseDoubleTapped(double x, double y)
        {
            RaiseEvent(
               new IFWTappedTreeEventArgs(
                   DoubleTappedTreeEvent,
                   this,
                   x,
                   y,
                   m_refLastTappedLatitude,
                   m_refLastTappedLongitude));
        }

        /// <summary>
        /// Indicates if double tap in map to zoom is enabled
        /// </summary>
        [IFWComposer(Description = "Indicates if double tap in map to zoom is enabled", DisplayedName = "Double tap to zoom", Category = "Behavior", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public bool IsDoubleTapToZoomEnabled
        {
            get
            {
                return m_refIsDoubleTapToZoomEnabled;
            }
            set
            {
                // Order matters: validate, store, adjust the listener, notify, raise. Handlers
                // therefore see the new value already stored, and nothing happens when validation
                // rejects the change.
                bool refOldValue = m_refIsDoubleTapToZoomEnabled;
                // With the default validation, assigning the current value is rejected, so
                // AddTapListener or RemoveTapListener is not called twice and no change event is
                // raised.
                if (ValidateIsDoubleTapToZoomEnabledChange(refOldValue, value))
                {
                    m_refIsDoubleTapToZoomEnabled = value;

                    HandleIsDoubleTapToZoomEnabledChanged(refOldValue, m_refIsDoubleTapToZoomEnabled);

                    NotifyPropertyChanged("IsDoubleTapToZoomEnabled");
                    RaiseIsDoubleTapToZoomEnabledChanged(refOldValue, m_refIsDoubleTapToZoomEnabled);
                }
            }
        }

        /// <summary>
        /// Sends the old and new value to IsDoubleTapToZoomEnabledChanged subscribers, if any are
        /// attached.
        /// </summary>
        protected void RaiseIsDoubleTapToZoomEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (IsDoubleTapToZoomEnabledChanged != null)
            {
                IsDoubleTapToZoomEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Override point for extra rules; returning false leaves the field unchanged and skips the
        /// listener update and all notifications.
        /// </summary>
        protected virtual bool ValidateIsDoubleTapToZoomEnabledChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }


        /// <summary>
        /// Keeps the tap listener in step with the flag: true calls AddTapListener and false calls
        /// RemoveTapListener.
        /// </summary>
        protected virtual void HandleIsDoubleTapToZoomEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (refNewValue)
            {
                AddTapListener();
            }
            else
            {
                RemoveTapListener();
            }
        }

        /// <summary>
        /// Unsubscribes from the old viewport before the base handling and subscribes to the new
        /// one after it, so only the current viewport's changes reach the On... handlers.
        /// </summary>
        protected override void HandleViewportChanged(IFWMapViewport refOldValue, IFWMapViewport refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.LatitudeChanged -= OnViewportLatitudeChanged;
                refOldValue.LongitudeChanged -= OnViewportLongitudeChanged;
                refOldValue.ZoomChanged -= OnViewportZoomChanged;
            }

            base.HandleViewportChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                refNewValue.LatitudeChanged += OnViewportLatitudeChanged;
                refNewValue.LongitudeChanged += OnViewportLongitudeChanged;
                refNewValue.ZoomChanged += OnViewportZoomChanged;
            }

            // The bulk events are raised only when one viewport replaces another, and are raised
            // even if the values are equal. For example, replacing (43, 2, 2) with (10, 20, 5)
            // raises LatitudeChanged 43→10, LongitudeChanged 2→20 and ZoomChanged 2→5. This path
            // does not call RaiseMapViewportChanged.
            if (refOldValue != null && refNewValue != null)
            {
                NotifyPropertyChanged("Latitude");
                NotifyPropertyChanged("Longitude");
                NotifyPropertyChanged("Zoom");
                RaiseLatitudeChanged(refOldValue.Latitude, refNewValue.Latitude);
                RaiseLongitudeChanged(refOldValue.Longitude, refNewValue.Longitude);
                RaiseZoomChanged(refOldValue.Zoom, refNewValue.Zoom);
            }
        }

        /// <summary>
        /// Gets/Sets the zoom level of the map.
        /// </summary>
        [IFWComposerRangeConstraint(Min = 1, Max = 30, Precision = 0.1)]
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Zoom", IsBrowsable = true, Category = "Appearance",SubCategory = "Viewport")]
        public double Zoom
        {
            // Reads and writes go straight to Viewport, so this property and Latitude and
            // Longitude need a non-null Viewport.
            get { return Viewport.Zoom; }
            set { Viewport.Zoom = value; }
        }

        /// <summary>
        /// Gets/Sets the latitude of the center of map.
        /// </summary>
        [IFWComposer(DisplayedName = "Latitude", IsBrowsable = true, Category = "Appearance",SubCategory = "Viewport")]
        [IFWViewModelInterfaceProperty]
        public IFWLatitude Latitude
        {
            // Each read wraps the current value in a new IFWLatitude; the setter writes to
            // Viewport, whose LatitudeChanged event then drives the notifications.
            get { return new IFWLatitude(Viewport.Latitude); }
            set { 
                // A null latitude is stored as 0.0.
                if(value != null) {
                    Viewport.Latitude = value.Value; 
                } else {
                    Viewport.Latitude = 0.0;
                }
            }
        }

        /// <summary>
        /// Gets/Sets the longitude of the center of map.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Longitude", IsBrowsable = true, Category = "Appearance",SubCategory = "Viewport")]
        public IFWLongitude Longitude
        {
            // Same as Latitude: each read returns a new wrapper, and a null value in the setter
            // becomes 0.0.
            get { return new IFWLongitude(Viewport.Longitude); }
            set
            {
                if (value != null)
                {
                    Viewport.Longitude = value.Value;
                }
                else
                {
                    Viewport.Longitude = 0.0;
                }
            }
        }

        [IFWComposer(Category = "Map", SubCategory = "Viewport", Family = " ", DisplayedName = "Zoom changed", Description = "Raised when the zoom has been changed.", IsBrowsable = false)]
        [IFWViewModelInterfaceTreeEvent]
        [IFWViewModelInterfaceEvent(Description = "Raised when the zoom has been changed.")]
        public event IFWMapZoomChangedTreeEventHandler ZoomChanged
        {
            add
            {
                // Handlers are kept by the tree event key ZOOM_CHANGED, so they receive events
                // raised through RaiseEvent with IFWMapZoomChangedTreeEventArgs.
                AddTreeEventHandler(IFWMapZoomChangedTreeEventArgs.ZOOM_CHANGED, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWMapZoomChangedTreeEventArgs.ZOOM_CHANGED, value);
            }
        }

        protected void RaiseZoomChanged(double dOldZoom, double dNewZoom)
        {
            // Called from OnViewportZoomChanged for in-place changes and from
            // HandleViewportChanged when the viewport object is replaced.
            RaiseEvent(new IFWMapZoomChangedTreeEventArgs(this, dOldZoom, dNewZoom));
        }

        [IFWComposer(Category = "Map", SubCategory = "Viewport", Family = " ", DisplayedName = "Latitude changes", Description = "Raised when the latitude has been changed.", IsBrowsable = false)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the latitude has been changed.")]
        [IFWViewModelInterfaceTreeEvent]
        public event IFWMapLatitudeChangedTreeEventHandler LatitudeChanged
        {
            add
            {
                // Handlers are kept under the LATITUDE_CHANGED key; the matching
                // RaiseLatitudeChanged has the same two callers as RaiseZoomChanged.
                AddTreeEventHandler(IFWMapLatitudeChangedTreeEventArgs.LATITUDE_CHANGED, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWMapLatitudeChangedTreeEventArgs.LATITUDE_CHANGED, value);
            }
        }

        protected void RaiseLatitudeChanged(double dOldLatitude, double dNewLatitude)
        {
            RaiseEvent(new IFWMapLatitudeChangedTreeEventArgs(this, dOldLatitude, dNewLatitude));
        }

        [IFWComposer(Category = "Map", SubCategory = "Viewport", Family = " ", DisplayedName = "Longitude changes", Description = "Raised when the longitude has been changed.", IsBrowsable = false)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the longitude has been changed.")]
        [IFWViewModelInterfaceTreeEvent]
        public event IFWMapLongitudeChangedTreeEventHandler LongitudeChanged
        {
            add
            {
                // Handlers are kept under the LONGITUDE_CHANGED key; events come from
                // OnViewportLongitudeChanged or a viewport replacement.
                AddTreeEventHandler(IFWMapLongitudeChangedTreeEventArgs.LONGITUDE_CHANGED, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWMapLongitudeChangedTreeEventArgs.LONGITUDE_CHANGED, value);
            }
        }

        protected void RaiseLongitudeChanged(double dOldLongitude, double dNewLongitude)
        {
            RaiseEvent(new IFWMapLongitudeChangedTreeEventArgs(this, dOldLongitude, dNewLongitude));
        }

        [IFWComposer(Category = "Map", SubCategory = " ", Family = " ", DisplayedName = "Viewport is changed", Description = "Raised when this map’s viewport is changed.", IsBrowsable = true)]
        [IFWViewModelInterfaceEvent(Description = "Raised when this map’s viewport is changed.")]
        [IFWViewModelInterfaceTreeEvent]
        public virtual event IFWMapViewportChangedTreeEventHandler MapViewportChanged
        {
            // Subscribers receive the timer-delayed event that OnViewportChangedTimerlapsed posts
            // to the main thread, not one event per property change.
            add { AddTreeEventHandler(IFWMapViewportChangedTreeEventArgs.VIEWPORT_CHANGED, value); }
            remove { RemoveTreeEventHandler(IFWMapViewportChangedTreeEventArgs.VIEWPORT_CHANGED, value); }

        }

        /// <summary>
        /// Raises a "MapViewportChanged" event. This event is limited to maximum one per 500ms. 
        /// </summary>
        protected virtual void RaiseMapViewportChanged()
        {
            lock (m_refViewportChangedLock)
            {
                // Every call moves the timestamp forward, which delays the eventual event until
                // changes stop.
                m_refLastViewportChanged = System.Environment.TickCount;

                // Max 1 event per OnViewportChangedTimerlapsed cycle
                // Activate/Restart timer on new 1st call
                if (m_refViewportChangedTimer == null)
                {
                    // AutoReset keeps the timer ticking every 550 ms until a tick finds 500 ms of
                    // quiet. For changes at t=0, 300 and 700 ms, the ticks come at 550 (250 ms
                    // since the last change, so it waits), 1100 (400 ms, waits) and 1650 (950 ms,
                    // fires).
                    m_refViewportChangedTimer = new Timer(ViewportChangedTimerDelay + 50) { AutoReset = true };
                    m_refViewportChangedTimer.Elapsed += OnViewportChangedTimerlapsed;
                    m_refViewportChangedTimer.Start();
                }
            }
        }

        /// <summary>
        /// Runs on the timer's callback thread; the lock serialises it with RaiseMapViewportChanged
        /// and Dispose.
        /// </summary>
        protected virtual void OnViewportChangedTimerlapsed(object sender, ElapsedEventArgs args)
        {
            lock (m_refViewportChangedLock)
            {
                int iTickCount = System.Environment.TickCount;

                // Ticks that come less than 500 ms after the last change do nothing and leave the
                // timer running.
                if (iTickCount - m_refLastViewportChanged >= ViewportChangedTimerDelay)
                {
                    System.Action action = null;

                    {
                        // Stops and releases the timer so the next RaiseMapViewportChanged starts
                        // a new cycle.
                        if (m_refViewportChangedTimer != null)
                        {
                            m_refViewportChangedTimer.Stop();
                            m_refViewportChangedTimer.Elapsed -= OnViewportChangedTimerlapsed;
                            m_refViewportChangedTimer = null;
                        }

                        // Takes the values under the lock on the timer thread; the event carries
                        // these values, not the ones current when the main thread runs it.
                        double dLatitude = Viewport.Latitude;
                        double dLongitude = Viewport.Longitude;
                        double dZoom = Viewport.Zoom;

                        // Without an invocation service the event is not raised at all, although
                        // the timer has already been cleared.
                        if (ServicesLocator != null && ServicesLocator.HasService<IIFWInvokationService>())
                        {
                            IIFWInvokationService invoke = ServicesLocator.Resolve<IIFWInvokationService>();
                            // The action variable is always null here, so a new closure over the
                            // captured values is created and posted to the main thread on each
                            // firing.
                            invoke.InvokeOnMainThread(action ?? (action = () => { RaiseEvent(new IFWMapViewportChangedTreeEventArgs(this, dLatitude, dLongitude, dZoom)); }));
                        }
                    }
                }
            }
        }

        [IFWViewModelInterfaceTreeEvent]
        [IFWViewModelInterfaceEvent(Description = "Raised when we want to change viewport.")]
        public event IFWMapViewportChangeRequestedTreeEventHandler ViewportChangeRequested
        {
            add { AddTreeEventHandler(IFWMapViewportChangeRequestedTreeEventArgs.VIEWPORT_CHANGE_REQUESTED, value); }
            remove { RemoveTreeEventHandler(IFWMapViewportChangeRequestedTreeEventArgs.VIEWPORT_CHANGE_REQUESTED, value); }
        }

        protected void RaiseViewportChangeRequested(double dLatitudeTopLeft, double dLongitudeTopLeft, double dLatitudeBottomRight, double dLongitudeBottomRight)
        {
            // Raises the request carrying the four corner coordinates; Viewport itself is not
            // modified here.
            RaiseEvent(new IFWMapViewportChangeRequestedTreeEventArgs(this, dLatitudeTopLeft, dLongitudeTopLeft, dLatitudeBottomRight, dLongitudeBottomRight));
        }

        /// <summary>
        /// For each in-place viewport change: notify the bound property, raise the specific tree
        /// event, then schedule the delayed MapViewportChanged.
        /// </summary>
        protected virtual void OnViewportLatitudeChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            NotifyPropertyChanged("Latitude");
            RaiseLatitudeChanged(args.OldValue, args.NewValue);
            RaiseMapViewportChanged();
        }

        /// <summary>
        /// Same sequence as OnViewportLatitudeChanged, applied to the longitude.
        /// </summary>
        protected virtual void OnViewportLongitudeChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            NotifyPropertyChanged("Longitude");
            RaiseLongitudeChanged(args.OldValue, args.NewValue);
            RaiseMapViewportChanged();
        }

        /// <summary>
        /// Same sequence applied to the zoom; a zoom-only change also restarts the 500 ms wait.
        /// </summary>
        protected virtual void OnViewportZoomChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            NotifyPropertyChanged("Zoom");
            RaiseZoomChanged(args.OldValue, args.NewValue);
            RaiseMapViewportChanged();
        }

        /// <summary>
        /// Only visuals whose container interface is an IIFWMapContainerFamily can be centred;
        /// anything else, or a null visual, leaves the viewport unchanged.
        /// </summary>
        protected override void CenterViewportOnVisual(IFWContainableVisualVM refVisual)
        {
            if (refVisual == null)
            {
                return;
            }

            IIFWMapContainerFamily refContainerInterface = refVisual.ContainerInterface as IIFWMapContainerFamily;

            if (refContainerInterface == null)
            {
                return;
            }

            // A null latitude or longitude becomes 0 and zoom is left unchanged. Each assignment
            // goes through the viewport's change events, so this also triggers the delayed
            // MapViewportChanged.
            Viewport.Latitude = refContainerInterface.Latitude != null ? refContainerInterface.Latitude.Value : 0.0;
            Viewport.Longitude = refContainerInterface.Longitude != null ? refContainerInterface.Longitude.Value : 0;
            Viewport.Heading = refContainerInterface.Heading;
        }

        [IFWComposer(Category = "Map", SubCategory = " ", Family = " ", DisplayedName = "Center on asset", Description = "Center on asset using its Name property.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Scroll to an asset using its Name property.")]
        public override void ScrollToAsset([IFWComposer(DisplayedName = "Asset name"), IFWViewModelInterfaceMethodArgument(Description = "Asset name")] string strAssetName)
        {
            // Delegates entirely to the base; the override exists to add the map-specific composer
            // and interface attributes.
            base.ScrollToAsset(strAssetName);
        }

        public override void Dispose()
        {
            // Stopping the timer under the lock drops a pending MapViewportChanged that has not
            // yet reached its firing tick before the base disposal runs.
            lock (m_refViewportChangedLock)
            {
                if (m_refViewportChangedTimer != null)
                {
                    m_refViewportChangedTimer.Stop();
                    m_refViewportChangedTimer.Elapsed -= OnViewportChangedTimerlapsed;
                    m_refViewportChangedTimer = null;
                }
            }

            base.Dispose();
        }

        #endregion internal methods
    }
}
