// Stands in for Microsoft.Expression.Shapes.Arc of the Blend SDK (Microsoft.Expression.Drawing.dll):
// a shape drawing the part of the ellipse inscribed in its bounds between StartAngle and EndAngle
// (degrees, clockwise from the top).
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Microsoft.Expression.Shapes
{
    public class Arc : Shape
    {
        public static readonly DependencyProperty StartAngleProperty = DependencyProperty.Register("StartAngle",
            typeof(double), typeof(Arc), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty EndAngleProperty = DependencyProperty.Register("EndAngle",
            typeof(double), typeof(Arc), new FrameworkPropertyMetadata(90.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public double StartAngle
        {
            get { return (double)GetValue(StartAngleProperty); }
            set { SetValue(StartAngleProperty, value); }
        }

        public double EndAngle
        {
            get { return (double)GetValue(EndAngleProperty); }
            set { SetValue(EndAngleProperty, value); }
        }

        /// <summary>
        /// Only a stroked curve is drawn: this stub has no ArcThickness or ArcThicknessUnit, unlike
        /// the Blend SDK Arc, which can draw a filled band of that thickness between the angles.
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get
            {
                double half = StrokeThickness / 2;
                double radiusX = Math.Max(0, RenderSize.Width / 2 - half);
                double radiusY = Math.Max(0, RenderSize.Height / 2 - half);
                Point center = new Point(RenderSize.Width / 2, RenderSize.Height / 2);
                double sweep = EndAngle - StartAngle;
                if (Math.Abs(sweep) >= 360)
                {
                    return new EllipseGeometry(center, radiusX, radiusY);
                }
                Point start = PointAt(center, radiusX, radiusY, StartAngle);
                Point end = PointAt(center, radiusX, radiusY, EndAngle);
                StreamGeometry geometry = new StreamGeometry();
                using (StreamGeometryContext context = geometry.Open())
                {
                    context.BeginFigure(start, false, false);
                    context.ArcTo(end, new Size(radiusX, radiusY), 0, Math.Abs(sweep) > 180,
                        sweep >= 0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise, true, false);
                }
                geometry.Freeze();
                return geometry;
            }
        }

        private static Point PointAt(Point center, double radiusX, double radiusY, double angle)
        {
            double radians = angle * Math.PI / 180;
            return new Point(center.X + radiusX * Math.Sin(radians), center.Y - radiusY * Math.Cos(radians));
        }
    }
}
