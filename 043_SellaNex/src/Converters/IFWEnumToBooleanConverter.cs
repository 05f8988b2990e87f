using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace SellaNex.Converters
{
    /// <summary>
    /// Convert an enumeration to a boolean.
    /// Compares the value of the enumeration to determine if it the same as the parameter
    /// </summary>
    [ValueConversion(typeof(Enum), typeof(bool))]
    public class IFWEnumToBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Test if the value corresponds to the parameter
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string bindingString = parameter as string;
            // The parameter must be the name of an enum member as a string. Anything else leaves
            // the target unset.
            if (bindingString == null)
                return DependencyProperty.UnsetValue;

            // Ensure the given value is defined in its enum type
            if (!Enum.IsDefined(value.GetType(), value))
                return DependencyProperty.UnsetValue;

            // Enum.Parse throws if the parameter does not name a member of the value's enum type.
            Object enumValue = Enum.Parse(value.GetType(), bindingString);

            return enumValue.Equals(value);
        }

        /// <summary>
        /// Converts the boolean to the corresponding enumerate value
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string bindingString = parameter as string;
            if (bindingString == null)
                return DependencyProperty.UnsetValue;

            // Only true selects the parameter's member; false (a radio button being unchecked
            // because another one was selected) leaves the source unchanged.
            return true.Equals(value) ? Enum.Parse(targetType, bindingString) : Binding.DoNothing;
        }
    }
}
