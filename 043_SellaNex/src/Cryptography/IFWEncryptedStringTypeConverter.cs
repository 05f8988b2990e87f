/*
 * Lets string values from views or stored settings become IFWEncryptedString. Text that already
 * looks like serialized XML is deserialized as is, other non-blank text is encrypted, and null,
 * blank or non-string input gives null.
 */
using System;
using System.Xml.Linq;
using System.ComponentModel;
using System.Globalization;

namespace SellaNex.Cryptography
{
    /// <summary>
    /// This converter allows to convert a string into an IFWEncryptedString in view.
    /// </summary>
    public class IFWEncryptedStringTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(String))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var str = value as String;
            if (str != null)
            {
                // Already serialized data is deserialized instead of being encrypted again
                if (str.StartsWith("<Data>"))
                {
                    // The prefix test is only a hint. Malformed XML that starts with "<Data>"
                    // makes XElement.Parse throw out of ConvertFrom.
                    XElement xml = XElement.Parse(str);
                    var item = new IFWEncryptedString();
                    item.Deserialize(xml);
                    return item;
                }

                // Blank text returns null instead of an instance with empty parts.
                if (!string.IsNullOrWhiteSpace(str))
                {
                    return new IFWEncryptedString(str);
                }
            }
            return null;
        }
    }
}
