/*
 * A user control that holds the two endpoints of a line as four doubles, X1, Y1, X2 and Y2, and
 * can also take each endpoint as a point in screen coordinates. Setting Point1 or Point2 converts
 * the point into the coordinate space of a Canvas found above this control, then writes the result
 * into X1/Y1 or X2/Y2. Each dependency property sends its change through a static callback to a
 * protected virtual hook. The hooks for the four doubles are empty, while the two point hooks do
 * the conversion. WPF calls these callbacks only when a value actually changes, so setting an
 * equal value does nothing.
 */
using System.Windows;
using System.Windows.Controls;

using SellaNex.Helpers;

namespace PropertyInspector.Plugin.Composer.Controls
{
    /// <summary>
    /// Interaction logic for BindingLine.xaml
    /// </summary>
    public partial class BindingLine : UserControl
    {
        #region X1 property
        /// <summary>
        /// All four coordinates default to 0.0, and no callback runs for the default value, so a
        /// line whose endpoints are never set stays at (0,0) to (0,0).
        /// </summary>
        public static readonly DependencyProperty X1Property =
            DependencyProperty.Register("X1", typeof(double), typeof(BindingLine),
                new FrameworkPropertyMetadata(0.0, OnX1Changed));

        public double X1
        {
            get { return (double)GetValue(X1Property); }
            set { SetValue(X1Property, value); }
        }

        private static void OnX1Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BindingLine line = (BindingLine)d;
            double oldX1 = (double)e.OldValue;
            double newX1 = line.X1;
            line.OnX1Changed(oldX1, newX1);
        }

        /// <summary>
        /// This is an empty hook that a derived class can override to react to a new X1. Y1, X2 and
        /// Y2 follow the same pattern.
        /// </summary>
        protected virtual void OnX1Changed(double oldX1, double newX1)
        {
        }
        #endregion

        #region Y1 Property
        public static readonly DependencyProperty Y1Property =
            DependencyProperty.Register("Y1", typeof(double), typeof(BindingLine),
                new FrameworkPropertyMetadata(0.0, OnY1Changed));

        public double Y1
        {
            get { return (double)GetValue(Y1Property); }
            set { SetValue(Y1Property, value); }
        }

        private static void OnY1Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BindingLine line = (BindingLine)d;
            double oldY1 = (double)e.OldValue;
            double newY1 = line.Y1;
            line.OnY1Changed(oldY1, newY1);
        }

        protected virtual void OnY1Changed(double oldY1, double newY1)
        {
        }

        #endregion

        #region X2 property
        public static readonly DependencyProperty X2Property =
           DependencyProperty.Register("X2", typeof(double), typeof(BindingLine),
               new FrameworkPropertyMetadata(0.0, OnX2Changed));

        public double X2
        {
            get { return (double)GetValue(X2Property); }
            set { SetValue(X2Property, value); }
        }

        private static void OnX2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BindingLine line = (BindingLine)d;
            double oldX2 = (double)e.OldValue;
            double newX2 = line.X2;
            line.OnX2Changed(oldX2, newX2);
        }

        protected virtual void OnX2Changed(double oldX2, double newX2)
        {
        }

        #endregion

        #region Y2 Property
        public static readonly DependencyProperty Y2Property =
           DependencyProperty.Register("Y2", typeof(double), typeof(BindingLine),
               new FrameworkPropertyMetadata(0.0, OnY2Changed));

        public double Y2
        {
            get { return (double)GetValue(Y2Property); }
            set { SetValue(Y2Property, value); }
        }

        private static void OnY2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BindingLine line = (BindingLine)d;
            double oldY2 = (double)e.OldValue;
            double newY2 = line.Y2;
            line.OnY2Changed(oldY2, newY2);
        }

        protected virtual void OnY2Changed(double oldY2, double newY2)
        {
        }

        #endregion

        #region Point1 Property
        /// <summary>
        /// Point1 is read as a screen position. Its default of (0,0) never reaches the conversion
        /// hook, because WPF raises no change callback for a default value.
        /// </summary>
        public static readonly DependencyProperty Point1Property =
           DependencyProperty.Register("Point1", typeof(Point), typeof(BindingLine),
               new FrameworkPropertyMetadata(new Point(0, 0), OnPoint1Changed));

        public Point Point1
        {
            get { return (Point)GetValue(Point1Property); }
            set { SetValue(Point1Property, value); }
        }

        private static void OnPoint1Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BindingLine line = (BindingLine)d;
            Point oldPoint1 = (Point)e.OldValue;
            Point newPoint1 = line.Point1;
            line.OnPoint1Changed(oldPoint1, newPoint1);
        }

        /// <summary>
        /// Example: if the Canvas's top-left corner sits at screen point (300,200) with no scaling,
        /// a Point1 of (350,260) gives X1 = 50 and Y1 = 60. X1 is set before Y1, so an X1 hook runs
        /// while Y1 still holds its old value.
        /// </summary>
        protected virtual void OnPoint1Changed(Point oldPoint1, Point newPoint1)
        {
            // PointFromScreen needs the Canvas to be connected to a presentation source, so this
            // conversion only works once the control is displayed inside a Canvas.
            Canvas can = this.FindAncestor<Canvas>();
            Point p1 = can.PointFromScreen(newPoint1);
            this.X1 = p1.X;
            this.Y1 = p1.Y;
        }
        #endregion

        #region Point2 Property
        public static readonly DependencyProperty Point2Property =
           DependencyProperty.Register("Point2", typeof(Point), typeof(BindingLine),
               new FrameworkPropertyMetadata(new Point(0, 0), OnPoint2Changed));

        public Point Point2
        {
            get { return (Point)GetValue(Point2Property); }
            set { SetValue(Point2Property, value); }
        }

        private static void OnPoint2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BindingLine line = (BindingLine)d;
            Point oldPoint2 = (Point)e.OldValue;
            Point newPoint2 = line.Point2;
            line.OnPoint2Changed(oldPoint2, newPoint2);
        }

        /// <summary>
        /// This mirrors the Point1 conversion and writes the second endpoint into X2 and Y2.
        /// </summary>
        protected virtual void OnPoint2Changed(Point oldPoint2, Point newPoint2)
        {
            Canvas can = this.FindAncestor<Canvas>();
            Point p2 = can.PointFromScreen(newPoint2);
            this.X2 = p2.X;
            this.Y2 = p2.Y;
        }
        #endregion

        public BindingLine()
        {
            InitializeComponent();
        }
    }
}
