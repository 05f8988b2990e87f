using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SellaNex.Converters
{
    /// <summary>
    /// This converter returns Boolean TRUE if any
    /// of the input boolean values is TRUE.
    /// </summary>
    public class IFWMultipleBooleansToBooleanConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        /// <summary>
        /// Non-bool inputs are skipped. An empty array, or one without a true bool, gives false.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] is bool)
                {
                    bool bVal = (bool)values[i];
                    // Return TRUE if any bool input is TRUE
                    if (bVal)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only, since ConvertBack throws.
            throw new NotImplementedException();
        }

        #endregion
    }
}
