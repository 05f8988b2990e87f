/*
 * Four WPF value converters for bindings: a base-10 logarithmic scale, a sign flip, an equality
 * test against the converter parameter, and a mapping between a guide line's position and a
 * margin. None of them keeps state between calls.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Scene.Plugin.Composer.Controls
{
    public class DoubleToLog10Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The unboxing cast needs a boxed double, so a boxed int or null throws. For 100 the
            // result is 2; Math.Log10 gives negative infinity for 0 and NaN for a negative input.
            double d = (double)value;
            return Math.Log10(d);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            double d = (double)value;
            // Inverse of Convert, so 2 goes back to 100.
            return Math.Pow(10.0, d);
        }
    }

    public class NegateDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            double d = (double)value;
            // Negation is its own inverse, so ConvertBack repeats the same step: 5 becomes -5 and
            // then 5 again.
            return -d;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            double d = (double)value;
            return -d;
        }
    }

    public class EqualityToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
          System.Globalization.CultureInfo culture)
        {
            // Object.Equals is true when both are null or when the value equals the parameter.
            return Object.Equals(value, parameter);
        }
        public object ConvertBack(object value, Type targetType, object parameter,
          System.Globalization.CultureInfo culture)
        {
            // Returns the parameter whatever value arrives, so the bound source takes the
            // parameter's value.
            return parameter;
        }
    }

    /// <summary>
    /// Places a guide line's move thumb at the guide's Value (the top margin of a horizontal guide, the
    /// left margin of a vertical one, the orientation given as parameter) and gives the Value back when
    /// a drag moves that margin.
    /// </summary>
    public class GuideLineValueToMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            double d = (double)value;
            // For a value of 120 and a Horizontal parameter the margin is (0,120,0,0); any other
            // orientation puts 120 on the left side.
            return (GuideLineOrientation)parameter == GuideLineOrientation.Horizontal ? new Thickness(0, d, 0, 0) : new Thickness(d, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            Thickness refMargin = (Thickness)value;
            // Only the side chosen by the orientation is read, and the other three margin values
            // are dropped.
            return ((GuideLineOrientation)parameter == GuideLineOrientation.Horizontal ? refMargin.Top : refMargin.Left);
        }
    }
}
