/*
 * Value converters for bindings. Two turn a number into a left or top margin, with an optional
 * offset given as the converter parameter, and can turn the margin back into the number. A
 * multi-value converter shows an element only when a true bool and a usable int are both present
 * among its inputs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Scene.Plugin.Composer.Controls
{
    /// <summary>
    /// Binds a numeric position to Margin.Left, so an element can be placed horizontally through
    /// its margin.
    /// </summary>
    public class DoubleToLeftMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo cultureInfo)
        {
            double dVal;

            // The value is parsed from its ToString text, so numbers and numeric strings both
            // work. Null or unparsable input gives a zero margin.
            if (value != null && double.TryParse(value.ToString(), out dVal))
            {
                double marginOffset;
                if (parameter != null && double.TryParse(parameter.ToString(), out marginOffset))
                {
                    // Worked example: a value of 20 with the parameter "5" gives
                    // Thickness(25,0,0,0).
                    return new Thickness(dVal + marginOffset, 0, 0, 0);
                }
                else
                {
                    return new Thickness(dVal, 0, 0, 0);
                }
            }
            return new Thickness(0, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((value is Thickness))
            {
                double marginOffset;
                if (parameter != null && double.TryParse(parameter.ToString(), out marginOffset))
                {
                    var margin = (Thickness)value;
                    // Undoes the offset, so a left margin of 25 with the parameter "5" returns 20.
                    // Input that is not a Thickness returns a boxed int 0.
                    return margin.Left - marginOffset;
                }
                return ((Thickness)value).Left;
            }
            return 0;
        }
    }

    /// <summary>
    /// Vertical counterpart of DoubleToLeftMarginConverter: the same parsing and offset rules,
    /// applied to Margin.Top.
    /// </summary>
    public class DoubleToUpperMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo cultureInfo)
        {
            double dVal;

            if (value != null && double.TryParse(value.ToString(), out dVal))
            {
                double marginOffset;
                if (parameter != null && double.TryParse(parameter.ToString(), out marginOffset))
                {
                    return new Thickness(0, dVal + marginOffset, 0, 0);
                }
                else
                {
                    return new Thickness(0, dVal, 0, 0);
                }
            }
            return new Thickness(0, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((value is Thickness))
            {
                double marginOffset;
                if (parameter != null && double.TryParse(parameter.ToString(), out marginOffset))
                {
                    var margin = (Thickness)value;
                    return margin.Top - marginOffset;
                }
                return ((Thickness)value).Top;
            }
            return 0;
        }
    }

    /// <summary>
    /// Gives Visible only when the first bool among the inputs is true and the first int is present
    /// and not int.MinValue. Every other case gives Collapsed.
    /// </summary>
    public class IntTrueToVisibleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || !values.Any())
                return Visibility.Collapsed;

            // Inputs are picked by type, not by position, so binding order does not matter. Only
            // the first value of each type counts.
            var boolValue = values.FirstOrDefault(value => value is bool);
            var intValue = values.FirstOrDefault(value => value is int);

            if (boolValue != null && (bool)boolValue)
            {
                // int.MinValue is treated the same as a missing int.
                if (intValue != null && (int)intValue != int.MinValue)
                {

                    return Visibility.Visible;


                }

                return Visibility.Collapsed;


            }

            return Visibility.Collapsed;


        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion runs one way only.
            throw new NotSupportedException();
        }
    }

}
