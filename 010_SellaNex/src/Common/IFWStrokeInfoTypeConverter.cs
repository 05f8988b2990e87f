/*
 * Turns the stroke text into an IFWStrokeInfo through its string constructor, and an IFWStrokeInfo
 * back into text through its ToString. Other types go to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace SellaNex.Common
{
    /// <summary>
    /// Converts an <see cref="IFWStrokeInfo"/> from and to its text "width|height|opacity|icon|scale".
    /// </summary>
    public class IFWStrokeInfoTypeConverter : TypeConverter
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
                return new IFWStrokeInfo((string)value);

            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is IFWStrokeInfo)
                return value.ToString();

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
