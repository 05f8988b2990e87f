/*
 * Maps the application's own IFWVerticalAlignment enum onto WPF's VerticalAlignment and back, so
 * views can bind to settings that use the application's type. Only Top, Center and Bottom exist on
 * both sides. Anything else collapses to Top, so Convert followed by ConvertBack is lossless only
 * for those three members.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using SellaNex.Common;

namespace SellaNex.Converters
{
    [ValueConversion(typeof(IFWVerticalAlignment), typeof(VerticalAlignment))]
    public class IFWVerticalAlignmentToAlignment : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IFWVerticalAlignment alignment = (IFWVerticalAlignment)value;

            switch (alignment)
            {
                case IFWVerticalAlignment.Top:
                    return VerticalAlignment.Top;
                case IFWVerticalAlignment.Center:
                    return VerticalAlignment.Center;
                case IFWVerticalAlignment.Bottom:
                    return VerticalAlignment.Bottom;
                default:
                    // Any other member or undefined enum value falls back to Top rather than
                    // throwing.
                    return VerticalAlignment.Top;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            VerticalAlignment alignment = (VerticalAlignment)value;

            switch (alignment)
            {
                case VerticalAlignment.Top:
                    return IFWVerticalAlignment.Top;
                case VerticalAlignment.Center:
                    return IFWVerticalAlignment.Center;
                case VerticalAlignment.Bottom:
                    return IFWVerticalAlignment.Bottom;
                case VerticalAlignment.Stretch:
                    // WPF's Stretch has no counterpart, so it is mapped to Top, and a later
                    // Convert shows Top instead of Stretch.
                    return IFWVerticalAlignment.Top;
                default:
                    return IFWVerticalAlignment.Top;
            }
        }
    }
}
