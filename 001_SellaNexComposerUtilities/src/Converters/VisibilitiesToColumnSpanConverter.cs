namespace SellaNex.Composer.Utilities.Converters
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    /// <summary>
    /// Convert a list of visibilities to a column span value
    /// </summary>
    public class VisibilitiesToColumnSpanConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts values
        /// </summary>
        /// <param name="values">The values</param>
        /// <param name="targetType">The target typ</param>
        /// <param name="parameter">The converter parameter</param>
        /// <param name="culture">The culture</param>
        /// <returns>Returns the column span according to the visibilities</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than exactly two values spans one column. On an array, Count()
            // returns its Length.
            if (values == null || values.Count() != 2)
            {
                return 1;
            }

            var firstValue = values[0];
            var secondValue = values[1];

            // Process first and second values
            if (firstValue is Visibility && secondValue is Visibility)
            {
                // Hidden and Collapsed count alike; only Visible differs. Each non-visible element
                // frees one column, starting from a span of 1. Two non-visible values give 3,
                // exactly one gives 2. For example, Visible and Collapsed give 2.
                if ((Visibility)firstValue != Visibility.Visible && (Visibility)secondValue != Visibility.Visible)
                {
                    return 3;
                }
                else if ((Visibility)firstValue == Visibility.Visible && (Visibility)secondValue != Visibility.Visible ||
                    (Visibility)firstValue != Visibility.Visible && (Visibility)secondValue == Visibility.Visible)
                {
                    return 2;
                }
            }

            // This is also reached when either value is not a Visibility, such as
            // DependencyProperty.UnsetValue while a binding is unresolved.
            return 1;
        }

        /// <summary>
        /// The backward converter
        /// </summary>
        /// <param name="value">The value</param>
        /// <param name="targetTypes">The target type</param>
        /// <param name="parameter">The converter parameter</param>
        /// <param name="culture">The culture</param>
        /// <returns>Throws a NotImplementedException</returns>
        /// <exception cref="NotImplementedException">This feature has not been implemented yet</exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only one-way bindings can use this converter; writing back through it throws.
            throw new NotImplementedException();
        }
    }
}
