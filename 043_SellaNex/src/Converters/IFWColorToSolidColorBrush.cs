/*
 * Turns an IFWColor into a SolidColorBrush, and back. Convert can raise the colour's brightness to
 * a minimum given as the converter parameter. The lift goes through System.Drawing colours and the
 * HSV helpers in IFWColorHelper.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.Maths;

namespace SellaNex.Converters
{
    [ValueConversion( typeof( IFWColor ), typeof( SolidColorBrush ) )]
    public class IFWColorToSolidColorBrush : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            if ( value != null && value is IFWColor )
            {
                var refResult = value as IFWColor;
                var refColor = new Color { A = refResult.A, R = refResult.R, G = refResult.G, B = refResult.B };

                // A string parameter is read as a minimum value for the third HSV component. A
                // parameter that is not a string, or a string that does not parse, leaves the
                // colour unchanged.
                if ( parameter is string )
                {
                    var refRequestedLum = 0d;
                    // Parsed with the invariant culture and NumberStyles.Any, so "0.5" parses the
                    // same under any UI culture.
                    if ( IFWMathHelper.TryConvertToDouble( parameter as string, out refRequestedLum, CultureInfo.InvariantCulture, NumberStyles.Any ) )
                    {
                        var refDrawingColor = System.Drawing.Color.FromArgb( refResult.A, refResult.R, refResult.G, refResult.B );

                        double refHue, refSaturation, refLuminosity;
                        IFWColorHelper.ColorToHSV( refDrawingColor, out refHue, out refSaturation, out refLuminosity );

                        // Only raises the value, never lowers it. Example: if the helper reports
                        // 0.3 and the parameter is "0.5", the colour is rebuilt with 0.5 and the
                        // same hue and saturation. If it reports 0.7, the original colour is kept.
                        if ( refLuminosity < refRequestedLum )
                        {
                            refDrawingColor = IFWColorHelper.ColorFromHSV( refHue, refSaturation, refRequestedLum );

                            refColor = new Color
                            {
                                A = refDrawingColor.A,
                                R = refDrawingColor.R,
                                G = refDrawingColor.G,
                                B = refDrawingColor.B
                            };
                        }
                    }
                }

                return new SolidColorBrush( refColor );
            }
            // Returns null, not a default brush, when the value is not an IFWColor.
            return null;
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            // Reads the brush's Color. Other brush types, or null, give null.
            if ( value != null && value is SolidColorBrush )
            {
                var refColor = value as SolidColorBrush;

                return new IFWColor { A = refColor.Color.A, R = refColor.Color.R, G = refColor.Color.G, B = refColor.Color.B };
            }

            return null;
        }
    }
}
