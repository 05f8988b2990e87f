/*
 * Maps between the framework's own orientation enum and WPF's Orientation in both directions for
 * data binding, accepting either the enum value itself or its name as a string. Both directions
 * fall back to Vertical for anything they cannot map, and targetType, parameter and culture are
 * ignored.
 */
using SellaNex.Common;
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace SellaNex.Assets.Collections.Converters
{
    /// <summary>
    /// Convert a IFWOrientation into a WPF equivalent
    /// </summary>
    public class IFWOrientationToWPFConverter : IValueConverter
    {
        #region IFWOrientationToWPFConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IFWOrientation orientation;

            // Enum.TryParse is case-sensitive here, so "horizontal" fails; a failed parse leaves
            // orientation at the enum's zero value, which still runs through the switch. Null and
            // any other type skip the switch and return Vertical.
            if (value is string)
                Enum.TryParse(value as string, out orientation);
            else if (value is IFWOrientation)
                orientation = (IFWOrientation)value;
            else return Orientation.Vertical;

            switch (orientation)
            {
                case IFWOrientation.Horizontal:
                    return Orientation.Horizontal;
                case IFWOrientation.Vertical:
                    return Orientation.Vertical;
                default:
                    return Orientation.Vertical;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Orientation orientation;

            // Mirrors Convert: a WPF Orientation or its name, for example "Horizontal", becomes
            // the matching framework value.
            if (value is string)
                Enum.TryParse(value as string, out orientation);
            else if (value is Orientation)
                orientation = (Orientation)value;
            else return IFWOrientation.Vertical;

            switch (orientation)
            {
                case Orientation.Horizontal:
                    return IFWOrientation.Horizontal;
                case Orientation.Vertical:
                    return IFWOrientation.Vertical;
                default:
                    return IFWOrientation.Vertical;
            }
        }

        #endregion IFWOrientationToWPFConverter Members
    }
}
