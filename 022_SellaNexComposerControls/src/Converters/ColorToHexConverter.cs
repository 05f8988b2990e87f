/*
 * Converts between a Color and hex text. Convert relies on Color.ToString(), which gives
 * "#AARRGGBB", such as "#FFFF0000". ConvertBack strips every character that is not a digit or the
 * letters a–f, then reads the rest as RRGGBB with opaque alpha or as AARRGGBB. Any other digit
 * count gives opaque black.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Data;
using System.Windows.Media;
using System.Text.RegularExpressions;

namespace SellaNex.Composer.Controls.Converters
{
    [ValueConversion(typeof(System.Windows.Media.Color), typeof(string))]
    public class ColorToHexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //Convert to a HexaString
            return ((System.Windows.Media.Color)value).ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //First of all remove all characters but the allowed : 
            //#AARRGGBB
            //#RRGGBB
            string hexValue = ((string)value);
            // The character-by-character match drops '#', spaces and other letters, so "# ff 00
            // 00" becomes "ff0000".
            Regex findAHCharacters = new Regex(@"[abcdefABCDEF\d]+", RegexOptions.Compiled);
            StringBuilder strBuilder = new StringBuilder();
            char[] chars = hexValue.ToCharArray();
            foreach (var thisChar in chars)
            {
                if (findAHCharacters.IsMatch(thisChar.ToString()))
                {
                    strBuilder.Append(thisChar);
                }
            }

            hexValue = strBuilder.ToString();

            string red = string.Empty;
            string green = string.Empty;
            string blue = string.Empty;
            string alpha = "FF";

            // Example: "#FF8000" leaves 6 digits, so alpha stays "FF" and the result is #FFFF8000.
            // "#FFF" leaves 3 digits and falls through to black.
            if (hexValue.Length == 6)
            {
                #region #rrggbb

                red = hexValue.Substring(0, 2);
                green = hexValue.Substring(2, 2);
                blue = hexValue.Substring(4, 2);

                #endregion
            }
            else if (hexValue.Length == 8)
            {
                #region #aarrggbb

                alpha = hexValue.Substring(0, 2);
                red = hexValue.Substring(2, 2);
                green = hexValue.Substring(4, 2);
                blue = hexValue.Substring(6, 2);

                #endregion
            }
            else
            {
                return Color.FromArgb(0xFF, 0x00, 0x00, 0x00); //Return Black
            }

            Color c = Color.FromArgb(0xFF, 0x00, 0x00, 0x00);

            // If parsing fails, c keeps its opaque black starting value.
            try
            {
                Int32 a = Int32.Parse(alpha, System.Globalization.NumberStyles.HexNumber);
                Int32 r = Int32.Parse(red, System.Globalization.NumberStyles.HexNumber);
                Int32 g = Int32.Parse(green, System.Globalization.NumberStyles.HexNumber);
                Int32 b = Int32.Parse(blue, System.Globalization.NumberStyles.HexNumber);

                c = Color.FromArgb((byte)a, (byte)r, (byte)g, (byte)b);
            }
            catch { }

            return c;
        }
    }
}
