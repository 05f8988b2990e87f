/*
 * Converts a WPF Duration to its length in milliseconds as a double, and back again.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SellaNex.Converters
{
    [ValueConversion(typeof(Duration), typeof(double))]
    public class IFWDurationToDoubleConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType,
          object parameter, CultureInfo culture)
        {
            Duration val = (Duration)value;
            // Duration.TimeSpan throws for Automatic and Forever, so only concrete durations
            // convert. For example, 1.5 seconds gives 1500.
            return val.TimeSpan.TotalMilliseconds;
        }

        public object ConvertBack(object value, Type targetType,
          object parameter, CultureInfo culture)
        {
            double val = (double)value;
            return new Duration(TimeSpan.FromMilliseconds(val));
        }

        #endregion
    }
}
