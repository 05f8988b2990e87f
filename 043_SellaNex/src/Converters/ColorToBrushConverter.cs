/*
 * Turns a WPF Color into a new SolidColorBrush for bindings and, going back, reads the brush's
 * Color, using black when the value is not a SolidColorBrush.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace SellaNex.Converters
{
    [ValueConversion(typeof(Color), typeof(Brush))]
    public class ColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is unboxed directly, so a null or non-Color input throws here instead of
            // being passed through.
            var color = (Color)value;
            return new SolidColorBrush(color);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var brush = value as SolidColorBrush;
            
            return (brush != null) ? brush.Color : Colors.Black;
        }
    }
}
