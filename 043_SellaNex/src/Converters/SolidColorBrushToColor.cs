/*
 * Reads the Color out of a SolidColorBrush for bindings and builds a brush from a Color on the way
 * back. Any other input yields opaque black or a default brush instead of throwing.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace SellaNex.Converters
{
    [ValueConversion(typeof(SolidColorBrush), typeof(Color))]
    public class SolidColorBrushToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value is SolidColorBrush)
            {
                return (value as SolidColorBrush).Color;
            }
            // Fallback for null or non-solid brushes is opaque black: alpha 255 and all channels
            // 0.
            return new Color() { A = 255, B = 0, G = 0, R = 0 };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value is Color)
            {
                return new SolidColorBrush() { Color = (Color)value };
            }
            // A non-Color value gives a brush built by the parameterless constructor, not null.
            return new SolidColorBrush();
        }
    }
}
