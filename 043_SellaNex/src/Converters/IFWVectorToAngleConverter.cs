/*
 * Turns a Vector into an angle in degrees for binding; ConvertBack always returns null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SellaNex.Converters
{
    [ValueConversion(typeof(Vector), typeof(double))]
    public class IFWVectorToAngleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Vector vValue = (Vector)value;
            Vector vDefaultValue = new Vector(0.0, -1.0);
            // Measures from (0, -1), which points up in WPF screen coordinates, and adds 90, so
            // (0, -1) gives 90 and (1, 0) gives 180.
            return Vector.AngleBetween(vDefaultValue, vValue) + 90;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
