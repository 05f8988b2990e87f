/*
 * Turns a bound DateTime into display pieces for WPF bindings: the culture's month name, the year,
 * the day, or the year shown only for January. The two multi-value converters pick a brush from a
 * date and a colour, keeping the colour for even months or years and darkening it slightly for odd
 * ones, so neighbouring periods alternate shades. A missing or non-date value gives an empty
 * string or a transparent brush rather than an error.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using SellaNex.Common;

namespace SellaNex.Presentation.Extensions.View.WPF.Converters
{
    #region Text converters

    // Returns the localized month name of a date
    public class MonthTextBlockValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The nullable cast yields null for any value that is not a boxed DateTime, so a null
            // or wrongly typed binding falls into the empty-string branch.
            var refDate = value as DateTime?;
            if (!refDate.HasValue)
            {
                return "";
            }

            // The month name follows the culture passed in by the binding, so month 3 gives
            // "March" under en-US and "mars" under fr-FR.
            return culture.DateTimeFormat.GetMonthName(refDate.Value.Month);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 1;
        }
    }

    // Returns the year of a date only for the first month of the year
    public class CurrentYearTextBlockValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var refDate = value as DateTime?;
            if (!refDate.HasValue)
            {
                return "";
            }

            // Only January shows the year, for example 2012-01-15 gives 2012 while 2012-02-01
            // gives an empty string, so only the first month of each year carries its year label.
            if (refDate.Value.Month == 1)
            {
                // This branch returns a boxed int while the others return a string.
                return refDate.Value.Year;
            }

            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 1;
        }
    }

    // Returns the year of a date
    public class YearTextBlockValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var refDate = value as DateTime?;
            if (!refDate.HasValue)
            {
                return "";
            }

            // Returns a boxed int rather than a string, for example 2013 for any date in that
            // year.
            return refDate.Value.Year;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 1;
        }
    }

    // Returns the day of a date
    public class DayTextBlockValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var refDate = value as DateTime?;
            if (!refDate.HasValue)
            {
                return "";
            }

            // Returns the day of the month as a boxed int, from 1 to 31.
            return refDate.Value.Day;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 1;
        }
    }

    #endregion //Text converters

    #region Brush converters

    // Returns the given color for even months and a darker one for odd months
    public class MonthBrushMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding must supply at least two values, with the date first and the colour
            // second, or indexing value[1] throws.
            var refDate = value[0] as DateTime?;
            var refColor = value[1] as IFWColor;
            // A missing colour falls back to the shared transparent brush; otherwise a new brush
            // is built from the colour's alpha, red, green and blue parts.
            SolidColorBrush refBrush = refColor == null
                                           ? Brushes.Transparent
                                           : new SolidColorBrush(Color.FromArgb(refColor.A, refColor.R, refColor.G, refColor.B));

            if (!refDate.HasValue || refBrush == null)
            {
                return Brushes.Transparent;
            }

            // Even months such as February keep the given colour, while odd months get the darker
            // shade, so adjacent months alternate.
            if (refDate.Value.Month % 2 == 0)
            {
                return refBrush;
            }

            // Darken the color, without going below zero
            byte red = (byte)(refBrush.Color.R - 10);
            byte green = (byte)(refBrush.Color.G - 10);
            byte blue = (byte)(refBrush.Color.B - 10);

            // The subtraction is done in int and then cast to byte, so it wraps. For R = 5, 5 - 10
            // = -5 becomes 251, which is greater than 5 and is clamped to 0. For R = 200 the
            // result is simply 190.
            if (red > refBrush.Color.R)
                red = 0;
            if (green > refBrush.Color.G)
                green = 0;
            if (blue > refBrush.Color.B)
                blue = 0;

            // The alpha of the given colour is kept, so only the RGB channels get darker.
            return new SolidColorBrush(new Color { A = refBrush.Color.A, R = red, G = green, B = blue });
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    // Returns the given color for even years and a darker one for odd years
    public class YearBrushMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            var refDate = value[0] as DateTime?;
            var refColor = value[1] as IFWColor;
            SolidColorBrush refBrush = refColor == null
                                           ? Brushes.Transparent
                                           : new SolidColorBrush(Color.FromArgb(refColor.A, refColor.R, refColor.G, refColor.B));

            if (!refDate.HasValue || refBrush == null)
            {
                return Brushes.Transparent;
            }

            // Even years such as 2012 keep the given colour and odd years such as 2013 get the
            // darker shade.
            if (refDate.Value.Year % 2 == 0)
            {
                return refBrush;
            }

            // Darken the color, without going below zero
            byte red = (byte)(refBrush.Color.R - 10);
            byte green = (byte)(refBrush.Color.G - 10);
            byte blue = (byte)(refBrush.Color.B - 10);

            // The same wrap check as for months applies here: a channel below 10 wraps above its
            // original value and is clamped to 0.
            if (red > refBrush.Color.R)
                red = 0;
            if (green > refBrush.Color.G)
                green = 0;
            if (blue > refBrush.Color.B)
                blue = 0;

            return new SolidColorBrush(new Color { A = refBrush.Color.A, R = red, G = green, B = blue });
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    #endregion //Brush converters
}
