/*
 * A binding converter that adds a numeric converter parameter to the bound value and subtracts it
 * again on the way back, so the two directions undo each other. Both the value and the parameter
 * are parsed with IFWMathHelper under the invariant culture. The arithmetic happens only when both
 * sides pass IsValidNumeric. For example, a value of 10 with parameter "5" shows as 15, and 15
 * converts back to 10. Any exception is written to the console, and the original value is returned
 * unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SellaNex.Maths;

namespace SellaNex.Converters
{
    public class IFWNumericAddConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                double convertedValue;
                if (!IFWMathHelper.TryConvertToDouble(value, out convertedValue, CultureInfo.InvariantCulture, NumberStyles.Any))
                {
                    // A value that cannot be parsed becomes NaN, which then fails the
                    // IsValidNumeric check below instead of throwing.
                    convertedValue = double.NaN;
                }

                double valueToAdd;
                if (!IFWMathHelper.TryConvertToDouble(parameter, out valueToAdd, CultureInfo.InvariantCulture, NumberStyles.Any))
                {
                    valueToAdd = double.NaN;
                }

                if (IFWMathHelper.IsValidNumeric(valueToAdd) && 
                    IFWMathHelper.IsValidNumeric(convertedValue))
                {
                    return (convertedValue + valueToAdd);
                }
                
                // Without a usable parameter, the parsed value is returned unshifted, and it is
                // NaN when the value itself could not be parsed.
                return convertedValue;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("IFWNumericAddConverter::Convert : " + ex.Message);
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                double convertedValue;
                if (!IFWMathHelper.TryConvertToDouble(value, out convertedValue, CultureInfo.InvariantCulture, NumberStyles.Any))
                {
                    convertedValue = double.NaN;
                }

                double valueToAdd;
                if (!IFWMathHelper.TryConvertToDouble(parameter, out valueToAdd, CultureInfo.InvariantCulture, NumberStyles.Any))
                {
                    valueToAdd = double.NaN;
                }

                if (IFWMathHelper.IsValidNumeric(valueToAdd) && 
                    IFWMathHelper.IsValidNumeric(convertedValue))
                {
                    // Subtracting mirrors the addition in Convert, so an edited target value is
                    // shifted back by the same offset.
                    return (convertedValue - valueToAdd);
                }

                return convertedValue;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("IFWNumericAddConverter::ConvertBack : " + ex.Message);
                return value;
            }
        }
    }
}
