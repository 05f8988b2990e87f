/*
 * Turns a Point array into a PathGeometry holding one open polyline that starts at the first point
 * and runs through each later point in order. An empty array yields null, and ConvertBack always
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace PropertyInspector.Plugin.Composer.Converters
{
    /// <summary>
    /// Represents a converter which converts point arrays to a path geometry
    /// </summary>
    [ValueConversion(typeof(Point[]), typeof(Geometry))]
    public class PointsToPathConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts point arrays to a path geometry
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value passes the cast and then fails at the Length check.
            Point[] points = (Point[])value;
            if (points.Length > 0)
            {
                Point startPoint = points[0];
                List<LineSegment> segments = new List<LineSegment>();
                // Example: points A, B, C give a start at A with stroked segments to B and then C;
                // one point gives a figure with no segments.
                for (int i = 1; i < points.Length; i++)
                {
                    segments.Add(new LineSegment(points[i], true));
                }

                // The false argument leaves the figure open, so no line is drawn back to the start
                // point.
                PathFigure geometry = new PathFigure(startPoint, segments, false);
                return new PathGeometry
                {
                    Figures =
                    {
                        geometry
                    }
                };
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
