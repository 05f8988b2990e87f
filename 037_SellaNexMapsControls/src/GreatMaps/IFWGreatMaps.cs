using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsPresentation;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Surface.Presentation.Input;
using SellaNex.Collections;
using SellaNex.Common;
using SellaNex.Controls.Common;
using SellaNex.Events;
using SellaNex.MGRE.Gestures;
using SellaNex.Maps.Controls.GreatMaps.Annotations;
using SellaNex.Maps.Controls.GreatMaps.Cache.Services;
using SellaNex.Maps.Controls.GreatMaps.Markers;
using SellaNex.Maps.Controls.GreatMaps.Providers;
using SellaNex.Maps.Controls.GreatMaps.TileProxy;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using PointLatLng = GMap.NET.PointLatLng;

namespace SellaNex.Maps.Controls.GreatMaps
{
	/// <summary>
	/// Represents the map control presenting maps from open streem maps service
	/// </summary>
	public class IFWGreatMaps : GMapControl, IIFWServicesClient
	{
		#region Protected fields

		/// <summary>
		/// Indicates whether a change is initiated from a controller (viewModel) in order to ignore the map's position change
		/// </summary>
		protected bool m_bInternalChangePosition;
		/// <summary>
		/// References the capture thief
		/// </summary>
		protected IFWCaptureThief m_refCaptureThief;
		/// <summary>
		/// Saves the last manipulation position
		/// </summary>
		protected Point? m_ptLastScaleCenter;
		/// <summary>
		/// Saves the cumulative manipulation delta
		/// </summary>
		protected Point m_ptCumulativeDelta;
		/// <summary>
		/// Save the relative scale factor since the last composition rendering pass
		/// </summary>
		protected double m_dRelativeScaleFactor = 1.0;
        /// <summary>
        /// Internal collection of markers
        /// </summary>
        protected IFWObservableCollection<GMapMarker> m_lstInternalMarkers;
        /// <summary>
        /// Internal collection of annotation markers
        /// </summary>
        protected IFWObservableCollection<IFWGreatMapsAnnotationMarker> m_lstInternalAnnotationMarkers;
        /// <summary>
        /// Internal collection of markers used by the deferred items control
        /// </summary>
        protected IFWDeferredCollection<GMapMarker> m_refDeferredMarkersCollection;
        /// <summary>
        /// Reference to the last created annotation marker
        /// The marker is used to draw or to clear the selected map portion
        /// </summary> 
        protected IFWGreatMapsAnnotationMarker m_refLastAnnotationMarker;

        #endregion

        #region Dependency properties

        /// <summary>
        /// Identifies the <see cref="Latitude"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="Latitude"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty LatitudeProperty = DependencyProperty.Register
            ("Latitude", typeof(double), typeof(IFWGreatMaps), new FrameworkPropertyMetadata(0.0, OnLatitudeChanged));

        /// <summary>
        /// Gets or sets the latitude of the location on the map
        /// </summary>
        public double Latitude
        {
            get { return (double)GetValue(LatitudeProperty); }
            set { SetValue(LatitudeProperty, value); }
        }

        /// <summary>
        /// Called when <see cref="Latitude"/> property value changes.
        /// </summary>
        private static void OnLatitudeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWGreatMaps map = (IFWGreatMaps)d;
            double oldLatitude = (double)e.OldValue;
            double newLatitude = map.Latitude;
            map.OnLatitudeChanged(oldLatitude, newLatitude);
        }

        /// <summary>
        /// Called when <see cref="Latitude"/> property value changes.
        /// </summary>
        protected virtual void OnLatitudeChanged(double oldLatitude, double newLatitude)
        {
            // The flag suppresses OnMapPositionChanged while Position is updated from here.
            // Without it, the position change would write Latitude and Longitude back and re-enter
            // these callbacks.
            m_bInternalChangePosition = true;
            Position = new PointLatLng(newLatitude, Position.Lng);
            m_bInternalChangePosition = false;
            RaiseViewportChangedEvent();
        }

        /// <summary>
        /// Identifies the <see cref="Longitude"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="Longitude"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty LongitudeProperty = DependencyProperty.Register
            ("Longitude", typeof(double), typeof(IFWGreatMaps), new FrameworkPropertyMetadata(0.0, OnLongitudeChanged));

        /// <summary>
        /// Gets or sets the longitude of the location on the map
        /// </summary>
        public double Longitude
        {
            get { return (double)GetValue(LongitudeProperty); }
            set { SetValue(LongitudeProperty, value); }
        }

