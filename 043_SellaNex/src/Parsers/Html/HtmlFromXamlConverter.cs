/*
 * Converts flow-document XAML to HTML by walking the XML tree recursively and writing into one
 * StringBuilder. Each element either maps to an HTML tag through s_mapTags, with its attributes
 * turned into a CSS style, or is passed through so that only its children are written. Elements
 * whose names contain a dot are skipped together with their content. Text is HTML-encoded on the
 * way out, and colours and font sizes are converted to CSS form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace SellaNex.Parsers.Html
{
    /// <summary>
    /// Converts flow-document XAML (a FlowDocument or Section, as a TextRange saves it) to HTML:
    /// blocks become div/p/lists/tables, inlines become span/b/i/u/a/br, and the common character
    /// and paragraph properties become inline styles. Property elements (Paragraph.X) and unknown
    /// elements' own tags are dropped, their content is kept.
    /// </summary>
    public static class HtmlFromXamlConverter
    {
        /// <summary>
        /// Keyed by local name, so the XAML namespace or prefix does not matter; List is written as
        /// ul and switched to ol in WriteElement for ordered markers.
        /// </summary>
        private static readonly Dictionary<string, string> s_mapTags = new Dictionary<string, string>
        {
            { "FlowDocument", "div" }, { "Section", "div" }, { "Paragraph", "p" },
            { "Run", "span" }, { "Span", "span" }, { "Bold", "b" }, { "Italic", "i" }, { "Underline", "u" },
            { "Hyperlink", "a" }, { "List", "ul" }, { "ListItem", "li" }, { "Table", "table" },
            { "TableRowGroup", "tbody" }, { "TableRow", "tr" }, { "TableCell", "td" }, { "LineBreak", "br" }
        };

        /// <summary>
        /// Returns the HTML of the XAML; with bAsFullDocument the result is a whole html/body page,
        /// else the fragment alone. Empty XAML gives an empty string.
        /// </summary>
        public static string ConvertXamlToHtml(string strXamlString, bool bAsFullDocument)
        {
            // Null or empty input gives an empty string; any other input must be well-formed XML,
            // since LoadXml throws on anything else.
            if (string.IsNullOrEmpty(strXamlString))
                return string.Empty;

            XmlDocument refXaml = new XmlDocument();
            // Kept so whitespace between inlines survives loading; WriteElement then writes only
            // text and significant whitespace nodes.
            refXaml.PreserveWhitespace = true;
            refXaml.LoadXml(strXamlString);

            StringBuilder refHtml = new StringBuilder();
            if (bAsFullDocument)
                refHtml.Append("<html><body>");
            WriteElement(refXaml.DocumentElement, refHtml);
            if (bAsFullDocument)
                refHtml.Append("</body></html>");
            return refHtml.ToString();
        }

        private static void WriteElement(XmlElement refElement, StringBuilder refHtml)
        {
            // Property elements (Paragraph.Inlines, Table.Columns...) carry no content of their own
            if (refElement.LocalName.Contains("."))
                return;

            // Stays null for names missing from the map; such an element gets no tag but its
            // children are still written.
            string strTag;
            s_mapTags.TryGetValue(refElement.LocalName, out strTag);
            if (strTag == "ul" && IsOrderedMarker(refElement.GetAttribute("MarkerStyle")))
                strTag = "ol";

            if (strTag != null)
            {
                refHtml.Append('<').Append(strTag);
                // Only an a element gets an href, and only when NavigateUri is present.
                if (strTag == "a" && refElement.HasAttribute("NavigateUri"))
                    refHtml.Append(" href=\"").Append(Encode(refElement.GetAttribute("NavigateUri"))).Append('"');
                string strStyle = GetStyle(refElement);
                if (strStyle.Length > 0)
                    refHtml.Append(" style=\"").Append(Encode(strStyle)).Append('"');
                refHtml.Append('>');
                // A line break has no content or closing tag, so it ends here.
                if (strTag == "br")
                    return;
            }

            // A Run may hold its text in a Text attribute instead of child text; that text is
            // written before any children.
            if (refElement.LocalName == "Run" && refElement.HasAttribute("Text"))
                refHtml.Append(Encode(refElement.GetAttribute("Text")));

            foreach (XmlNode refChild in refElement.ChildNodes)
            {
                if (refChild is XmlElement)
                    WriteElement((XmlElement)refChild, refHtml);
                else if (refChild is XmlText || refChild is XmlSignificantWhitespace)
                    refHtml.Append(Encode(refChild.Value));
            }

            // Closes only what was opened, so unknown elements add no tags.
            if (strTag != null)
                refHtml.Append("</").Append(strTag).Append('>');
        }

        private static bool IsOrderedMarker(string strMarkerStyle)
        {
            // GetAttribute returns an empty string when MarkerStyle is missing, so the checks
            // never see null. Decimal and the Latin and Roman styles, such as UpperRoman, give ol;
            // Disc, Circle and others stay ul.
            return strMarkerStyle == "Decimal" || strMarkerStyle.EndsWith("Latin", StringComparison.Ordinal) || strMarkerStyle.EndsWith("Roman", StringComparison.Ordinal);
        }

        private static string GetStyle(XmlElement refElement)
        {
            StringBuilder refStyle = new StringBuilder();
            // Styles follow the attribute order of the element; attributes not listed below are
            // ignored.
            foreach (XmlAttribute refAttribute in refElement.Attributes)
            {
                string strValue = refAttribute.Value;
                switch (refAttribute.LocalName)
                {
                    case "FontWeight":
                        refStyle.Append("font-weight:").Append(strValue.ToLowerInvariant()).Append(';');
                        break;
                    case "FontStyle":
                        refStyle.Append("font-style:").Append(strValue.ToLowerInvariant()).Append(';');
                        break;
                    case "FontSize":
                        // A bare number gets px, so "12" becomes "font-size:12px;", while "12pt"
                        // is kept as written.
                        refStyle.Append("font-size:").Append(strValue).Append(IsNumber(strValue) ? "px;" : ";");
                        break;
                    case "FontFamily":
                        refStyle.Append("font-family:").Append(strValue).Append(';');
                        break;
                    case "Foreground":
                        refStyle.Append("color:").Append(ToCssColor(strValue)).Append(';');
                        break;
                    case "Background":
                        refStyle.Append("background-color:").Append(ToCssColor(strValue)).Append(';');
                        break;
                    case "TextAlignment":
                        refStyle.Append("text-align:").Append(strValue.ToLowerInvariant()).Append(';');
                        break;
                    case "TextDecorations":
                        // Underline is tested first, so a value with both decorations gives only
                        // underline.
                        if (strValue.IndexOf("Underline", StringComparison.OrdinalIgnoreCase) >= 0)
                            refStyle.Append("text-decoration:underline;");
                        else if (strValue.IndexOf("Strikethrough", StringComparison.OrdinalIgnoreCase) >= 0)
                            refStyle.Append("text-decoration:line-through;");
                        break;
                }
            }
            return refStyle.ToString();
        }

        private static bool IsNumber(string strValue)
        {
            double dValue;
            return double.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue);
        }

        /// <summary>
        /// XAML writes colours as #AARRGGBB; CSS reads #RRGGBB (named colours pass as they are).
        /// </summary>
        private static string ToCssColor(string strValue)
        {
            // Example: "#FF112233" becomes "#112233"; a six-digit "#112233" or a name such as
            // "Red" is returned unchanged.
            if (strValue.Length == 9 && strValue[0] == '#')
                return "#" + strValue.Substring(3);
            return strValue;
        }

        private static string Encode(string strText)
        {
            // The ampersand is replaced first, so the entities added after it are not escaped
            // again; "a<b" becomes "a&lt;b".
            return strText.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }
    }
}
