/*
 * Places a content control over a tracked tag so that it follows the tag's position and angle.
 * UpdateVisualizationPosition(InputDevice) stores the device's latest root position and
 * orientation. The private overload then adds the layout offsets, maps the result into the
 * Visualizer's coordinates and writes the read-only Center and Orientation properties. Their
 * change callbacks rebuild the RenderTransform, which needs ActualWidth and ActualHeight, so it is
 * also rebuilt once on Loaded. Changing any of the four offset properties reruns the placement
 * from the stored position without new input.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SellaNex.Input.Tag
{
	public class IFWTagVisualization : ContentControl
	{
		/// <summary>
		/// Element whose coordinate space Center and Orientation are expressed in; the placement
		/// maps root coordinates into it.
		/// </summary>
		private IFWTagVisualizer m_refVisualizer;
		private InputDevice m_refTrackedTouch;
		private IFWTagVisualizationDefinition m_refAssociatedDefinition;

		/// <summary>
		/// Extra rotation in degrees added to the tag's angle before the offset is rotated and
		/// before the final Orientation is set.
		/// </summary>
		public static readonly DependencyProperty OrientationOffsetFromTagProperty = DependencyProperty.Register("OrientationOffsetFromTag", typeof(double), typeof(IFWTagVisualization), new FrameworkPropertyMetadata(0.0, OnOrientationOffsetFromChanged));
		public double OrientationOffsetFromTag
		{
			get
			{
				return (double)GetValue(OrientationOffsetFromTagProperty);
			}
			set
			{
				SetValue(OrientationOffsetFromTagProperty, value);
			}
		}
		private static void OnOrientationOffsetFromChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((IFWTagVisualization)d).OnOrientationOffsetFromChanged(e);
		}
		protected virtual void OnOrientationOffsetFromChanged(DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != e.OldValue)
			{
				UpdateVisualizationPosition();
			}
		}

		/// <summary>
		/// Point of the element, as a fraction of its actual size, that is placed on the tag. The
		/// default (0.5, 0.5) is the middle and gives no shift, while (0, 0) puts the top-left
		/// corner on the tag.
		/// </summary>
		public static readonly DependencyProperty OffsetOriginProperty = DependencyProperty.Register("OffsetOrigin", typeof(Vector), typeof(IFWTagVisualization), new FrameworkPropertyMetadata(new Vector(0.5, 0.5), OnOffsetOriginChanged));
		public Vector OffsetOrigin
		{
			get
			{
				return (Vector)GetValue(OffsetOriginProperty);
			}
			set
			{
				SetValue(OffsetOriginProperty, value);
			}
		}
		private static void OnOffsetOriginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((IFWTagVisualization)d).OnOffsetOriginChanged(e);
		}
		protected virtual void OnOffsetOriginChanged(DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != e.OldValue)
			{
				UpdateVisualizationPosition();
			}
		}

		/// <summary>
		/// When false, the final Orientation drops the tag's own angle and keeps only
		/// OrientationOffsetFromTag, while the offset is still rotated by the full angle.
		/// </summary>
		public static readonly DependencyProperty UsesTagOrientationProperty = DependencyProperty.Register("UsesTagOrientation", typeof(bool), typeof(IFWTagVisualization), new FrameworkPropertyMetadata(true, OnUsesTagOrientationChanged));
		public bool UsesTagOrientation
		{
			get
			{
				return (bool)GetValue(UsesTagOrientationProperty);
			}
			set
			{
				SetValue(UsesTagOrientationProperty, value);
			}
		}
		private static void OnUsesTagOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((IFWTagVisualization)d).OnUsesTagOrientationChanged(e);
		}
		protected virtual void OnUsesTagOrientationChanged(DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != e.OldValue)
			{
				UpdateVisualizationPosition();
			}
		}

		/// <summary>
		/// Fixed shift added to the origin offset before rotation, so it turns with the tag instead
		/// of staying aligned with the screen.
		/// </summary>
		public static readonly DependencyProperty CenterOffsetFromTagProperty = DependencyProperty.Register("CenterOffsetFromTag", typeof(Vector), typeof(IFWTagVisualization), new FrameworkPropertyMetadata(new Vector(0.0, 0.0), OnCenterOffsetFromTagChanged));
		public Vector CenterOffsetFromTag
		{
			get
			{
				return (Vector)GetValue(CenterOffsetFromTagProperty);
			}
			set
			{
				SetValue(CenterOffsetFromTagProperty, value);
			}
		}
		private static void OnCenterOffsetFromTagChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((IFWTagVisualization)d).OnCenterOffsetFromTagChanged(e);
		}
		protected virtual void OnCenterOffsetFromTagChanged(DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != e.OldValue)
			{
				UpdateVisualizationPosition();
			}
		}

		/// <summary>
		/// Read-only so that only this class and subclasses can move the element, through
		/// SetCenter; each change rebuilds the render transform.
		/// </summary>
		private static readonly DependencyPropertyKey CenterPropertyKey = DependencyProperty.RegisterReadOnly("Center", typeof(Point), typeof(IFWTagVisualization), new FrameworkPropertyMetadata(new Point(0.0, 0.0), OnCenterChanged));
		public static readonly DependencyProperty CenterProperty = CenterPropertyKey.DependencyProperty;
		public Point Center
		{
			get
			{
				return (Point)GetValue(CenterProperty);
			}
		}
		protected void SetCenter(Point value)
		{
			SetValue(CenterPropertyKey, value);
		}
		private static void OnCenterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((IFWTagVisualization)d).OnCenterChanged(e);
		}
		protected virtual void OnCenterChanged(DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != e.OldValue)
			{
				RecomputeRenderTransform();
			}
		}

		/// <summary>
		/// Angle in degrees, in the Visualizer's space, that the RotateTransform applies; it is
		/// read-only in the same way as Center.
		/// </summary>
		private static readonly DependencyPropertyKey OrientationPropertyKey = DependencyProperty.RegisterReadOnly("Orientation", typeof(double), typeof(IFWTagVisualization), new FrameworkPropertyMetadata(0.0, OnOrientationChanged));
		public static readonly DependencyProperty OrientationProperty = OrientationPropertyKey.DependencyProperty;
		public double Orientation
		{
			get
			{
				return (double)GetValue(OrientationProperty);
			}
		}
		protected void SetOrientation(double value)
		{
			SetValue(OrientationPropertyKey, value);
		}
		private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((IFWTagVisualization)d).OnOrientationChanged(e);
		}
		protected virtual void OnOrientationChanged(DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != e.OldValue)
			{
				RecomputeRenderTransform();
			}
		}

        /// <summary>
        /// Bubbles, so a container above the visualization can handle it for any tag visualization
        /// inside it.
        /// </summary>
        public static readonly RoutedEvent GotTagEvent = EventManager.RegisterRoutedEvent("GotTag", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWTagVisualizer));
        public event RoutedEventHandler GotTag { add { AddHandler(GotTagEvent, value); } remove { RemoveHandler(GotTagEvent, value); } }
        protected RoutedEventArgs RaiseGotTagEvent()
        {
            return RaiseGotTagEvent(this);
        }
        /// <summary>
        /// Returns null for a null target; other targets go through RaiseTagVisualizationEvent.
        /// </summary>
        internal static RoutedEventArgs RaiseGotTagEvent(DependencyObject target)
        {
            if (target == null)
                return null;
            return RaiseTagVisualizationEvent(target, GotTagEvent);
        }

        public static readonly RoutedEvent LostTagEvent = EventManager.RegisterRoutedEvent("LostTag", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWTagVisualizer));
        public event RoutedEventHandler LostTag { add { AddHandler(LostTagEvent, value); } remove { RemoveHandler(LostTagEvent, value); } }
        protected RoutedEventArgs RaiseLostTagEvent()
        {
            return RaiseLostTagEvent(this);
        }
        internal static RoutedEventArgs RaiseLostTagEvent(DependencyObject target)
        {
            if (target == null)
                return null;
            return RaiseTagVisualizationEvent(target, LostTagEvent);
        }

        /// <summary>
        /// Direct routing, so only handlers attached to this visualization itself receive it.
        /// </summary>
        public static readonly RoutedEvent MovedEvent = EventManager.RegisterRoutedEvent("Moved", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(IFWTagVisualizer));
        public event RoutedEventHandler Moved { add { AddHandler(MovedEvent, value); } remove { RemoveHandler(MovedEvent, value); } }
        protected RoutedEventArgs RaiseMovedEvent()
        {
            return RaiseMovedEvent(this);
        }
        internal static RoutedEventArgs RaiseMovedEvent(DependencyObject target)
        {
            if (target == null)
                return null;
            return RaiseTagVisualizationEvent(target, MovedEvent);
        }

        /// <summary>
        /// Raises only on IFWTagVisualization targets; any other DependencyObject yields null
        /// without raising anything. The returned args let the caller read Handled after the
        /// handlers have run.
        /// </summary>
        internal static RoutedEventArgs RaiseTagVisualizationEvent(DependencyObject refTarget, RoutedEvent refEvent)
        {
            if (refTarget == null)
                return null;
            if (refTarget is IFWTagVisualization)
            {
                var vis = refTarget as IFWTagVisualization;
                var args = new IFWTagVisualizationEventArgs(vis);
                args.RoutedEvent = refEvent;
                vis.RaiseEvent(args);
                return args;
            }
            return null;
        }

        public IFWTagVisualizer Visualizer
        {
            get { return m_refVisualizer; }
            internal set { m_refVisualizer = value; }
        }
        /// <summary>
        /// Stays TagData.None until set; IFWTagVisualizationDefinition.Create assigns the tag the
        /// visualization was built for.
        /// </summary>
        private TagData m_refVisualizedTag = TagData.None;
        public TagData VisualizedTag
        {
            get { return m_refVisualizedTag; }
            internal set { m_refVisualizedTag = value; }
        }
        public IFWTagVisualizationDefinition Definition
        {
            get { return m_refAssociatedDefinition; }
            internal set { m_refAssociatedDefinition = value; }
        }
        public InputDevice TrackedTouch
        {
            get { return m_refTrackedTouch; }
            internal set { m_refTrackedTouch = value; }
        }

        /// <summary>
        /// Last root-space position and angle from the input device, kept so that offset property
        /// changes can replay the placement without a new input event.
        /// </summary>
        private Point m_ptLastRootPosition = new Point(0.0, 0.0);
		private double m_dLastRootOrientation;
        public IFWTagVisualization()
        {
            // We need to wait for the control to be loaded to recompute the render transform.
            Loaded += OnLoaded; 
        }
        /// <summary>
        /// Entry point for new input: reads the position and orientation relative to null through
        /// TouchExtensions and stores them before the placement runs.
        /// </summary>
        public void UpdateVisualizationPosition(InputDevice refInputDevice)
        {
            m_ptLastRootPosition = TouchExtensions.GetPosition(refInputDevice, null);
            m_dLastRootOrientation = TouchExtensions.GetOrientation(refInputDevice, null);
            UpdateVisualizationPosition();
        }
        /// <summary>
        /// Builds the steps in the order center, rotate, translate, so the element spins about its
        /// own middle and then lands on Center. Example: a 100 by 50 element with Orientation 0 and
        /// Center (200, 300) has its middle at (200, 300) and its top-left corner at (150, 275).
        /// </summary>
        protected virtual void RecomputeRenderTransform()
        {
            var t_Transforms = new TransformGroup();

            // we need to center on the middle of the element
            var t_CenterTransform = new TranslateTransform(-ActualWidth / 2.0, -ActualHeight / 2.0);
            t_Transforms.Children.Add(t_CenterTransform);

            // then we rotate ...
            var t_OrientationTransform = new RotateTransform(Orientation);
            t_Transforms.Children.Add(t_OrientationTransform);

            // ... and then translate.
            var t_TranslationTransform = new TranslateTransform(Center.X, Center.Y);
            t_Transforms.Children.Add(t_TranslationTransform);

            // Flattens the group into one matrix; the transform is rebuilt from scratch on each
            // change rather than edited.
            var t_GlobalTransform = new MatrixTransform();
            t_GlobalTransform.Matrix = t_Transforms.Value;

            RenderTransform = t_GlobalTransform;
        }
        /// <summary>
        /// Unsubscribes itself, so this rebuild happens on the first Loaded only; after that,
        /// Center and Orientation changes drive the rebuilds.
        /// </summary>
        private void OnLoaded(Object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;
            RecomputeRenderTransform();
        }
        /// <summary>
        /// Computes Center and Orientation from the stored root position. Example: a 100 by 50
        /// element with OffsetOrigin (0, 0), no CenterOffsetFromTag, a tag angle of 90 and an
        /// offset angle of 0 has its offset (50, 25) rotated to (-25, 50), which is then added to
        /// the tag position.
        /// </summary>
        private void UpdateVisualizationPosition()
        {
            var t_ptRootPosition = m_ptLastRootPosition;
			var t_dRootOrientation = m_dLastRootOrientation + OrientationOffsetFromTag;

			// Distance from the chosen origin point to the element's middle, plus the extra shift,
			// before rotation.
			var t_dOffsetFromCenterX = (0.5 - OffsetOrigin.X) * ActualWidth + CenterOffsetFromTag.X;
			var t_dOffsetFromCenterY = (0.5 - OffsetOrigin.Y) * ActualHeight + CenterOffsetFromTag.Y;

			var t_dRootOrientationRadians = (t_dRootOrientation * Math.PI) / 180.0;
			var t_dRotationCos = Math.Cos(t_dRootOrientationRadians);
			var t_dRotationSin = Math.Sin(t_dRootOrientationRadians);
			var t_dRotatedOffsetX = t_dOffsetFromCenterX * t_dRotationCos - t_dOffsetFromCenterY * t_dRotationSin;
			var t_dRotatedOffsetY = t_dOffsetFromCenterX * t_dRotationSin + t_dOffsetFromCenterY * t_dRotationCos;

            t_ptRootPosition.X += t_dRotatedOffsetX;
            t_ptRootPosition.Y += t_dRotatedOffsetY;

			// Example: a tag at 30 degrees with OrientationOffsetFromTag 10 gives 40, or 10 when
			// tag orientation is switched off.
			if (!UsesTagOrientation)
			{
				t_dRootOrientation -= m_dLastRootOrientation;
			}

            // When the element is not connected to a presentation source, the root-space values
            // are used unchanged.
            var t_refPresentationSource = PresentationSource.FromVisual(this);
            if (t_refPresentationSource != null)
            {
                var t_RootVisual = t_refPresentationSource.RootVisual as UIElement;
                if (t_RootVisual != null)
                {
                    var t_RootTransform = t_RootVisual.TransformToVisual(Visualizer);
                    if (t_RootTransform != null)
                    {
                        t_ptRootPosition = t_RootTransform.Transform(t_ptRootPosition);
                        
                        // Maps the angle by transforming the origin and the unit vector at that
                        // angle, then taking the direction between the two results. Rotation in
                        // the root-to-Visualizer transform is thus carried into Orientation, while
                        // translation cancels out in the difference.
                        var t_dAngleRadians = (t_dRootOrientation * Math.PI) / 180.0;
                        var t_ptPoint0 = new Point(0.0, 0.0);
                        t_ptPoint0 = t_RootTransform.Transform(t_ptPoint0);
                        var t_ptPoint1 = new Point(Math.Cos(t_dAngleRadians), Math.Sin(t_dAngleRadians));
                        t_ptPoint1 = t_RootTransform.Transform(t_ptPoint1);
                        t_dAngleRadians = Math.Atan2(t_ptPoint1.Y - t_ptPoint0.Y, t_ptPoint1.X - t_ptPoint0.X);
                        t_dRootOrientation = (t_dAngleRadians * 180.0) / Math.PI;
                    }
                }
            }

            // Each setter fires its change callback, which rebuilds the render transform before
            // Moved is raised.
            SetCenter(t_ptRootPosition);
            SetOrientation(t_dRootOrientation);

            RaiseMovedEvent();
        }

        /// <summary>
        /// Lets other code in the assembly raise GotTag and LostTag on this instance.
        /// </summary>
        internal void OnGotTagInternal()
        {
            RaiseGotTagEvent();
        }
        internal void OnLostTagInternal()
        {
            RaiseLostTagEvent();
        }
    }
}
