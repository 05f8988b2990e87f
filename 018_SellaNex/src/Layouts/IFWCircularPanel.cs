using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SellaNex.Layouts
{
    /// <summary>
    /// Describes how an IFWCircularPanel arranges and sizes its children.
    /// </summary>
    [Category("IFW")]
    [Description("A layout dispatching its children around an ellipse")]
    public class IFWCircularPanel : Panel
    {
        /// <summary>
        /// Identifies the <see cref="IsCircle"/> dependency property.
        /// <para>This dependency property indicates if the circular panel is a circle or an ellipse.</para> 
        /// </summary>
        public static readonly DependencyProperty IsCircleProperty =
            DependencyProperty.Register
            ("IsCircle", typeof(bool), typeof(IFWCircularPanel),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Gets or sets the <see cref="IsCircle"/> property.  
        /// <para>This dependency property indicates if the circular panel is a circle or an ellipse.</para>
        /// </summary>
        [Description("Gets or sets the IsCircle property.  This dependency property indicates if the circular panel is a circle or an ellipse.")]
        [Category("Layout")]
        public bool IsCircle
        {
            get { return (bool)GetValue(IsCircleProperty); }
            set { SetValue(IsCircleProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="IsClosingGeometry"/> dependency property.
        /// <para>This dependency property indicates is the geometry is closing. If not, items are dispatched from one extremity to another.</para> 
        /// </summary>
		public static readonly DependencyProperty IsClosingGeometryProperty =
            DependencyProperty.Register
            ("IsClosingGeometry", typeof(bool), typeof(IFWCircularPanel),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Gets or sets the <see cref="IsClosingGeometry"/> property. 
        /// <para>This dependency property indicates is the geometry is closing. If not, items are dispatched from one extremity to another.</para>
        /// </summary>
        [Description("Gets or sets the IsClosingGeometry property.  This dependency property indicates is the geometry is closing. If not, items are dispatched from one extremity to another.")]
        [Category("Layout")]
        public bool IsClosingGeometry
        {
            get { return (bool)GetValue(IsClosingGeometryProperty); }
            set { SetValue(IsClosingGeometryProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="MinAngle"/> dependency property. 
        /// <para>This dependency property indicates the minimum angle of the IFWCircularPanel, in degrees.</para> 
        /// </summary>
		public static readonly DependencyProperty MinAngleProperty =
            DependencyProperty.Register
            ("MinAngle", typeof(double), typeof(IFWCircularPanel),
                new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Gets or sets the <see cref="MinAngle"/> property. 
        /// <para>This dependency property indicates the minimum angle of the IFWCircularPanel, in degrees.</para>
        /// </summary>
        [Description("Gets or sets the MinAngle property.  This dependency property indicates the minimum angle of the IFWCircularPanel, in degrees.")]
        [Category("Layout")]
        public double MinAngle
        {
            get { return (double)GetValue(MinAngleProperty); }
            set { SetValue(MinAngleProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="MaxAngle"/> dependency property. 
        /// <para>This dependency property indicates the maximum angle of the IFWCircularPanel, in degrees.</para> 
        /// </summary>
		public static readonly DependencyProperty MaxAngleProperty =
            DependencyProperty.Register
            ("MaxAngle", typeof(double), typeof(IFWCircularPanel),
                new FrameworkPropertyMetadata((double)360, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Gets or sets the <see cref="MaxAngle"/> property. 
        /// <para>This dependency property indicates the maximum angle of the IFWCircularPanel, in degrees.</para>
        /// </summary>
        [Description("Gets or sets the MaxAngle property.  This dependency property indicates the maximum angle of the IFWCircularPanel, in degrees.")]
        [Category("Layout")]
        public double MaxAngle
        {
            get { return (double)GetValue(MaxAngleProperty); }
            set { SetValue(MaxAngleProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="AnimationDuration"/> dependency property. 
        /// <para>This dependency property indicates the duration of an animated transition.</para>.
        /// </summary>
		public static readonly DependencyProperty AnimationDurationProperty =
            DependencyProperty.Register
            ("AnimationDuration", typeof(Duration), typeof(IFWCircularPanel),
                new FrameworkPropertyMetadata(new Duration(TimeSpan.FromMilliseconds(100))));

        /// <summary>
        /// Gets or sets the <see cref="AnimationDuration"/> property.
        /// <para>This dependency property indicates the duration of an animated transition.</para>
        /// </summary>
        [Description("Gets or sets the AnimationDuration property.  This dependency property indicates the duration of an animated transition.")]
        [Category("Layout")]
        public Duration AnimationDuration
        {
            get { return (Duration)GetValue(AnimationDurationProperty); }
            set { SetValue(AnimationDurationProperty, value); }
        }

        /// <summary>
        /// This is read-only and attached; only the panel sets it during arrange, through the
        /// private key in SetTangentVector, so child templates can align with the rim.
        /// </summary>
        private static readonly DependencyPropertyKey TangentVectorPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly
            ("TangentVector", typeof(Vector), typeof(IFWCircularPanel),
                new FrameworkPropertyMetadata(new Vector(0, 0)));

        public static readonly DependencyProperty TangentVectorProperty = TangentVectorPropertyKey.DependencyProperty;

        /// <summary>
        /// Helper for getting TangentVector from <paramref name="d"/>.
        /// </summary>
        /// <param name="d"><see cref="DependencyObject"/> to read TangentVector from.</param>
        /// <returns>TangentVector property value.</returns>
        [Browsable(false)]
        public static Vector GetTangentVector(DependencyObject d)
        {
            return (Vector)d.GetValue(TangentVectorProperty);
        }

        private static void SetTangentVector(DependencyObject d, Vector value)
        {
            d.SetValue(TangentVectorPropertyKey, value);
        }

        /// <summary>
        /// AffectsParentArrange re-runs this panel's ArrangeOverride when an item's offset changes,
        /// so the item moves (animated when a duration is set).
        /// </summary>
        public static readonly DependencyProperty RadialOffsetProperty =
            DependencyProperty.RegisterAttached
            ("RadialOffset", typeof(double), typeof(IFWCircularPanel),
                new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        /// <summary>
        /// Helper for getting RadialOffset from an object.
        /// </summary>
        /// <param name="d"><see cref="DependencyObject"/> to read RadialOffset from.</param>
        /// <returns>RadialOffset property value.</returns>
        [AttachedPropertyBrowsableForType(typeof(DependencyObject))]
        [DisplayName("RadialOffset")]
        [Description("Gets or sets the attached IFWCircularPanel.RadialOffset property of an object, this dependency property indicates the radial offset applied to the item.")]
        [Category("Layout")]
        public static double GetRadialOffset(DependencyObject d)
        {
            return (double)d.GetValue(RadialOffsetProperty);
        }

        public static void SetRadialOffset(DependencyObject d, double value)
        {
            d.SetValue(RadialOffsetProperty, value);
        }

        /// <summary>
        /// Initializes a new instance of the IFWCircularPanel class.
        /// </summary>
		public IFWCircularPanel()
        {
        }

		/// <summary>
        /// When overridden, returns a new <see cref="Size"/> that represents the 
        /// desired size for measurement operations.
        /// </summary>
        /// <param name="availableSize">A <see cref="Size"/> generally indicating the available space.</param>
        /// <returns>
        /// A <see cref="Size"/> specifying the desired size.
        /// </returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size measureSize = new Size();
            foreach (UIElement child in Children)
            {
                // Children are measured with the full available size rather than a share of it,
                // because the circle layout does not divide space between them.
                child.Measure(availableSize);
                measureSize.Width = Math.Max(measureSize.Width, child.DesiredSize.Width);
                measureSize.Height = Math.Max(measureSize.Height, child.DesiredSize.Height);
            }

            // With a bounded constraint the panel claims all available space, since the ellipse is
            // sized from the final size. Only an unbounded dimension falls back to the largest
            // child.
            measureSize.Width = double.IsPositiveInfinity(availableSize.Width) ? measureSize.Width : availableSize.Width;
            measureSize.Height = double.IsPositiveInfinity(availableSize.Height) ? measureSize.Height : availableSize.Height;

            return measureSize;
        }

        /// <summary>
        /// When overridden in a derived class, positions child elements and determines a size for a <see cref="FrameworkElement"/> derived class.
        /// </summary>
        /// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        /// <returns>
        /// The actual size that is used after the element is arranged in layout.
        /// </returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // With no children the arrangement is skipped, which also avoids dividing by a Count
            // of zero.
            if (Children.Count != 0)
            {
                Point center = new Point(finalSize.Width / 2, finalSize.Height / 2);
                double radiusX = finalSize.Width / 2;
                double radiusY = finalSize.Height / 2;
                if (IsCircle)
                {
                    // In circle mode the smaller half-dimension is used for both radii. A 400×200
                    // panel gives a circle of radius 100 centred at (200, 100).
                    var radius = Math.Min(radiusX, radiusY);
                    radiusX = radius;
                    radiusY = radius;
                }

                // MinAngle and MaxAngle are in degrees and are converted to radians here. No range
                // is enforced, so values above 360 or with MinAngle > MaxAngle simply change the
                // spacing or reverse the order.
                double minAngleRadian = Math.PI * MinAngle / 180;
                double maxAngleRadian = Math.PI * MaxAngle / 180;

                double angleIncrement = 0;

                if (IsClosingGeometry)
                {
                    // A closed geometry splits the arc into Count equal gaps, so the last item
                    // stops one gap before MaxAngle. With the default 0..360 and 4 children the
                    // increment is 90°, giving 0, 90, 180, 270, and no item sits on top of the
                    // first at 360.
                    angleIncrement = (maxAngleRadian - minAngleRadian) / Children.Count;
                }
                else
                {
                    if (Children.Count != 1)
                    {
                        // An open arc uses Count - 1 gaps so both ends are taken. Over 0..180 with
                        // 3 children the increment is 90°, giving 0, 90, 180. A single child keeps
                        // an increment of 0 and sits at MinAngle, which also avoids dividing by
                        // zero.
                        angleIncrement = (maxAngleRadian - minAngleRadian) / (Children.Count - 1);
                    }
                }

                // Angles follow the Cos/Sin convention in screen coordinates, where Y grows
                // downward. Angle 0 is at the right of the centre and larger angles turn clockwise
                // on screen.
                double currentAngle = minAngleRadian;
                
                foreach (UIElement child in Children)
                {
                    // RadialOffset is added to both radii, so a positive value pushes the item's
                    // centre beyond the rim and a negative one pulls it inward. An offset of
                    // -radius puts the item on the centre.
                    double x = center.X + (radiusX + GetRadialOffset(child)) * Math.Cos(currentAngle);
                    double y = center.Y + (radiusY + GetRadialOffset(child)) * Math.Sin(currentAngle);
                    
                    // A child whose desired size is infinite is given the whole panel size in that
                    // dimension instead of an unbounded rect.
                    double cWidth = double.IsPositiveInfinity(child.DesiredSize.Width) ? finalSize.Width : child.DesiredSize.Width;
                    double cHeight = double.IsPositiveInfinity(child.DesiredSize.Height) ? finalSize.Height : child.DesiredSize.Height;
                    
                    // This is the derivative of (radiusX·cos θ, radiusY·sin θ) with respect to θ.
                    // It is not normalised, so its length grows with the radii; on a circle of
                    // radius 100 at θ = 0 it is (0, 100).
                    SetTangentVector(child, new Vector(-radiusX * Math.Sin(currentAngle), radiusY * Math.Cos(currentAngle)));

                    // The computed point is the child's centre on the ellipse, so half the child's
                    // size is subtracted to get its top-left corner.
                    double xOffset = x - cWidth / 2;
                    double yOffset = y - cHeight / 2;
                    
                    // Every child is arranged at the panel's top-left corner, and its real
                    // position comes only from the render transform below. Render transforms do
                    // not trigger a new layout pass, which is what lets the position animate
                    // smoothly.
                    child.Arrange(new Rect(0, 0, cWidth, cHeight));

                    System.Windows.Media.TranslateTransform t = child.RenderTransform as System.Windows.Media.TranslateTransform;
                    // A missing TranslateTransform (first arrange, or a transform set from
                    // outside) or a zero duration snaps the child straight to its slot; only an
                    // existing TranslateTransform is animated, so the first layout never animates
                    // from the origin.
                    if ((t == null) || SellaNex.Maths.IFWMathHelper.Equal(AnimationDuration.TimeSpan.TotalMilliseconds, 0))
                    {
                        // The transform is a pure translation, so the origin does not move the
                        // child; it is reset so the transform uses the element's own top-left as
                        // its base.
                        child.RenderTransformOrigin = new Point(0, 0);

                        t = new System.Windows.Media.TranslateTransform(xOffset, yOffset);
                        child.RenderTransform = t;
                    }
                    else
                    {
                        // FillBehavior.HoldEnd keeps each animation's last value, so the child
                        // stays at its new slot after the animation ends. Starting a new animation
                        // on the same property hands off from the current animated value, so a
                        // child moving mid-flight does not jump.
                        t.BeginAnimation(System.Windows.Media.TranslateTransform.XProperty,
                        new System.Windows.Media.Animation.DoubleAnimation(xOffset, AnimationDuration, FillBehavior.HoldEnd));
                        t.BeginAnimation(System.Windows.Media.TranslateTransform.YProperty,
                        new System.Windows.Media.Animation.DoubleAnimation(yOffset, AnimationDuration, FillBehavior.HoldEnd));
                    }

                    currentAngle += angleIncrement;
                }
            }

            return finalSize;
        }
    }
}
