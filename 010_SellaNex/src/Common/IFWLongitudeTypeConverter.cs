/*
 * Turns a string into an IFWLongitude for TypeDescriptor-based callers, and an IFWLongitude back
 * into a string; every other type goes to the base TypeConverter. Reading is done by
 * IFWLongitude.TryParse. Text that TryParse rejects raises a FormatException that quotes the text.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace SellaNex.Common
{
    /// <summary>
    /// Converts an <see cref="IFWLongitude"/> from its text forms (read by IFWLongitude.TryParse)
    /// and to its text (IFWLongitude.ToString).
    /// </summary>
    public class IFWLongitudeTypeConverter : TypeConverter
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
                IFWLongitude refLongitude;
                if (IFWLongitude.TryParse((string)value, out refLongitude))
                    return refLongitude;

                // Throws rather than returning null, so bad text never becomes a null longitude.
                throw new FormatException("'" + value + "' is not a longitude.");
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Uses IFWLongitude.ToString, which receives no culture argument here.
            if (destinationType == typeof(string) && value is IFWLongitude)
                return value.ToString();

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
