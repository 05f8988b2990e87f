/*
 * Reads a stream into an XML node, writes objects as XML text using XmlSerializer, and chooses the
 * XML wrapper for a value. CreateObjectWrapper decides by the type descriptor. A collection type
 * gets the collection wrapper, built from either a single container node or a list of sibling
 * nodes. Any other type gets the object wrapper.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using SellaNex.Assets.ExternalAssets.Protocols.File;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.ExternalAssets.Protocols.Format.XML
{
    public class IFWExternalAssetXMLDataConverter : IIFWExternalAssetDataConverter
    {
        public object Deserialize(StreamReader reader)
        {
            // Dynamic enabled XML object
            var refXmlDocument = new XmlDocument();
            // With a null resolver, Load does not fetch external DTDs or entities that the
            // document refers to.
            refXmlDocument.XmlResolver = null;
            refXmlDocument.Load(reader);
            // Returns the last top-level node, so for '<?xml ...?><root/>' it is the root element.
            // A comment placed after the root element would be returned instead.
            if(refXmlDocument.ChildNodes != null)
                return refXmlDocument.ChildNodes[refXmlDocument.ChildNodes.Count -1];
            else
                return null;
        }

        public string Serialize(object obj)
        {
            if (obj == null) return null;

            var xs = new XmlSerializer(obj.GetType());
            // The XML declaration is kept and indentation is off, so the result is one line of
            // markup that starts with the declaration.
            var settings = new XmlWriterSettings
            {
                Encoding = new UnicodeEncoding(false, false), // no BOM in a .NET string
                Indent = false,
                OmitXmlDeclaration = false
            };

            // Create an XmlWriter over a StringWriter
            using (var textWriter = new StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(textWriter, settings))
                {
                    xs.Serialize(xmlWriter, obj);
                }

                return textWriter.ToString();
            }
        }

        public IFWAbstractExternalObjectWrapper CreateObjectWrapper(IIFWServicesLocator servicesLocator, IFWAbstractExternalAssetProtocol protocol,
            IFWTypeDescriptor wrappedObjectType, object wrappedObject)
        {
            if (wrappedObjectType.CheckIsCollection())
            {
                if (wrappedObject is XmlNode)
                {
                    return new IFWExternalAssetXMLCollectionWrapper(wrappedObjectType, wrappedObject as XmlNode, protocol, servicesLocator);
                }

                if (wrappedObject is List<XmlNode>)
                {
                    return new IFWExternalAssetXMLCollectionWrapper(wrappedObjectType, wrappedObject as List<XmlNode>, protocol, servicesLocator);
                }

                // Any other payload for a collection type is logged without a services locator and
                // yields null.
                IFWLoggerHelper.WriteErrorEntry(null, "Unsupported XML collection type " + wrappedObject.GetType(), IFWLogPriority.Medium);
                return null;

            }
            // Every non-collection type gets an object wrapper. A value that is not an XmlNode
            // reaches it as null through the cast.
            return new IFWExternalAssetXMLObjectWrapper(wrappedObjectType, wrappedObject as XmlNode, protocol, servicesLocator);
        }
    }
}
