using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using SellaNex.Maths;

namespace SellaNex.Converters
{
    /// <summary>
    /// Converts one, two or four double or int to Thickness
    /// </summary>
    public class IFWNumericsToThicknessConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts one, two or four double or int to Thickness
        /// </summary>
        /// <param name="values"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Missing trailing values stay 0. For example, {5, 10} gives Thickness(5, 10, 0, 0),
            // not the XAML-style shorthand that would give (5, 10, 5, 10).
            if (values.Count() > 0)
            {
                double left = 0;
                double top = 0;
                double right = 0;
                double bottom = 0;

                // The return value is ignored, and the checks below zero any value that fails to
                // convert or is not a valid number.
                IFWMathHelper.TryConvertToDouble(values[0], out left);
                if (values.Count() > 1)
                    IFWMathHelper.TryConvertToDouble(values[1], out top);
                if (values.Count() > 2)
                    IFWMathHelper.TryConvertToDouble(values[2], out right);
                if (values.Count() > 3)
                    IFWMathHelper.TryConvertToDouble(values[3], out bottom);

                if (!IFWMathHelper.IsValidNumeric(left))
                    left = 0;
                if (!IFWMathHelper.IsValidNumeric(top))
                    top = 0;
                if (!IFWMathHelper.IsValidNumeric(right))
                    right = 0;
                if (!IFWMathHelper.IsValidNumeric(bottom))
                    bottom = 0;

                // A null values array throws at Count(). An empty array gives a zero Thickness.
                return new Thickness(left, top, right, bottom);
            }
            return new Thickness();
        }

        /// <summary>
        /// Converts a Thickness to multiple values
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetTypes"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            Thickness? thickness = value as Thickness?;
            if (thickness != null)
            {
                // Four doubles are always returned, whatever the number of targetTypes.
                return new object[] { thickness.Value.Left, thickness.Value.Top, thickness.Value.Right, thickness.Value.Bottom };
            }
            return null;
        }
    }
}
