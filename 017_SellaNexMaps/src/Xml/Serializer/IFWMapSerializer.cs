/*
 * Writes an IFWMapModel back into the layout IFWMapDeserializer reads: a Map element carrying
 * GUID, Tag and Name, a Configuration of Property elements, and a Layers list of Layer and Pushpin
 * elements, each with a Position child. The model is fixed at construction. WriteToFile and
 * WriteToString each build a fresh XDocument from it through SerializeMap, so every call reflects
 * the model's contents at that moment. Each level calls the method for the level below, and
 * SerializeModel writes the shared attributes at every level. No schema validation is applied on
 * output.
 */
using System.Xml;
using System.Xml.Linq;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Maps.Model;
using SellaNex.Helpers;
using SellaNex.Maps.Model.Position;
using System.Globalization;

namespace SellaNex.Maps.Xml.Serializer
{
    public class IFWMapSerializer
    {
        /*
         * Protected members
         */
        protected IFWMapModel m_refMapModel;
        protected IIFWServicesLocator m_refServicesLocator;

        //////////////////////////////////////////////////
        // Constructor
        //////////////////////////////////////////////////
        public IFWMapSerializer(IFWMapModel refMapModel,
            IIFWServicesLocator refServicesLocator)
        {
            m_refMapModel = null;
            m_refMapModel = refMapModel;
            m_refServicesLocator = refServicesLocator;
        }

        //////////////////////////////////////////////////
        // Methods
        //////////////////////////////////////////////////
        public bool WriteToFile(string strFileName)
        {
            // Any failure while building or saving, such as a null GUID or an unwritable path,
            // surfaces as an exception, so true is the only value this method returns.
            XDocument doc = new XDocument();
            doc.Add(SerializeMap(m_refMapModel));
            doc.Save(strFileName);
            
            return true;
        }

        /// <summary>
        /// Returns the mapdata stored in the serializer's map model
        /// in XML format.
        /// </summary>
        /// <returns>The XML string which corresponds to the map model's data.</returns>
        public string WriteToString()
        {
            XDocument doc = new XDocument();
            doc.Add(SerializeMap(m_refMapModel));

            // XDocument.ToString returns indented XML without the XML declaration.
            return doc.ToString();
        }

        /// <summary>
        /// Configuration and Layers are emitted even when empty, and their children keep the order
        /// of the model's collections.
        /// </summary>
        protected XElement SerializeMap(IFWMapModel refMapModel)
        {
            XElement eltMapElement = new XElement("Map");
            SerializeModel(refMapModel, eltMapElement);

            // Handle Map Configuration
            XElement eltConfigurationElement = new XElement("Configuration");
            eltMapElement.Add(eltConfigurationElement);

            foreach (IFWMapPropertyModel refMapPropertyModel in refMapModel.Properties)
            {
                // A null Value gives an empty Property element, which the deserializer reads back
                // as an empty string. SetAttributeValue with a null Name adds no attribute, so
                // that property reads back without a name.
                XElement eltPropertyElement = new XElement("Property", refMapPropertyModel.Value);
                eltPropertyElement.SetAttributeValue("Name", refMapPropertyModel.Name);
                eltConfigurationElement.Add(eltPropertyElement);
            }

            XElement eltLayersParentElement = new XElement("Layers");
            eltMapElement.Add(eltLayersParentElement);

            foreach (IFWLayerModel refLayerModel in refMapModel.Layers)
            {
                XElement eltLayerElement = SerializeLayer(refLayerModel);
                eltLayersParentElement.Add(eltLayerElement);
            }
            return eltMapElement;
        }
        

        /// <summary>
        /// A null GUID or Tag makes the XAttribute constructor throw; a null Name is not written.
        /// </summary>
        protected void SerializeModel(IFWModel refModel, XElement eltModel)
        {
            // Handle Model attributes
            XAttribute guidAttribute = new XAttribute("GUID", refModel.GUID);
            eltModel.Add(guidAttribute);

            XAttribute tagAttribute = new XAttribute("Tag", refModel.Tag);
            eltModel.Add(tagAttribute);

            eltModel.SetAttributeValue("Name", refModel.Name);
        }

        /// <summary>
        /// Only items that are IFWPushpinModel, including any derived type, are written, and always
        /// as a Pushpin element. Any other item type is dropped without a warning, so it is lost
        /// after a save and reload.
        /// </summary>
        protected XElement SerializeLayer(IFWLayerModel refLayerModel)
        {
            XElement eltLayerElement = new XElement("Layer");
            SerializeModel(refLayerModel, eltLayerElement);

            foreach (IFWLayerItemModel refLayerItemModel in refLayerModel.Items)
            {
                XElement eltLayerItemXmlElement = null;
                if (refLayerItemModel is IFWPushpinModel)
                {
                    eltLayerItemXmlElement = SerializePushpin(refLayerItemModel as IFWPushpinModel);
                }

                if (eltLayerItemXmlElement != null)
                {
                    eltLayerElement.Add(eltLayerItemXmlElement);
                }
            }

            return eltLayerElement;
        }


