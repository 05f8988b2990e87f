/*
 * Lays out virtualized items along a cubic Bezier curve drawn in a unit square, so that they
 * recede in depth away from an anchored edge. Each item's curvilinear abscissa is mapped to a
 * fraction of the curve's length. The curve's X sets a depth divisor that shrinks items and draws
 * them away from the anchored edge, and its Y brings them back toward that edge. Points before the
 * curve start are extrapolated along its start tangent and faded, and points past its end are
 * collapsed. Bezier property changes rebuild the shared geometry, and the anchor mode sets the
 * read-only Orientation that picks the scroll axis.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.ComponentModel;
using Microsoft.Surface.Presentation.Input;
using System.Linq;
using System.Windows.Controls.Primitives;
using SellaNex.Maths;
using SellaNex;

namespace SellaNex.Layouts
{
	public class IFWVirtualizingStairPanel : IFWVirtualizingFluidPanel
	{
		#region members

		/// <summary>
		/// Curve sampled by every position, scale and extrapolation call. UpdateBezierPath replaces
		/// it as a whole, and the constructor runs that method, so the field is set before any
		/// layout reads it.
		/// </summary>
		private PathGeometry m_refHeightPathGeometry;

		#endregion members

		#region Dependency properties

		#region MaxVisibleItems

		/// <summary>
		/// Defaults to 9, and the coercion raises anything under 3 to 3. The visible index range
		/// spans exactly this many items, while GetMaxVisibleItems and ComputeItemZIndex work with
		/// this value plus one.
		/// </summary>
		public static readonly DependencyProperty MaxVisibleItemsProperty = DependencyProperty.Register("MaxVisibleItems",
		typeof(int), typeof(IFWVirtualizingStairPanel), new FrameworkPropertyMetadata(9,
		FrameworkPropertyMetadataOptions.AffectsMeasure,
		new PropertyChangedCallback(OnMaxVisibleItemsChanged), new CoerceValueCallback(CoerceMaxVisibleItems)));

		public int MaxVisibleItems
		{
			get { return (int)GetValue(MaxVisibleItemsProperty); }
			set { SetValue(MaxVisibleItemsProperty, value); }
		}

		/// <summary>
		/// Static callback that forwards the old value and the value read back from the property to
		/// the overridable instance hook.
		/// </summary>
		private static void OnMaxVisibleItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			IFWVirtualizingStairPanel panel = (IFWVirtualizingStairPanel)d;
			int oldMaxVisibleItems = (int)e.OldValue;
			int newMaxVisibleItems = panel.MaxVisibleItems;

			panel.OnMaxVisibleItemsChanged(oldMaxVisibleItems, newMaxVisibleItems);
		}

		/// <summary>
		/// Empty extension point; the remeasure itself comes from AffectsMeasure in the metadata.
		/// </summary>
		protected virtual void OnMaxVisibleItemsChanged(int oldMaxVisibleItems, int newMaxVisibleItems)
		{

		}
		/// <summary>
		/// Clamps to at least 3, so 1 becomes 3 while 12 is kept. As a result, the first visible
		/// index always stays at least two below the last.
		/// </summary>
		private static object CoerceMaxVisibleItems(DependencyObject d, object value)
		{
			return Math.Max(3, (int)value);
		}

		#endregion //MaxVisibleItems

		#region StairPanelAnchorMode

		/// <summary>
		/// Identifies the <see cref="StairPanelAnchorMode"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty StairPanelAnchorModeProperty = DependencyProperty.Register("StairPanelAnchorMode",
		typeof(IFWStairPanelAnchorMode), typeof(IFWVirtualizingStairPanel), new FrameworkPropertyMetadata(IFWStairPanelAnchorMode.eVerticalAnchoredBottom,
		FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender,
		new PropertyChangedCallback(OnStairPanelAnchorModeChanged)));


		/// <summary>
		/// Gets or sets the StairPanelAnchorMode property. This dependency property indicates the anchoring mode of the flow panel.
		/// </summary>
		[Description("Gets or sets the StairPanelAnchorMode property. This dependency property indicates the anchoring mode of the flow panel.")]
		[Category("IFWVirtualizingStairPanel Properties")]
		public IFWStairPanelAnchorMode StairPanelAnchorMode
		{
			get { return (IFWStairPanelAnchorMode)GetValue(StairPanelAnchorModeProperty); }
			set { SetValue(StairPanelAnchorModeProperty, value); }
		}


		/// <summary>
		/// <see cref="StairPanelAnchorMode"/> property changed handler.
		/// </summary>
		/// <param name="d">StairsPanel that changed its StairPanelAnchorMode.</param>
		/// <param name="e">DependencyPropertyChangedEventArgs.</param>
		private static void OnStairPanelAnchorModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Forwards to the instance hook, which recomputes Orientation from the new mode.
			IFWVirtualizingStairPanel source = (IFWVirtualizingStairPanel)d;
			IFWStairPanelAnchorMode oldStairPanelAnchorMode = (IFWStairPanelAnchorMode)e.OldValue;
			IFWStairPanelAnchorMode newStairPanelAnchorMode = source.StairPanelAnchorMode;
			source.OnStairPanelAnchorModeChanged(oldStairPanelAnchorMode, newStairPanelAnchorMode);
		}

		#endregion StairPanelAnchorMode

		#region ItemsCountOnPath

		/// <summary>
		/// Number of abscissa units spread over the whole curve, since every abscissa is divided by
		/// it. With the default 30, an item at abscissa -15 lands at the curve's midpoint and one
		/// at -30 lands at its end.
		/// </summary>
		public static readonly DependencyProperty ItemsCountOnPathProperty = DependencyProperty.Register("ItemsCountOnPath",
		typeof(double), typeof(IFWVirtualizingStairPanel), new FrameworkPropertyMetadata(30.0d,
		FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender,
		new PropertyChangedCallback(OnItemsCountOnPathChanged), new CoerceValueCallback(CoerceItemsCountOnPath)));

		/// <summary>
		/// Gets or sets the ItemsCountOnPath property. This dependency property indicates the strenght of items spacing.
		/// </summary>
		[Description("Gets or sets the ItemsCountOnPath property. This dependency property indicates the strenght of items spacing.")]
		[Category("IFWVirtualizingStairPanel Properties")]
        public double ItemsCountOnPath
        {
            get { return (double)GetValue(ItemsCountOnPathProperty); }
            set { SetValue(ItemsCountOnPathProperty, value); }
        }

        private static void OnItemsCountOnPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVirtualizingStairPanel panel = (IFWVirtualizingStairPanel)d;
            double oldMaxVisibleItems = (double)e.OldValue;
            double newMaxVisibleItems = panel.ItemsCountOnPath;

            panel.OnItemsCountOnPathChanged(oldMaxVisibleItems, newMaxVisibleItems);
        }

        protected virtual void OnItemsCountOnPathChanged(double oldItemsCountOnPath, double newItemsCountOnPath)
        {

        }
        /// <summary>
        /// Zero or negative values become 0.1, which keeps the divisor in the abscissa mapping
        /// positive and non-zero; positive values pass unchanged.
        /// </summary>
        private static object CoerceItemsCountOnPath(DependencyObject d, object value)
        {
            double newMaxVisibleItems = (double)value;
            if (newMaxVisibleItems <= 0)
            {
                newMaxVisibleItems = 0.1;
            }

            return newMaxVisibleItems;
        }

        #endregion //ItemsCountOnPath

		#region BezierStartHeight

		/// <summary>
		/// Y coordinate of the curve's start point at X = 0. With this and the other Bezier
		/// defaults, the curve is the flat line from (0,0) to (1,0).
		/// </summary>
		public static readonly DependencyProperty BezierStartHeightProperty = DependencyProperty.Register("BezierStartHeight",
		typeof(double), typeof(IFWVirtualizingStairPanel), new FrameworkPropertyMetadata(default(double),
		FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender,
		new PropertyChangedCallback(OnBezierStartHeightChanged)));


        /// <summary>
        /// Gets or sets the BezierStartHeight property. This dependency property indicates the height of the bezier, at the start position (0 = nominal height, 1 = max visible height).
        /// </summary>
        [Description("Gets or sets the BezierStartHeight property. This dependency property indicates the height of the bezier, at the start position (0 = nominal height, 1 = max visible height).")]
        [Category("IFWVirtualizingStairPanel Properties")]
        public double BezierStartHeight
        {
            get { return (double)GetValue(BezierStartHeightProperty); }
            set { SetValue(BezierStartHeightProperty, value); }
        }

        private static void OnBezierStartHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVirtualizingStairPanel panel = (IFWVirtualizingStairPanel)d;
            double oldBezierStartHeight = (double)e.OldValue;
            double newBezierStartHeight = panel.BezierStartHeight;

            panel.OnBezierStartHeightChanged(oldBezierStartHeight, newBezierStartHeight);
        }

        /// <summary>
        /// Rebuilds the geometry so that the next arrange, which the metadata flags request,
        /// samples the new curve.
        /// </summary>
        protected virtual void OnBezierStartHeightChanged(double oldBezierStartHeight, double newBezierStartHeight)
        {
            UpdateBezierPath();
        }
        #endregion //BezierStartHeight

		#region BezierStartControlPoint

		/// <summary>
		/// Defaults to (0.2, 0), which together with (0.8, 0) for the end control point keeps the
		/// default curve a straight, X-monotone line. Along it, a length fraction f maps to X = f,
		/// so depth grows evenly with the abscissa.
		/// </summary>
		public static readonly DependencyProperty BezierStartControlPointProperty = DependencyProperty.Register("BezierStartControlPoint",
		typeof(Point), typeof(IFWVirtualizingStairPanel), new FrameworkPropertyMetadata(new Point(0.2, 0),
		FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender,
		new PropertyChangedCallback(OnBezierStartControlPointChanged)));


		/// <summary>
		/// Gets or sets the BezierStartControlPoint property. This dependency property indicates the start point of the bezier curve.
		/// </summary>
		[Description("Gets or sets the BezierStartControlPoint property. This dependency property indicates the start point of the bezier curve.")]
		[Category("IFWVirtualizingStairPanel Properties")]
        public Point BezierStartControlPoint
        {
            get { return (Point)GetValue(BezierStartControlPointProperty); }
            set { SetValue(BezierStartControlPointProperty, value); }
        }

        private static void OnBezierStartControlPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVirtualizingStairPanel panel = (IFWVirtualizingStairPanel)d;
            Point oldBezierStartControlPoint = (Point)e.OldValue;
            Point newBezierStartControlPoint = panel.BezierStartControlPoint;

            panel.OnBezierStartControlPointChanged(oldBezierStartControlPoint, newBezierStartControlPoint);
        }

        protected virtual void OnBezierStartControlPointChanged(Point oldBezierStartControlPoint, Point newBezierStartControlPoint)
        {
            // Same rebuild as for the heights; a control point shapes the curve without the curve
            // having to pass through it.
            UpdateBezierPath();
        }

        #endregion //BezierStartControlPoint

		#region BezierEndControlPoint

		/// <summary>
		/// Passed as the second control point of the BezierSegment; defaults to (0.8, 0).
		/// </summary>
		public static readonly DependencyProperty BezierEndControlPointProperty = DependencyProperty.Register("BezierEndControlPoint",
		typeof(Point), typeof(IFWVirtualizingStairPanel), new FrameworkPropertyMetadata(new Point(0.8, 0),
		FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender,
		new PropertyChangedCallback(OnBezierEndControlPointChanged)));


		/// <summary>
		/// Gets or sets the BezierEndControlPoint property. This dependency property indicates the Middle point of the bezier curve.
		/// </summary>
		[Description("Gets or sets the BezierEndControlPoint property. This dependency property indicates the Middle point of the bezier curve.")]
		[Category("IFWVirtualizingStairPanel Properties")]
        public Point BezierEndControlPoint
        {
            get { return (Point)GetValue(BezierEndControlPointProperty); }
            set { SetValue(BezierEndControlPointProperty, value); }
        }

        private static void OnBezierEndControlPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVirtualizingStairPanel panel = (IFWVirtualizingStairPanel)d;
            Point oldBezierEndControlPoint = (Point)e.OldValue;
            Point newBezierEndControlPoint = panel.BezierEndControlPoint;

            panel.OnBezierEndControlPointChanged(oldBezierEndControlPoint, newBezierEndControlPoint);
        }

        protected virtual void OnBezierEndControlPointChanged(Point oldBezierEndControlPoint, Point newBezierEndControlPoint)
        {
            UpdateBezierPath();
        }

        #endregion //BezierEndControlPoint

		#region BezierEndHeight

		/// <summary>
		/// Y coordinate of the curve's end point, which always sits at X = 1, so items at the end
		/// of the path get the largest depth divisor on a left-to-right curve.
		/// </summary>
		public static readonly DependencyProperty BezierEndHeightProperty = DependencyProperty.Register("BezierEndHeight",
		typeof(double), typeof(IFWVirtualizingStairPanel), new FrameworkPropertyMetadata(default(double),
		FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender,
		new PropertyChangedCallback(OnBezierEndHeightChanged)));


		/// <summary>
		/// Gets or sets the BezierEndHeight property. This dependency property indicates the height of the bezier, at the End position (0 = nominal height, 1 = max visible height).
		/// </summary>
		[Description("Gets or sets the BezierEndHeight property. This dependency property indicates the height of the bezier, at the End position (0 = nominal height, 1 = max visible height).")]
		[Category("IFWVirtualizingStairPanel Properties")]
        public double BezierEndHeight
        {
            get { return (double)GetValue(BezierEndHeightProperty); }
            set { SetValue(BezierEndHeightProperty, value); }
        }

        private static void OnBezierEndHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVirtualizingStairPanel panel = (IFWVirtualizingStairPanel)d;
            double oldMiddleHeight = (double)e.OldValue;
            double newMiddleHeight = panel.BezierEndHeight;

            panel.OnBezierEndHeightChanged(oldMiddleHeight, newMiddleHeight);
        }

        protected virtual void OnBezierEndHeightChanged(double oldBezierEndHeight, double newBezierEndHeight)
        {
            UpdateBezierPath();
        }

        #endregion //BezierEndHeight

		#region DepthFactor

		/// <summary>
		/// Multiplies the curve's X in the depth divisor X * DepthFactor + 1. With the default 1.5,
		/// an item at X = 1 is drawn at 1 / 2.5 = 0.4 scale, and its distance from the anchored
		/// edge is divided by 2.5.
		/// </summary>
		public static readonly DependencyProperty DepthFactorProperty = DependencyProperty.Register("DepthFactor",
		typeof(double), typeof(IFWVirtualizingStairPanel), new FrameworkPropertyMetadata(1.5,
		FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender,
		new PropertyChangedCallback(OnDepthFactorChanged), new CoerceValueCallback(CoerceDepthFactor)));

		/// <summary>
		/// Gets or sets the DepthFactor property. This dependency property indicates the depthfactor of the view.
		/// </summary>
		[Description("Gets or sets the DepthFactor property. This dependency property indicates the depthfactor of the view.")]
		[Category("IFWVirtualizingStairPanel Properties")]
        public double DepthFactor
        {
            get { return (double)GetValue(DepthFactorProperty); }
            set { SetValue(DepthFactorProperty, value); }
        }

        private static void OnDepthFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVirtualizingStairPanel panel = (IFWVirtualizingStairPanel)d;
            double oldDepthFactor = (double)e.OldValue;
            double newDepthFactor = panel.DepthFactor;

            panel.OnDepthFactorChanged(oldDepthFactor, newDepthFactor);
        }

        protected virtual void OnDepthFactorChanged(double oldDepthFactor, double newDepthFactor)
        {

        }
        /// <summary>
        /// Negative factors become 0, which makes the divisor exactly 1 for every item and flattens
        /// the depth effect; 0 and positive values are kept.
        /// </summary>
        private static object CoerceDepthFactor(DependencyObject d, object value)
        {
            double factor = (double)value;
            if (factor < 0)
            {
                factor = 0.0;
            }

            return factor;
        }

        #region Depth (Attached DependencyPropertyKey)

        /// <summary>
        /// Read-only attached property written only through this private key, so other code can
        /// read an item's path position but cannot set it.
        /// </summary>
        private static readonly DependencyPropertyKey DepthPropertyKey = DependencyProperty.RegisterAttachedReadOnly("Depth",
        typeof(double), typeof(IFWVirtualizingStairPanel), new FrameworkPropertyMetadata(default(double)));

        public static readonly DependencyProperty DepthProperty = DepthPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets the Depth property. This dependency property indicates the depth of the item on the 3D path.
        /// </summary>
		[Description("Gets the Depth property. This dependency property indicates the depth of the item on the 3D path.")]
		[Category("IFWVirtualizingStairPanel Properties")]
        public static double GetDepth(DependencyObject d)
        {
            // Holds the corrected abscissa from the last arrange pass. On the curve it runs from 0
            // at the start to 1 at the end, it is negative for extrapolated items, and it is 0 for
            // collapsed ones.
            return (double)d.GetValue(DepthProperty);
        }

        /// <summary>
        /// Private writer used by the arrange step for each child.
        /// </summary>
        private static void SetDepth(DependencyObject d, double value)
        {
            d.SetValue(DepthPropertyKey, value);
        }
        #endregion Depth (Attached DependencyPropertyKey)

        #endregion DepthFactor

        #region Orientation

        #region Orientation (DependencyPropertyKey)
        /// <summary>
        /// Dependency property key for the <see cref="Orientation"/> property.
        /// </summary>
		private static readonly DependencyPropertyKey OrientationPropertyKey = DependencyProperty.RegisterReadOnly("Orientation",
		typeof(Orientation), typeof(IFWVirtualizingStairPanel), new FrameworkPropertyMetadata(Orientation.Horizontal,
		FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange,
		new PropertyChangedCallback(OnOrientationChanged)));

        /// <summary>
        /// Identifies the <see cref="Orientation"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = OrientationPropertyKey.DependencyProperty;
        #endregion

        /// <summary>
        /// Orientation property definition.
        /// </summary>
        public Orientation Orientation
        {
            // The metadata default, Horizontal, is replaced in the constructor, because the
            // default anchor mode maps to Vertical.
            get { return (Orientation)GetValue(OrientationProperty); }
        }
        /// <summary>
        /// Sets <see cref="Orientation"/> property value by means of internal <see cref="OrientationPropertyKey"/>.
        /// </summary>
        /// <param name="value">New value of the <see cref="Orientation"/> property.</param>
        protected void SetOrientation(Orientation value)
        {
            // Writing through the key is the only way to change this read-only value;
            // UpdateOrientation is the caller here.
            SetValue(OrientationPropertyKey, value);
        }

        /// <summary>
        /// <see cref="Orientation"/> property changed handler.
        /// </summary>
        /// <param name="d">SenderPanel that changed its Orientation.</param>
        /// <param name="e">DependencyPropertyChangedEventArgs.</param>
        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVirtualizingStairPanel source = (IFWVirtualizingStairPanel)d;
            Orientation oldOrientation = (Orientation)e.OldValue;
            Orientation newOrientation = source.Orientation;
            source.OnOrientationChanged(oldOrientation, newOrientation);
        }

        /// <summary>
        /// Called when <see cref="Orientation"/> property changes.
        /// </summary>
        /// <param name="oldOrientation">Old value of the <see cref="Orientation"/> property.</param>
        /// <param name="newOrientation">New value of the <see cref="Orientation"/> property.</param>
        protected virtual void OnOrientationChanged(Orientation oldOrientation, Orientation newOrientation)
        {

        }
        #endregion

		#endregion

		#region constructor

        /// <summary>
        /// Orientation has to match the default anchor mode, and the geometry has to exist, before
        /// the first layout pass, since every Compute override dereferences
        /// m_refHeightPathGeometry.
        /// </summary>
        public IFWVirtualizingStairPanel()
        {
            UpdateOrientation();
            UpdateBezierPath();
        }
		#endregion constructor

        /// <summary>
        /// Returns the child's top-left offset within the reference size and, as side effects, sets
        /// its Depth, Visibility and Opacity. Example with the defaults (ItemsCountOnPath 30, flat
        /// curve, DepthFactor 1.5), bottom anchor and a reference height of 400: abscissa -15 gives
        /// fraction 0.5, point (0.5, 0) and divisor 1.75, so the child's bottom edge sits at 400 /
        /// 1.75 ≈ 228.6.
        /// </summary>
        protected override Point ComputeItemArrangedPosition(Size sizReferenceSize, UIElement child, double currentCurvilinearAbscissa)
        {
            // Half sizes used to centre the child across the scroll axis: horizontally for
            // vertical anchors and vertically for horizontal ones.
            double itemHalfWidth = sizReferenceSize.Width / 2;
            double refHalfHeight = sizReferenceSize.Height / 2;

            // Abscissas are negated before dividing. Values from 0 down to -ItemsCountOnPath fall
            // on the curve, positive ones fall before its start, and lower ones fall past its end.
            double itemCorrectedAbscissa = -currentCurvilinearAbscissa / ItemsCountOnPath;

            SetDepth(child, itemCorrectedAbscissa);

            // Reset on every pass, so an item collapsed earlier reappears once it is back in
            // range.
            child.Visibility = Visibility.Visible;

            Point ptCurvePos = new Point();

            //item out of the curve
            bool bCurveSuccess = false;

            // Only fractions in 0..1 are sampled on the curve. Below 0 the start tangent is
            // extended, and above 1 the item is collapsed.
            if (itemCorrectedAbscissa >= 0 && itemCorrectedAbscissa <= 1)
            {
                //item on the curve
                Point ptTangent;
                m_refHeightPathGeometry.GetPointAtFractionLength(itemCorrectedAbscissa, out ptCurvePos, out ptTangent);
                bCurveSuccess = true;

                child.Opacity = 1;
            }
            else if (itemCorrectedAbscissa < 0 && ExtrapolatePointAtNegativeFractionLength(itemCorrectedAbscissa, out ptCurvePos))
            {
                //item not too high to go out of the curve
                bCurveSuccess = true;
                // Fades with the raw abscissa rather than the fraction. Abscissa 0.4 gives opacity
                // 0.6, and 1 or more gives 0 while the item is still positioned.
                double newOpacity = 1 - currentCurvilinearAbscissa;
                child.Opacity = newOpacity > 0 ? newOpacity : 0;
            }

            if (bCurveSuccess)
            {
                double dHauteur;
                double dProfondeurChild;

                // Bottom anchor: the child is centred horizontally, and its bottom edge sits at
                // the shrunken height measured from the top. At divisor 1 that edge is the
                // reference bottom, and deeper items end higher up.
                if (StairPanelAnchorMode == IFWStairPanelAnchorMode.eVerticalAnchoredBottom)
                {
                    // Distance from the anchored edge before perspective is applied: Y = 0 keeps
                    // the full reference height, and Y = 1 brings it to 0.
                    dHauteur = sizReferenceSize.Height - ptCurvePos.Y * sizReferenceSize.Height; //hauteur dans le repere de l'elt considere, a plat
                    // The divisor is at least 1 for X >= 0 with a non-negative factor.
                    // Extrapolated points have negative X, which gives a divisor below 1 and
                    // enlarges them.
                    dProfondeurChild = ptCurvePos.X * DepthFactor + 1; //profondeur de l'element

                    //attention, les elements sont contruits de haut en bas. [0 0] designe donc le point en haut a gauche
                    return new Point(0 / dProfondeurChild + itemHalfWidth - child.DesiredSize.Width / 2, dHauteur / dProfondeurChild - child.DesiredSize.Height);
                }
                else if (StairPanelAnchorMode == IFWStairPanelAnchorMode.eVerticalAnchoredTop)
                {
                    //attention, a cause des offset horizontaux en VB, il faut inverser et la courbe, et multiplier par -1 les coefficients dY et on obtient le meme resultat qu'avec une courbe construite de haut en bas
                    dHauteur = sizReferenceSize.Height - ptCurvePos.Y * sizReferenceSize.Height; //hauteur dans le repere de l'elt considere, a plat
                    // Top anchor uses the same height and divisor, but the result is mirrored as
                    // height minus shrunken height. At divisor 1 the child's top edge is at 0, and
                    // it moves down as depth grows.
                    dProfondeurChild = ptCurvePos.X * DepthFactor + 1; //profondeur de l'element

                    //attention, les elements sont contruits de haut en bas. [0 0] designe donc le point en haut a gauche
                    return new Point(0 / dProfondeurChild + itemHalfWidth - child.DesiredSize.Width / 2, sizReferenceSize.Height - (dHauteur / dProfondeurChild));
                }
                else if (StairPanelAnchorMode == IFWStairPanelAnchorMode.eHorizontalAnchoredLeft)
                {
                    //attention, a cause des offset verticaux en HL, il faut inverser et la courbe, et multiplier par -1 les coefficients dY et on obtient le meme resultat qu'avec une courbe construite de gauche a droite

                    dHauteur = sizReferenceSize.Width - ptCurvePos.Y * sizReferenceSize.Width; //hauteur dans le repere de l'elt considere, a plat
                    // Left anchor measures the height along the width and centres the child
                    // vertically. Its left edge is at 0 for divisor 1 and moves right as depth
                    // grows.
                    dProfondeurChild = ptCurvePos.X * DepthFactor + 1; //profondeur de l'element

                    //attention, les elements sont contruits de gauche a droite. [0 0] designe donc le point en haut a gauche
                    return new Point(sizReferenceSize.Width - (dHauteur / dProfondeurChild), 0 / dProfondeurChild + refHalfHeight - child.DesiredSize.Height / 2);
                }
                else if (StairPanelAnchorMode == IFWStairPanelAnchorMode.eHorizontalAnchoredRight)
                {
                    dHauteur = sizReferenceSize.Width - ptCurvePos.Y * sizReferenceSize.Width; //hauteur dans le repere de l'elt considere, a plat
                    // Right anchor places the child's right edge at the shrunken distance, which
                    // is the full width for divisor 1 and moves left as depth grows.
                    dProfondeurChild = ptCurvePos.X * DepthFactor + 1; //profondeur de l'element

                    //attention, les elements sont contruits de gauche a droite. [0 0] designe donc le point en haut a gauche
                    return new Point(dHauteur / dProfondeurChild - child.DesiredSize.Width, 0 / dProfondeurChild + refHalfHeight - child.DesiredSize.Height / 2);
                }
            }
            else
            {
                // Items past the curve end, or before it when the start tangent is vertical, get
                // Depth 0, are collapsed and are returned at the origin.
                SetDepth(child, 0);
                child.Visibility = Visibility.Collapsed;
            }

            return new Point();
        }

        /// <summary>
        /// Scale is the reciprocal of the same divisor used for position, so size and placement
        /// shrink together; items off both paths keep scale 1. For example, fraction 1 on the
        /// default curve with DepthFactor 1.5 gives 1 / 2.5 = 0.4.
        /// </summary>
        protected override double ComputeItemScale(double currentCurvilinearAbscissa)
        {
            double itemCorrectedAbscissa = -currentCurvilinearAbscissa / ItemsCountOnPath;
            double fScale = 1;
            Point ptCurvePos;

            if (itemCorrectedAbscissa >= 0 && itemCorrectedAbscissa <= 1)
            {
                //item on the curve
                Point ptTangent;
                m_refHeightPathGeometry.GetPointAtFractionLength(itemCorrectedAbscissa, out ptCurvePos, out ptTangent);
                fScale = 1 / (ptCurvePos.X * DepthFactor + 1); //profondeur de l'element
            }
            else if (itemCorrectedAbscissa < 0 && ExtrapolatePointAtNegativeFractionLength(itemCorrectedAbscissa, out ptCurvePos))
            {
                //item not too high to go out of the curve
                fScale = 1 / (ptCurvePos.X * DepthFactor + 1); //profondeur de l'element
            }

            return fScale;
        }

        /// <summary>
        /// With MaxVisibleItems 9, nMaxVisibleItems is 10 and nMiddle is 4. For pivot 20, the
        /// middle item 21 gets 10, items 20 and 18 get 3 and 1, and items 22 and 23 get 9 and 8. So
        /// the item after the pivot is on top, later items stack above earlier ones, and each side
        /// falls off with distance from the middle.
        /// </summary>
        protected override int ComputeItemZIndex(int nPivotChildIndex, int nItemIndex)
        {
            int nMaxVisibleItems = MaxVisibleItems + 1;
            int nMiddle = (nMaxVisibleItems - 1) / 2;

            int nMiddleIndex = nPivotChildIndex + 1;
            if (nItemIndex == nMiddleIndex)
            {
                return nMaxVisibleItems;
            }
            else if(nItemIndex < nMiddleIndex)
            {
                return nMiddle - nMiddleIndex + nItemIndex ;
            }
            return nMaxVisibleItems - nItemIndex + nMiddleIndex;
        }

        /// <summary>
        /// The range ends at the item after the pivot and starts MaxVisibleItems - 1 before it, so
        /// pivot 20 with 9 gives items 13 to 21. Near the start of the list this index can be
        /// negative, for example -5 for pivot 2.
        /// </summary>
        protected override int GetFirstVisibleItemIndex()
        {
            int nMid = GetPivotIndex();
            int nMiddle = nMid + 1;
            return nMiddle - this.MaxVisibleItems + 1;
        }

        protected override int GetLastVisibleItemIndex()
        {
            int nMid = GetPivotIndex();
            // The last visible item is the one after the pivot, which ComputeItemZIndex places on
            // top.
            return nMid + 1;
        }

        /// <summary>
        /// One more than the visible range length, giving 10 for the default 9.
        /// </summary>
        protected override int GetMaxVisibleItems()
        {
            return MaxVisibleItems + 1;
        }

        protected override int GetFirstLoadedItemIndex()
        {
            // The loaded range is the visible range itself, with no margin on either side.
            return GetFirstVisibleItemIndex();
        }

        protected override int GetLastLoadedItemIndex()
        {
            return GetLastVisibleItemIndex();
        }

        #region event handler

        protected virtual void OnStairPanelAnchorModeChanged(IFWStairPanelAnchorMode oldStairPanelAnchorMode, IFWStairPanelAnchorMode newStairPanelAnchorMode)
        {
            UpdateOrientation();
        }
        #endregion event handler

        #region utils
        /// <summary>
        /// Vertical anchors map to Vertical orientation and horizontal anchors to Horizontal; any
        /// other value leaves Orientation unchanged.
        /// </summary>
        protected void UpdateOrientation()
        {
            if (this.StairPanelAnchorMode == IFWStairPanelAnchorMode.eVerticalAnchoredBottom || this.StairPanelAnchorMode == IFWStairPanelAnchorMode.eVerticalAnchoredTop)
            {
                SetOrientation(Orientation.Vertical);
            }
            else if (this.StairPanelAnchorMode == IFWStairPanelAnchorMode.eHorizontalAnchoredLeft || this.StairPanelAnchorMode == IFWStairPanelAnchorMode.eHorizontalAnchoredRight)
            {
                SetOrientation(Orientation.Horizontal);
            }
        }

        /// <summary>
        /// Builds a fresh geometry from (0, BezierStartHeight) through the two control points to
        /// (1, BezierEndHeight). The segment is created unstroked because this curve is only
        /// sampled for layout and is not drawn.
        /// </summary>
        protected void UpdateBezierPath()
        {

            m_refHeightPathGeometry = new PathGeometry();

            PathFigure pathFigure =
                new PathFigure()
                {
                    StartPoint = new Point(0, BezierStartHeight)
                };

            BezierSegment bezierSegment =
                new BezierSegment(BezierStartControlPoint, BezierEndControlPoint,
                    new Point(1, BezierEndHeight), false);

            pathFigure.Segments.Add(bezierSegment);

            // Add the PathFigure to the PathGeometry Figures collection.
            m_refHeightPathGeometry.Figures.Add(pathFigure);
        }

        /// <summary>
        /// Extends the curve linearly before its start. X is the curve's X span times the negative
        /// fraction, and Y follows the start tangent's slope from the start point. On the default
        /// flat curve, fraction -0.1 gives X = -0.1 and Y = 0.
        /// </summary>
        protected bool ExtrapolatePointAtNegativeFractionLength(double dCorrectedAbsicssa, out Point ptCurveOut)
        {
            ptCurveOut = new Point();

            Point ptCurve0, ptTangent0;
            // Samples both ends of the curve; only the two X values and the start point and start
            // tangent are used.
            this.m_refHeightPathGeometry.GetPointAtFractionLength(0, out ptCurve0, out ptTangent0);

            Point ptCurve1, ptTangent1;
            this.m_refHeightPathGeometry.GetPointAtFractionLength(1, out ptCurve1, out ptTangent1);

            // Guards the division by the tangent's X below. When the start tangent is vertical,
            // the method reports failure and leaves a zero point.
            if( !IFWMathHelper.Equal(ptTangent0.X, 0))
            {
                ptCurveOut.X = (ptCurve1.X - ptCurve0.X) * dCorrectedAbsicssa;
                ptCurveOut.Y = (ptTangent0.Y) * (ptCurveOut.X) / ptTangent0.X + ptCurve0.Y;

                return true;
            }

            return false;
        }

        #endregion utils

        #region IScrollInfo Members
        /// <summary>
        /// Only the axis that matches Orientation scrolls; both setters ignore assignment.
        /// </summary>
        public override bool CanHorizontallyScroll { get { return Orientation == Orientation.Horizontal; } set { /* does nothing */ } }
        public override bool CanVerticallyScroll { get { return Orientation == Orientation.Vertical; } set { /* does nothing */ } }

        /// <summary>
        /// The extent along the scroll axis grows with the item count, so 20 items with a threshold
        /// of 50 give 50 * 20 + 2 = 1002. On the cross axis the extent is one threshold.
        /// </summary>
        public override double ExtentHeight
        {
            get
            {
                if (Orientation == Orientation.Vertical)
                {
                    return this.SwipeSensitivityThreshold * GetItemsControlItemsCount() + 2;
                }
                return this.SwipeSensitivityThreshold;
            }
        }

        public override double ExtentWidth
        {
            get
            {
                if (Orientation == Orientation.Horizontal)
                {
                    return this.SwipeSensitivityThreshold * GetItemsControlItemsCount() + 2;
                }
                return this.SwipeSensitivityThreshold;
            }
        }

        public override double HorizontalOffset
        {
            get
            {
                if (Orientation == Orientation.Horizontal)
                {
                    // The stored offset is reported only on the scroll axis; the other axis always
                    // reports 0.
                    return this.m_virtualOffset;
                }

                return 0;
            }
        }

        /// <summary>
        /// Ignored unless the orientation is horizontal. Otherwise it stores the offset, passes it
        /// through NormalizeOffset, and then invalidates measure and arrange so items are placed
        /// from the new offset.
        /// </summary>
        public override void SetHorizontalOffset(double offset)
        {
            if (this.Orientation == Orientation.Horizontal)
            {
                m_virtualOffset = offset;
                NormalizeOffset();
                InvalidateMeasure();
                InvalidateArrange();
            }
        }

        public override double VerticalOffset
        {
            get
            {
                if (Orientation == Orientation.Vertical)
                {
                    return this.m_virtualOffset;
                }
                return 0;
            }
        }

        /// <summary>
        /// Vertical counterpart of SetHorizontalOffset, with the same order of storing, normalizing
        /// and invalidating.
        /// </summary>
        public override void SetVerticalOffset(double offset)
        {
            if (this.Orientation == Orientation.Vertical)
            {
                m_virtualOffset = offset;
                NormalizeOffset();
                InvalidateMeasure();
                InvalidateArrange();
            }
        }
        #endregion
	}
}
