// Stands in for the controls of the WPF Deep Zoom viewer (DeepZoom.dll): MultiScaleImage and the
// ZoomableCanvas it pans and zooms. Keeps scale, offset and viewbox; draws no tiles.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DeepZoom.Controls
{
    /// <summary>
    /// Canvas shown at Scale, scrolled by Offset (in scaled units).
    /// </summary>
    public class ZoomableCanvas : Canvas
    {
        public static readonly DependencyProperty OffsetProperty =
            DependencyProperty.Register("Offset", typeof(Point), typeof(ZoomableCanvas), new FrameworkPropertyMetadata(new Point(), FrameworkPropertyMetadataOptions.AffectsArrange));

        public Point Offset
        {
            get { return (Point)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }

        public static readonly DependencyProperty ScaleProperty =
            DependencyProperty.Register("Scale", typeof(double), typeof(ZoomableCanvas), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsArrange));

        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }
    }

    public class MultiScaleImage : Control
    {
        public static readonly RoutedEvent IsManipulatingChangedEvent = EventManager.RegisterRoutedEvent("IsManipulatingChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MultiScaleImage));
        public static readonly RoutedEvent ActualViewboxChangedEvent = EventManager.RegisterRoutedEvent("ActualViewboxChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MultiScaleImage));

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(MultiScaleTileSource), typeof(MultiScaleImage), new FrameworkPropertyMetadata(null, (d, e) => ((MultiScaleImage)d).OnSourceChanged((MultiScaleTileSource)e.OldValue, (MultiScaleTileSource)e.NewValue)));

        public static readonly DependencyProperty IsManipulatingProperty =
            DependencyProperty.Register("IsManipulating", typeof(bool), typeof(MultiScaleImage), new FrameworkPropertyMetadata(false, (d, e) => ((MultiScaleImage)d).RaiseEvent(new RoutedEventArgs(IsManipulatingChangedEvent))));

        public static readonly DependencyProperty IsZoomableProperty =
            DependencyProperty.Register("IsZoomable", typeof(bool), typeof(MultiScaleImage), new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty MinZoomProperty =
            DependencyProperty.Register("MinZoom", typeof(double), typeof(MultiScaleImage), new FrameworkPropertyMetadata(0.0));

        public static readonly DependencyProperty MaxZoomProperty =
            DependencyProperty.Register("MaxZoom", typeof(double), typeof(MultiScaleImage), new FrameworkPropertyMetadata(double.PositiveInfinity));

        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register("Zoom", typeof(double), typeof(MultiScaleImage), new FrameworkPropertyMetadata(1.0, (d, e) => ((MultiScaleImage)d).ZoomableCanvas.Scale = (double)e.NewValue));

        public static readonly DependencyProperty InitialViewportProperty =
            DependencyProperty.Register("InitialViewport", typeof(Rect), typeof(MultiScaleImage), new FrameworkPropertyMetadata(Rect.Empty));

        private Rect m_actualViewbox = Rect.Empty;

        public MultiScaleImage()
        {
            ZoomableCanvas = new ZoomableCanvas();
            ZoomableCanvas.LayoutUpdated += (s, e) => UpdateActualViewbox();
            AddVisualChild(ZoomableCanvas);
        }

        public event EventHandler FinishLoading;

        public event RoutedEventHandler IsManipulatingChanged
        {
            add { AddHandler(IsManipulatingChangedEvent, value); }
            remove { RemoveHandler(IsManipulatingChangedEvent, value); }
        }

        public event RoutedEventHandler ActualViewboxChanged
        {
            add { AddHandler(ActualViewboxChangedEvent, value); }
            remove { RemoveHandler(ActualViewboxChangedEvent, value); }
        }

        public ZoomableCanvas ZoomableCanvas { get; private set; }

        public MultiScaleTileSource Source
        {
            get { return (MultiScaleTileSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public bool IsManipulating
        {
            get { return (bool)GetValue(IsManipulatingProperty); }
            set { SetValue(IsManipulatingProperty, value); }
        }

        public bool IsZoomable
        {
            get { return (bool)GetValue(IsZoomableProperty); }
            set { SetValue(IsZoomableProperty, value); }
        }

        public double MinZoom
        {
            get { return (double)GetValue(MinZoomProperty); }
            set { SetValue(MinZoomProperty, value); }
        }

        public double MaxZoom
        {
            get { return (double)GetValue(MaxZoomProperty); }
            set { SetValue(MaxZoomProperty, value); }
        }

        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        public Rect InitialViewport
        {
            get { return (Rect)GetValue(InitialViewportProperty); }
            set { SetValue(InitialViewportProperty, value); }
        }

        /// <summary>
        /// True while an animation of the canvas scale or offset runs.
        /// </summary>
        public bool IsAnimating
        {
            get { return ZoomableCanvas.HasAnimatedProperties; }
        }

        /// <summary>
        /// The part of the image shown, in image pixels.
        /// </summary>
        public Rect ActualViewbox
        {
            get { return m_actualViewbox; }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return ZoomableCanvas;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            ZoomableCanvas.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        protected virtual void OnSourceChanged(MultiScaleTileSource oldSource, MultiScaleTileSource newSource)
        {
            if (newSource == null)
            {
                return;
            }
            if (!InitialViewport.IsEmpty)
            {
                ApplyViewport(InitialViewport, StretchDirection.Both, Stretch.Uniform);
            }
            if (FinishLoading != null)
            {
                FinishLoading(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Shows the viewport (image pixels) fitted into the control as the stretch asks.
        /// </summary>
        public void ApplyViewport(Rect viewport, StretchDirection stretchDirection, Stretch stretch)
        {
            if (viewport.IsEmpty || viewport.Width <= 0 || viewport.Height <= 0 || ActualWidth <= 0 || ActualHeight <= 0)
            {
                return;
            }
            double scaleX = ActualWidth / viewport.Width;
            double scaleY = ActualHeight / viewport.Height;
            double scale = stretch == Stretch.UniformToFill ? Math.Max(scaleX, scaleY) : Math.Min(scaleX, scaleY);
            if (stretchDirection == StretchDirection.UpOnly) scale = Math.Max(scale, 1);
            if (stretchDirection == StretchDirection.DownOnly) scale = Math.Min(scale, 1);
            ZoomableCanvas.Scale = Clamp(scale);
            ZoomableCanvas.Offset = new Point(viewport.X * ZoomableCanvas.Scale, viewport.Y * ZoomableCanvas.Scale);
        }

        /// <summary>
        /// Multiplies the scale by relativeScale around center (control coordinates), keeping the
        /// point under center in place; applyLimits keeps the scale within MinZoom and MaxZoom.
        /// </summary>
        public void ScaleCanvas(double relativeScale, Point center, bool animate, bool applyLimits)
        {
            double oldScale = ZoomableCanvas.Scale;
            double newScale = oldScale * relativeScale;
            if (applyLimits)
            {
                newScale = Clamp(newScale);
            }
            double ratio = newScale / oldScale;
            Point offset = ZoomableCanvas.Offset;
            Point newOffset = new Point((offset.X + center.X) * ratio - center.X, (offset.Y + center.Y) * ratio - center.Y);
            if (animate)
            {
                Duration duration = new Duration(TimeSpan.FromMilliseconds(300));
                ZoomableCanvas.BeginAnimation(ZoomableCanvas.ScaleProperty, new DoubleAnimation(newScale, duration), HandoffBehavior.Compose);
                ZoomableCanvas.BeginAnimation(ZoomableCanvas.OffsetProperty, new PointAnimation(newOffset, duration), HandoffBehavior.Compose);
            }
            else
            {
                ZoomableCanvas.Scale = newScale;
                ZoomableCanvas.Offset = newOffset;
            }
        }

        public virtual void Dispose()
        {
            Source = null;
        }

        private double Clamp(double scale)
        {
            return Math.Max(MinZoom, Math.Min(MaxZoom, scale));
        }

        private void UpdateActualViewbox()
        {
            double scale = ZoomableCanvas.Scale;
            if (scale <= 0)
            {
                return;
            }
            Point offset = ZoomableCanvas.Offset;
            Rect viewbox = new Rect(offset.X / scale, offset.Y / scale, ActualWidth / scale, ActualHeight / scale);
            if (viewbox != m_actualViewbox)
            {
                m_actualViewbox = viewbox;
                RaiseEvent(new RoutedEventArgs(ActualViewboxChangedEvent));
            }
        }
    }
}
