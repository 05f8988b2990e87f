/*
 * Binding converter that reports as a bool whether a value is null or an empty string.
 * TrueMeansNull chooses whether true marks the empty case or the filled case. It works one way
 * only, because ConvertBack throws.
 */
using System;
using System.Windows.Data;

namespace SellaNex.Converters
{
    public class IFWIsNullOrEmptyConverter : IValueConverter
    {
        /// <summary>
        /// Defaults to true, so an unconfigured instance returns true for null or empty input.
        /// </summary>
        private bool m_bTrueMeansNull = true;
        public bool TrueMeansNull
        {
            get
            {
                return m_bTrueMeansNull;
            }
            set
            {
                m_bTrueMeansNull = value;
            }
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (TrueMeansNull)
            {
                // Strings count as empty when null or of length zero; other values count as empty
                // only when null, so 0 or false still count as present.
                if (value is string)
                    return string.IsNullOrEmpty(value as string);
                else
                    return value == null;
            }
            else
            {
                if (value is string)
                    return !string.IsNullOrEmpty(value as string);
                else
                    return value != null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
