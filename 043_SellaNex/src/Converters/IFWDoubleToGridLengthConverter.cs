using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace SellaNex.Converters
{
    /// <summary>
    /// Convert a double value to GridLength and vice versa
    /// </summary>
    [ValueConversion(typeof(GridLength), typeof(double))]
    public class IFWDoubleToGridLengthConverter : IValueConverter
    {
        /// <summary>
        /// Convert to double or GridLength
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both directions share this body, and the result depends only on targetType, never on
            // which direction was called.
            if (targetType == typeof(GridLength))
            {
                if (value == null)
                    return GridLength.Auto;
                else if (value is double && !double.IsNaN((double)value))
                    return new GridLength((double)value);
                // Any non-double value, an int for instance, falls back to Auto rather than being
                // converted.
                return GridLength.Auto;
            }
            else if (targetType == typeof(double))
            {
                if (value is GridLength)
                    return ((GridLength)value).Value;
                // NaN stands for "no value" when the input is not a GridLength.
                return double.NaN;
            }
            // Any other target type yields null.
            return null;
        }

        /// <summary>
        /// Convert to double or GridLength
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return this.ConvertBack(value, targetType, parameter, culture);
        }
    }
}
