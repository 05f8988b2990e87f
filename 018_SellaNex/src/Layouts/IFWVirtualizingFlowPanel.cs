/*
 * Places items along a path that is a line, a quadratic Bézier or a cubic Bézier, with its points
 * given as fractions of the panel size. Each item's curvilinear abscissa is mapped to a position
 * on the path through a curtain mapping: linear within ±1 of the pivot and square-root beyond it.
 * The scale, z-index and the visible and loaded index windows are all centred on the pivot.
 * UpdatePath rebuilds two geometries on construction, on resize and on any path-property change.
 * Path stays in unit coordinates and gives positions, while m_refInternalPathGeometry is in pixels
 * and gives tangent angles. An offset-change hook stops a flick when the scroll crosses either
 * end.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using SellaNex.Common;
using SellaNex.Notifiers;
using SellaNex.Controls;
using Microsoft.Surface.Presentation.Controls;

namespace SellaNex.Layouts
{
    public partial class IFWVirtualizingFlowPanel : IFWVirtualizingFluidPanel
    {
        /// <summary>
        /// Default for MaxVisibleItems; the coercion below never lets that property drop under 3.
        /// </summary>
        public const int c_nMAX_VISIBLE_ITEMS = 9;

        public const double c_dCURTAIN_APERTURE = 170;

        public const double c_dWING_SPAN = 0.4;

        public const double c_dEXPANSION_FACTOR = 0.8;

        /// <summary>
        /// Read-only key: Path can only be set through SetPath, which UpdatePath calls with a new
        /// PathGeometry on every rebuild.
        /// </summary>
        private static readonly DependencyPropertyKey PathPropertyKey =
            DependencyProperty.RegisterReadOnly("Path", typeof(PathGeometry), typeof(IFWVirtualizingFlowPanel), new FrameworkPropertyMetadata(null, OnPathChanged));

        public static readonly DependencyProperty PathProperty = PathPropertyKey.DependencyProperty;

        public static readonly DependencyProperty MaxVisibleItemsProperty =
            DependencyProperty.Register("MaxVisibleItems", typeof(Int32), typeof(IFWVirtualizingFlowPanel),
                new FrameworkPropertyMetadata(c_nMAX_VISIBLE_ITEMS,
                    FrameworkPropertyMetadataOptions.AffectsMeasure,
                    OnMaxVisibleItemsChanged,
                    CoerceMaxVisibleItems)
                );

        public static readonly DependencyProperty CurtainApertureProperty =
            DependencyProperty.Register("CurtainAperture", typeof(Double), typeof(IFWVirtualizingFlowPanel),
                new FrameworkPropertyMetadata(c_dCURTAIN_APERTURE,
                    FrameworkPropertyMetadataOptions.AffectsMeasure,
                    OnCurtainApertureChanged,
                    CoerceCurtainAperture)
                );

        public static readonly DependencyProperty WingSpanProperty =
            DependencyProperty.Register("WingSpan", typeof(Double), typeof(IFWVirtualizingFlowPanel),
                new FrameworkPropertyMetadata(c_dWING_SPAN,
                    FrameworkPropertyMetadataOptions.AffectsMeasure,
                    OnWingSpanChanged,
                    CoerceWingSpan)
                );

        public static readonly DependencyProperty ExpansionFactorProperty =
            DependencyProperty.Register("ExpansionFactor", typeof(Double), typeof(IFWVirtualizingFlowPanel),
                new FrameworkPropertyMetadata(c_dEXPANSION_FACTOR,
                    FrameworkPropertyMetadataOptions.AffectsMeasure,
                    OnExpansionFactorChanged,
                    CoerceExpansionFactor)
                );

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(IFWVirtualizingFlowPanel),
                new FrameworkPropertyMetadata(Orientation.Horizontal,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsArrange,
                    OnOrientationChanged)
                );

        public static readonly DependencyProperty PathStartPointProperty =
            DependencyProperty.Register("PathStartPoint", typeof(Point), typeof(IFWVirtualizingFlowPanel),
                new FrameworkPropertyMetadata(new Point(0, 0.5),
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsArrange |
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnPathStartPointChanged)
                );

        public static readonly DependencyProperty BezierControlPoint1Property =
            DependencyProperty.Register("BezierControlPoint1", typeof(Point), typeof(IFWVirtualizingFlowPanel),
                new FrameworkPropertyMetadata(new Point(0.5, 0.5),
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsArrange |
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnBezierControlPoint1Changed)
                );

        public static readonly DependencyProperty BezierControlPoint2Property =
            DependencyProperty.Register("BezierControlPoint2", typeof(Point), typeof(IFWVirtualizingFlowPanel),
                new FrameworkPropertyMetadata(new Point(0.5, 0.5),
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsArrange |
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnBezierControlPoint2Changed)
                );

        public static readonly DependencyProperty PathEndPointProperty =
            DependencyProperty.Register("PathEndPoint", typeof(Point), typeof(IFWVirtualizingFlowPanel),
                new FrameworkPropertyMetadata(new Point(1, 0.5),
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsArrange |
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnPathEndPointChanged)
                );

        public static readonly DependencyProperty PathTypeProperty =
            DependencyProperty.Register("PathType", typeof(IFWPathType), typeof(IFWVirtualizingFlowPanel),
                new FrameworkPropertyMetadata(IFWPathType.Linear,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsArrange |
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnPathTypeChanged)
                );

        /// <summary>
        /// Pixel-space twin of Path, built from the same points multiplied by ActualWidth and
        /// ActualHeight, and used only for tangent angles in ComputeAngle.
        /// </summary>
        protected PathGeometry m_refInternalPathGeometry;

        public PathGeometry Path
        {
            get { return (PathGeometry)GetValue(PathProperty); }
        }

        protected void SetPath(PathGeometry value)
        {
            SetValue(PathPropertyKey, value);
        }

        private static void OnPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVirtualizingFlowPanel ctrl = (IFWVirtualizingFlowPanel)d;
            PathGeometry oldValue = (PathGeometry)e.OldValue;
            PathGeometry newValue = ctrl.Path;
            ctrl.OnPathChanged(oldValue, newValue);
        }

        protected virtual void OnPathChanged(PathGeometry oldPath, PathGeometry newPath)
        {
        }

        public Int32 MaxVisibleItems
        {
            get { return (Int32)GetValue(MaxVisibleItemsProperty); }
            set { SetValue(MaxVisibleItemsProperty, value); }
        }

        private static void OnMaxVisibleItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVirtualizingFlowPanel ctrl = (IFWVirtualizingFlowPanel)d;
            Int32 oldValue = (Int32)e.OldValue;
            // The new value is read back from the property, so it is the effective value after
            // CoerceMaxVisibleItems has run.
            Int32 newValue = ctrl.MaxVisibleItems;
            ctrl.OnMaxVisibleItemsChanged(oldValue, newValue);
        }

        protected virtual void OnMaxVisibleItemsChanged(Int32 oldMaxVisibleItems, Int32 newMaxVisibleItems)
        {
        }

        private static object CoerceMaxVisibleItems(DependencyObject d, object value)
        {
            // Values under 3 become 3, so 1 gives 3 and 9 stays 9; with 3, the half-window used by
            // the index methods is (3 - 1) / 2 = 1.
            return Math.Max(3, (Int32)value);
        }

        public Double CurtainAperture
        {
            get { return (Double)GetValue(CurtainApertureProperty); }
            set { SetValue(CurtainApertureProperty, value); }
        }

        private static void OnCurtainApertureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVirtualizingFlowPanel ctrl = (IFWVirtualizingFlowPanel)d;
            Double oldValue = (Double)e.OldValue;
            Double newValue = ctrl.CurtainAperture;
            ctrl.OnCurtainApertureChanged(oldValue, newValue);
        }

        protected virtual void OnCurtainApertureChanged(Double oldCurtainAperture, Double newCurtainAperture)
        {
        }

        private static object CoerceCurtainAperture(DependencyObject d, object value)
        {
            // Negative apertures become 0, which collapses the linear central zone of the curtain
            // mapping.
            return Math.Max(0, (Double)value);
        }

        public Double WingSpan
        {
            get { return (Double)GetValue(WingSpanProperty); }
            set { SetValue(WingSpanProperty, value); }
        }

        private static void OnWingSpanChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVirtualizingFlowPanel ctrl = (IFWVirtualizingFlowPanel)d;
            Double oldValue = (Double)e.OldValue;
            Double newValue = ctrl.WingSpan;
            ctrl.OnWingSpanChanged(oldValue, newValue);
        }

        protected virtual void OnWingSpanChanged(Double oldWingSpan, Double newWingSpan)
        {
        }

        private static object CoerceWingSpan(DependencyObject d, object value)
        {
            // Negative spans become 0, which leaves every item beyond ±1 at the aperture distance
            // from the centre.
            return Math.Min(Double.MaxValue, Math.Max(0, (Double)value));
        }

        public Double ExpansionFactor
        {
            get { return (Double)GetValue(ExpansionFactorProperty); }
            set { SetValue(ExpansionFactorProperty, value); }
        }

        private static void OnExpansionFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVirtualizingFlowPanel ctrl = (IFWVirtualizingFlowPanel)d;
            Double oldValue = (Double)e.OldValue;
            Double newValue = ctrl.ExpansionFactor;
            ctrl.OnExpansionFactorChanged(oldValue, newValue);
        }

        protected virtual void OnExpansionFactorChanged(Double oldExpansionFactor, Double newExpansionFactor)
        {
        }

        private static object CoerceExpansionFactor(DependencyObject d, object value)
        {
            // Negative factors become 0, and 0 makes ComputeItemScale return 1 for every item.
            return Math.Max(0, (Double)value);
        }

        [Description("Gets or sets the Orientation property. This dependency property indicates the orientation of the flow panel.")]
        [Category("IFWVirtualizingFlowPanel Properties")]
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVirtualizingFlowPanel ctrl = (IFWVirtualizingFlowPanel)d;
            Orientation oldValue = (Orientation)e.OldValue;
            Orientation newValue = ctrl.Orientation;
            ctrl.OnOrientationChanged(oldValue, newValue);
        }

        protected virtual void OnOrientationChanged(Orientation oldOrientation, Orientation newOrientation)
        {
        }

        public Point PathStartPoint
        {
            get { return (Point)GetValue(PathStartPointProperty); }
            set { SetValue(PathStartPointProperty, value); }
        }

        private static void OnPathStartPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVirtualizingFlowPanel ctrl = (IFWVirtualizingFlowPanel)d;
            Point oldValue = (Point)e.OldValue;
            Point newValue = ctrl.PathStartPoint;
            ctrl.OnPathStartPointChanged(oldValue, newValue);
        }

        /// <summary>
        /// The path-shape callbacks all rebuild both geometries so that the positions and the
        /// angles stay consistent.
        /// </summary>
        protected virtual void OnPathStartPointChanged(Point oldPathStartPoint, Point newPathStartPoint)
        {
            UpdatePath();
        }

        public Point BezierControlPoint1
        {
            get { return (Point)GetValue(BezierControlPoint1Property); }
            set { SetValue(BezierControlPoint1Property, value); }
        }

        private static void OnBezierControlPoint1Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVirtualizingFlowPanel ctrl = (IFWVirtualizingFlowPanel)d;
            Point oldValue = (Point)e.OldValue;
            Point newValue = ctrl.BezierControlPoint1;
            ctrl.OnBezierControlPoint1Changed(oldValue, newValue);
        }

        protected virtual void OnBezierControlPoint1Changed(Point oldBezierControlPoint1, Point newBezierControlPoint1)
        {
            UpdatePath();
        }

        public Point BezierControlPoint2
        {
            get { return (Point)GetValue(BezierControlPoint2Property); }
            set { SetValue(BezierControlPoint2Property, value); }
        }

        private static void OnBezierControlPoint2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVirtualizingFlowPanel ctrl = (IFWVirtualizingFlowPanel)d;
            Point oldValue = (Point)e.OldValue;
            Point newValue = ctrl.BezierControlPoint2;
            ctrl.OnBezierControlPoint2Changed(oldValue, newValue);
        }

        protected virtual void OnBezierControlPoint2Changed(Point oldBezierControlPoint2, Point newBezierControlPoint2)
        {
            UpdatePath();
        }

        public Point PathEndPoint
        {
            get { return (Point)GetValue(PathEndPointProperty); }
            set { SetValue(PathEndPointProperty, value); }
        }

        private static void OnPathEndPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVirtualizingFlowPanel ctrl = (IFWVirtualizingFlowPanel)d;
            Point oldValue = (Point)e.OldValue;
            Point newValue = ctrl.PathEndPoint;
            ctrl.OnPathEndPointChanged(oldValue, newValue);
        }

        protected virtual void OnPathEndPointChanged(Point oldPathEndPoint, Point newPathEndPoint)
        {
            UpdatePath();
        }

        public IFWPathType PathType
        {
            get { return (IFWPathType)GetValue(PathTypeProperty); }
            set { SetValue(PathTypeProperty, value); }
        }

        private static void OnPathTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVirtualizingFlowPanel ctrl = (IFWVirtualizingFlowPanel)d;
            IFWPathType oldValue = (IFWPathType)e.OldValue;
            IFWPathType newValue = ctrl.PathType;
            ctrl.OnPathTypeChanged(oldValue, newValue);
        }

        protected virtual void OnPathTypeChanged(IFWPathType oldPathType, IFWPathType newPathType)
        {
            UpdatePath();
        }

        /// <summary>
        /// ActualWidth and ActualHeight are still 0 here, so the pixel geometry starts collapsed to
        /// one point; OnRenderSizeChanged rebuilds it once the panel has a size.
        /// </summary>
        public IFWVirtualizingFlowPanel()
        {
            UpdatePath();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The pixel geometry depends on the actual size, so it has to be rebuilt after every
            // resize.
            UpdatePath();
        }

        /// <summary>
        /// Only while a SurfaceScrollViewer owner is scrolling: when the offset drops to 0 or
        /// below, or reaches the stop offset, the flick is stopped. The animation-ended event is
        /// raised only if no touch or mouse is still captured.
        /// </summary>
        protected override void OnAnyOffsetPropertyChanged(object sender, IFWValueChangedEventArgs e)
        {
            base.OnAnyOffsetPropertyChanged(sender, e);
            double oldValue = (double)e.OldValue;
            double newValue = (double)e.NewValue;

            if (m_refScrollOwner is SurfaceScrollViewer)
            {
                SurfaceScrollViewer ssv = m_refScrollOwner as SurfaceScrollViewer;
                if (ssv.IsScrolling)
                {
                    // The horizontal value is the default, and the switch replaces it for
                    // vertical; for example, a ScrollableWidth of 500 gives a stop offset of 498.
                    double dStopOffset = ssv.ScrollableWidth - 2;

                    switch (Orientation)
                    {
                        case Orientation.Horizontal:
                            dStopOffset = ssv.ScrollableWidth - 2;
                            break;
                        case Orientation.Vertical:
                            dStopOffset = ssv.ScrollableHeight - 2;
                            break;
                    }

                    // Only a crossing counts: going from 5 to -1 triggers, but going from -1 to -3
                    // does not, so a flick is stopped once per crossing.
                    if ((oldValue > 0 && newValue <= 0)
                        || (oldValue < dStopOffset && newValue >= dStopOffset))
                    {
                        StopFlick();

                        // While a finger or the mouse is still held, the user is still dragging,
                        // so the end of the animation is not reported.
                        if (!ssv.AreAnyTouchesCaptured
                            && !ssv.IsMouseCaptured)
                        {
                            RaiseAnimationEndedEvent();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps the abscissa to a pixel point on Path in five steps. It works out the alignment
        /// offsets, applies the curtain mapping, normalizes the result to a fraction of the path
        /// length and hides items that fall outside [0, 1]. It then evaluates Path and scales the
        /// point by the reference size. It also sets the item's visibility and angle as side
        /// effects.
        /// </summary>
        protected override Point ComputeItemArrangedPosition(Size sizReferenceSize, UIElement child, double currentCurvilinearAbscissa)
        {
            double halfWidth = sizReferenceSize.Width * 0.5;
            double halfHeight = sizReferenceSize.Height * 0.5;
            double halfChildWidth = 0;
            double halfChildHeight = 0;

            // The offsets move the arranged point so that the path point becomes the child's left
            // edge, centre or right edge; Stretch is treated like Center.
            switch (ItemHorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    halfChildWidth = 0;
                    break;
                case HorizontalAlignment.Center:
                case HorizontalAlignment.Stretch:
                    halfChildWidth = -child.DesiredSize.Width / 2;
                    break;
                case HorizontalAlignment.Right:
                    halfChildWidth = -child.DesiredSize.Width;
                    break;
                default:
                    break;
            }

            switch (ItemVerticalAlignment)
            {
                case VerticalAlignment.Top:
                    halfChildHeight = 0;
                    break;
                case VerticalAlignment.Center:
                case VerticalAlignment.Stretch:
                    halfChildHeight = -child.DesiredSize.Height / 2;
                    break;
                case VerticalAlignment.Bottom:
                    halfChildHeight = -child.DesiredSize.Height;
                    break;
                default:
                    break;
            }

            // For example, a width of 1000, an aperture of 170 and a wing span of 0.4 give (500 -
            // 170) * 0.4 = 132 pixels for each unit of sqrt-distance beyond the central zone.
            double curtainWingsApertureFactor;

            if (Orientation == Orientation.Horizontal)
                curtainWingsApertureFactor = (sizReferenceSize.Width / 2 - CurtainAperture) * WingSpan;
            else
                curtainWingsApertureFactor = (sizReferenceSize.Height / 2 - CurtainAperture) * WingSpan;

            double spatialSubPathAbscissa;

            // Inside ±1 the mapping is linear: 0.5 gives 85. Beyond that, 4 gives (2 - 1) * 132 +
            // 170 = 302. Both branches give ±170 at ±1, so the mapping has no jump.
            if (Math.Abs(currentCurvilinearAbscissa) < 1)
            {
                spatialSubPathAbscissa = currentCurvilinearAbscissa * CurtainAperture;
            }
            else
            {
                spatialSubPathAbscissa = (Math.Sign(currentCurvilinearAbscissa) * ((Math.Sqrt(Math.Abs(currentCurvilinearAbscissa)) - 1) * curtainWingsApertureFactor + CurtainAperture));
            }

            double normalizedCurvilinearAbscissa;

            // The pixel offset is measured from the centre, and half the size is added before
            // dividing: (500 + 302) / 1000 = 0.802, and an abscissa of -0.5 gives (500 - 85) /
            // 1000 = 0.415.
            if (Orientation == Orientation.Horizontal)
                normalizedCurvilinearAbscissa = (halfWidth + spatialSubPathAbscissa) / sizReferenceSize.Width;
            else
                normalizedCurvilinearAbscissa = (halfHeight + spatialSubPathAbscissa) / sizReferenceSize.Height;

            // Items mapped off either end of the path are hidden and placed at (0, 0); their angle
            // is left as it was.
            if (normalizedCurvilinearAbscissa < 0 || normalizedCurvilinearAbscissa > 1)
            {
                child.Visibility = Visibility.Hidden;
                return new Point(0, 0);
            }
            else
            {
                child.Visibility = Visibility.Visible;
            }

            Point position, tangent;
            // Path is in unit coordinates, so the point it returns is multiplied by the reference
            // size, and the alignment offset is added afterwards.
            Path.GetPointAtFractionLength(normalizedCurvilinearAbscissa, out position, out tangent);
            double x = position.X * sizReferenceSize.Width + halfChildWidth;
            double y = position.Y * sizReferenceSize.Height + halfChildHeight;

            // The angle comes from the pixel geometry, whose tangent reflects the panel's real
            // aspect ratio.
            double angle = ComputeAngle(normalizedCurvilinearAbscissa);
            SetItemAngle(child, angle);

            return new Point(x, y);
        }

        /// <summary>
        /// Inside ±1 the falloff is quadratic and beyond it linear, and both give 1 / (E + 1) at
        /// ±1. With E = 0.8: 0 gives 1, 0.5 gives 1 / 1.2 ≈ 0.83, 1 gives ≈ 0.56 and 3 gives 1 /
        /// 3.4 ≈ 0.29.
        /// </summary>
        protected override double ComputeItemScale(double currentCurvilinearAbscissa)
        {
            double scale = Math.Abs(currentCurvilinearAbscissa) < 1 ?
                1 / ((currentCurvilinearAbscissa * currentCurvilinearAbscissa * (ExpansionFactor)) + 1) :
                1 / ((Math.Abs(currentCurvilinearAbscissa * (ExpansionFactor))) + 1);

            return scale;
        }

        /// <summary>
        /// With MaxVisibleItems 9 (half 4) and pivot 10, the pivot gets 9, items 9 and 8 get 3 and
        /// 2, and items 11 and 12 get 8 and 7. At equal distance, the later item is drawn above the
        /// earlier one. Far-left items can go negative: item 5 gets -1.
        /// </summary>
        protected override int ComputeItemZIndex(int nPivotChildIndex, int nItemIndex)
        {
            int halfMaxVisibleItems = (MaxVisibleItems - 1) / 2;

            if (nItemIndex == nPivotChildIndex)
            {
                return MaxVisibleItems;
            }
            else if (nItemIndex < nPivotChildIndex)
            {
                return halfMaxVisibleItems - nPivotChildIndex + nItemIndex;
            }
            else
            {
                return MaxVisibleItems - nItemIndex + nPivotChildIndex;
            }
        }

        protected override int GetFirstVisibleItemIndex()
        {
            int pivotIndex = GetPivotIndex();
            int halfMaxVisibleItems = (MaxVisibleItems - 1) / 2;
            // With MaxVisibleItems 9 and pivot 10 the window is 6 to 14. Integer division makes an
            // even count such as 10 also yield 9 items. Nothing here clamps the result to the item
            // range.
            return pivotIndex - halfMaxVisibleItems;
        }

        protected override int GetLastVisibleItemIndex()
        {
            int pivotIndex = GetPivotIndex();
            int halfMaxVisibleItems = (MaxVisibleItems - 1) / 2;
            return pivotIndex + halfMaxVisibleItems;
        }

        protected override int GetMaxVisibleItems()
        {
            return MaxVisibleItems;
        }

        protected override int GetFirstLoadedItemIndex()
        {
            int pivotIndex = GetPivotIndex();
            // (2 * Max - 1) / 2 is Max - 1 under integer division: with 9 and pivot 10 the loaded
            // range is 2 to 18, 17 items, which is wider than the visible window on each side.
            int halfMaxVisibleItems = (MaxVisibleItems * 2 - 1) / 2;
            return pivotIndex - halfMaxVisibleItems;
        }

        protected override int GetLastLoadedItemIndex()
        {
            int pivotIndex = GetPivotIndex();
            int halfMaxVisibleItems = (MaxVisibleItems * 2 - 1) / 2;
            return pivotIndex + halfMaxVisibleItems;
        }

        /// <summary>
        /// Returns 0 when there is no pixel geometry, when orienting along the path is off, or
        /// before the panel is loaded. Otherwise it returns the signed angle in degrees, from -180
        /// to 180, from the x-axis to the path tangent at that fraction.
        /// </summary>
        protected virtual double ComputeAngle(double dNormalizedCurvilinearAbscissa)
        {
            if (m_refInternalPathGeometry == null || !OrientItemsToPathDirection || !IsLoaded)
            {
                return 0.0;
            }

            Point position, tangent;
            m_refInternalPathGeometry.GetPointAtFractionLength(dNormalizedCurvilinearAbscissa, out position, out tangent);

            Vector v0 = new Vector(1, 0);
            Vector v = new Vector(tangent.X, tangent.Y);

            return Vector.AngleBetween(v0, v);
        }

        /// <summary>
        /// Rebuilds both geometries: it empties the old instances, converts the fractional points
        /// to pixels, replaces both geometries with new PathGeometry objects, and adds one figure
        /// to each based on PathType.
        /// </summary>
        protected virtual void UpdatePath()
        {
            if (Path != null)
            {
                Path.Figures.Clear();
            }

            if (m_refInternalPathGeometry != null)
            {
                m_refInternalPathGeometry.Figures.Clear();
            }

            Point p0 = PathStartPoint;
            // For example, a start point of (0, 0.5) on an 800 by 600 panel becomes (0, 300).
            Point realPathStartPoint = new Point(p0.X * ActualWidth, PathStartPoint.Y * ActualHeight);

            Point p1 = BezierControlPoint1;
            Point realBezierControlPoint1 = new Point(p1.X * ActualWidth, BezierControlPoint1.Y * ActualHeight);

            Point p2 = BezierControlPoint2;
            Point realBezierControlPoint2 = new Point(p2.X * ActualWidth, BezierControlPoint2.Y * ActualHeight);

            Point p3 = PathEndPoint;
            Point realPathEndPoint = new Point(p3.X * ActualWidth, PathEndPoint.Y * ActualHeight);

            // A new instance is set each time, so the Path-changed callback fires on every
            // rebuild.
            SetPath(new PathGeometry());
            m_refInternalPathGeometry = new PathGeometry();

            // The unit figure starts at the fractional point and the internal figure at the pixel
            // point; the two are otherwise built the same way.
            PathFigure pathFigure = new PathFigure { StartPoint = PathStartPoint };
            PathFigure internalPathFigure = new PathFigure { StartPoint = realPathStartPoint };
            PathSegment segment = null;
            PathSegment internalSegment = null;

            switch (PathType)
            {
                /// <summary>
                /// In that case we build a 'Line' segmented flow using percentages based points.
                /// <remarks>
                /// Control points are useless since the path is a straight line.
                /// </remarks>
                /// </summary>
                case IFWPathType.Linear:
                    // The false argument marks the segment as not stroked; the geometry serves
                    // only for point and tangent lookups here.
                    segment = new LineSegment(PathEndPoint, false);
                    internalSegment = new LineSegment(realPathEndPoint, false);
                    break;
                /// <summary>
                /// In that case we build a 'Quadratic bezier' segmented flow using percentages based points control points.
                /// </summary>
                case IFWPathType.QuadraticBezier:
                    // The quadratic case uses BezierControlPoint1 only, so changes to
                    // BezierControlPoint2 reshape nothing while this type is selected.
                    segment = new QuadraticBezierSegment(BezierControlPoint1, PathEndPoint, false);
                    internalSegment = new QuadraticBezierSegment(realBezierControlPoint1, realPathEndPoint, false);
                    break;
                /// <summary>
                /// In that case we build a 'Bezier' segmented flow using percentages based points control points.
                /// <remarks>
                /// We need here to dispose of the two control points that we are currently using.
                /// </remarks>
                /// </summary>
                case IFWPathType.CubicBezier:
                    segment = new BezierSegment(BezierControlPoint1, BezierControlPoint2, PathEndPoint, false);
                    internalSegment = new BezierSegment(realBezierControlPoint1, realBezierControlPoint2, realPathEndPoint, false);
                    break;
                // Any other PathType leaves both segments null, so no figure is added and both
                // geometries stay empty.
                default:
                    break;
            }


            if (Path != null && segment != null)
            {
                pathFigure.Segments.Add(segment);
                Path.Figures.Add(pathFigure);
            }

            if (m_refInternalPathGeometry != null && internalSegment != null)
            {
                internalPathFigure.Segments.Add(internalSegment);
                m_refInternalPathGeometry.Figures.Add(internalPathFigure);
            }
        }
    }
}