        /// <summary>
        /// Called when <see cref="Longitude"/> property value changes.
        /// </summary>
        private static void OnLongitudeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWGreatMaps map = (IFWGreatMaps)d;
            double oldLongitude = (double)e.OldValue;
            double newLongitude = map.Longitude;
            map.OnLongitudeChanged(oldLongitude, newLongitude);
        }

        /// <summary>
        /// Called when <see cref="Longitude"/> property value changes.
        /// </summary>
        protected virtual void OnLongitudeChanged(double oldLongitude, double newLongitude)
        {
            // The flag is set around the Position update for the same reason as with latitude.
            // Only the longitude changes, and the current latitude is kept.
            m_bInternalChangePosition = true;
            Position = new PointLatLng(Position.Lat, newLongitude);
            m_bInternalChangePosition = false;
            RaiseViewportChangedEvent();
        }

        /// <summary>
        /// Identifies the <see cref="DisplayCenter"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="DisplayCenter"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty DisplayCenterProperty = DependencyProperty.Register
            ("DisplayCenter", typeof(bool), typeof(IFWGreatMaps), new FrameworkPropertyMetadata(false, OnDisplayCenterChanged));

        /// <summary>
        /// Gets or sets a value indicating whether to display the center mark
        /// </summary>
        public bool DisplayCenter
        {
            get { return (bool)GetValue(DisplayCenterProperty); }
            set { SetValue(DisplayCenterProperty, value); }
        }

        /// <summary>
        /// Called when <see cref="DisplayCenter"/> property value changes.
        /// </summary>
        private static void OnDisplayCenterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWGreatMaps map = (IFWGreatMaps)d;
            bool oldDisplayCenter = (bool)e.OldValue;
            bool newDisplayCenter = map.DisplayCenter;
            map.OnDisplayCenterChanged(oldDisplayCenter, newDisplayCenter);
        }

        /// <summary>
        /// DisplayCenter changed method
        /// </summary>
        protected virtual void OnDisplayCenterChanged(bool oldDisplayCenter, bool newDisplayCenter)
        {
            ShowCenter = newDisplayCenter;
            InvalidateVisual();
        }

        ///<summary>
        /// Identifies the <see cref="ServicesLocator"/> dependency property.
        ///</summary>
        ///<returns>
        /// The identifier for the <see cref="ServicesLocator"/> dependency property.
        ///</returns>
        public static readonly DependencyProperty ServicesLocatorProperty = DependencyProperty.Register
            ("ServicesLocator", typeof(IIFWServicesLocator), typeof(IFWGreatMaps), new FrameworkPropertyMetadata(null, OnServicesLocatorChanged));

        /// <summary>
        /// Gets or sets the services locator.
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
            set { SetValue(ServicesLocatorProperty, value); }
        }

        /// <summary>
        /// Called when <see cref="ServicesLocator"/> property value changes.
        /// </summary>
        private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWGreatMaps map = (IFWGreatMaps)d;
            IIFWServicesLocator oldServicesLocator = (IIFWServicesLocator)e.OldValue;
            IIFWServicesLocator newServicesLocator = map.ServicesLocator;
            map.OnServicesLocatorChanged(oldServicesLocator, newServicesLocator);
        }

        /// <summary>
        /// Called when <see cref="ServicesLocator"/> changed
        /// </summary>
        protected virtual void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
        {
            // A tile caching service is registered only when the locator does not already provide
            // one, so an existing registration is preserved.
            if (newServicesLocator != null && !newServicesLocator.HasService<IIFWTileCachingService>())
            {
                newServicesLocator.Add<IIFWTileCachingService>(new IFWTileCachingService());
            }
        }

        /// <summary>
        /// Identifies the <see cref="IsPanEnabled"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="IsPanEnabled"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty IsPanEnabledProperty = DependencyProperty.Register(
            "IsPanEnabled", typeof(bool), typeof(IFWGreatMaps), new FrameworkPropertyMetadata(true, OnIsPanEnabledChanged));

        /// <summary>
        /// Gets or sets a value indicating whether panning is enabled 
        /// </summary>
        public bool IsPanEnabled
        {
            get { return (bool)GetValue(IsPanEnabledProperty); }
            set { SetValue(IsPanEnabledProperty, value); }
        }

        /// <summary>
        /// Called when <see cref="IsPanEnabled"/> property value changes.
        /// </summary>
        private static void OnIsPanEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWGreatMaps map = (IFWGreatMaps)d;
            bool oldIsPanEnabled = (bool)e.OldValue;
            bool newIsPanEnabled = map.IsPanEnabled;
            map.OnIsPanEnabledChanged(oldIsPanEnabled, newIsPanEnabled);
        }

        /// <summary>
        /// Called when Pan Enabled flag has changed
        /// </summary>
        protected virtual void OnIsPanEnabledChanged(bool oldIsPanEnabled, bool newIsPanEnabled)
        {
            CanDragMap = newIsPanEnabled;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Identifies the <see cref="IsZoomEnabled"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="IsZoomEnabled"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty IsZoomEnabledProperty = DependencyProperty.Register(
            "IsZoomEnabled", typeof(bool), typeof(IFWGreatMaps), new FrameworkPropertyMetadata(true, OnIsZoomEnabledChanged));

        /// <summary>
        /// Gets or sets a value indicating whether zooming is enabled 
        /// </summary>
        public bool IsZoomEnabled
        {
            get { return (bool)GetValue(IsZoomEnabledProperty); }
            set { SetValue(IsZoomEnabledProperty, value); }
        }

        /// <summary>
        /// Called when <see cref="IsZoomEnabled"/> property value changes.
        /// </summary>
        private static void OnIsZoomEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWGreatMaps map = (IFWGreatMaps)d;
            bool oldIsZoomEnabled = (bool)e.OldValue;
            bool newIsZoomEnabled = map.IsZoomEnabled;
            map.OnIsZoomEnabledChanged(oldIsZoomEnabled, newIsZoomEnabled);
        }

        /// <summary>
        /// Called when Zoom Enabled flag has changed
        /// </summary>
        protected virtual void OnIsZoomEnabledChanged(bool oldIsZoomEnabled, bool newIsZoomEnabled)
        {
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Identifies the <see cref="AnnotationConfiguration"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="AnnotationConfiguration"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty AnnotationConfigurationProperty = DependencyProperty.Register(
            "AnnotationConfiguration", typeof(IFWAnnotationConfiguration), typeof(IFWGreatMaps), 
            new FrameworkPropertyMetadata(null, OnAnnotationConfigurationChanged));

        /// <summary>
        /// Gets or sets the annotation configuration
        /// </summary>
        public IFWAnnotationConfiguration AnnotationConfiguration
        {
            get { return (IFWAnnotationConfiguration)GetValue(AnnotationConfigurationProperty); }
            set { SetValue(AnnotationConfigurationProperty, value); }
        }

        /// <summary>
        /// Called when <see cref="AnnotationConfiguration"/> property value changes.
        /// </summary>
        private static void OnAnnotationConfigurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWGreatMaps map = (IFWGreatMaps)d;
            IFWAnnotationConfiguration oldAnnotationConfiguration = (IFWAnnotationConfiguration)e.OldValue;
            IFWAnnotationConfiguration newAnnotationConfiguration = map.AnnotationConfiguration;
            map.OnAnnotationConfigurationChanged(oldAnnotationConfiguration, newAnnotationConfiguration);
        }

        /// <summary>
        /// Called when <see cref="AnnotationConfiguration"/> property value changes.
        /// </summary>
        protected virtual void OnAnnotationConfigurationChanged(IFWAnnotationConfiguration oldAnnotationConfiguration, IFWAnnotationConfiguration newAnnotationConfiguration)
        {
            // The handler moves from the old configuration to the new one, so only one
            // configuration drives the drawing-mode logic.
            if (oldAnnotationConfiguration != null)
            {
                oldAnnotationConfiguration.IsToolActivatedChanged -= OnAnnotationConfigurationIsDrawingModeActivatedChanged;
            }

            if (newAnnotationConfiguration != null)
            {
                newAnnotationConfiguration.IsToolActivatedChanged += OnAnnotationConfigurationIsDrawingModeActivatedChanged;
            }

            // The loop iterates over a snapshot of the marker list so that changes to the live
            // collection during the update do not invalidate the enumeration.
            List<GMapMarker> lstMarkersCopy = m_lstInternalMarkers.ToList();
            foreach (GMapMarker mrk in lstMarkersCopy)
            {
                IFWGreatMapsMarker switchToDirectionsMarker = mrk as IFWGreatMapsMarker;
                if (switchToDirectionsMarker != null)
                {
                    switchToDirectionsMarker.AnnotationConfiguration = newAnnotationConfiguration;
                }
            }
        }

        /// <summary>
        /// Identifies the <see cref="UseDeferredCollection"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="UseDeferredCollection"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty UseDeferredCollectionProperty = DependencyProperty.Register(
            "UseDeferredCollection", typeof(bool), typeof(IFWGreatMaps), new FrameworkPropertyMetadata(false, OnUseDeferredCollectionChanged));

        /// <summary>
        /// Gets or sets a value indicating whether the map uses an deferred collection for markers handling.
        /// </summary>
        public bool UseDeferredCollection
        {
            get { return (bool)GetValue(UseDeferredCollectionProperty); }
            set { SetValue(UseDeferredCollectionProperty, value); }
        }

        /// <summary>
        /// Called when <see cref="UseDeferredCollection"/> property value changes.
        /// </summary>
        private static void OnUseDeferredCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var map = (IFWGreatMaps)d;
            bool oldUseDeferredCollection = (bool)e.OldValue;
            bool newUseDeferredCollection = map.UseDeferredCollection;
            map.OnUseDeferredCollectionChanged(oldUseDeferredCollection, newUseDeferredCollection);
        }

        /// <summary>
        /// Called when <see cref="UseDeferredCollection"/> property value changes.
        /// </summary>
        protected virtual void OnUseDeferredCollectionChanged(bool oldUseDeferredCollection, bool newUseDeferredCollection)
        {
            // Each switch to deferred mode wraps the internal list in a new deferred collection.
            // The previous wrapper is not disposed here.
            if (newUseDeferredCollection)
            {
                m_refDeferredMarkersCollection = new IFWDeferredCollection<GMapMarker>(Dispatcher, m_lstInternalMarkers);
                ItemsSource = m_refDeferredMarkersCollection;
            }
            else
            {
                ItemsSource = m_lstInternalMarkers;
            }
        }

        #region ViewportChanged event

        /// <summary>
        /// ViewportChanged Routed Event
        /// </summary>
        public static readonly RoutedEvent ViewportChangedEvent = EventManager.RegisterRoutedEvent(
            "ViewportChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWGreatMaps));

        /// <summary>
        /// Occurs when the viewport changed.
        /// </summary>
        public event RoutedEventHandler ViewportChanged
        {
            add { AddHandler(ViewportChangedEvent, value); }
            remove { RemoveHandler(ViewportChangedEvent, value); }
        }

        /// <summary>
        /// Helper to raise a ViewportChanged event.
        /// </summary>
        protected RoutedEventArgs RaiseViewportChangedEvent()
        {
            return RaiseViewportChangedEvent(this);
        }

        /// <summary>
        /// Helper to raise a ViewportChanged event.
        /// </summary>
        internal static RoutedEventArgs RaiseViewportChangedEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }
            RoutedEventArgs args = new RoutedEventArgs
            {
                RoutedEvent = ViewportChangedEvent
            };
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion // ViewportChanged event

        #region Animation

        /// <summary>
        /// Reference to the storyboard to animate to another position and zoom
        /// </summary>
        protected Storyboard m_refViewportAnimation;
        /// <summary>
        /// Target latitude for animation
        /// </summary>
        protected double m_dTargetLat;
        /// <summary>
        /// Target longitude for animation
        /// </summary>
        protected double m_dTargetLng;
        /// <summary>
        /// Target zoom for animation
        /// </summary>
        protected double m_dTargetZoom;

        private static readonly DependencyPropertyKey IsViewportAnimationRunningPropertyKey = DependencyProperty.RegisterReadOnly(
            "IsViewportAnimationRunning", typeof(bool), typeof(IFWGreatMaps), new FrameworkPropertyMetadata(false, OnIsViewportAnimationRunningChanged));

        /// <summary>
        /// Identifies the <see cref="IsViewportAnimationRunning"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsViewportAnimationRunningProperty = IsViewportAnimationRunningPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets a value indicating whether the viewport is animating.
        /// </summary>
        public bool IsViewportAnimationRunning
        {
            get { return (bool)GetValue(IsViewportAnimationRunningProperty); }
        }

        /// <summary>
        /// Sets the IsViewportAnimationRunning dependency property.
        /// </summary>
        protected void SetIsViewportAnimationRunning(bool value)
        {
            SetValue(IsViewportAnimationRunningPropertyKey, value);
        }

        /// <summary>
        /// Called when <see cref="IsViewportAnimationRunning"/> property value changes.
        /// </summary>
        private static void OnIsViewportAnimationRunningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWGreatMaps map = (IFWGreatMaps)d;
            bool oldIsViewportAnimationRunning = (bool)e.OldValue;
            bool newIsViewportAnimationRunning = map.IsViewportAnimationRunning;
            map.OnIsViewportAnimationRunningChanged(oldIsViewportAnimationRunning, newIsViewportAnimationRunning);
        }

        /// <summary>
        /// Called when <see cref="IsViewportAnimationRunning"/> property value changes.
        /// </summary>
        protected virtual void OnIsViewportAnimationRunningChanged(bool oldIsViewportAnimationRunning, bool newIsViewportAnimationRunning)
        {
            // Rendering-frame processing is attached only while an animation runs. Manipulation
            // gestures attach and detach the same handler through their own Start and Inertia
            // events.
            if (newIsViewportAnimationRunning)
            {
                StartCompositionRenderingHandler();
            }
            else
            {
                StopCompositionRenderingHandler();
            }
        }

        /// <summary>
        /// Identifies the <see cref="AnimatableLatitude"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="AnimatableLatitude"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty AnimatableLatitudeProperty = DependencyProperty.Register(
            "AnimatableLatitude", typeof(double), typeof(IFWGreatMaps), new FrameworkPropertyMetadata(0.0, OnAnimatableLatitudeChanged));

        /// <summary>
        /// Gets or sets the latitude of the location on the map
        /// </summary>
        public double AnimatableLatitude
        {
            get { return (double)GetValue(AnimatableLatitudeProperty); }
            set { SetValue(AnimatableLatitudeProperty, value); }
        }

        private static void OnAnimatableLatitudeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWGreatMaps map = (IFWGreatMaps)d;
            double oldAnimatableLatitude = (double)e.OldValue;
            double newAnimatableLatitude = map.AnimatableLatitude;
            map.OnAnimatableLatitudeChanged(oldAnimatableLatitude, newAnimatableLatitude);
        }

        /// <summary>
        /// During a viewport animation, the animated latitude is routed into the X component of the
        /// cumulative delta. The rendering handler then reads it as a geographic coordinate, not as
        /// pixels.
        /// </summary>
        protected virtual void OnAnimatableLatitudeChanged(double oldAnimatableLatitude, double newAnimatableLatitude)
        {
            if (IsViewportAnimationRunning)
            {
                m_ptCumulativeDelta = new Point(newAnimatableLatitude, m_ptCumulativeDelta.Y);
            }
        }

        /// <summary>
        /// Identifies the <see cref="AnimatableLongitude"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="AnimatableLongitude"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty AnimatableLongitudeProperty = DependencyProperty.Register(
            "AnimatableLongitude", typeof(double), typeof(IFWGreatMaps), new FrameworkPropertyMetadata(0.0, OnAnimatableLongitudeChanged));

        /// <summary>
        /// Gets or sets the longitude of the location on the map
        /// </summary>
        public double AnimatableLongitude
        {
            get { return (double)GetValue(AnimatableLongitudeProperty); }
            set { SetValue(AnimatableLongitudeProperty, value); }
        }

        private static void OnAnimatableLongitudeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWGreatMaps map = (IFWGreatMaps)d;
            double oldAnimatableLongitude = (double)e.OldValue;
            double newAnimatableLongitude = map.AnimatableLongitude;
            map.OnAnimatableLongitudeChanged(oldAnimatableLongitude, newAnimatableLongitude);
        }

        /// <summary>
        /// During a viewport animation, the animated longitude goes into the Y component of the
        /// cumulative delta, which pairs with the latitude in X.
        /// </summary>
        protected virtual void OnAnimatableLongitudeChanged(double oldAnimatableLongitude, double newAnimatableLongitude)
        {
            if (IsViewportAnimationRunning)
            {
                m_ptCumulativeDelta = new Point(m_ptCumulativeDelta.X, newAnimatableLongitude);
            }
        }

        /// <summary>
        /// Identifies the <see cref="AnimatableZoom"/> dependency property.
        /// </summary>
        /// <returns>
        /// The identifier for the <see cref="AnimatableZoom"/> dependency property.
        /// </returns>
        public static readonly DependencyProperty AnimatableZoomProperty = DependencyProperty.Register(
            "AnimatableZoom", typeof(double), typeof(IFWGreatMaps), new FrameworkPropertyMetadata(0.0, OnAnimatableZoomChanged));

        /// <summary>
        /// Gets or sets the animatable zoom.
        /// </summary>
        public double AnimatableZoom
        {
            get { return (double)GetValue(AnimatableZoomProperty); }
            set { SetValue(AnimatableZoomProperty, value); }
        }
        
        private static void OnAnimatableZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWGreatMaps map = (IFWGreatMaps)d;
            double oldAnimatableZoom = (double)e.OldValue;
            double newAnimatableZoom = map.AnimatableZoom;
            map.OnAnimatableZoomChanged(oldAnimatableZoom, newAnimatableZoom);
        }

        /// <summary>
        /// During a viewport animation, the animated zoom replaces the relative scale factor, and
        /// the scale centre is pinned to the middle of the control. A non-null centre is what makes
        /// the next rendering frame apply the zoom.
        /// </summary>
        protected virtual void OnAnimatableZoomChanged(double oldAnimatableZoom, double newAnimatableZoom)
        {
            if (IsViewportAnimationRunning)
            {
                m_dRelativeScaleFactor = newAnimatableZoom;
                m_ptLastScaleCenter = new Point(ActualWidth/2, ActualHeight / 2);
            }
        }

        #endregion

        #endregion

        static IFWGreatMaps()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWGreatMaps), new FrameworkPropertyMetadata(typeof(IFWGreatMaps)));
        }

        public IFWGreatMaps()
        {
            // ItemContainerStyle is set to null so containers created by
            // GetContainerForItemOverride use their own style.
            ItemContainerStyle = null;
            // Tiles are fetched from the server on every request, and the in-memory cache is
            // turned off.
            Manager.UseMemoryCache = false;
            Manager.Mode = GMap.NET.AccessMode.ServerOnly;
            
            GMapProvider.TileImageProxy = IFWGreatMapsPureImageProxy.Instance;
            MapProvider = IFWOpenStreetMapProvider.MapQuestProvider;

            // Show Copyright
            UpdateCopyright(9, Brushes.DarkGray);
            
            // Zoom
            Zoom = 15;

            SelectedAreaFill = Brushes.Transparent;

            m_lstInternalMarkers = new IFWObservableCollection<GMapMarker>();
            m_lstInternalAnnotationMarkers = new IFWObservableCollection<IFWGreatMapsAnnotationMarker>();

            MouseWheelZoomType = MouseWheelZoomType.MousePositionWithoutCenter;

            // This assignment overrides the earlier Zoom = 15, so the control starts at zoom 1.
            // MinZoom and MaxZoom bound it between 1 and 30.
            Zoom = 1;
            MinZoom = 1;
            MaxZoom = 30;

            CanDragMap = true;
            ShowCenter = false;
            // The base control's touch handling is turned off. Touch panning and zooming go
            // through the gesture command bindings below.
            TouchEnabled = false;

            OnPositionChanged += OnMapPositionChanged;
            OnMapZoomChanged += OnZoomChanged;
            
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            SizeChanged += OnSizeChanged;

            // Command binding for gestures
            CommandBinding translateCommandBinding = new CommandBinding(MultitouchGestureCommands.Translate, ExecuteTranslateCommand, CanExecuteTransaleManipulationCommand);
            CommandBindings.Add(translateCommandBinding);
            CommandBinding translateRotateZoomCommandBinding = new CommandBinding(MultitouchGestureCommands.TranslateRotateScale, ExecuteTranslateRotateScaleCommand, CanExecuteTransaleRotateZoomManipulationCommand);
            CommandBindings.Add(translateRotateZoomCommandBinding);

            IsManipulationEnabled = true;
            
            m_refCaptureThief = new IFWCaptureThief(this);

            // Setting this in the constructor triggers its change callback, which builds the
            // deferred collection as the initial items source.
            UseDeferredCollection = true;
        }

        void CanExecuteTransaleManipulationCommand(object sender, CanExecuteRoutedEventArgs args)
        {
            // Single-finger translation is allowed only when panning is enabled.
            args.CanExecute = IsPanEnabled;
        }

        void CanExecuteTransaleRotateZoomManipulationCommand(object sender, CanExecuteRoutedEventArgs args)
        {
            // The combined gesture stays executable if either pan or zoom is enabled. The handler
            // then applies only the enabled parts.
            args.CanExecute = IsPanEnabled || IsZoomEnabled;
        }

        /// <summary>
        /// Method to hanlder Translate commands send from LowLevel API
        /// </summary>
        protected void ExecuteTranslateCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Any gesture cancels a running viewport animation, so user input takes precedence
            // over AnimateTo.
            StopAnimation();

            if (e.Parameter is MultitouchGestureEventArgs)
            {
                MultitouchGestureEventArgs args = e.Parameter as MultitouchGestureEventArgs;

                switch (args.EventType)
                {
                    // On Inertia the per-frame handler is detached, so deltas reported after this
                    // point are accumulated but not applied until a new Start.
                    case MultitouchGestureEventType.Inertia:
                        StopCompositionRenderingHandler();
                        break;

                    case MultitouchGestureEventType.Start:
                        StartCompositionRenderingHandler();
                        break;

                    case MultitouchGestureEventType.Delta:
                        if (args.HasAffineTransformation2D())
                        {
                            m_ptCumulativeDelta = new Point(m_ptCumulativeDelta.X + args.AffineTransformation2D.fTx,
                                                            m_ptCumulativeDelta.Y + args.AffineTransformation2D.fTy);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Method to hanlder TranslateRotateScale commands send from LowLevel API
        /// </summary>
        /// <param name="sender">Data source</param>
        /// <param name="e">Event parameters</param>    
        protected void ExecuteTranslateRotateScaleCommand(object sender, ExecutedRoutedEventArgs e)
        {
            StopAnimation();

            if (e.Parameter is MultitouchGestureEventArgs)
            {
                MultitouchGestureEventArgs args = e.Parameter as MultitouchGestureEventArgs;

                switch (args.EventType)
                {
                    case MultitouchGestureEventType.Inertia:
                        StopCompositionRenderingHandler();
                        break;

                    case MultitouchGestureEventType.Start:
                        StartCompositionRenderingHandler();
                        break;

                    case MultitouchGestureEventType.Delta:
                        // Zoom and pan are gated independently, so with zoom disabled a pinch
                        // still pans, and with pan disabled it still zooms.
                        if (IsZoomEnabled)
                        {
                            // Scale factors are multiplied because several Delta events may arrive
                            // within one frame. Each factor is relative to the previous event.
                            m_dRelativeScaleFactor *= args.AffineTransformation2D.fScaleX;
                            m_ptLastScaleCenter = new Point(args.AffineTransformation2D.fScaleCenterX, args.AffineTransformation2D.fScaleCenterY);
                        }

                        if (IsPanEnabled)
                        {
                            m_ptCumulativeDelta = new Point(m_ptCumulativeDelta.X + args.AffineTransformation2D.fTx,
                                                            m_ptCumulativeDelta.Y + args.AffineTransformation2D.fTy);
                        }

                        args.Handled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Each call adds another subscription to CompositionTarget.Rendering. Two Starts without a
        /// Stop in between make the handler run twice per frame and consume deltas twice.
        /// </summary>
        protected virtual void StartCompositionRenderingHandler()
        {
            CompositionTarget.Rendering += OnCompositionTargetRendering;
        }

        protected virtual void StopCompositionRenderingHandler()
        {
            CompositionTarget.Rendering -= OnCompositionTargetRendering;
        }

        private void OnCompositionTargetRendering(object sender, EventArgs eventArgs)
        {
            // This guard makes frames skip work while the control is not loaded or is hidden. The
            // handler stays attached, and accumulated deltas remain until the next visible frame.
            if (!IsLoaded || !IsVisible)
            {
                return;
            }

            double zoomFactor = 1.0;

            ScaleTransform scaleTransform = GetScaleTransform();
            if (scaleTransform != null)
            {
                zoomFactor = scaleTransform.ScaleX;
            }

            // Move center
            // The manipulation cumulative delta vector is used only when the viewport is not animating
            // If the viewport is animating, then the manipulation is ignored and the animation
            // over-rules the user manipulation
            bool bUsedManipulationCumulativeDeltaVector = false;
            if (!IsViewportAnimationRunning)
            {
                // Outside an animation the accumulated pan delta, in screen pixels, is divided by
                // the current render scale before the offset. With a scale of 2 and a delta of
                // 30,-10 the map moves by 15,-5. The fraction dropped by the cast to int is kept
                // in the delta and carried over to the next frame.
                int nOffsetX = (int)(m_ptCumulativeDelta.X / zoomFactor);
                int nOffsetY = (int)(m_ptCumulativeDelta.Y / zoomFactor);
                Offset(nOffsetX, nOffsetY);
                m_ptCumulativeDelta = new Point(m_ptCumulativeDelta.X - nOffsetX * zoomFactor, m_ptCumulativeDelta.Y - nOffsetY * zoomFactor);
            }
            else if (Math.Abs((double)m_ptCumulativeDelta.X - 0.0) > 0.001 && Math.Abs((double)m_ptCumulativeDelta.Y - 0.0) > 0.001)
            {
                // During an animation m_ptCumulativeDelta does not hold a pixel delta. It holds
                // the animated latitude in X and the animated longitude in Y. Projecting that
                // point to local coordinates and offsetting by its distance from the control
                // centre moves the map so the animated point ends up in the middle.
                GPoint deltaPoint = FromLatLngToLocal(new PointLatLng(m_ptCumulativeDelta.X, m_ptCumulativeDelta.Y));
                int x = (int)((ActualWidth / 2 - deltaPoint.X) / zoomFactor);
                int y = (int)((ActualHeight / 2 - deltaPoint.Y) / zoomFactor);
                Offset(x, y);
                bUsedManipulationCumulativeDeltaVector = true;
            }

            // Change zoom
            // To zoom use:
            // - if the viewport animation is running: zoom value is set by the animation engine
            // - if the viewport animation is stopped: zoom must be computed here to obtain a smooth relative zoom
            if (m_ptLastScaleCenter != null)
            {
                int x = (int)m_ptLastScaleCenter.Value.X;
                int y = (int)m_ptLastScaleCenter.Value.Y;

                if (!IsViewportAnimationRunning)
                {
                    // The relative gesture scale is applied in linear space and converted back to
                    // a zoom level. At Zoom 10 with a pinch factor of 2, 2^10 * 2 = 2048 and
                    // log2(2048) = 11, so the zoom rises by exactly one level.
                    double translatedScale = Math.Pow(2, Zoom);
                    translatedScale *= m_dRelativeScaleFactor;

                    double computedZoom = Math.Log(translatedScale) / Math.Log(2);

                    SetZoom(computedZoom, x, y);
                }
                else
                {
                    // While animating, m_dRelativeScaleFactor holds the absolute AnimatableZoom
                    // value and not a factor. It is therefore applied directly as the zoom level
                    // around the control centre.
                    SetCenteredZoom(m_dRelativeScaleFactor);
                }
            }

            // The scale factor and scale centre are reset every frame, so gesture deltas that
            // arrive between two frames are multiplied together and used exactly once. The reset
            // also runs during an animation, which works only because the AnimatableZoom callback
            // sets both fields again on the next change.
            m_dRelativeScaleFactor = 1.0;
            m_ptLastScaleCenter = null;

            // Update the viewport
            if (bUsedManipulationCumulativeDeltaVector)
            {
                // The pan delta is cleared only when it was consumed this frame. Clearing it
                // unconditionally would drop movement accumulated between frames.
                m_ptCumulativeDelta = new Point(0, 0);
            }
        }

        protected virtual void OnAnnotationConfigurationIsDrawingModeActivatedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (args.NewValue) // if the drawing/selection mode is activated
            {
                // Get the viewarea of the map in the XY coordinates system
                var ptMapTopLeftPosition = FromLatLngToLocal(ViewArea.LocationTopLeft);
                var ptMapRightBottomPosition = FromLatLngToLocal(ViewArea.LocationRightBottom);
                Rect rectMapArea = new Rect(ptMapTopLeftPosition.X, ptMapTopLeftPosition.Y, ptMapRightBottomPosition.X - ptMapTopLeftPosition.X, ptMapRightBottomPosition.Y - ptMapTopLeftPosition.Y);

                // Create the annotation marker
                m_refLastAnnotationMarker = new IFWGreatMapsAnnotationMarker(ViewArea);

                // Save the non-empty annotation markers before adding the new annotation marker
                List<IFWGreatMapsAnnotationMarker> lstAnnotationMarkersCopy = (from m in m_lstInternalAnnotationMarkers where m.Shape.Visibility == Visibility.Visible select m).ToList();

                // Add a new annotation marker in the viewarea
                AddMarker(m_refLastAnnotationMarker);
                m_refLastAnnotationMarker.RegeneratePolygonShape(this);

                foreach (IFWGreatMapsAnnotationMarker mrk in lstAnnotationMarkersCopy)
                {
                    // Copy the collection of strokes that should be selected
                    List<Stroke> lstStrokesCopy = mrk.Strokes.ToList();

                    // Get the strokes bounds in the XY coordinates system
                    Rect rectStrokesBounds = mrk.GetBoundsInMap();

                    // Compute the translate transformation between the stokes bounds and the map viewarea
                    TranslateTransform trfTranslate = new TranslateTransform(rectStrokesBounds.X - rectMapArea.X, rectStrokesBounds.Y - rectMapArea.Y);

                    foreach (Stroke strok in lstStrokesCopy)
                    {
                        // Get the stroke bounds in the XY coordinates system
                        Rect rectStrokeBounds = strok.GetBounds();
                        // Stroke bounds are relative to their annotation, so they are shifted by
                        // the annotation origin before the intersection test.
                        rectStrokeBounds.Offset(rectStrokesBounds.X, rectStrokesBounds.Y);

                        // Do intersection test
                        if (rectMapArea.IntersectsWith(rectStrokeBounds))
                        {
                            // Move the stroke to the new annotation marker
                            mrk.Strokes.Remove(strok);
                            strok.Transform(trfTranslate.Value, false);
                            m_refLastAnnotationMarker.Strokes.Add(strok);
                        }
                    }

                    // Disable the rendering of strokes
                    mrk.IsStrokesRenderingEnabled = false;
                }
            }
            else // if the drawing/selection mode is deactivated
            {
                // If the annotation marker is created
                if (m_refLastAnnotationMarker != null)
                {
                    // Get the strokes bounds in the XY coordinates system
                    Rect rectStrokesBounds = m_refLastAnnotationMarker.GetBoundsInMap();

                    // Enumerate the modified annotation markers
                    List<IFWGreatMapsAnnotationMarker> lstModifiedAnnotationMarkers = (from m in m_lstInternalAnnotationMarkers where m.Shape.Visibility != Visibility.Collapsed && !ReferenceEquals(m, m_refLastAnnotationMarker) select m).ToList();
                    foreach (IFWGreatMapsAnnotationMarker mrk in lstModifiedAnnotationMarkers)
                    {
                        // Enable the rendering of strokes
                        mrk.IsStrokesRenderingEnabled = true;

                        // Get the annotation marker bounds in the XY coordinates system
                        Rect rectAnnotationBounds = mrk.GetBoundsInMap();

                        // Compute the translate transformation between the annotation and the map viewarea
                        TranslateTransform trfTranslate = new TranslateTransform(-rectAnnotationBounds.X + rectStrokesBounds.X, -rectAnnotationBounds.Y + rectStrokesBounds.Y);

                        // Copy the collection of strokes that should be moved
                        List<Stroke> lstStrokesCopy = m_refLastAnnotationMarker.Strokes.ToList();

                        foreach (Stroke strok in lstStrokesCopy)
                        {
                            // Get the stroke bounds in the XY coordinates system
                            Rect rectStrokeBounds = strok.GetBounds();
                            rectStrokeBounds.Offset(rectStrokesBounds.X, rectStrokesBounds.Y);

                            // Do containment test
                            if (rectAnnotationBounds.Contains(rectStrokeBounds))
                            {
                                // Move the stroke to the new annotation marker
                                m_refLastAnnotationMarker.Strokes.Remove(strok);
                                strok.Transform(trfTranslate.Value, false);
                                mrk.Strokes.Add(strok);
                            }
                        }
                    }
                }

                // Remove empty annotation markers
                List<IFWGreatMapsAnnotationMarker> lstEmptyAnnotationMarkers = (from m in m_lstInternalAnnotationMarkers where m.Strokes == null || m.Strokes.Count == 0 select m).ToList();
                foreach (IFWGreatMapsAnnotationMarker mrk in lstEmptyAnnotationMarkers)
                {
                    mrk.Shape = null;
                    RemoveMarker(mrk);
                }
            }
        }

        /// <summary>
        /// Method to hanlder latitude/longitude changed
        /// </summary>
        /// <param name="point">The new latitude and longitude</param>
        protected void OnMapPositionChanged(PointLatLng point)
        {
            // Map-originated moves are pushed into the dependency properties. Their callbacks then
            // set Position again under the internal flag and raise ViewportChanged.
            if (!m_bInternalChangePosition)
            {
                Latitude = point.Lat;
                Longitude = point.Lng;
            }
        }

        /// <summary>
        /// Method to hanlder the zoom changed
        /// </summary>
        protected void OnZoomChanged()
        {
            RaiseViewportChangedEvent();
        }

        /// <summary>
        /// Refresh method
        /// </summary>
        protected void OnLoaded(object sender, RoutedEventArgs e)
        {
            RaiseViewportChangedEvent();

            // The items source is restored on load because Unloaded replaces it with an empty
            // list.
            if (UseDeferredCollection)
            {
                ItemsSource = m_refDeferredMarkersCollection;
            }
            else
            {
                ItemsSource = m_lstInternalMarkers;
            }
        }

        /// <summary>
        /// Called when control has been unloaded
        /// </summary>
        protected virtual void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Unloading swaps in an empty list, which drops marker containers while the internal
            // collections keep their markers.
            ItemsSource = new List<GMapMarker>();
        }

        /// <summary>
        /// Called when actual size has changed
        /// </summary>
        protected virtual void OnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            // While drawing, the working annotation marker follows view-area changes caused by
            // resizing.
            if (AnnotationConfiguration != null && AnnotationConfiguration.IsToolActivated && m_refLastAnnotationMarker != null)
            {
                m_refLastAnnotationMarker.ChangeBounds(ViewArea);
            }
        }


        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is IFWGreatMapsMarkerContainer;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new IFWGreatMapsMarkerContainer();
        }

        #region Basic windows events

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // With zoom disabled the wheel event is left unhandled and bubbles to the parent.
            if (IsZoomEnabled)
            {
                base.OnMouseWheel(e);
                e.Handled = true;
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (IsPanEnabled)
            {
                base.OnMouseDown(e);
            }
            else
            {
                // With panning disabled the press is captured and handled, so the base control
                // does not start a drag and parents do not receive it.
                e.Device.Capture(this);
                e.Handled = true;
            }
        }
        #endregion

        /// <summary>
        /// Add a new marker
        /// </summary>
        /// <param name="marker">Marker to add</param>
        public virtual void AddMarker(GMapMarker marker)
        {
            // Every marker goes into the main list. Annotation markers are also tracked in their
            // own list, which is what the drawing-mode logic reads.
            m_lstInternalMarkers.Add(marker);

            IFWGreatMapsMarker switchToDirectionsMarker = marker as IFWGreatMapsMarker;
            if (switchToDirectionsMarker != null)
            {
                switchToDirectionsMarker.AnnotationConfiguration = AnnotationConfiguration;

                // If the marker is an annotation, update the annotations list
                IFWGreatMapsAnnotationMarker annotationMarker = marker as IFWGreatMapsAnnotationMarker;
                if (annotationMarker != null)
                {
                    m_lstInternalAnnotationMarkers.Add(annotationMarker);
                }
            }
        }

        /// <summary>
        /// Remove the marker sent in argument
        /// </summary>
        /// <param name="marker">Marker to remove</param>
        public virtual void RemoveMarker(GMapMarker marker)
        {
            m_lstInternalMarkers.Remove(marker);

            if (marker is IFWGreatMapsAnnotationMarker)
            {
                m_lstInternalAnnotationMarkers.Remove((IFWGreatMapsAnnotationMarker)marker);
            }
        }

        /// <summary>
        /// Sets the map's zoom centered at its middle.
        /// </summary>
        /// <param name="dDesiredZoom"></param>
        public void SetCenteredZoom(double dDesiredZoom)
        {
            // get a zoom map center
            int x = (int)(ActualWidth / 2);
            int y = (int)(ActualHeight / 2);
            SetZoom(dDesiredZoom, x, y);
        }

        /// <summary>
        /// Sets the map's zoom centered at the given zoom center coordinate.
        /// </summary>
        /// <param name="dDesiredZoom"></param>
        /// <param name="nZoomCenterX"></param>
        /// <param name="nZoomCenterY"></param>
        public void SetZoom(double dDesiredZoom, int nZoomCenterX, int nZoomCenterY)
        {
            // Setting MouseWheelZooming around the zoom change makes the base control zoom around
            // LastZoomPosition rather than around the map centre.
            UpdateCurrentPosition(nZoomCenterX, nZoomCenterY);
            LastZoomPosition = new GPoint(nZoomCenterX, nZoomCenterY);

            MouseWheelZooming = true;
            Zoom = dDesiredZoom;
            MouseWheelZooming = false;
        }

        /// <summary>
        /// Animates the map's zoom to a desired zoom level.
        /// </summary>
        public void AnimateTo(double latitude, double longitude, double zoom = Double.NaN)
        {
            // No animation starts while a finger or the mouse holds capture, so an active user
            // drag is not overridden.
            if (AreAnyTouchesCaptured || IsMouseCaptured)
            {
                return;
            }

            StopAnimation();

            // A hidden control gets no animation and jumps straight to the target. The rendering
            // handler would skip every frame while the control is invisible anyway.
            if (IsVisible)
            {
                m_dTargetLat = latitude;
                m_dTargetLng = longitude;
                m_dTargetZoom = zoom;

                m_refViewportAnimation = new Storyboard();
                SetIsViewportAnimationRunning(true);

                // The animatable properties are seeded with the current viewport before the
                // storyboard starts. This keeps the callbacks from seeing stale values at the
                // first tick.
                AnimatableLatitude = Latitude;
                AnimatableLongitude = Longitude;
                AnimatableZoom = Zoom;

                CubicEase easingFunction = new CubicEase();
                easingFunction.EasingMode = EasingMode.EaseInOut;

                bool bDoesZoomAnimationExists = false;

                // The target zoom is clamped to at least 1, which matches MinZoom. When zoom is
                // NaN, Math.Max returns NaN, but the value is then used only behind the IsNaN
                // check.
                double translatedZoom = Math.Max(zoom, 1.0);
                if (!Double.IsNaN(zoom))
                {
                    DoubleAnimationUsingKeyFrames zoomAnimation = new DoubleAnimationUsingKeyFrames();
                    zoomAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(2000));

                    // When zooming out, the first 600 ms cover two thirds of the distance. When
                    // zooming in, they cover one third. From Zoom 15 to 6, the first key frame is
                    // 15 - 9*2/3 = 9 at 600 ms, and the value reaches 6 at 2000 ms.
                    double dDeltaZoom = Math.Abs(translatedZoom - Zoom);

                    if (translatedZoom < Zoom)
                    {
                        zoomAnimation.KeyFrames.Add(new EasingDoubleKeyFrame(Zoom - dDeltaZoom*2.0/3.0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(600)), new CubicEase { EasingMode = EasingMode.EaseIn }));
                        zoomAnimation.KeyFrames.Add(new EasingDoubleKeyFrame(translatedZoom, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(2000)), new CubicEase { EasingMode = EasingMode.EaseOut }));
                        // Only a zoom-out delays the pan to start at 1000 ms, so the map first
                        // pulls back and then travels. A zoom-in pans during the first second
                        // while the zoom is still rising.
                        bDoesZoomAnimationExists = true;
                    }
                    else
                    {
                        zoomAnimation.KeyFrames.Add(new EasingDoubleKeyFrame(Zoom + dDeltaZoom * 1.0 / 3.0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(600)), new CubicEase { EasingMode = EasingMode.EaseIn }));
                        zoomAnimation.KeyFrames.Add(new EasingDoubleKeyFrame(translatedZoom, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(2000)), new CubicEase { EasingMode = EasingMode.EaseOut }));
                    }
                    
                    Storyboard.SetTarget(zoomAnimation, this);
                    Storyboard.SetTargetProperty(zoomAnimation, new PropertyPath(AnimatableZoomProperty));

                    // With a zoom animation the storyboard lasts 2000 ms. Without one it lasts
                    // 1000 ms, which matches the un-delayed pan length.
                    m_refViewportAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(2000));
                    m_refViewportAnimation.Children.Add(zoomAnimation);
                }
                else
                {
                    m_refViewportAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(1000));
                }

                DoubleAnimation latitudeAnimation = new DoubleAnimation();
                latitudeAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(1000));
                latitudeAnimation.From = Latitude;
                latitudeAnimation.To = latitude;
                latitudeAnimation.EasingFunction = easingFunction;
                if (bDoesZoomAnimationExists)
                {
                    latitudeAnimation.BeginTime = TimeSpan.FromMilliseconds(1000);
                }

                DoubleAnimation longitudeAnimation = new DoubleAnimation();
                longitudeAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(1000));
                longitudeAnimation.From = Longitude;
                longitudeAnimation.To = longitude;
                longitudeAnimation.EasingFunction = easingFunction;
                if (bDoesZoomAnimationExists)
                {
                    longitudeAnimation.BeginTime = TimeSpan.FromMilliseconds(1000);
                }

                Storyboard.SetTarget(latitudeAnimation, this);
                Storyboard.SetTargetProperty(latitudeAnimation, new PropertyPath(AnimatableLatitudeProperty));

                Storyboard.SetTarget(longitudeAnimation, this);
                Storyboard.SetTargetProperty(longitudeAnimation, new PropertyPath(AnimatableLongitudeProperty));

                m_refViewportAnimation.Children.Add(latitudeAnimation);
                m_refViewportAnimation.Children.Add(longitudeAnimation);

                m_refViewportAnimation.Completed += OnViewportAnimationCompleted;

                // The running flag is already true from the earlier call, so this second set
                // causes no change callback.
                SetIsViewportAnimationRunning(true);
                // SnapshotAndReplace together with the controllable flag lets StopAnimation call
                // Stop(this) later. Completed then leads to StopAnimation, which resets the
                // running flag and detaches the frame handler.
                m_refViewportAnimation.Begin(this, HandoffBehavior.SnapshotAndReplace, true);
            }
            else
            {
                // Without an animation, setting Latitude and Longitude goes through their change
                // callbacks, which move Position and raise ViewportChanged.
                Latitude = latitude;
                Longitude = longitude;
                if (!Double.IsNaN(zoom))
                {
                    Zoom = zoom;
                }
            }
        }

        protected virtual void OnViewportAnimationCompleted(object sender, EventArgs args)
        {
            StopAnimation();
        }

        /// <summary>
        /// Safe to call repeatedly. The Completed handler is detached before Stop, so stopping
        /// never re-enters this method through completion.
        /// </summary>
        protected virtual void StopAnimation()
        {
            if (m_refViewportAnimation != null)
            {
                m_refViewportAnimation.Completed -= OnViewportAnimationCompleted;
                m_refViewportAnimation.Stop(this);
                m_refViewportAnimation = null;

                m_ptCumulativeDelta = new Point(0, 0);
                m_dRelativeScaleFactor = 1.0;
                m_ptLastScaleCenter = null;
            }

            // Clearing the flag always runs, even with no storyboard, and its callback detaches
            // the per-frame handler.
            SetIsViewportAnimationRunning(false);
        }

        #region IDispose

        /// <summary>
        /// Event handlers are detached and the items source is cleared before the collections are
        /// disposed. Unloaded and SizeChanged stay subscribed.
        /// </summary>
        public override void Dispose()
        {
            if (m_refCaptureThief != null)
            {
                m_refCaptureThief.Dispose();
                m_refCaptureThief = null;
            }

            OnPositionChanged -= OnMapPositionChanged;
            OnMapZoomChanged -= OnZoomChanged;
            Loaded -= OnLoaded;

            // break binding to internal items
            ItemsSource = null;

            if (m_refDeferredMarkersCollection != null)
            {
                m_refDeferredMarkersCollection.Dispose();
                m_refDeferredMarkersCollection = null;
            }

            if (m_lstInternalMarkers != null)
            {
                m_lstInternalMarkers.Clear();
            }

            if (m_lstInternalAnnotationMarkers != null)
            {
                m_lstInternalAnnotationMarkers.Clear();
            }

            MapProvider = GMapProviders.EmptyProvider;
            this.DisposeGeneric();
            base.Dispose();
        }

        #endregion
    }
}
