// Stands in for Microsoft.Maps.MapControl.WPF.MapCore, Map and MapEventArgs of the Bing Maps WPF
// control: a plain control that keeps its zoom level and hosts its children on a root map layer. It
// draws no map; a view change (a new zoom level) happens at once, between ViewChangeStart and
// ViewChangeEnd.
namespace Microsoft.Maps.MapControl.WPF
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class MapEventArgs : EventArgs
    {
    }

    public class MapCore : Control, IDisposable
    {
        public static readonly DependencyProperty ZoomLevelProperty = DependencyProperty.Register("ZoomLevel", typeof(double), typeof(MapCore),
            new FrameworkPropertyMetadata(1.0, OnZoomLevelChanged));

        private readonly MapLayer m_refRootLayer = new MapLayer();

        public event EventHandler<MapEventArgs> ViewChangeStart;
        public event EventHandler<MapEventArgs> ViewChangeEnd;

        public MapCore()
        {
            AddVisualChild(m_refRootLayer);
            AddLogicalChild(m_refRootLayer);
        }

        public double ZoomLevel
        {
            get { return (double)GetValue(ZoomLevelProperty); }
            set { SetValue(ZoomLevelProperty, value); }
        }

        /// <summary>Elements shown over the map, on its root layer.</summary>
        public UIElementCollection Children
        {
            get { return m_refRootLayer.Children; }
        }

        private static void OnZoomLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var map = (MapCore)d;

            if (map.ViewChangeStart != null) {
                map.ViewChangeStart(map, new MapEventArgs());
            }

            if (map.ViewChangeEnd != null) {
                map.ViewChangeEnd(map, new MapEventArgs());
            }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0) {
                throw new ArgumentOutOfRangeException("index");
            }

            return m_refRootLayer;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            m_refRootLayer.Measure(constraint);
            return m_refRootLayer.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            m_refRootLayer.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class Map : MapCore
    {
    }
}
