namespace SellaNex.Assets.Collections.CollectionViews
{
    using System;
    using System.ComponentModel;
    using System.Globalization;

    /// <summary>
    /// Map viewport Type Converter
    /// </summary>
    public class IFWMapViewportTypeConverter : TypeConverter
    {
        /// <summary>
        /// Can Convert Form
        /// </summary>
        /// <param name="context">The descriptor context</param>
        /// <param name="sourceType">The source type</param>
        /// <returns>True if connvert</returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Only string is added as a source type. Anything else falls back to the base
            // converter.
            if (sourceType == typeof(string))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Can Convert to
        /// </summary>
        /// <param name="context">The descriptor context</param>
        /// <param name="destinationType">The destination type</param>
        /// <returns>True if connvert</returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Convert From
        /// </summary>
        /// <param name="context">The descriptor context</param>
        /// <param name="culture">The culture</param>
        /// <param name="value">The string value to convert</param>
        /// <returns>The IFWMapViewport</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var stringValue = value as string;
            if (stringValue == null)
            {
                // Non-string input is handed to the base converter, which throws a
                // NotSupportedException for types it cannot convert.
                return base.ConvertFrom(context, culture, value);
            }

            // Malformed text yields null rather than an exception, so the property receiving it
            // may be set to null.
            return IFWMapViewport.Parse(stringValue);
        }

        /// <summary>
        /// Convert To
        /// </summary>
        /// <param name="context">The descriptor context</param>
        /// <param name="culture">The culture</param>
        /// <param name="value">The IFWMapViewport</param>
        /// <param name="destinationType">The destination type</param>
        /// <returns>The IFWMapViewport as string</returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            var mapViewport = value as IFWMapViewport;
            // The destination type is checked before the value. A non-viewport value is still sent
            // to the base class when the destination is not string.
            if (destinationType != typeof(string))
            {
                return base.ConvertTo(context, culture, value, destinationType);
            }

            // A null or non-viewport value converts to a null string rather than an empty one.
            if (mapViewport == null)
            {
                return null;
            }

            // This text omits Heading, so converting to text and back resets the orientation to 0.
            return mapViewport.ToString();
        }
    }
}
