/*
 * One-way converter that keeps only the horizontal sides of a Thickness, so (4,2,6,8) becomes
 * (4,0,6,0). A value that is not a Thickness makes the cast throw, and ConvertBack is unsupported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace SellaNex.Assets.Containers.ContainerControls.Converters
{
    public class IFWThicknessToHorizontalMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Thickness refInValue = (Thickness)value;

            return new Thickness(refInValue.Left, 0.0, refInValue.Right, 0.0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
