/*
 * Converts between strings and TagValue for anything that uses TypeDescriptor, such as the XAML
 * parser. TagValue names this class in its TypeConverter attribute. String input is parsed by
 * TagValue.FromString and output comes from the value's ToString. Every other source or
 * destination type is left to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace SellaNex.Input.Tag
{
    public class TagValueConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return (sourceType == typeof(string) || base.CanConvertFrom(context, sourceType));
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return (destinationType == typeof(string) || base.CanConvertTo(context, destinationType));
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value != null && !(value is string))
            {
                return base.ConvertFrom(context, culture, value);
            }

            // A null value also reaches this call, and FromString throws ArgumentNullException for
            // it. For example, "0x1F" parses the hex "1F" to 31 and "*" gives an Any pattern.
            // Unparsable text throws FormatException instead of giving TagValue.Invalid, unlike
            // the implicit string cast.
            return TagValue.FromString((string)value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType != typeof(string))
            {
                return base.ConvertTo(context, culture, value, destinationType);
            }

            // For a TagValue this gives "Invalid", "*", or "0x" followed by lowercase hex; for
            // example, 255 becomes "0xff".
            return value.ToString();
        }
    }
}
