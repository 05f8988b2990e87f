/*
 * Multi-binding converter that builds a Rect from a TransformGroup, a width and a height: the
 * position comes from the group's combined translation and the size from the two doubles. Any
 * other input yields an empty Rect at the origin, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace SellaNex.Assets.Medias.Converters
{
    /// <summary>
    /// Convert a transform group and a size into a rectangle
    /// </summary>
    public class IFWGaugeRectConvertor : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length == 3)
            {
                var trnsf = values[0] as TransformGroup;
                if (trnsf != null)
                {
                    var matrix = trnsf.Value;
                    double? x = values[1] as double?;
                    double? y = values[2] as double?;
                    if (!x.HasValue || !y.HasValue)
                        return new Rect(0, 0, 0, 0);
                    // OffsetX and OffsetY are the translation of the combined matrix, so a lone
                    // TranslateTransform(10, 20) with sizes 100 and 50 gives Rect(10, 20, 100,
                    // 50); a negative size makes the Rect constructor throw ArgumentException.
                    return new Rect(matrix.OffsetX, matrix.OffsetY, x.Value, y.Value);
                }
                else
                    return new Rect(0, 0, 0, 0);
            }
            else return new Rect(0, 0, 0, 0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
