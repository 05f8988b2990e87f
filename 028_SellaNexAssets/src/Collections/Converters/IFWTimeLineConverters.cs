/*
 * Value converters for a timeline display. Single-value converters turn a DateTime into a month
 * name, a year, a day number, or a year shown only in January. Two multi-value converters shade a
 * base brush for alternating months or years, and one maps a number of days to a TimeSpan. The
 * four text converters return an empty string when the bound value is not a DateTime, and their
 * ConvertBack methods just return 1 rather than rebuilding a date.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using SellaNex.Common;
using SellaNex.Maths;

namespace SellaNex.Assets.Collections.Converters
{
    public class IFWMonthTextBlockValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime? time = value as DateTime?;

            if (!time.HasValue)
                return "";

            // The month name comes from the binding culture, so month 3 gives "March" under en-US
            // and "mars" under fr-FR.
            return culture.DateTimeFormat.GetMonthName(time.Value.Month);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 1;
        }
    }

    public class IFWCurrentYearTextBlockValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime? time = value as DateTime?;

            if (!time.HasValue)
                return "";

            DateTime dt = time.Value;

            // Only January yields the year, as a boxed int; February to December yield an empty
            // string, so the label appears once per year.
            if (dt.Month == 1)
                return time.Value.Year;
            else return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 1;
        }
    }

    public class IFWYearTextBlockValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime? time = value as DateTime?;

            if (!time.HasValue)
                return "";

            return time.Value.Year;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 1;
        }
    }

    public class IFWDayTextBlockValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime? time = value as DateTime?;

            if (!time.HasValue)
                return "";

            return time.Value.Day;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 1;
        }
    }

    public class IFWMonthBrushMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects value[0] to be a DateTime and value[1] an IFWColor; without a colour the
            // base brush is Transparent, and an odd month then darkens it but keeps its zero
            // alpha, so it still draws nothing.
            DateTime? dateTime = value[0] as DateTime?;
            IFWColor colorData = value[1] as IFWColor;

            var color = colorData == null ?
                Brushes.Transparent :
                new SolidColorBrush(Color.FromArgb(colorData.A, colorData.R, colorData.G, colorData.B));

            if (!dateTime.HasValue || color == null)
                return Brushes.Transparent;

            // Even months keep the base colour, and odd months (January, March, ...) get a copy
            // darkened by 10 per channel, giving alternating bands.
            if (dateTime.Value.Month % 2 == 0)
                return color;

            byte red, green, blue;

            // The int result is cast to byte, which wraps in the default unchecked context: for R
            // = 5, 5 - 10 = -5 becomes 251.
            red = (byte)(color.Color.R - 10);

            green = (byte)(color.Color.G - 10);

            blue = (byte)(color.Color.B - 10);

            // A channel that grew after the subtraction must have wrapped, so it is clamped to 0;
            // R = 200 simply becomes 190. Alpha is kept as is.
            if (red > color.Color.R)
                red = 0;

            if (green > color.Color.G)
                green = 0;

            if (blue > color.Color.B)
                blue = 0;

            var result = new SolidColorBrush(new Color()
            {
                A = color.Color.A,
                R = red,
                G = green,
                B = blue
            });

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    public class IFWYearBrushMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime? dateTime = value[0] as DateTime?;
            IFWColor colorData = value[1] as IFWColor;

            var color = colorData == null ?
                Brushes.Transparent :
                new SolidColorBrush(Color.FromArgb(colorData.A, colorData.R, colorData.G, colorData.B));

            if (!dateTime.HasValue || color == null)
                return Brushes.Transparent;

            // Same shading as the month converter but keyed on the year, so 2024 keeps the base
            // colour and 2023 is darkened by 10 per channel.
            if (dateTime.Value.Year % 2 == 0)
                return color;

            byte red, green, blue;

            red = (byte)(color.Color.R - 10);

            green = (byte)(color.Color.G - 10);

            blue = (byte)(color.Color.B - 10);

            if (red > color.Color.R)
                red = 0;

            if (green > color.Color.G)
                green = 0;

            if (blue > color.Color.B)
                blue = 0;

            var result = new SolidColorBrush(new Color()
            {
                A = color.Color.A,
                R = red,
                G = green,
                B = blue
            });

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    public class IFWDaysToTimeSpanValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double val;

            // Parses with the invariant culture and any number style, so a value of 1.5 gives a
            // TimeSpan of one day and twelve hours; when TryConvertToDouble reports failure the
            // result is TimeSpan.Zero.
            if (IFWMathHelper.TryConvertToDouble(value, out val, CultureInfo.InvariantCulture, System.Globalization.NumberStyles.Any))
                return TimeSpan.FromDays(val);

            return TimeSpan.Zero;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns the total days as a double, so 36 hours gives 1.5; a value that is not a
            // TimeSpan gives 0.
            if (value is TimeSpan)
                return ((TimeSpan)value).TotalDays;
            else return TimeSpan.Zero.TotalDays;
        }
    }
}
