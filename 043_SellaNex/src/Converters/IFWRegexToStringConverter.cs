using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SellaNex.Converters
{
    /// <summary>
    /// Convert a Regex to its string representation and vice versa
    /// </summary>
    [ValueConversion(typeof(Regex), typeof(string))]
    public class IFWRegexToStringConverter : IValueConverter
    {
        /// <summary>
        /// Convert the Regex object to string
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a Regex makes the cast throw. Only null maps to an empty string.
            Regex regex = (Regex)value;
            if (regex == null)
                return string.Empty;
            return regex.ToString();
        }

        /// <summary>
        /// Convert the string to a Regex
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string strValue = (string)value;
            try
            {
                // A null string makes the constructor throw, and the catch hands back the null.
                return new Regex(strValue);
            }
            catch (Exception)
            {
                // An invalid pattern is returned as the raw string instead of a Regex, so the
                // binding does not throw.
                return strValue;
            }
        }
    }
}
