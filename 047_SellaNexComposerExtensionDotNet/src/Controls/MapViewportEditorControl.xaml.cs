/*
 * Code-behind for an editor that keeps an IFWMapViewport and the GreatMaps map control showing the
 * same latitude, longitude and zoom in both directions. Setting Viewport moves the event handlers
 * from the old viewport to the new one and copies its three values into the map. After that,
 * viewport change events push new values into the map. The map's ViewportChanged event, subscribed
 * only while the control is loaded, writes map values back into the viewport. Two flags stop each
 * direction from echoing the other, and mouse press and release bracket the gesture in the undo
 * helper's one-record mode.
 */
using System.Windows;
using System.Windows.Controls;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Maps.Controls.GreatMaps;
using System.Windows.Input;
using GMap.NET.WindowsPresentation;

namespace SellaNex.Composer.Extension.DotNet.Controls
{
    public partial class MapViewportEditorControl : IIFWServicesClient
    {
        #region Dependancy Properties
        /// <summary>
        /// Changing this property runs OnViewportChanged, which rewires events and resyncs the map.
        /// </summary>
        public static readonly DependencyProperty ViewportProperty = DependencyProperty.Register("Viewport", typeof(IFWMapViewport),
        typeof(MapViewportEditorControl), new FrameworkPropertyMetadata(null, OnViewportChanged));

        public IFWMapViewport Viewport
        {
            get
            {
                return (IFWMapViewport)GetValue(ViewportProperty);
            }
            set
            {
                SetValue(ViewportProperty, value);
            }
        }

        /// <summary>
        /// The static callback required by the property metadata forwards to the virtual instance
        /// overload.
        /// </summary>
        private static void OnViewportChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MapViewportEditorControl ctrl = (MapViewportEditorControl)d;
            IFWMapViewport oldViewport = (IFWMapViewport)e.OldValue;
            IFWMapViewport newViewport = ctrl.Viewport;
            ctrl.OnViewportChanged(oldViewport, newViewport);
        }

        protected virtual void OnViewportChanged(IFWMapViewport oldViewport, IFWMapViewport newViewport)
        {
            if (oldViewport != null)
            {
                oldViewport.LatitudeChanged -= this.OnViewportLatitudeChanged;
                oldViewport.LongitudeChanged -= this.OnViewportLongitudeChanged;
                oldViewport.ZoomChanged -= this.OnViewportZoomChanged;
            }
            if (newViewport != null)
            {
                newViewport.LatitudeChanged += this.OnViewportLatitudeChanged;
                newViewport.LongitudeChanged += this.OnViewportLongitudeChanged;
                newViewport.ZoomChanged += this.OnViewportZoomChanged;
            }

            // All three values are copied after rewiring; each Update method returns early when
            // Viewport is null, so clearing it leaves the map where it was.
            this.UpdateLatitude();
            this.UpdateLongitude();
            this.UpdateZoom();
        }

        public static readonly DependencyProperty ServicesLocatorProperty = DependencyProperty.Register("ServicesLocator",
        typeof(IIFWServicesLocator), typeof(MapViewportEditorControl), new FrameworkPropertyMetadata(null));


        public IIFWServicesLocator ServicesLocator
        {
            get
            {
                return (IIFWServicesLocator)GetValue(ServicesLocatorProperty);
            }
            set
            {
                SetValue(ServicesLocatorProperty, value);
            }
        }
        #endregion Dependancy properties
        #region Constructor

        public MapViewportEditorControl()
        {
            InitializeComponent();

            // The map subscription is tied to Loaded and Unloaded, so an unloaded control stops
            // writing into the viewport.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }
        #endregion Constructor

        #region Protected Members


        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            GreatMaps.ViewportChanged -= this.OnGreatMapsViewportChanged;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            GreatMaps.ViewportChanged += this.OnGreatMapsViewportChanged;
        }

        private void OnGreatMapsViewportChanged(object sender, RoutedEventArgs routedEventArgs)
        {
            // Skipped with no viewport, while an Update method is writing into the map
            // (m_bInternalChanges), and while a viewport animation runs.
            if (this.Viewport != null && !m_bInternalChanges && !GreatMaps.IsViewportAnimationRunning)
            {
                // m_bIsUserInput makes the viewport change handlers ignore any events these
                // assignments raise, so the values are not pushed straight back into the map.
                this.m_bIsUserInput = true;
                this.Viewport.Latitude = this.GreatMaps.Latitude;
                this.Viewport.Longitude = this.GreatMaps.Longitude;
                this.Viewport.Zoom = GreatMaps.Zoom;
                this.m_bIsUserInput = false;
            }
        }

        /// <summary>
        /// Each viewport handler resyncs only its own value and does nothing while the change comes
        /// from the map.
        /// </summary>
        protected void OnViewportZoomChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            if (!this.m_bIsUserInput)
            {
                this.UpdateZoom();
            }
        }

        protected void OnViewportLongitudeChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            if (!this.m_bIsUserInput)
            {
                this.UpdateLongitude();
            }
        }

        protected void OnViewportLatitudeChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            if (!this.m_bIsUserInput)
            {
                this.UpdateLatitude();
            }
        }

        /// <summary>
        /// Each Update method sets m_bInternalChanges around its single assignment so the map's
        /// resulting ViewportChanged is ignored; with no Viewport it does nothing.
        /// </summary>
        private void UpdateZoom()
        {
            if (this.Viewport == null)
            {
                return;
            }
            this.m_bInternalChanges = true;
            GreatMaps.Zoom = this.Viewport.Zoom;
            this.m_bInternalChanges = false;
        }

        private void UpdateLatitude()
        {
            if (this.Viewport == null)
            {
                return;
            }
            this.m_bInternalChanges = true;
            this.GreatMaps.Latitude = this.Viewport.Latitude;
            this.m_bInternalChanges = false;
        }

        private void UpdateLongitude()
        {
            if (this.Viewport == null)
            {
                return;
            }
            this.m_bInternalChanges = true;
            this.GreatMaps.Longitude = this.Viewport.Longitude;
            this.m_bInternalChanges = false;
        }
        #endregion Protected Members

        #region Private Members

        /// <summary>
        /// As a preview (tunnelling) event, this fires for presses anywhere in the control,
        /// starting one-record undo mode labelled "Change map viewport"; the mouse-up handler ends
        /// it.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            UndoHelper.EnableOneRecordMode(ServicesLocator, "Change map viewport");
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            UndoHelper.DisableOneRecordMode(ServicesLocator);
        }
        #endregion Private Members

        #region Fields
        /// <summary>
        /// True while OnGreatMapsViewportChanged writes into the viewport; checked by the three
        /// viewport change handlers.
        /// </summary>
        protected bool m_bIsUserInput;
        /// <summary>
        /// True while an Update method writes into the map; checked by OnGreatMapsViewportChanged.
        /// </summary>
        protected bool m_bInternalChanges;
        #endregion
    }
}
