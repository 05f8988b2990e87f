/*
 * Builds WPF clip geometry for a ring sector centred in a box. A sweep of 360 degrees or more
 * becomes a full ring or disc made from ellipses. Otherwise a closed path runs out along the start
 * ray, clockwise along the outer arc, in along the end ray, then counterclockwise along the inner
 * arc.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace SellaNex.Assets.Collections.CollectionViewControls.Controls
{
    /// <summary>
    /// Builds the ring sector that clips circular containers.
    /// </summary>
    public static class IFWArc
    {
        /// <summary>
        /// Ring sector centred in a width x height box: outer radius is half the smaller side plus
        /// the margin, the angles are in degrees, clockwise from the x axis.
        /// </summary>
        public static Geometry BuildGeometry(double width, double height, double innerRadius, double startAngle, double angularSize, double margin)
        {
            Point center = new Point(width / 2.0, height / 2.0);
            // Both radii are clamped into the range from zero to the outer radius. Example: a
            // 200x100 box with margin 5 gives an outer radius of 55, and a requested inner radius
            // of 80 drops to 55.
            double outerRadius = Math.Max(0, Math.Min(width, height) / 2.0 + margin);
            innerRadius = Math.Max(0, Math.Min(innerRadius, outerRadius));

            // An arc cannot draw a whole circle because its start and end points coincide, so full
            // sweeps use ellipses. A zero inner radius gives a plain disc; otherwise the inner
            // disc is cut out.
            if (angularSize >= 360.0)
            {
                Geometry outer = new EllipseGeometry(center, outerRadius, outerRadius);
                if (innerRadius <= 0)
                    return outer;
                return new CombinedGeometry(GeometryCombineMode.Exclude, outer, new EllipseGeometry(center, innerRadius, innerRadius));
            }

            double endAngle = startAngle + Math.Max(0, angularSize);
            // Selects the longer arc between the two endpoints. Example: start 0 and size 270 end
            // at 270 with the large-arc flag set.
            bool bLargeArc = angularSize > 180.0;

            PathFigure figure = new PathFigure { StartPoint = PointOn(center, innerRadius, startAngle), IsClosed = true };
            figure.Segments.Add(new LineSegment(PointOn(center, outerRadius, startAngle), true));
            figure.Segments.Add(new ArcSegment(PointOn(center, outerRadius, endAngle), new Size(outerRadius, outerRadius), 0, bLargeArc, SweepDirection.Clockwise, true));
            figure.Segments.Add(new LineSegment(PointOn(center, innerRadius, endAngle), true));
            // With a zero inner radius both inner points are the centre, so the closing line is
            // enough and the shape becomes a pie slice.
            if (innerRadius > 0)
                figure.Segments.Add(new ArcSegment(PointOn(center, innerRadius, startAngle), new Size(innerRadius, innerRadius), 0, bLargeArc, SweepDirection.Counterclockwise, true));

            PathGeometry geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            return geometry;
        }

        private static Point PointOn(Point center, double radius, double angle)
        {
            // WPF's y axis grows downward, so growing angles turn clockwise on screen. Example:
            // centre (50,50), radius 10 and angle 90 give the point (50,60).
            double rad = angle * Math.PI / 180.0;
            return new Point(center.X + radius * Math.Cos(rad), center.Y + radius * Math.Sin(rad));
        }
    }
}
