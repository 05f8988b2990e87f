/*
 * Multi-binding converter that builds a Rect from four bound numbers in the order X, Y, width and
 * height, and splits a Rect back into those four values.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using SellaNex.Maths;

namespace SellaNex.Converters
{
    public class IFWNumericsToRectConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other count of values yields a default Rect at 0,0 with zero size rather than
            // null.
            if (values.Count() == 4)
            {
                double x = 0;
                double y = 0;
                double width = 0;
                double height = 0;

                IFWMathHelper.TryConvertToDouble(values[0], out x, null, NumberStyles.Any);
                IFWMathHelper.TryConvertToDouble(values[1], out y, null, NumberStyles.Any);
                IFWMathHelper.TryConvertToDouble(values[2], out width, null, NumberStyles.Any);
                IFWMathHelper.TryConvertToDouble(values[3], out height, null, NumberStyles.Any);

                // Any value that IsValidNumeric rejects becomes 0. The Rect constructor still
                // throws on a negative width or height.
                if (!IFWMathHelper.IsValidNumeric(x)) x = 0;
                if (!IFWMathHelper.IsValidNumeric(y)) y = 0;
                if (!IFWMathHelper.IsValidNumeric(width)) width = 0;
                if (!IFWMathHelper.IsValidNumeric(height)) height = 0;

                return new Rect(x, y, width, height);
            }

            return new Rect();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Back conversion returns null for any input that is not a Rect.
            Rect? r = value as Rect?;
            if( r!=null && r.HasValue)
               return new Object[]{r.Value.X, r.Value.Y, r.Value.Width, r.Value.Height};

            return null;
        }
    }
}
