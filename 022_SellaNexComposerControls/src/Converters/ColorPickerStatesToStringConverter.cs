/*
 * One-way converter that maps ColorPickerStates to short display labels: RedGreenBlue becomes
 * "RGB" and HueSaturationValue becomes "HSB", and any other member shows its enum name.
 * ConvertBack always throws.
 */
using System;
using System.Windows.Data;

namespace SellaNex.Composer.Controls.Converters
{
    public class ColorPickerStatesToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // A value that is not a ColorPickerStates fails the cast and is caught, so it
                // yields an empty string, the same as null.
                try
                {
                    ColorPickerStates cps = (ColorPickerStates)value;
                    switch (cps)
                    {
                        case ColorPickerStates.RedGreenBlue: return "RGB";
                        case ColorPickerStates.HueSaturationValue: return "HSB";
                        default: return cps.ToString();
                    }
                }
                catch (Exception)
                {
                    return "";
                }
            }

            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
