/*
 * Converts between the LINQ to XML XDocument and the DOM XmlDocument by streaming one through a
 * reader into the other.
 */
using System.Xml;
using System.Xml.Linq;

namespace SellaNex.Presentation.Model.Utils
{
    public static class DocumentExtensions
    {
        public static XmlDocument ToXmlDocument(this XDocument xDocument)
        {
            var xmlDocument = new XmlDocument();
            using (var xmlReader = xDocument.CreateReader())
            {
                xmlDocument.Load(xmlReader);
            }
            return xmlDocument;
        }

        public static XDocument ToXDocument(this XmlDocument xmlDocument)
        {
            using (var nodeReader = new XmlNodeReader(xmlDocument))
            {
                // Moves the reader to the root element first, so nodes before it, such as the XML
                // declaration or leading comments, don't reach the XDocument.
                nodeReader.MoveToContent();
                return XDocument.Load(nodeReader);
            }
        }
    }
}
