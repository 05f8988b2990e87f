/*
 * Names the XML elements and attributes that make up a map document: map, configuration, layers,
 * positions in geodesic or Cartesian form, pushpins and properties. All members are string
 * constants.
 */
#region using directives

using System.Xml;
using System.Xml.Linq;
using System.Windows;

#endregion

namespace SellaNex.Maps.Xml
{
    public static class IFWMapTokensDefinition
    {
        /// <summary>
        /// Because these are const fields, each value is copied into every assembly that references
        /// it, so a changed value takes effect elsewhere only after those assemblies are rebuilt.
        /// </summary>
        public const string c_strGUIDAttribute = "GUID";
        public const string c_strTagAttribute = "Tag";
        public const string c_strNameAttribute = "Name";
        public const string c_strMapElement = "Map";
        public const string c_strConfigurationElement = "Configuration";

        public const string c_strLayersElement = "Layers";
        public const string c_strLayerElement = "Layer";

        /// <summary>
        /// The geodesic form carries three coordinate attributes (latitude, longitude, altitude),
        /// while the Cartesian form carries two (X and Y).
        /// </summary>
        public const string c_strPositionElement = "Position";
        public const string c_strGeodesicPositionElement = "GeodesicPosition";
        public const string c_strGeodesicPositionElementLatitudeAttribute = "Latitude";
        public const string c_strGeodesicPositionElementLongitudeAttribute = "Longitude";
        public const string c_strGeodesicPositionElementAltitudeAttribute = "Altitude";

        public const string c_strCartesianPositionElement = "CartesianPosition";
        public const string c_strCartesianPositionElementXAttribute = "X";
        public const string c_strCartesianPositionElementYAttribute = "Y";

        /// <summary>
        /// The dynamic forms use attribute names ending in "Attribute", so they never match the
        /// plain coordinate names such as "X" or "Latitude".
        /// </summary>
        public const string c_strDynamicCartesianPositionElement = "DynamicCartesianPosition";
        public const string c_strDynamicCartesianPositionElementXAttribute = "XAttribute";
        public const string c_strDynamicCartesianPositionElementYAttribute = "YAttribute";

        public const string c_strDynamicGeodesicPositionElement = "DynamicGeodesicPosition";
        public const string c_strDynamicGeodesicPositionElementLatitudeAttribute = "LatitudeAttribute";
        public const string c_strDynamicGeodesicPositionElementLongitudeAttribute = "LongitudeAttribute";
        public const string c_strDynamicGeodesicPositionElementAltitudeAttribute = "AltitudeAttribute";
        
        public const string c_strPushpinElement = "Pushpin";
        public const string c_strPushpinElementLabelAttribute = "Label";
        public const string c_strPushpinElementDescriptionAttribute = "Description";
        public const string c_strPushpinElementImageFileAttribute = "ImageFile";

        /// <summary>
        /// This attribute name has the same value, "Name", as c_strNameAttribute.
        /// </summary>
        public const string c_strPropertyElement = "Property";
        public const string c_strPropertyNameAttribute = "Name";
    }
}
