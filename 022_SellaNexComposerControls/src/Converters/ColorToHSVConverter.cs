/*
 * Converts a Color to the single HSV component named by the parameter "H", "S" or "V". Hue is in
 * truncated degrees, and saturation and value are truncated percents, so S 0.456 gives 45. Any
 * other parameter gives 0. ConvertBack rebuilds a colour by changing only that component.
 */
using System;
using System.Windows.Media;
using System.Windows.Data;
using SellaNex.Composer.Controls.Utilities;

namespace SellaNex.Composer.Controls.Converters
{
    public class ColorToHSVConverter : IValueConverter
    {
        /// <summary>
        /// ConvertBack works from this field, so it uses the colour most recently passed to Convert
        /// on this converter instance, or opaque white if Convert has not run yet.
        /// </summary>
        private Color m_refCurrentColor = Color.FromArgb(255, 255, 255, 255);

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            m_refCurrentColor = (Color)value;
            HSV hsv = RgbToHsvConvertHelper.Rgb2Hsv(m_refCurrentColor);
            switch ((string)parameter)
            {
                case "H":
                    return (int)hsv.H;
                case "S":
                    return (int)(hsv.S * 100);
                case "V":
                    return (int)(hsv.V * 100);
                default:
                    return 0;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            HSV hsv = RgbToHsvConvertHelper.Rgb2Hsv(m_refCurrentColor);
            switch ((string)parameter)
            {
                case "H":
                    // HSV setters ignore out-of-range input, so an S of 150 becomes 1.5 and leaves
                    // the saturation unchanged.
                    hsv.H = (double)value;
                    break;
                case "S":
                    hsv.S = (double)value / 100;
                    break;
                case "V":
                    hsv.V = (double)value / 100;
                    break;
            }

            RGB rgb = RgbToHsvConvertHelper.Hsv2Rgb(hsv);

            // Keeps the alpha of the remembered colour and truncates scaled channels, so 0.5
            // becomes 127.
            return Color.FromArgb(m_refCurrentColor.A, (byte)(rgb.R * 255), (byte)(rgb.G * 255), (byte)(rgb.B * 255));
        }
    }
}
