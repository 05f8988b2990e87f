// Stands in for GMap.NET.WindowsPresentation.GMapControl of GMap.NET: the WPF map control. It keeps the
// view (centre Position and a fractional Zoom), converts between geographic and control coordinates with
// the provider's projection, places its GMapMarker items, loads the tiles of the view from the provider
// on worker threads and draws them, with the provider's copyright and an optional centre mark. Left
// mouse drag pans and the wheel zooms.
namespace GMap.NET.WindowsPresentation
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using GMap.NET.MapProviders;

    /// <summary>
    /// Each change of the view (Position, Zoom, MapProvider or size) places the markers again, asks
    /// for the tiles of the view and redraws. RequestTiles computes the visible tile range at a
    /// whole tile zoom and loads the missing tiles on the thread pool. Each result comes back to
    /// the UI thread through the Dispatcher. A tile is kept only if m_nTileGeneration still matches
    /// the value taken when its load began, and ClearTiles raises that counter so that older
    /// results are disposed. OnRender draws only the tiles already held and never waits for the
    /// rest.
    /// </summary>
    public class GMapControl : ItemsControl, IDisposable
    {
        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register("Zoom", typeof(double), typeof(GMapControl),
            new FrameworkPropertyMetadata(0.0, OnZoomPropertyChanged, OnCoerceZoom));

        private PointLatLng m_position;
        private GMapProvider m_provider;
        private int m_nMinZoom = 2;
        private int m_nMaxZoom = 17;
        private PointLatLng? m_zoomAnchor;
        private HashSet<GMapMarker> m_setMarkers = new HashSet<GMapMarker>();

        // Tiles of the view, by (provider, x, y, zoom); a null image is a tile that could not be had.
        private readonly Dictionary<Tuple<GMapProvider, long, long, int>, PureImage> m_mapTiles = new Dictionary<Tuple<GMapProvider, long, long, int>, PureImage>();
        private readonly HashSet<Tuple<GMapProvider, long, long, int>> m_setPendingTiles = new HashSet<Tuple<GMapProvider, long, long, int>>();
        private int m_nTileGeneration;
        private bool m_bDisposed;

        private double m_dCopyrightFontSize = 9;
        private Brush m_refCopyrightForeground = Brushes.Navy;
        private Brush m_refCopyrightBackground;
        private FontFamily m_refCopyrightFontFamily;

        private Point? m_ptDragStart;

        public event PositionChanged OnPositionChanged;
        public event MapZoomChanged OnMapZoomChanged;
        public event TileLoadStart OnTileLoadStart;

        public GMapControl()
        {
            // Items are markers: each one shows its Shape, on a canvas.
            var markerTemplate = new DataTemplate(typeof(GMapMarker));
            var shapePresenter = new FrameworkElementFactory(typeof(ContentPresenter));
            shapePresenter.SetBinding(ContentPresenter.ContentProperty, new Binding("Shape"));
            markerTemplate.VisualTree = shapePresenter;
            ItemTemplate = markerTemplate;

            var canvas = new FrameworkElementFactory(typeof(Canvas));
            canvas.SetValue(Panel.IsItemsHostProperty, true);
            ItemsPanel = new ItemsPanelTemplate(canvas);

            ClipToBounds = true;
            SnapsToDevicePixels = true;
        }

        #region Settings

        /// <summary>Library-wide settings.</summary>
        public GMaps Manager
        {
            get { return GMaps.Instance; }
        }

        public GMapProvider MapProvider
        {
            get { return m_provider; }
            set
            {
                if (m_provider != value) {
                    m_provider = value;
                    ClearTiles();
                    UpdateMarkers();
                    RequestTiles();
                    InvalidateVisual();
                }
            }
        }

        public bool ShowCenter { get; set; }

        public bool CanDragMap { get; set; }

        /// <summary>Touch is not handled by this control.</summary>
        public bool TouchEnabled { get; set; }

        public Brush SelectedAreaFill { get; set; }

        public MouseWheelZoomType MouseWheelZoomType { get; set; }

        /// <summary>True while a zoom change is to keep LastZoomPosition in place (see MouseWheelZoomType).</summary>
        public bool MouseWheelZooming { get; set; }

        /// <summary>Control point a wheel zoom happens around.</summary>
        public GPoint LastZoomPosition { get; set; }

        public void UpdateCopyright(double fontSize, Brush foreground, Brush background = null, FontFamily fontFamily = null)
        {
            m_dCopyrightFontSize = fontSize;
            m_refCopyrightForeground = foreground;
            m_refCopyrightBackground = background;
            m_refCopyrightFontFamily = fontFamily;
            InvalidateVisual();
        }

        /// <summary>The scale this control is drawn with, when its render transform is or holds one.</summary>
        public ScaleTransform GetScaleTransform()
        {
            var scale = RenderTransform as ScaleTransform;
            var group = RenderTransform as TransformGroup;

            if (scale == null && group != null) {
                scale = group.Children.OfType<ScaleTransform>().FirstOrDefault();
            }

            return scale;
        }

        #endregion

        #region View

        public PointLatLng Position
        {
            get { return m_position; }
            set
            {
                if (m_position != value) {
                    m_position = value;
                    UpdateMarkers();
                    RequestTiles();
                    InvalidateVisual();

                    if (OnPositionChanged != null) {
                        OnPositionChanged(m_position);
                    }
                }
            }
        }

        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        public int MinZoom
        {
            get { return m_nMinZoom; }
            set
            {
                m_nMinZoom = value;
                CoerceValue(ZoomProperty);
            }
        }

        public int MaxZoom
        {
            get { return m_nMaxZoom; }
            set
            {
                m_nMaxZoom = value;
                CoerceValue(ZoomProperty);
            }
        }

        private static object OnCoerceZoom(DependencyObject d, object baseValue)
        {
            var map = (GMapControl)d;
            var zoom = (double)baseValue;

            if (zoom > map.MaxZoom) {
                zoom = map.MaxZoom;
            }

            if (zoom < map.MinZoom) {
                zoom = map.MinZoom;
            }

            return zoom;
        }

        private static void OnZoomPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GMapControl)d).OnZoomChanged();
        }

        private void OnZoomChanged()
        {
            if (MouseWheelZooming && m_zoomAnchor.HasValue) {
                if (MouseWheelZoomType == MouseWheelZoomType.MousePositionWithoutCenter) {
                    // The anchor stays under LastZoomPosition.
                    double ax, ay;
                    ToWorld(m_zoomAnchor.Value, out ax, out ay);
                    m_position = FromWorld(ax - (LastZoomPosition.X - ActualWidth / 2), ay - (LastZoomPosition.Y - ActualHeight / 2));
                }
                else if (MouseWheelZoomType == MouseWheelZoomType.MousePositionAndCenter) {
                    m_position = m_zoomAnchor.Value;
                }
            }

            UpdateMarkers();

            foreach (var marker in m_setMarkers.Where(m => m.Polygon.Count > 0).ToList()) {
                marker.RegeneratePolygonShape(this);
            }

            RequestTiles();
            InvalidateVisual();

            if (OnMapZoomChanged != null) {
                OnMapZoomChanged();
            }

            if (OnPositionChanged != null && MouseWheelZooming && m_zoomAnchor.HasValue) {
                OnPositionChanged(m_position);
            }
        }

        /// <summary>Takes the geographic point under a control point as the point a zoom keeps in place.</summary>
        public void UpdateCurrentPosition(int x, int y)
        {
            m_zoomAnchor = FromLocalToLatLng(x, y);
        }

        /// <summary>Geographic area shown.</summary>
        public RectLatLng ViewArea
        {
            get
            {
                var topLeft = FromLocalToLatLng(0, 0);
                var bottomRight = FromLocalToLatLng((int)ActualWidth, (int)ActualHeight);
                return RectLatLng.FromLTRB(topLeft.Lng, topLeft.Lat, bottomRight.Lng, bottomRight.Lat);
            }
        }

        /// <summary>Control coordinates of a geographic point.</summary>
        public GPoint FromLatLngToLocal(PointLatLng point)
        {
            double x, y, cx, cy;
            ToWorld(point, out x, out y);
            ToWorld(m_position, out cx, out cy);
            return new GPoint((long)Math.Round(x - cx + ActualWidth / 2), (long)Math.Round(y - cy + ActualHeight / 2));
        }

        /// <summary>Geographic point at control coordinates.</summary>
        public PointLatLng FromLocalToLatLng(int x, int y)
        {
            double cx, cy;
            ToWorld(m_position, out cx, out cy);
            return FromWorld(cx + x - ActualWidth / 2, cy + y - ActualHeight / 2);
        }

        /// <summary>Moves the map content by x, y pixels.</summary>
        public void Offset(int x, int y)
        {
            double cx, cy;
            ToWorld(m_position, out cx, out cy);
            Position = FromWorld(cx - x, cy - y);
        }

        /// <summary>Centres the map on an area at the highest whole zoom that shows all of it.</summary>
        public bool SetZoomToFitRect(RectLatLng rect)
        {
            var projection = Projection;
            double left, top, right, bottom;
            projection.FromLatLngToUnit(rect.LocationTopLeft, out left, out top);
            projection.FromLatLngToUnit(rect.LocationRightBottom, out right, out bottom);

            int zoom = MaxZoom;
            while (zoom > MinZoom && (Math.Abs(right - left) * projection.GetMapSize(zoom) > ActualWidth || Math.Abs(bottom - top) * projection.GetMapSize(zoom) > ActualHeight)) {
                zoom--;
            }

            Position = rect.LocationMiddle;
            Zoom = zoom;
            return true;
        }

        private PureProjection Projection
        {
            get { return m_provider != null && m_provider.Projection != null ? m_provider.Projection : MercatorProjection.Instance; }
        }

        private void ToWorld(PointLatLng point, out double x, out double y)
        {
            double size = Projection.GetMapSize(Zoom);
            Projection.FromLatLngToUnit(point, out x, out y);
            x *= size;
            y *= size;
        }

        private PointLatLng FromWorld(double x, double y)
        {
            double size = Projection.GetMapSize(Zoom);
            return Projection.FromUnitToLatLng(x / size, y / size);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            UpdateMarkers();
            RequestTiles();
        }

        #endregion

        #region Markers

        /// <summary>Markers among the items get this map and their place on it.</summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            var setCurrent = new HashSet<GMapMarker>(Items.OfType<GMapMarker>());

            foreach (var marker in m_setMarkers.Where(m => !setCurrent.Contains(m))) {
                marker.Map = null;
            }

            m_setMarkers = setCurrent;
            UpdateMarkers();
        }

        private void UpdateMarkers()
        {
            foreach (var marker in m_setMarkers) {
                marker.Map = this;
                marker.UpdateLocalPosition();
            }
        }

        #endregion

        #region Tiles

        private int TileZoom
        {
            get
            {
                int zoom = Math.Max((int)Math.Floor(Zoom), m_provider.MinZoom);
                return m_provider.MaxZoom.HasValue ? Math.Min(zoom, m_provider.MaxZoom.Value) : zoom;
            }
        }

        private GMapProvider[] Layers
        {
            get { return m_provider.Overlays ?? new[] { m_provider }; }
        }

        /// <summary>Range of the tiles of the view, at the tile zoom.</summary>
        private bool GetVisibleTiles(out int zoom, out long minX, out long minY, out long maxX, out long maxY)
        {
            zoom = TileZoom;
            double cx, cy;
            Projection.FromLatLngToUnit(m_position, out cx, out cy);

            double size = Projection.GetMapSize(Zoom);
            long count = 1L << zoom;

            minX = Math.Max(0, (long)Math.Floor((cx - ActualWidth / 2 / size) * count));
            minY = Math.Max(0, (long)Math.Floor((cy - ActualHeight / 2 / size) * count));
            maxX = Math.Min(count - 1, (long)Math.Floor((cx + ActualWidth / 2 / size) * count));
            maxY = Math.Min(count - 1, (long)Math.Floor((cy + ActualHeight / 2 / size) * count));
            return ActualWidth > 0 && ActualHeight > 0;
        }

        /// <summary>
        /// Drops the tiles out of view (when the memory cache is off) and loads the missing ones on a
        /// worker thread.
        /// </summary>
        private void RequestTiles()
        {
            int zoom;
            long minX, minY, maxX, maxY;

            if (m_bDisposed || m_provider == null || !GetVisibleTiles(out zoom, out minX, out minY, out maxX, out maxY)) {
                return;
            }

            var setWanted = new HashSet<Tuple<GMapProvider, long, long, int>>();
            foreach (var layer in Layers) {
                for (long x = minX; x <= maxX; x++) {
                    for (long y = minY; y <= maxY; y++) {
                        setWanted.Add(Tuple.Create(layer, x, y, zoom));
                    }
                }
            }

            if (!Manager.UseMemoryCache) {
                foreach (var key in m_mapTiles.Keys.Where(k => !setWanted.Contains(k)).ToList()) {
                    if (m_mapTiles[key] != null) {
                        m_mapTiles[key].Dispose();
                    }
                    m_mapTiles.Remove(key);
                }
            }

            var lstMissing = setWanted.Where(k => !m_mapTiles.ContainsKey(k) && !m_setPendingTiles.Contains(k)).ToList();

            if (lstMissing.Count == 0 || Manager.Mode == AccessMode.CacheOnly) {
                return;
            }

            if (OnTileLoadStart != null) {
                OnTileLoadStart();
            }

            int nGeneration = m_nTileGeneration;
            foreach (var key in lstMissing) {
                m_setPendingTiles.Add(key);
            }

            ThreadPool.QueueUserWorkItem(state =>
            {
                foreach (var key in lstMissing) {
                    PureImage image = null;
                    try {
                        image = key.Item1.GetTileImage(new GPoint(key.Item2, key.Item3), key.Item4);
                    }
                    catch (Exception) {
                        image = null;
                    }

                    var tileKey = key;
                    var tileImage = image;
                    Dispatcher.BeginInvoke(new Action(() => OnTileLoaded(nGeneration, tileKey, tileImage)));
                }
            });
        }

        private void OnTileLoaded(int nGeneration, Tuple<GMapProvider, long, long, int> key, PureImage image)
        {
            m_setPendingTiles.Remove(key);

            if (m_bDisposed || nGeneration != m_nTileGeneration) {
                if (image != null) {
                    image.Dispose();
                }
                return;
            }

            m_mapTiles[key] = image;
            InvalidateVisual();
        }

        private void ClearTiles()
        {
            m_nTileGeneration++;
            m_setPendingTiles.Clear();

            foreach (var image in m_mapTiles.Values.Where(i => i != null)) {
                image.Dispose();
            }

            m_mapTiles.Clear();
        }

        #endregion

        #region Drawing and input

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            int zoom;
            long minX, minY, maxX, maxY;

            if (m_provider != null && GetVisibleTiles(out zoom, out minX, out minY, out maxX, out maxY)) {
                double cx, cy;
                ToWorld(m_position, out cx, out cy);
                double tileSize = Projection.GetMapSize(Zoom) / (1L << zoom);

                foreach (var layer in Layers) {
                    for (long x = minX; x <= maxX; x++) {
                        for (long y = minY; y <= maxY; y++) {
                            PureImage tile;
                            m_mapTiles.TryGetValue(Tuple.Create(layer, x, y, zoom), out tile);

                            var image = tile as WindowsPresentationImage;
                            if (image != null && image.Img != null) {
                                var rect = new Rect(x * tileSize - cx + ActualWidth / 2, y * tileSize - cy + ActualHeight / 2, tileSize, tileSize);
                                drawingContext.DrawImage(image.Img, rect);
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(m_provider.Copyright) && m_refCopyrightForeground != null) {
                    var text = new FormattedText(m_provider.Copyright, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                        new Typeface(m_refCopyrightFontFamily ?? FontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), m_dCopyrightFontSize, m_refCopyrightForeground,
                        VisualTreeHelper.GetDpi(this).PixelsPerDip);
                    var origin = new Point(5, ActualHeight - text.Height - 5);

                    if (m_refCopyrightBackground != null) {
                        drawingContext.DrawRectangle(m_refCopyrightBackground, null, new Rect(origin, new Size(text.Width, text.Height)));
                    }

                    drawingContext.DrawText(text, origin);
                }
            }

            if (ShowCenter) {
                var pen = new Pen(Brushes.Red, 1);
                drawingContext.DrawLine(pen, new Point(ActualWidth / 2 - 5, ActualHeight / 2), new Point(ActualWidth / 2 + 5, ActualHeight / 2));
                drawingContext.DrawLine(pen, new Point(ActualWidth / 2, ActualHeight / 2 - 5), new Point(ActualWidth / 2, ActualHeight / 2 + 5));
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            var p = e.GetPosition(this);
            UpdateCurrentPosition((int)p.X, (int)p.Y);
            LastZoomPosition = new GPoint((int)p.X, (int)p.Y);

            MouseWheelZooming = true;
            Zoom = (int)Zoom + (e.Delta > 0 ? 1 : -1);
            MouseWheelZooming = false;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            if (CanDragMap && e.ChangedButton == MouseButton.Left) {
                m_ptDragStart = e.GetPosition(this);
                CaptureMouse();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (m_ptDragStart.HasValue && IsMouseCaptured) {
                var p = e.GetPosition(this);
                int dx = (int)(p.X - m_ptDragStart.Value.X);
                int dy = (int)(p.Y - m_ptDragStart.Value.Y);

                if (dx != 0 || dy != 0) {
                    Offset(dx, dy);
                    m_ptDragStart = new Point(m_ptDragStart.Value.X + dx, m_ptDragStart.Value.Y + dy);
                }
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (m_ptDragStart.HasValue && e.ChangedButton == MouseButton.Left) {
                m_ptDragStart = null;
                ReleaseMouseCapture();
            }
        }

        #endregion

        /// <summary>Drops the tiles; loads still running are discarded when they end.</summary>
        public virtual void Dispose()
        {
            m_bDisposed = true;
            ClearTiles();
        }
    }
}
