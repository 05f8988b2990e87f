/*
 * One-way converter that returns the incoming colour with alpha forced to 255, so #80FF0000
 * becomes #FFFF0000. Color is a struct, so only the unboxed local copy changes. ConvertBack always
 * throws.
 */
using System;
using System.Windows.Data;

namespace SellaNex.Composer.Controls.Converters
{
    [ValueConversion(typeof(System.Windows.Media.Color), typeof(System.Windows.Media.Color))]
    public class ColorWithoutAlphaConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            System.Windows.Media.Color color = (System.Windows.Media.Color)value;
            color.A = 255;

            return color;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
