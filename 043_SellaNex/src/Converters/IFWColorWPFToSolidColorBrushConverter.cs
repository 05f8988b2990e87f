using SellaNex.Common;
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media;

namespace SellaNex.Converters
{
    /// <summary>
    /// Convert a color to a similar value
    /// </summary>
    [ValueConversion(typeof(Color), typeof(SolidColorBrush))]
    public class IFWColorWPFToSolidColorBrushConverter : IValueConverter
    {
        /// <summary>
        /// Convert to SolidColorBrush
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The null check is redundant with the is test. A non-Color input yields null, meaning
            // no brush.
            if (value != null && value is Color)
                return new SolidColorBrush((Color)value);
            return null;
        }

        /// <summary>
        /// Convert to Color
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value is SolidColorBrush)
            {
                SolidColorBrush scb = value as SolidColorBrush;
                // Only the channels are copied. The brush's opacity is not folded into alpha.
                return new Color() { A = scb.Color.A, R = scb.Color.R, G = scb.Color.G, B = scb.Color.B };
            }
            return null;
        }
    }
}
