/*
 * WPF binding converter that shows a double as a whole-number string and parses the edited text
 * back into a double.
 */
using System;
using System.Windows.Data;

namespace SellaNex.Composer.Utilities.Converters
{
    public class DoubleToIntStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo cultureInfo)
        {
            // The unboxing cast needs a boxed double; null or any other type throws.
            double dbvalue = (double)value;

            if (Double.IsNaN(dbvalue))
                return string.Empty;

            // The {0:0} format uses the current culture, not cultureInfo, and drops all decimals,
            // e.g. 7.6 becomes "8".
            return String.Format("{0:0}", dbvalue);
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string stringvalue = value as string;

            // Null, non-string, empty or unparsable input all map to 0.0.
            if (String.IsNullOrEmpty(stringvalue))
                return 0.0;

            try
            {
                return Double.Parse(stringvalue);
            }
            catch
            {
                return 0.0;
            }
        }
    }
}
