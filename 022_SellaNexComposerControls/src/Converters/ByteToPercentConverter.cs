/*
 * Converts a byte channel to a rounded whole percent and back. For example, 128 gives 50.2, which
 * rounds to 50. ConvertBack needs a boxed double: 50.0 gives 127.5, which rounds to even, 128.
 */
using System;
using System.Windows.Data;

namespace SellaNex.Composer.Controls.Converters
{
    public class ByteToPercentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (int)Math.Round(((byte)value) * 100.0 / 255.0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (byte)Math.Round(((double)value) * 255.0 / 100.0, 0);
        }
    }
}
