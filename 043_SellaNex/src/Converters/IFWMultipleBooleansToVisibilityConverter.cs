using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SellaNex.Converters
{
    /// <summary>
    /// Combines bool inputs into a Visibility. Operator defaults to Or, the enum's first value.
    /// </summary>
    public class IFWMultipleBooleansToVisibilityConverter : IMultiValueConverter
    {
        public enum LogicOperator
        {
            Or,
            And
        }

        protected bool m_bTrueMeansVisible = true;
        protected LogicOperator m_refOperator;

        public bool TrueMeansVisible
        {
            get { return m_bTrueMeansVisible; }
            set { m_bTrueMeansVisible = value; }
        }

        public LogicOperator Operator
        {
            get { return m_refOperator; }
            set { m_refOperator = value; }
        }
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // With TrueMeansVisible, Or gives Visible if any bool input is true, otherwise
            // Collapsed. And gives Collapsed if any is false, otherwise Visible, including when no
            // input is a bool.
            for (int i = 0; i < values.Length; i++)
            {
                // Non-bool inputs, such as an unset binding value, never decide the result.
                if (values[i] is bool)
                {
                    // For example, TrueMeansVisible with And and {true, false} stops at the false
                    // and gives Collapsed.
                    bool bVal = (bool)values[i];

                    // If TRUE means visible
                    if (m_bTrueMeansVisible)
                    {
                        // For OR logic operator, return Visible if any input value is True
                        if (m_refOperator == LogicOperator.Or)
                        {
                            if (bVal)
                            {
                                return Visibility.Visible;
                            }
                        }
                        // For AND logic operator, return Collapsed if any input value is False
                        else if (m_refOperator == LogicOperator.And)
                        {
                            if (!bVal)
                            {
                                return Visibility.Collapsed;
                            }
                        }
                    }
                    // else false means visible
                    else
                    {
                        // For OR logic operator, return Visible if any input value is False
                        if (m_refOperator == LogicOperator.Or)
                        {
                            if (!bVal)
                            {
                                return Visibility.Visible;
                            }
                        }
                        // For AND logic operator, return Collapsed if any input value is True
                        else if (m_refOperator == LogicOperator.And)
                        {
                            if (bVal)
                            {
                                return Visibility.Collapsed;
                            }
                        }
                    }
                }
            }

            // Passed all inputs without returning
            if (m_refOperator == LogicOperator.And)
            {
                // Done with no breakings => every input satisfied the AND condition
                return Visibility.Visible;
            }
            else
            {
                // Done with no breakings => no input satisfied the OR condition
                return Visibility.Collapsed;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only, since ConvertBack throws.
            throw new NotImplementedException();
        }

        #endregion
    }
}
