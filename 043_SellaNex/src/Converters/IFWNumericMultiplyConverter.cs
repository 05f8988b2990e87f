/*
 * Multiplies a bound numeric value by the converter parameter; both are converted to doubles
 * through IFWMathHelper with the invariant culture.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using SellaNex.Maths;

namespace SellaNex.Converters
{
    public class IFWNumericMultiplyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                double val;
                if (!IFWMathHelper.TryConvertToDouble(value, out val, CultureInfo.InvariantCulture, NumberStyles.Any))
                    val = double.NaN;

                double param;
                if (!IFWMathHelper.TryConvertToDouble(parameter, out param, CultureInfo.InvariantCulture, NumberStyles.Any))
                    param = double.NaN;

                // The product is returned only when both numbers pass IsValidNumeric; for example,
                // 2.5 with parameter 4 returns 10.
                if (IFWMathHelper.IsValidNumeric(param) && IFWMathHelper.IsValidNumeric(val))
                    return val * param;

                // Otherwise the value is passed on unscaled, and a value that could not be
                // converted comes back as NaN rather than as the original object.
                return val;

            }
            catch (Exception exc)
            {
                Console.WriteLine("IFWNumericMultiplyConverter : "+exc.Message);

                // Any exception is logged to the console and the raw input is returned.
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
