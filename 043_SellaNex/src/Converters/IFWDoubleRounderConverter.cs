/*
 * Value converter that rounds a double in both binding directions to the number of decimal places
 * given by the converter parameter, with zero places when no parameter is set.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SellaNex.Converters
{
    [ValueConversion(typeof(double), typeof(double))]
    public class IFWDoubleRounderConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double val = (double)value;
            int digit = 0;

            if (parameter != null)
            {
                // The parameter must be a string holding a whole number; any other parameter type
                // or text throws.
                digit = Int16.Parse((string)parameter);
            }

            // For example, 3.14159 with parameter "2" becomes 3.14. Math.Round rejects digit
            // counts below 0 or above 15.
            val = Math.Round(val, digit);

            return val;
        }

        public object ConvertBack(object value, Type targetType,
          object parameter, CultureInfo culture)
        {
            double val = (double)value;
            int digit = 0;

            if (parameter != null)
            {
                digit = Int16.Parse((string)parameter);
            }

            val = Math.Round(val, digit);

            return val;
        }

        #endregion
    }
}