        /// <summary>
        /// Label, Description and ImageFile each go through the XAttribute constructor, which
        /// throws ArgumentNullException on a null value, so all three must be set before saving.
        /// </summary>
        protected XElement SerializePushpin(IFWPushpinModel refPushpinModel)
        {
            // Create node
            XElement eltPushpinElement = new XElement("Pushpin");
            SerializeModel(refPushpinModel, eltPushpinElement);

            // Handle Pushpin properties
            XAttribute labelAttribute = new XAttribute("Label", refPushpinModel.Label);
            eltPushpinElement.Add(labelAttribute);

            XAttribute descriptionAttribute = new XAttribute("Description", refPushpinModel.Description);
            eltPushpinElement.Add(descriptionAttribute);

            XAttribute imagefileAttribute = new XAttribute("ImageFile", refPushpinModel.ImageFile);
            eltPushpinElement.Add(imagefileAttribute);

            // Handle Pushpin position
            XElement eltPositionElement = new XElement("Position");
            // Position is written even when the model has no position or an unsupported position
            // type, and then stays empty. On reload, the deserializer's empty-Position check
            // leaves the pushpin's Position unset.
            eltPushpinElement.Add(eltPositionElement);

            if (refPushpinModel.Position != null)
            {
                XElement eltXmlPositionElement = SerializePosition(refPushpinModel.Position);
                if (eltXmlPositionElement != null)
                {
                    eltPositionElement.Add(eltXmlPositionElement);
                }
            }
            return eltPushpinElement;
        }
        
        /// <summary>
        /// The type tests run in this order and the first match decides the element, so a model
        /// that derives from one of the earlier types is written as that type. An unmatched type
        /// returns null.
        /// </summary>
        protected XElement SerializePosition(IFWPositionModel refPositionModel)
        {
            if (refPositionModel is IFWGeodesicPositionModel)
            {
                return SerializeGeodesicPosition(refPositionModel as IFWGeodesicPositionModel);
            }

            if (refPositionModel is IFWCartesianPositionModel)
            {
                return SerializeCartesianPosition(refPositionModel as IFWCartesianPositionModel);
            }

            if (refPositionModel is IFWGeodesicDynamicPositionModel)
            {
                return SerializeDynamicGeodesicPosition(refPositionModel as IFWGeodesicDynamicPositionModel);
            }

            if (refPositionModel is IFWCartesianDynamicPositionModel)
            {
                return SerializeDynamicCartesianPosition(refPositionModel as IFWCartesianDynamicPositionModel);
            }

            return null;
        }

        protected XElement SerializeGeodesicPosition(IFWGeodesicPositionModel refGeodesicPositionModel)
        {
            XElement eltPositionElement = new XElement("GeodesicPosition");

            // InvariantCulture always writes a dot as the decimal separator, matching the
            // deserializer's parse. Under fr-FR, current-culture text would be "48,85", which the
            // deserializer would read back as 4885.
            XAttribute latitudeAttribute = new XAttribute("Latitude", refGeodesicPositionModel.Latitude.ToString(CultureInfo.InvariantCulture));
            eltPositionElement.Add(latitudeAttribute);

            XAttribute longitudeAttribute = new XAttribute("Longitude", refGeodesicPositionModel.Longitude.ToString(CultureInfo.InvariantCulture));
            eltPositionElement.Add(longitudeAttribute);

            XAttribute altitudeAttribute = new XAttribute("Altitude", refGeodesicPositionModel.Altitude.ToString(CultureInfo.InvariantCulture));
            eltPositionElement.Add(altitudeAttribute);

            return eltPositionElement;
        }

        protected XElement SerializeCartesianPosition(IFWCartesianPositionModel refCartesianPositionModel)
        {
            // X and Y are always written, with the same invariant formatting as the geodesic
            // writer.
            XElement eltPositionElement = new XElement("CartesianPosition");

            XAttribute xAttribute = new XAttribute("X", refCartesianPositionModel.X.ToString(CultureInfo.InvariantCulture));
            eltPositionElement.Add(xAttribute);

            XAttribute yAttribute = new XAttribute("Y", refCartesianPositionModel.Y.ToString(CultureInfo.InvariantCulture));
            eltPositionElement.Add(yAttribute);

            return eltPositionElement;
        }

        /// <summary>
        /// The three stored attribute names are written as text and all three always appear. A null
        /// one fails at its ToString call and the save aborts with an exception.
        /// </summary>
        protected XElement SerializeDynamicGeodesicPosition(IFWGeodesicDynamicPositionModel refDynamicGeodesicPositionModel)
        {
            //<DynamicGeodesicPosition LatitudeAttribute="Lat" LongitudeAttribute="Long" AltitudeAttribute="Alt"/>
            XElement eltPositionElement = new XElement("DynamicGeodesicPosition");

            XAttribute latitudeAttribute = new XAttribute("LatitudeAttribute", refDynamicGeodesicPositionModel.LatitudeAttribute.ToString(CultureInfo.InvariantCulture));
            eltPositionElement.Add(latitudeAttribute);

            XAttribute longitudeAttribute = new XAttribute("LongitudeAttribute", refDynamicGeodesicPositionModel.LongitudeAttribute.ToString(CultureInfo.InvariantCulture));
            eltPositionElement.Add(longitudeAttribute);

            XAttribute altitudeAttribute = new XAttribute("AltitudeAttribute", refDynamicGeodesicPositionModel.AltitudeAttribute.ToString(CultureInfo.InvariantCulture));
            eltPositionElement.Add(altitudeAttribute);

            return eltPositionElement;
        }

        /// <summary>
        /// Writes XAttribute and YAttribute as text, mirroring the dynamic geodesic writer; a null
        /// value likewise fails at its ToString call.
        /// </summary>
        protected XElement SerializeDynamicCartesianPosition(IFWCartesianDynamicPositionModel refDynamicCartesianPositionModel)
        {
            XElement eltPositionElement = new XElement("DynamicCartesianPosition");

            XAttribute xAttribute = new XAttribute("XAttribute", refDynamicCartesianPositionModel.XAttribute.ToString(CultureInfo.InvariantCulture));
            eltPositionElement.Add(xAttribute);

            XAttribute yAttribute = new XAttribute("YAttribute", refDynamicCartesianPositionModel.YAttribute.ToString(CultureInfo.InvariantCulture));
            eltPositionElement.Add(yAttribute);

            return eltPositionElement;
        }
    }
}
