/*
 * Helpers for recognising JSON text and for turning an XmlDocument into a JSON string by hand,
 * plus a separate route that serializes a presentation model through a JSON serializer and
 * Newtonsoft.Json. The XML conversion walks the tree recursively: StoreChildNode collects each
 * element's attributes and children into a name-to-list map, and OutputNode writes them, calling
 * back into XmlToJSONnode for nested elements. Elements named in the content list get a "__Type"
 * entry and are gathered under a shared "__Content" array. Every written value ends with ", ", and
 * the callers trim that separator after the last item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;


namespace SellaNex.Presentation.Model.Utils
{
    /// <summary>
    /// Inspired by the StackOverFlow thread:
    /// http://stackoverflow.com/questions/2491349/convert-xmldocument-to-json-with-the-same-format-as-the-msdn-json-examples-in-c
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// The conversion below uses the literal "__Content" rather than reading ContentProperty,
        /// so changing this field does not alter its output.
        /// </summary>
        public static string ContentProperty = "__Content";
        public static string ItemListProperty = "itemList";
        public static string AssetTemplateProperty = "assetTemplate";
        public static string ItemType = "itemType";
        public static string ActionType = "actionType";
        public static string ValueProperty = "value";
        public static string SpaceSequence = "spaceSequence";
        public static string Sequences = "sequences";
        public static string Alternates = "alternates";
        public static string Actions = "actions";
        public static string EffectType = "effectType";
        public static string EditionLevel = "editionLevel";
        /// <summary>
        /// Element names, matched case-sensitively, that are treated as content items: they get a
        /// "__Type" property and are grouped under "__Content" instead of under their own name.
        /// </summary>
        private static readonly List<string> CONTENT_PROPERTIES = new List<string>
        {
            "Asset",
            "Collection",
            "InvokeService",
            "Navigate",
            "SpaceRef",
            "Sequence",
            "Blur",
            "Sepia",
            "Grayscale",
            "HueRotate",
            "Brightness",
        };
        // AssetTemplate parsing
        public const string ComparisonConditions = "comparisonConditions";

        public static bool IsJson(string input)
        {
            // Only leading whitespace is skipped and only the first character is checked. For
            // example, "  [1,2" counts as JSON; the text is never parsed.
            input = input.TrimStart();
            return input.StartsWith("{") || input.StartsWith("[");
        }

        public static bool IsJsonFile(string strFilePath)
        {
            bool boResult = false;
            // A missing path yields false instead of an exception. An existing file is read in
            // full before the check.
            if (File.Exists(strFilePath))
            {
                boResult = IsJson(File.ReadAllText(strFilePath));
            }
            return boResult;
        }

        public static string XmlToJSON(XmlDocument xmlDoc)
        {

            StringBuilder sbJSON = new StringBuilder();
            sbJSON.Append("{ ");
            XmlElement e = xmlDoc.DocumentElement;
            // The attribute is added to the caller's document before conversion and stays there
            // afterwards. In the output it appears as "jsonApiNumber": "0", because attribute
            // names get their first letter lowercased.
            e.SetAttribute("JsonApiNumber", (0).ToString());
            // The root is written with its name, giving output of the form { "Root": { ... } }.
            XmlToJSONnode(sbJSON, e, true);
            sbJSON.Append("}");
            return sbJSON.ToString();
        }

        //  return the node as json and append to the passed sbJSON
        private static void XmlToJSONnode(StringBuilder sbJSON, XmlElement node, bool showNodeName)
        {

            if (showNodeName)
            {
                sbJSON.Append("\"" + SafeJSON(node.Name) + "\": ");
                // The console lines echo the same fragments and do not affect the returned string.
                Console.WriteLine("\"" + SafeJSON(node.Name) + "\": ");

            }

            sbJSON.Append("{");

            // A content-type element starts its object with its own name as "__Type", so an Asset
            // element opens as { "__Type" : "Asset", followed by its properties.
            if (IsContentProperty(node.Name))
            {
                sbJSON.Append("\"__Type\" : \"" + SafeJSON(node.Name) + "\",");
                Console.WriteLine("\"__Type\" : \"" + SafeJSON(node.Name) + "\",");
            }
            // write this node

            Dictionary<string, object> childNodeNames = new Dictionary<string, object>();

            // compile a list of attributes and the firstchildnode text values in this node
            // keyed by the attribute name, or the node name+number where 1 = first node found etc


            // go thru the attrs first
            if (node.Attributes != null)
            {
                foreach (XmlAttribute attr in node.Attributes)
                {
                    // Attributes are stored before child nodes, under their name with the first
                    // letter lowercased. An attribute Id and a child element id therefore share
                    // the key "id" and end up in one array.
                    StoreChildNode(childNodeNames, ToLowerFirstChar(attr.Name), attr.InnerText);
                }

            }

            foreach (XmlNode childNode in node.ChildNodes)
            {
                if (childNode is XmlText || childNode is XmlCDataSection)
                {
                    // Every text or CDATA child goes under "Value", so text interrupted by
                    // elements yields a "Value" array.
                    StoreChildNode(childNodeNames, "Value", childNode.InnerText);
                    
                }
                else if (childNode is XmlElement)
                {


                    // Content-type children of different kinds, such as Asset and Sequence, all
                    // land in the one "__Content" list in document order. Other elements are keyed
                    // by their unchanged name.
                    StoreChildNode(childNodeNames, IsContentProperty(childNode.Name) ? "__Content" : childNode.Name, childNode);
                }
                else
                {
                    // Other node kinds, such as comments, are only logged and produce no output.
                    SellaNex.Helpers.IFWLoggerHelper.WriteWarningEntry(null, "Unknown XML Node " + childNode.GetType() + " : " + childNode.ToString());
                }
            }

            // now output all stored info
            foreach (string childname in childNodeNames.Keys)
            {
                List<object> alChild = (List<object>)childNodeNames[childname];
                // A key with one value becomes a plain property. Repeated keys and "__Content"
                // become arrays, so content is written as an array even when it holds a single
                // item.
                if (alChild.Count == 1 && !IsContentProperty(childname))
                {

                    OutputNode(childname, alChild[0], sbJSON, true);
                }
                else
                {
                    sbJSON.Append(" \"" + SafeJSON(childname) + "\": [ ");
                    Console.WriteLine(" \"" + SafeJSON(childname) + "\": [ ");
                    
                    foreach (object objChild in alChild)
                        OutputNode(childname, objChild, sbJSON, false);
                    // Drops the ", " that OutputNode appended after the last item. For items a and
                    // b, the text "x": [ "a", "b",  becomes "x": [ "a", "b" before " ], " closes
                    // it.
                    sbJSON.Remove(sbJSON.Length - 2, 2);
                    sbJSON.Append(" ], ");
                    Console.WriteLine(" ], ");
                }
            }

            // clean up extra comma!

            if (childNodeNames.Count > 0)
                sbJSON.Remove(sbJSON.Length - 2, 2);

            // The removal above trims the trailing ", " of the last property. It is skipped when
            // nothing was stored, so the opening "{" is kept.
            sbJSON.Append(" }");
        }

        //  Store a childs node or attribute data into a list for named item


        private static void StoreChildNode(Dictionary<string, object> childNodeNames, string nodeName, object nodeValue)
        {
            if (nodeValue is XmlElement)
            {
                XmlNode checkNode = (XmlNode)nodeValue;

                // Only elements without attributes are collapsed: an empty one such as <Tag/>
                // becomes null, and one holding a single text node such as <Title>Hi</Title>
                // becomes the string "Hi". Elements with attributes, several children or a CDATA
                // child stay elements and are written as objects.
                if (checkNode.Attributes != null && checkNode.Attributes.Count == 0)
                {
                    XmlNodeList nl = checkNode.ChildNodes;
                    if (nl.Count == 0)
                    {
                        nodeValue = null; // empty node
                    }
                else if (nl.Count == 1 && nl[0] is XmlText)
                    {
                        nodeValue = ((XmlText)nl[0]).InnerText;
                    }
                }
            }

            List<object> AL;
            // The first occurrence of a name creates its list, and later ones append to it,
            // keeping the order in which they were stored.
            if (!childNodeNames.ContainsKey(nodeName))
            {
                AL = new List<object>();
                childNodeNames[nodeName] = AL;
            }
            else
            {
                AL = (List<object>)childNodeNames[nodeName];
            }
            AL.Add(nodeValue);
        }

        //  Output node data to the json string builder
        private static void OutputNode(string childname, object alChild, StringBuilder sbJSON, bool showNodeName)
        {

            // Null is written as the JSON literal null and strings as escaped, quoted text.
            // Anything else is cast to XmlElement and converted recursively.
            if (alChild == null)
            {

                if (showNodeName)
                {
                    sbJSON.Append("\"" + SafeJSON(childname) + "\": ");
                    Console.WriteLine("\"" + SafeJSON(childname) + "\": ");
                }
                sbJSON.Append("null");
            }
            else if (alChild is string)
            {

                if (showNodeName)
                {
                    sbJSON.Append("\"" + SafeJSON(childname) + "\": ");
                    Console.WriteLine("\"" + SafeJSON(childname) + "\": ");
                }

                string sChild = (string)alChild;
                sbJSON.Append("\"" + SafeJSON(sChild) + "\"");
                Console.WriteLine(SafeJSON(sChild));
            }
            else
                XmlToJSONnode(sbJSON, (XmlElement)alChild, showNodeName);
            
        // The separator is written in every case and is removed by the caller after the last
        // property or array item.
        sbJSON.Append(", ");

        }

        // Make a string safe for JSON
        private static string SafeJSON(string sIn)
        {

            StringBuilder sbOut = new StringBuilder(sIn.Length);

            foreach (char ch in sIn)
            {
                if (Char.IsControl(ch) || ch == '\'')
                {
                    int ich = ch;
                    sbOut.Append(@"\u" + ich.ToString("x4"));
                    continue;
                }
                else if (ch == '\"' || ch == '\\' || ch == '/')
                {
                    // Quote, backslash and forward slash keep their character but gain a preceding
                    // backslash, so a/b becomes a\/b.
                    sbOut.Append('\\');
                }
                sbOut.Append(ch);
            }
            return sbOut.ToString();
        }

	    private static bool IsContentProperty(string propertyName)
	    {
	        // The match is case-sensitive, so "asset" is not a content property. "__Content" also
	        // counts, so the grouped key is always written as an array.
	        return CONTENT_PROPERTIES.Contains(propertyName) || "__Content".Equals(propertyName);
	    }

	    public static string ToLowerFirstChar(string str)
	    {
            // Lowercases only the first character, using the invariant culture, and keeps the
            // rest; "JsonApiNumber" becomes "jsonApiNumber".
            return char.ToLowerInvariant(str[0]) + str.Substring(1);
        }
		#region to json
        /// <summary>
        /// Independent of the XML conversion: the JsonSerializer, given the model's services
        /// locator, first turns the model into an intermediate object, and Newtonsoft.Json then
        /// turns that object into text.
        /// </summary>
        public static string SerializeToJSON(Visuals.PresentationModel refPresentationModel)
        {
            // parse model to json
            var json = new Json.JsonSerializer { ServicesLocator = refPresentationModel.ServicesLocator }.SerializeToJSON(refPresentationModel);
            return Newtonsoft.Json.JsonConvert.SerializeObject(json);
        }
#endregion
    }
}
