/*
 * Turns a string into an IFWLatitude for TypeDescriptor-based callers, and an IFWLatitude back
 * into a string; every other type goes to the base TypeConverter. Reading is done by
 * IFWLatitude.TryParse. Text that TryParse rejects raises a FormatException that quotes the text.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace SellaNex.Common
{
    /// <summary>
    /// Converts an <see cref="IFWLatitude"/> from its text forms (read by IFWLatitude.TryParse)
    /// and to its text (IFWLatitude.ToString).
    /// </summary>
    public class IFWLatitudeTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                IFWLatitude refLatitude;
                if (IFWLatitude.TryParse((string)value, out refLatitude))
                    return refLatitude;

                // Throws rather than returning null, so bad text never becomes a null latitude.
                throw new FormatException("'" + value + "' is not a latitude.");
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Uses IFWLatitude.ToString, which receives no culture argument here.
            if (destinationType == typeof(string) && value is IFWLatitude)
                return value.ToString();

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
