/*
 * Converts an int to a double for binding, and back again.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SellaNex.Converters
{
    [ValueConversion(typeof(int), typeof(double))]
    public class IFWInt32ToDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int integer = (int)value;

            return (double)integer;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double val = (double)value;
            // The cast back truncates toward zero, so 4.7 returns 4 and -4.7 returns -4.
            return (int)val;
        }
    }
}
