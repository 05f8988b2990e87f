/*
 * Converts between IFWColor and the WPF Color in both directions by copying the four ARGB
 * channels.
 */
using System;
using System.Globalization;
using SellaNex.Common;
using System.Windows.Media;
using System.Windows.Data;

namespace SellaNex.Converters
{
    [ValueConversion(typeof(IFWColor), typeof(Color))]
    public class IFWColorToColorConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            // Copies A, R, G and B unchanged.
            if ( value != null && value is IFWColor )
                return new Color
                {
                    A = ( value as IFWColor ).A,
                    R = ( value as IFWColor ).R,
                    G = ( value as IFWColor ).G,
                    B = ( value as IFWColor ).B
                };
            // A null value or any other type gives opaque black (A 255, RGB 0).
            return new Color
            {
                A = 255,
                B = 0,
                G = 0,
                R = 0
            };
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            // Only a boxed Color converts. Anything else falls through to a new default IFWColor.
            if ( value != null && value is Color )
                return new IFWColor
                {
                    A = ( ( Color )value ).A,
                    R = ( ( Color )value ).R,
                    G = ( ( Color )value ).G,
                    B = ( ( Color )value ).B
                };
            return new IFWColor();
        }
    }
}
