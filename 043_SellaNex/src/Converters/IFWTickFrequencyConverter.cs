/*
 * Multi-binding converter that works out tick spacing from an element count, a minimum and a
 * maximum, splitting the range into count minus one equal gaps.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using SellaNex.Maths;

namespace SellaNex.Converters
{
    public class IFWTickFrequencyConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        /// <summary>
        /// Convert value -> @frequency=(@max-@min)/@elem-1
        /// </summary>
        /// <param name="values"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter">Not use</param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Count() == 3)
            {
                // Values must be boxed doubles in this order. A boxed int or a string becomes
                // null, and the method falls through to the log message and a null return.
                double? dNumElem = values[0] as double?;
                double? dMin = values[1] as double?;
                double? dMax = values[2] as double?;

                if (dNumElem.HasValue && dMin.HasValue && dMax.HasValue)
                {
                    double dVal = Math.Abs(dMax.Value - dMin.Value);
                    // For example, count 5 over 0 to 100 gives 100 / 4 = 25. The Abs lets the
                    // minimum and maximum arrive in either order.
                    double dFreq = dVal / (dNumElem.Value - 1);
                    // When IFWMathHelper.Equal finds the spacing equal to zero, a hundredth of the
                    // range is used instead.
                    if (IFWMathHelper.Equal(dFreq, 0.0))
                        dFreq = dVal / 100.0;
                    return dFreq;
                }
            }

            Console.WriteLine("IFWTickFrequencyConverter::Convert: wrong parameter number");
            return null;
        }

        /// <summary>
        /// Oneway convert not implemented.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetTypes"></param>
        /// <param name="parameter"></param> 
        /// <param name="culture"></param> 
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
