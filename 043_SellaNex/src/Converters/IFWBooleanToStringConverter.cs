using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace SellaNex.Converters
{
    /// <summary>
    /// Convert a boolean to a similar string value
    /// </summary>
    public class IFWBooleanToStringConverter : IValueConverter
    {
        /// <summary>
        /// If true, this value is converted to this instance's true value
        /// </summary>
        public string TrueValue { get; set; }

        /// <summary>
        /// If false, this value is converted to this instance's false value
        /// </summary>
        public string FalseValue { get; set; }

        /// <summary>
        /// Convert to string
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The direct cast throws on a null or non-boolean value. There is no fallback.
            bool b = (bool)value;

            if (!b)
                return this.FalseValue;
            // A null TrueValue or FalseValue is returned as it stands.
            return this.TrueValue;
        }

        /// <summary>
        /// Convert to boolean
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only an exact, case-sensitive match with TrueValue maps back to true. Any other
            // string, null or a non-string value gives false.
            string strAlign = value as string;
            if (strAlign == this.TrueValue)
                return true;
            return false;
        }
    }
}
