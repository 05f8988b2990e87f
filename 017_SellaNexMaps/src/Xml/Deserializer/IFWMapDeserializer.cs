/*
 * Reads map XML into an IFWMapModel tree: a Map root whose Configuration holds Property elements
 * and whose Layers hold Layer elements of Pushpin items, each Pushpin with an optional Position
 * child. LoadMapFromFile validates against the mapdata.xsd embedded in the assembly, while
 * LoadMapFromString parses with no schema. Both keep the parsed document in m_refXmlDocument and
 * pass its root to DeserializeMap, and each level then calls the virtual method for the level
 * below. Unknown layer items and unparsable coordinates are logged as warnings and skipped instead
 * of aborting the load.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Linq;
using System.IO;
using System.Reflection;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Maps.Model;
using SellaNex.Maps.Model.Position;
using SellaNex.Helpers;
using System.Globalization;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Maps.Xml.Deserializer
{
    public class IFWMapDeserializer
    {
        //////////////////////////////////////////////////
        // Attributes
        //////////////////////////////////////////////////
        protected XDocument m_refXmlDocument;
        /// <summary>
        /// Used here only as the target of IFWLoggerHelper warning entries, all written with Medium
        /// priority.
        /// </summary>
        protected IIFWServicesLocator m_refServicesLocator;

        //////////////////////////////////////////////////
        // Constructor
        //////////////////////////////////////////////////
        public IFWMapDeserializer(IIFWServicesLocator refServicesLocator)
        {
            m_refServicesLocator = refServicesLocator;
        }
        protected string m_strMapDataFileName = "";
        
        //////////////////////////////////////////////////
        // Methods
        //////////////////////////////////////////////////
        
        protected XmlReaderSettings GetXmlReaderSettings()
        {
            // Load the XSD from the embedded resources
            Stream xsdStream = GetType().Assembly.GetManifestResourceStream("SellaNex.Maps.Xsd.mapdata.xsd");
            // When the resource is missing, the settings are null. XmlReader.Create accepts null
            // settings, so the file is still read, just without schema validation.
            if (xsdStream == null)
                return null;

            // Create the XsdReaderSettings.
            XmlReaderSettings xmlSettings = new XmlReaderSettings();

            XmlReader xsdReader = XmlReader.Create(xsdStream);
            // A null target namespace makes the schema set take the namespace declared inside the
            // XSD itself.
            xmlSettings.Schemas.Add(null, xsdReader);
            // No ValidationEventHandler is attached, so any schema violation throws
            // XmlSchemaValidationException while XDocument.Load reads the file, and no model is
            // built.
            xmlSettings.ValidationType = ValidationType.Schema;
            
            return xmlSettings;
        }

        /// <summary>
        /// Loads the map data from an XML file.
        /// </summary>
        /// <param name="strMapDataFileName">The name of the file which contains mapdata in XML format.</param>
        /// <returns>An IFWMapModel that corresponds to the mapdata stored in the specified file.</returns>
        public virtual IFWMapModel LoadMapFromFile(string strMapDataFileName)
        {
            // Define the XML settings
            XmlReaderSettings xmlSettings = GetXmlReaderSettings();

            // Create an XmlReader
            using (XmlReader xmlReader = XmlReader.Create(strMapDataFileName, xmlSettings))
            {
                // Create an XmlDocument
                // Load the XML stream
                m_refXmlDocument = XDocument.Load(xmlReader);

                // Close the XmlReader
                xmlReader.Close();
            }

            // Get the root node
            return DeserializeMap(m_refXmlDocument.Root, strMapDataFileName);
        }

        /// <summary>
        /// Loads the mapdata from a string buffer
        /// </summary>
        /// <param name="strMapDataBuffer">The string which contains mapdata in XML format.</param>
        /// <returns>An IFWMapModel that corresponds to the mapdata stored in the specified string.</returns>
        public virtual IFWMapModel LoadMapFromString(string strMapDataBuffer)
        {
            // Create an XmlDocument
            // Load the XML stream
            m_refXmlDocument = XDocument.Parse(strMapDataBuffer);

            // Get the root node
            return DeserializeMap(m_refXmlDocument.Root);
        }        

        /// <summary>
        /// Returns null, after a warning, only when the root is not a Map element. A Map with no
        /// Configuration or Layers still yields a model. MapDataFileName stays null for maps read
        /// from a string, because LoadMapFromString passes no file name.
        /// </summary>
        protected virtual IFWMapModel DeserializeMap(XElement eltMapElement, string strMapDataFileName = null)
        {
            // Comparing with a string builds an XName with no namespace, so a Map element placed
            // in any XML namespace fails this test and the whole load returns null.
            if (eltMapElement.Name == "Map")
            {
                IFWMapModel refMapModel = new IFWMapModel() { MapDataFileName = strMapDataFileName };
                FullfillModelInfo(eltMapElement, refMapModel);

                // Handle Map Tag
                XAttribute tagAttribute = eltMapElement.Attribute("Tag");
                if (tagAttribute != null)
                {
                    refMapModel.Tag = tagAttribute.Value;
                }

                // Handle Map Configuration
                XElement eltConfigurationElement = eltMapElement.Element("Configuration");

                if (eltConfigurationElement != null)
                {
                    // Elements("Property") already filters by name, so other children of
                    // Configuration are skipped without any warning. Properties are added in
                    // document order.
                    foreach (XElement eltPropertyElement in eltConfigurationElement.Elements("Property"))
                    {
                        IFWMapPropertyModel refMapPropertyModel = DeserializeMapProperty(eltPropertyElement);
                        if (refMapPropertyModel != null)
                        {
                            refMapModel.Properties.Add(refMapPropertyModel);
                        }
                        else
                        {
                            IFWLoggerHelper.WriteWarningEntry(m_refServicesLocator, "Cannot deserialize Property node : " + eltPropertyElement, IFWLogPriority.Medium);
                        }
                    }
                }

                // Handle Map Layers
                {
                    XElement eltLayersElement = eltMapElement.Element("Layers");
                    if (eltLayersElement != null)
                    {
                        // Only Layer children are read, in document order, so the model's Layers
                        // list keeps the file's ordering.
                        foreach (XElement eltLayerElement in eltLayersElement.Elements("Layer"))
                        {
                            IFWLayerModel refLayerModel = DeserializeLayer(eltLayerElement);
                            if (refLayerModel != null)
                            {
                                refMapModel.Layers.Add(refLayerModel);
                            }
                            else
                            {
                                IFWLoggerHelper.WriteWarningEntry(m_refServicesLocator, "Cannot deserialize Layer node : " + eltLayerElement, IFWLogPriority.Medium);
                            }
                        }
                    }

                    return refMapModel;
                }
            }
            else
            {
                // The wrong root is logged with its element name and execution falls through to
                // return null, so callers of both Load methods must expect a null model.
                IFWLoggerHelper.WriteWarningEntry(m_refServicesLocator, "Invalid map element : " + eltMapElement.Name, IFWLogPriority.Medium);
            }

            return null;
        }

        /// <summary>
        /// Returns null only for an element not named Property. The Name attribute is optional, and
        /// a failure while assigning it is logged while the property is still returned with its
        /// value.
        /// </summary>
        protected virtual IFWMapPropertyModel DeserializeMapProperty(XElement eltPropertyElement)
        {
            if (eltPropertyElement.Name == "Property")
            {
                IFWMapPropertyModel refPropertyModel = new IFWMapPropertyModel();

                XAttribute nameAttribute = eltPropertyElement.Attribute("Name");
                if (nameAttribute != null)
                {
                    try
                    {
                        refPropertyModel.Name = nameAttribute.Value;
                    }

                    catch (Exception)
                    {
                        IFWLoggerHelper.WriteWarningEntry(m_refServicesLocator, "Error while unserializing Name " + nameAttribute.Value, IFWLogPriority.Medium);
                    }
                }

                // XElement.Value concatenates all descendant text, so <Property
                // Name="A">12</Property> gives Value "12", and an empty element gives an empty
                // string rather than null.
                refPropertyModel.Value = eltPropertyElement.Value;
                return refPropertyModel;
            }

            return null;
        }

        

        /// <summary>
        /// Walks every child element of a Layer in document order. Only Pushpin children become
        /// items; anything else is logged as an invalid layer item and dropped. The layer is
        /// returned even if it ends up with no items.
        /// </summary>
        protected virtual IFWLayerModel DeserializeLayer(XElement eltLayerElement)
        {
            if (eltLayerElement.Name == "Layer")
            {
                IFWLayerModel refLayerModel = new IFWLayerModel();
                FullfillModelInfo(eltLayerElement, refLayerModel);

                foreach (XElement eltLayerItemXmlElement in eltLayerElement.Elements())
                {
                    IFWLayerItemModel refLayerItemModel = null;
                    if (eltLayerItemXmlElement.Name == "Pushpin")
                    {
                        refLayerItemModel = DeserializePushpin(eltLayerItemXmlElement);
                    }
                    else
                    {
                        IFWLoggerHelper.WriteWarningEntry(m_refServicesLocator, "Invalid Layer Item : " + eltLayerItemXmlElement.Name, IFWLogPriority.Medium);
                    }

                    // A null result is left out rather than added to Items as a null entry.
                    if (refLayerItemModel != null)
                    {
                        refLayerModel.Items.Add(refLayerItemModel);
                    }
                }

                return refLayerModel;
            }

            // Reached only for an element not named Layer; nothing is built and null is returned
            // after the warning.
            IFWLoggerHelper.WriteWarningEntry(m_refServicesLocator, "Invalid Layer element : " + eltLayerElement.Name, IFWLogPriority.Medium);
            return null;
        }

        /// <summary>
        /// Copies the GUID, Tag and Name attributes that maps, layers and pushpins share. Each is
        /// optional, and a missing one leaves that model property as it was, so this method never
        /// assigns null.
        /// </summary>
        protected virtual void FullfillModelInfo(XElement eltModelElement, IFWModel refMapModel)
        {
            // Handle Model attributes
            XAttribute guidAttribute = eltModelElement.Attribute("GUID");
            if (guidAttribute != null)
            {
                refMapModel.GUID = guidAttribute.Value;
            }

            XAttribute tagAttribute = eltModelElement.Attribute("Tag");
            if (tagAttribute != null)
            {
                refMapModel.Tag = tagAttribute.Value;
            }

            XAttribute nameAttribute = eltModelElement.Attribute("Name");
            if (nameAttribute != null)
            {
                refMapModel.Name = nameAttribute.Value;
            }
        }

        /// <summary>
        /// Creates the pushpin and delegates all attribute and position reading to
        /// FullfillPushpinInfos, which an override can extend without repeating the name check.
        /// </summary>
        protected virtual IFWPushpinModel DeserializePushpin(XElement eltPushpinElement)
        {
            if (eltPushpinElement.Name == "Pushpin")
            {
                IFWPushpinModel refPushpinModel = new IFWPushpinModel();
                FullfillPushpinInfos(eltPushpinElement, refPushpinModel);
                return refPushpinModel;
            }

            IFWLoggerHelper.WriteWarningEntry(m_refServicesLocator, "Invalid Pushpin element : " + eltPushpinElement.Name, IFWLogPriority.Medium);
            return null;
        }

        /// <summary>
        /// The common model attributes are read first; then Label, Description and ImageFile are
        /// copied as raw strings with no check of their content.
        /// </summary>
        protected virtual void FullfillPushpinInfos(XElement eltPushpinElement, IFWPushpinModel refPushpinModel)
        {
            FullfillModelInfo(eltPushpinElement, refPushpinModel);

            // Handle Pushpin attributes
            XAttribute labelAttribute = eltPushpinElement.Attribute("Label");
            if (labelAttribute != null)
            {
                refPushpinModel.Label = labelAttribute.Value;
            }

            XAttribute descriptionAttribute = eltPushpinElement.Attribute("Description");
            if (descriptionAttribute != null)
            {
                refPushpinModel.Description = descriptionAttribute.Value;
            }

            XAttribute imagefileAttribute = eltPushpinElement.Attribute("ImageFile");
            if (imagefileAttribute != null)
            {
                refPushpinModel.ImageFile = imagefileAttribute.Value;
            }

            // Handle Pushpin Position
            XElement eltPositionElement = eltPushpinElement.Element("Position");
            // Only the first child of Position is used: for a Position holding a GeodesicPosition
            // followed by a CartesianPosition, the cartesian one is ignored. An absent or empty
            // Position leaves the model's Position as it was, while an unrecognized child sets it
            // to null through DeserializePosition.
            if (eltPositionElement != null && eltPositionElement.Elements().Count() != 0)
            {
                refPushpinModel.Position = DeserializePosition(eltPositionElement.Elements().First());
            }
        }

        /// <summary>
        /// Dispatches on the element name to one of four readers. Names are matched
        /// case-sensitively, so "geodesicPosition" is not recognized.
        /// </summary>
        protected virtual IFWPositionModel DeserializePosition(XElement eltPositionElement)
        {
            if (eltPositionElement.Name == "GeodesicPosition")
            {
                return DeserializeGeodesicPosition(eltPositionElement);
            }
            
            if (eltPositionElement.Name == "CartesianPosition")
            {
                return DeserializeCartesianPosition(eltPositionElement);
            }

            if (eltPositionElement.Name == "DynamicGeodesicPosition")
            {
                return DeserializeDynamicGeodesicPosition(eltPositionElement);
            }

            if (eltPositionElement.Name == "DynamicCartesianPosition")
            {
                return DeserializeDynamicCartesianPosition(eltPositionElement);
            }

            // Covers a missing or misspelled name without logging; the caller stores this null as
            // the pushpin's position.
            return null;
        }

        /// <summary>
        /// Latitude, Longitude and Altitude are each optional and parsed separately, so one bad
        /// value does not stop the others from being read.
        /// </summary>
        protected virtual IFWGeodesicPositionModel DeserializeGeodesicPosition(XElement eltPositionElement)
        {
            if (eltPositionElement.Name == "GeodesicPosition")
            {
                IFWGeodesicPositionModel refGeodesicPositionModel = new IFWGeodesicPositionModel();

                XAttribute latitudeAttribute = eltPositionElement.Attribute("Latitude");
                if (latitudeAttribute != null)
                {
                    try
                    {
                        // InvariantCulture fixes the decimal separator to a dot, matching what
                        // IFWMapSerializer writes, so "48.85" gives 48.85 on any machine.
                        // double.Parse also accepts thousands separators by default, so "48,85"
                        // reads as 4885 instead of failing. "abc" throws FormatException, which
                        // the catch logs, leaving Latitude unchanged.
                        refGeodesicPositionModel.Latitude = double.Parse(latitudeAttribute.Value, CultureInfo.InvariantCulture);
                    }

                    catch (Exception)
                    {
                        IFWLoggerHelper.WriteWarningEntry(m_refServicesLocator, "Error while unserializing Latitude " + latitudeAttribute.Value, IFWLogPriority.Medium);
                    }
                }

                XAttribute longitudeAttribute = eltPositionElement.Attribute("Longitude");
                if (longitudeAttribute != null)
                {
                    try
                    {
                        // Longitude follows the same invariant parsing and logging rules, whether
                        // or not Latitude succeeded.
                        refGeodesicPositionModel.Longitude = double.Parse(longitudeAttribute.Value, CultureInfo.InvariantCulture);
                    }

                    catch (Exception)
                    {
                        IFWLoggerHelper.WriteWarningEntry(m_refServicesLocator, "Error while unserializing Longitude " + longitudeAttribute.Value, IFWLogPriority.Medium);
                    }
                }

                XAttribute altitudeAttribute = eltPositionElement.Attribute("Altitude");
                if (altitudeAttribute != null)
                {
                    try
                    {
                        // When Altitude is absent or unparsable, the model keeps the altitude it
                        // was constructed with.
                        refGeodesicPositionModel.Altitude = double.Parse(altitudeAttribute.Value, CultureInfo.InvariantCulture);
                    }

                    catch (Exception)
                    {
                        IFWLoggerHelper.WriteWarningEntry(m_refServicesLocator, "Error while unserializing Altitude " + altitudeAttribute.Value, IFWLogPriority.Medium);
                    }
                }

                // Returned even when no coordinate attribute was present or parsable.
                return refGeodesicPositionModel;
            }

            // Reached only when called directly with another element, since DeserializePosition
            // checks the name before dispatching.
            return null;
        }

        /// <summary>
        /// Follows the geodesic reader's pattern for the X and Y attributes. A model is returned
        /// even when neither attribute is present.
        /// </summary>
        protected virtual IFWCartesianPositionModel DeserializeCartesianPosition(XElement eltPositionElement)
        {
            if (eltPositionElement.Name == "CartesianPosition")
            {
                IFWCartesianPositionModel refCartesianPositionModel = new IFWCartesianPositionModel();

                XAttribute xAttribute = eltPositionElement.Attribute("X");
                if (xAttribute != null)
                {
                    try
                    {
                        // As with Latitude, X="12.5" yields 12.5, and text that cannot be parsed
                        // is logged and leaves X unchanged.
                        refCartesianPositionModel.X = double.Parse(xAttribute.Value, CultureInfo.InvariantCulture);
                    }

                    catch (Exception)
                    {
                        IFWLoggerHelper.WriteWarningEntry(m_refServicesLocator, "Error while unserializing X coordinate " + xAttribute.Value, IFWLogPriority.Medium);
                    }
                }


                XAttribute yAttribute = eltPositionElement.Attribute("Y");
                if (yAttribute != null)
                {
                    try
                    {
                        refCartesianPositionModel.Y = double.Parse(yAttribute.Value, CultureInfo.InvariantCulture);
                    }

                    catch (Exception)
                    {
                        IFWLoggerHelper.WriteWarningEntry(m_refServicesLocator, "Error while unserializing Y coordinate " + yAttribute.Value, IFWLogPriority.Medium);
                    }
                }

                return refCartesianPositionModel;
            }

            return null;
        }

        /// <summary>
        /// Unlike the fixed positions, these three attributes are kept as text and never parsed as
        /// numbers, so any string, including an empty one, is stored as given.
        /// </summary>
        protected virtual IFWGeodesicDynamicPositionModel DeserializeDynamicGeodesicPosition(XElement eltPositionElement)
        {
            //<DynamicGeodesicPosition LatitudeAttribute="Lat" LongitudeAttribute="Long" AltitudeAttribute="Alt"/>
            if (eltPositionElement.Name == "DynamicGeodesicPosition")
            {
                IFWGeodesicDynamicPositionModel refGeodesicPositionModel = new IFWGeodesicDynamicPositionModel();

                XAttribute latitudeAttribute = eltPositionElement.Attribute("LatitudeAttribute");
                if (latitudeAttribute != null)
                {
                    try
                    {
                        refGeodesicPositionModel.LatitudeAttribute = latitudeAttribute.Value;
                    }

                    catch (Exception)
                    {
                        IFWLoggerHelper.WriteWarningEntry(m_refServicesLocator, "Error while unserializing Latitude attribute" + latitudeAttribute.Value, IFWLogPriority.Medium);
                    }
                }

                XAttribute longitudeAttribute = eltPositionElement.Attribute("LongitudeAttribute");
                if (longitudeAttribute != null)
                {
                    try
                    {
                        refGeodesicPositionModel.LongitudeAttribute = longitudeAttribute.Value;
                    }

                    catch (Exception)
                    {
                        IFWLoggerHelper.WriteWarningEntry(m_refServicesLocator, "Error while unserializing Longitude attribute" + longitudeAttribute.Value, IFWLogPriority.Medium);
                    }
                }

                XAttribute altitudeAttribute = eltPositionElement.Attribute("AltitudeAttribute");
                if (altitudeAttribute != null)
                {
                    try
                    {
                        refGeodesicPositionModel.AltitudeAttribute = altitudeAttribute.Value;
                    }

                    catch (Exception)
                    {
                        IFWLoggerHelper.WriteWarningEntry(m_refServicesLocator, "Error while unserializing Altitude attribute" + altitudeAttribute.Value, IFWLogPriority.Medium);
                    }
                }
                return refGeodesicPositionModel;
            }

            return null;
        }

        /// <summary>
        /// Reads XAttribute and YAttribute as plain strings, mirroring the dynamic geodesic reader.
        /// Each is optional, and an absent one leaves that property untouched.
        /// </summary>
        protected virtual IFWCartesianDynamicPositionModel DeserializeDynamicCartesianPosition(XElement eltPositionElement)
        {
            if (eltPositionElement.Name == "DynamicCartesianPosition")
            {
                IFWCartesianDynamicPositionModel refCartesianPositionModel = new IFWCartesianDynamicPositionModel();

                XAttribute xAttribute = eltPositionElement.Attribute("XAttribute");
                if (xAttribute != null)
                {
                    try
                    {
                        refCartesianPositionModel.XAttribute = xAttribute.Value;
                    }

                    catch (Exception)
                    {
                        IFWLoggerHelper.WriteWarningEntry(m_refServicesLocator, "Error while unserializing XAttribute coordinate " + xAttribute.Value, IFWLogPriority.Medium);
                    }
                }

                XAttribute yAttribute = eltPositionElement.Attribute("YAttribute");
                if (yAttribute != null)
                {
                    try
                    {
                        refCartesianPositionModel.YAttribute = yAttribute.Value;
                    }

                    catch (Exception)
                    {
                        IFWLoggerHelper.WriteWarningEntry(m_refServicesLocator, "Error while unserializing YAttribute coordinate " + yAttribute.Value, IFWLogPriority.Medium);
                    }
                }
                return refCartesianPositionModel;
            }

            // Returned only for an element not named DynamicCartesianPosition, without logging.
            return null;
        }
    }
}
