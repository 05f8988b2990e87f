/*
 * Holds one resource's id, relative URI, size and modification date, and converts it to and from a
 * Resource XML element with one attribute per property.
 */
using System;
using System.Xml.Linq;
using LandeRa.Helpers;

namespace LandeRa.JalvaRix
{
    public class JalvaRixProductResource
    {
        public string Id { get; set; }
        public DateTime LastModificationDate { get; set; }
        public Uri Uri { get; set; }
        public long Length { get; set; }

        public XElement ToXml()
        {
            XElement e = new XElement("Resource");
            e.SetAttributeValue(XName.Get("Id"), Id);
            // A null Uri gives null here, and SetAttributeValue with null leaves the attribute
            // out, which ParseXml accepts.
            e.SetAttributeValue(XName.Get("Uri"), Uri?.OriginalString);
            e.SetAttributeValue(XName.Get("LastModificationDate"), LastModificationDate);
            e.SetAttributeValue(XName.Get("Length"), Length);

            return e;
        }

        /// <summary>
        /// Returns null for an element not named Resource. Id, Length and LastModificationDate must
        /// be present, or reading Value on the missing attribute throws NullReferenceException;
        /// Length and the date must also parse.
        /// </summary>
        public static JalvaRixProductResource ParseXml(XElement element)
        {
            if (element.Name != "Resource") return null;

            JalvaRixProductResource resource = new JalvaRixProductResource();
            resource.Id = element.Attribute(XName.Get("Id")).Value;
            resource.Length = Int64.Parse(element.Attribute(XName.Get("Length")).Value);
            resource.LastModificationDate = DateTime.Parse(element.Attribute(XName.Get("LastModificationDate")).Value);
            XAttribute uri = element.Attribute(XName.Get("Uri"));
            if (uri != null)
            {
                // Parsed as relative, so an absolute URI string makes this constructor throw
                // UriFormatException.
                Uri u = new Uri(uri.Value, UriKind.Relative);
                resource.Uri = u;
            }
            return resource;
        }
    }
}
