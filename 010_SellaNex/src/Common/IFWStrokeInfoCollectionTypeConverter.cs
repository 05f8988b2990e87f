/*
 * Turns XML text into an IFWStrokeInfoCollection by parsing it and filling a new collection
 * through Deserialize. It turns a collection back into text through Serialize. Other types go to
 * the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Linq;

namespace SellaNex.Common
{
    /// <summary>
    /// Converts an <see cref="IFWStrokeInfoCollection"/> from and to the XML text written by its
    /// Serialize method.
    /// </summary>
    public class IFWStrokeInfoCollectionTypeConverter : TypeConverter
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
                // Fills a new, empty collection, so the result holds only what the text describes.
                // Text that is not well-formed XML makes XElement.Parse throw an XmlException.
                IFWStrokeInfoCollection refCollection = new IFWStrokeInfoCollection();
                refCollection.Deserialize(XElement.Parse((string)value));
                return refCollection;
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is IFWStrokeInfoCollection)
                return ((IFWStrokeInfoCollection)value).Serialize().ToString();

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
