/*
 * Translates between the application's ink editing mode enum and the Surface control's
 * SurfaceInkEditingMode for WPF bindings, with Convert going one way and ConvertBack the other.
 * Each method switches on the incoming member and returns the matching member of the other enum.
 * Values of any other type, and enum members not named in a case, are returned unchanged. The two
 * switches are mirror images, so a value that is converted and then converted back comes out as
 * the member it started as.
 */
using System;
using System.Windows.Data;

namespace SellaNex.Converters
{
    /// <summary>
    /// IFWInkEditingModeToSurfaceEditingModeConverter
    /// </summary>
    public class IFWInkEditingModeToSurfaceEditingModeConverter : IValueConverter
    {
        #region Methods

        /// <summary>
        /// Convert
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Inputs that are not this enum, such as null, a string or another enum, skip the
            // mapping and reach the else branch, which passes them through unchanged.
            if (value is Common.IFWInkEditingMode)
            {
                // Every named case overwrites this initial value, and the default case returns
                // before it is read.
                Microsoft.Surface.Presentation.Controls.SurfaceInkEditingMode seMode = Microsoft.Surface.Presentation.Controls.SurfaceInkEditingMode.None;
                Common.IFWInkEditingMode mode = (Common.IFWInkEditingMode)value;

                switch (mode)
                {
                    case Common.IFWInkEditingMode.None:
                        seMode = Microsoft.Surface.Presentation.Controls.SurfaceInkEditingMode.Ink;
                        break;
                    case Common.IFWInkEditingMode.Ink:
                        seMode = Microsoft.Surface.Presentation.Controls.SurfaceInkEditingMode.None;
                        break;
                    // The two erase modes map to the members of the same name in both directions.
                    case Common.IFWInkEditingMode.EraseByPoint:
                        seMode = Microsoft.Surface.Presentation.Controls.SurfaceInkEditingMode.EraseByPoint;
                        break;
                    case Common.IFWInkEditingMode.EraseByStroke:
                        seMode = Microsoft.Surface.Presentation.Controls.SurfaceInkEditingMode.EraseByStroke;
                        break;
                    // A member outside the four named ones, such as an integer cast to the enum,
                    // comes back as the original boxed value rather than as a
                    // SurfaceInkEditingMode.
                    default:
                        return value;
                }
                return seMode;
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// ConvertBack
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This is the same type test as in Convert, applied to the Surface enum; anything else
            // is handed back as it is.
            if (value is Microsoft.Surface.Presentation.Controls.SurfaceInkEditingMode)
            {
                Common.IFWInkEditingMode ifwMode = Common.IFWInkEditingMode.None;
                Microsoft.Surface.Presentation.Controls.SurfaceInkEditingMode seMode = (Microsoft.Surface.Presentation.Controls.SurfaceInkEditingMode)value;

                // Each case here must stay the inverse of the matching case in Convert. Changing
                // one side alone would make a two-way binding write back a different mode from the
                // one it read.
                switch (seMode)
                {
                    case Microsoft.Surface.Presentation.Controls.SurfaceInkEditingMode.None:
                        ifwMode = Common.IFWInkEditingMode.Ink;
                        break;
                    case Microsoft.Surface.Presentation.Controls.SurfaceInkEditingMode.Ink:
                        ifwMode = Common.IFWInkEditingMode.None;
                        break;
                    case Microsoft.Surface.Presentation.Controls.SurfaceInkEditingMode.EraseByPoint:
                        ifwMode = Common.IFWInkEditingMode.EraseByPoint;
                        break;
                    case Microsoft.Surface.Presentation.Controls.SurfaceInkEditingMode.EraseByStroke:
                        ifwMode = Common.IFWInkEditingMode.EraseByStroke;
                        break;
                    default:
                        return value;
                }
                return ifwMode;
            }
            else
            {
                return value;
            }
        }

        #endregion Methods
    }
}
