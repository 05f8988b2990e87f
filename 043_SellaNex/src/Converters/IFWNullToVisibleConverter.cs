/*
 * Maps a value to a Visibility by whether it is null or an empty string, and NullMeansVisible
 * chooses which of the two cases is shown. Hidden elements are Collapsed, so they take no layout
 * space. Only Convert is supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace SellaNex.Converters
{
    public class IFWNullToVisibleConverter : IValueConverter
    {
        /// <summary>
        /// True by default, so null shows the element and anything else collapses it.
        /// </summary>
        private bool m_bNullMeansVisible = true;
        public bool NullMeansVisible
        {
            get
            {
                return m_bNullMeansVisible;
            }
            set
            {
                m_bNullMeansVisible = value;
            }
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // An empty string counts as null here, but whitespace such as " " does not and is
            // treated as a value.
            bool bIsNull = value is string ? string.IsNullOrEmpty(value as string) : (value == null);

            if (bIsNull)
            {
                if (NullMeansVisible)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            else
            {
                if (NullMeansVisible)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
