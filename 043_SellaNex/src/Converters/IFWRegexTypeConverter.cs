/*
 * Converts between strings and Regex objects for the component model. A string becomes a Regex
 * built from it with default options, and any value asked for as a string gives its ToString,
 * which for a Regex is its pattern. Every other source or destination type goes to the base
 * TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SellaNex.Converters
{
    /// <summary>
    /// Type converter between a Regex and its pattern, so a Regex property can be set from a
    /// string (IFWApplication registers it for Regex).
    /// </summary>
    public class IFWRegexTypeConverter : TypeConverter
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
            string pattern = value as string;
            if (pattern != null)
            {
                // An invalid pattern makes the Regex constructor throw, and the exception reaches
                // the caller.
                return new Regex(pattern);
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // A null value gives an empty string rather than null.
                return value == null ? string.Empty : value.ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
