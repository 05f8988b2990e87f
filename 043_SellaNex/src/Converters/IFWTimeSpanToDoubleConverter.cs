/*
 * Converts a TimeSpan to its total milliseconds as a double, and back again.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SellaNex.Converters
{
    [ValueConversion(typeof(TimeSpan), typeof(double))]
    public class IFWTimeSpanToDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //-> graduation en milleseconde
            TimeSpan time = (TimeSpan)value;
            return time.TotalMilliseconds;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //-> milliseconde
            double val = (double)value;
            // Going back, the milliseconds are truncated to a whole int, so 1500.9 gives 1500 ms.
            return new TimeSpan(0, 0, 0, 0, (int)val);
        }
    }
}
