/*
 * Multi-value converter that turns a set of bound booleans into a scroll bar visibility: Visible
 * as soon as any input matches the TrueMeansVisible setting, otherwise Hidden.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SellaNex.Converters
{
    public class IFWBooleansToScrollBarVisibilityConverter : IMultiValueConverter
    {
        protected bool m_bTrueMeansVisible = true;
        public bool TrueMeansVisible
        {
            get { return m_bTrueMeansVisible; }
            set { m_bTrueMeansVisible = value; }
        }

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Non-bool inputs, such as unset bindings, are skipped. Example with TrueMeansVisible
            // false: inputs true, false give Visible at the second value; inputs true, true fall
            // through to Hidden, as does an empty array.
            foreach (object val in values)
            {
                if (val is bool)
                {
                    bool bVal = (bool)val;

                    if (m_bTrueMeansVisible && bVal)
                    {
                        return ScrollBarVisibility.Visible;
                    }
                    else if (!m_bTrueMeansVisible && !bVal)
                    {
                        return ScrollBarVisibility.Visible;
                    }
                }
            }

            return ScrollBarVisibility.Hidden;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
