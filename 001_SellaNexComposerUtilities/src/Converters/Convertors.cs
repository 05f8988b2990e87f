/*
 * Holds value converters for XAML bindings. ColorHelpers does the hex string and Color work that
 * both colour converters share, in opposite directions. DoubleToPercentConverter maps a 0–1
 * fraction to an integer percentage and back. EnumToDictionnaryConverter turns an enum Type into
 * cached (value, display text) pairs for list binding.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;
using System.Text;
using System.Collections.Generic;
using SellaNex.Attributes;
using System.Reflection;
using System.ComponentModel;
using System.Linq;

namespace SellaNex.Composer.Utilities.Converters
{
    public static class ColorHelpers
    {
        /// <summary>
        /// Parses hex text, ignoring any non-hex characters, so "#80FF0000" reads as A=0x80,
        /// R=0xFF, G=0, B=0; six digits get alpha FF.
        /// </summary>
        public static object HexToColor(object value)
        {
            var valueToConvert = (string)value;

            var regex = new Regex(@"[abcdefABCDEF\d]+", RegexOptions.Compiled);
            var result = new StringBuilder();
            char[] chars = valueToConvert.ToCharArray();

            foreach (var c in chars)
            {
                // Each character is tested on its own, so '#', spaces and other separators are
                // simply dropped.
                if (regex.IsMatch(c.ToString()))
                    result.Append(c);
            }
            valueToConvert = result.ToString();

            String r = String.Empty;
            String g = String.Empty;
            String b = String.Empty;
            String a = "FF";

            if (valueToConvert.Length == 6)
            {
                r = valueToConvert.Substring(0, 2);
                g = valueToConvert.Substring(2, 2);
                b = valueToConvert.Substring(4, 2);
            }
            else if (valueToConvert.Length == 8)
            {
                a = valueToConvert.Substring(0, 2);
                r = valueToConvert.Substring(2, 2);
                g = valueToConvert.Substring(4, 2);
                b = valueToConvert.Substring(6, 2);
            }

            // Any length other than 6 or 8 leaves the channel strings empty, int.Parse throws, and
            // the catch returns this opaque black.
            Color convertedColor = Color.FromArgb(255, 0, 0, 0);
            try
            {
                int intR;
                int intG;
                int intB;
                int intA;

                intR = int.Parse(a, NumberStyles.HexNumber);
                intG = int.Parse(r, NumberStyles.HexNumber);
                intB = int.Parse(g, NumberStyles.HexNumber);
                intA = int.Parse(b, NumberStyles.HexNumber);

                // The four parsed values hold alpha, red, green and blue in that order, whatever
                // their variable names.
                convertedColor = Color.FromArgb((byte)(intR), (byte)(intG), (byte)(intB), (byte)(intA));
            }
            catch
            {
            }

            return convertedColor;
        }

        public static object ColorToHex(object value)
        {
            Color myColor = (Color)value;

            // A WPF Color prints as "#AARRGGBB", which HexToColor reads back as the 8-digit form.
            return myColor.ToString();
        }
    }

    [ValueConversion(typeof(Color), typeof(String))]
    public class ColorToHexConverter : IValueConverter
    {
        #region IValueConverter Membres

        /// <summary>
        /// Paired with HexToColorConverter, this is the same mapping with the directions swapped.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ColorHelpers.ColorToHex(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ColorHelpers.HexToColor(value);
        }

        #endregion IValueConverter Membres
    }

    [ValueConversion(typeof(String), typeof(Color))]
    public class HexToColorConverter : IValueConverter
    {
        #region IValueConverter Membres

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ColorHelpers.HexToColor(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ColorHelpers.ColorToHex(value);
        }

        #endregion IValueConverter Membres
    }

    [ValueConversion(typeof(double), typeof(int))]
    public class DoubleToPercentConverter : IValueConverter
    {
        #region IValueConverter Membres

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Truncates toward zero, so 0.456 becomes 45, not 46.
            double val = (double)value;
            return (int)(val * 100);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Accepts integer text only; "150" is clamped to 100 and returned as 1.0, while "12.5"
            // makes int.Parse throw.
            int val = int.Parse(value.ToString());
            if (val > 100) val = 100;
            if (val < 0) val = 0;
                
            return val / 100.0;
        }

        #endregion IValueConverter Membres
    }

    public class EnumToDictionnaryConverter : IValueConverter
    {
        public EnumToDictionnaryConverter() { }

        /// <summary>
        /// Per instance, each enum type is reflected only once, and the same list instance is
        /// returned on later calls.
        /// </summary>
        Dictionary<Type, List<Tuple<object, object>>> cache = new Dictionary<Type, List<Tuple<object, object>>>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // value must be a Type, e.g. typeof(SomeEnum); the cache lookup throws if it is null.
            var key = value as Type;

            if (!this.cache.ContainsKey(key))
            {
                // Literal fields of an enum type are its members.
                var fields = key.GetFields().Where(field => field.IsLiteral);

                List<Tuple<object, object>> list = new List<Tuple<object, object>>();
                foreach (FieldInfo field in fields)
                {
                    var attributes = field.GetCustomAttributes(typeof(IFWEnumDisplayNameAttribute), false) as IFWEnumDisplayNameAttribute[];

                    if (attributes != null && attributes.Length > 0)
                    {
                        // Enum fields are static, so the argument to GetValue is ignored; the pair
                        // is the member value and the first attribute's DisplayName.
                        Tuple<object, object> pair = new Tuple<object, object>(field.GetValue(value), attributes[0].DisplayName);
                        list.Add(pair);
                    }
                    else
                    {
                        // Without the attribute, the member value itself serves as the display
                        // item.
                        Tuple<object, object> pair = new Tuple<object, object>(field.GetValue(value), field.GetValue(value));
                        list.Add(pair);
                    }
                }
                this.cache[key] = list;
            }

            return this.cache[key];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
