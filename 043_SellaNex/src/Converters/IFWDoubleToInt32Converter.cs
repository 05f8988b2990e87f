/*
 * Binding converter between doubles and ints. Forward, it converts the value to a double through
 * IFWMathHelper and truncates it; backward, it widens the int.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using SellaNex.Maths;

namespace SellaNex.Converters
{
    [ValueConversion(typeof(double), typeof(int))]
    public class IFWDoubleToInt32Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double d;
            bool bRes = IFWMathHelper.TryConvertToDouble(value, out d, null, System.Globalization.NumberStyles.Any);
            // The cast truncates toward zero, so 2.9 becomes 2 and -2.9 becomes -2. When
            // conversion fails, the binding gets null.
            if (bRes)
                return (int)d;

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int integer = (int)value;
            return (double)integer;
        }
    }
}
