/*
 * Maps the application's text alignment enum to WPF's TextAlignment and back, member by member for
 * Left, Center, Right and Justify, so that either value can be bound to the other. Any other
 * member falls back to Left in both directions.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using SellaNex.Common;

namespace SellaNex.Converters
{
    /// <summary>
    /// Convert IFWTextAlignment to TextAlignment and vice versa
    /// </summary>
    [ValueConversion(typeof(SellaNex.Common.IFWTextAlignment), typeof(System.Windows.TextAlignment))]
    public class IFWTextAlignmentToTextAlignmentConverter : IValueConverter
    {
        /// <summary>
        /// Convert IFWTextAlignment to TextAlignment
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This is a direct unboxing cast, so a null or a value of another type throws here
            // instead of being passed through.
            IFWTextAlignment ifwTextAlignment = (IFWTextAlignment)value;

            switch (ifwTextAlignment)
            {
                case SellaNex.Common.IFWTextAlignment.Left:
                    return TextAlignment.Left;
                case SellaNex.Common.IFWTextAlignment.Center:
                    return TextAlignment.Center;
                case SellaNex.Common.IFWTextAlignment.Right:
                    return TextAlignment.Right;
                case SellaNex.Common.IFWTextAlignment.Justify:
                    return TextAlignment.Justify;
                // Members outside the four named cases, such as an integer cast to the enum,
                // display as left-aligned.
                default:
                    return TextAlignment.Left;
            }
        }

        /// <summary>
        /// Convert TextAlignment to IFWTextAlignment 
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This uses the same direct cast as Convert, so the binding must supply a boxed
            // TextAlignment.
            TextAlignment ta = (TextAlignment)value;

            switch (ta)
            {
                case System.Windows.TextAlignment.Left:
                    return IFWTextAlignment.Left;

                case System.Windows.TextAlignment.Center:
                    return IFWTextAlignment.Center;

                case System.Windows.TextAlignment.Right:
                    return IFWTextAlignment.Right;

                case System.Windows.TextAlignment.Justify:
                    return IFWTextAlignment.Justify;

                // The fallback means that whenever this cast succeeds, the source receives one of
                // the four named members.
                default:
                    return IFWTextAlignment.Left;
            }
        }
    }
}
