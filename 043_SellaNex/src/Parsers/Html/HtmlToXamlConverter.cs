/*
 * Converts HTML text to XAML in two passes. ParseHtml drives HtmlLexicalAnalyzer and builds a
 * loose XmlElement tree, repairing its nesting as it goes. Void and self-closed tags take no
 * content, and a repeated p, li, td and the like closes its twin when that twin is the innermost
 * open element. A closing tag closes everything opened inside its match. AddBlocks, AddBlock and
 * AddInline then walk that tree and append elements in the WPF presentation namespace to a second
 * document. Each calls ApplyProperties, which maps tags, attributes and style declarations through
 * SetProperty and the ToFontSize, ToXamlColor and ToAlignment converters. The static sets and maps
 * are only read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace SellaNex.Parsers.Html
{
    /// <summary>
    /// Converts HTML (a fragment or a whole page, well-formed or not) to flow-document XAML, the
    /// reverse of HtmlFromXamlConverter: block elements become Section/Paragraph/List/Table,
    /// inline elements Span/Hyperlink/LineBreak around Runs, and tags (b, i, u, font, h1-h6...),
    /// the font/align attributes and the common style properties become the matching character and
    /// paragraph properties. Unclosed tags end with their parent, stray closing tags are dropped.
    /// </summary>
    public static class HtmlToXamlConverter
    {
        /// <summary>
        /// Every XAML element, the root included, is created in this namespace so its name resolves
        /// to the WPF type.
        /// </summary>
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        /// <summary>
        /// AddBlocks lays out children in this set as blocks; anything else, text included, is
        /// gathered into a Paragraph.
        /// </summary>
        private static readonly HashSet<string> s_setBlockTags = new HashSet<string>
        {
            "html", "body", "div", "p", "h1", "h2", "h3", "h4", "h5", "h6", "ul", "ol", "li", "table", "blockquote",
            "pre", "center", "hr", "dl", "dt", "dd", "address", "section", "article", "header", "footer", "nav", "form"
        };

        /// <summary>
        /// These become a Paragraph of inlines unless one of their children is a block; in that
        /// case they become a Section.
        /// </summary>
        private static readonly HashSet<string> s_setParagraphTags = new HashSet<string> { "p", "h1", "h2", "h3", "h4", "h5", "h6", "pre", "dt", "dd", "address", "li" };

        /// <summary>
        /// Skipped together with all their content, in both block and inline layout.
        /// </summary>
        private static readonly HashSet<string> s_setIgnoredTags = new HashSet<string> { "head", "title", "script", "style", "meta", "link", "img" };

        /// <summary>
        /// A void tag takes no content even without '/&gt;', so in "&lt;br&gt;text" the text
        /// becomes a sibling of br, not its child.
        /// </summary>
        private static readonly HashSet<string> s_setVoidTags = new HashSet<string> { "br", "hr", "img", "meta", "link", "input", "col", "area", "base", "wbr", "param" };

        // Tags closed by the next tag of the same name (<p>a<p>b, <li>a<li>b)
        private static readonly HashSet<string> s_setSelfClosingTags = new HashSet<string> { "p", "li", "tr", "td", "th", "dt", "dd", "option" };

        /// <summary>
        /// Each array holds name/value pairs that ApplyProperties reads two at a time; a heading
        /// sets both size and weight.
        /// </summary>
        private static readonly Dictionary<string, string[]> s_mapTagProperties = new Dictionary<string, string[]>
        {
            { "b", new[] { "FontWeight", "Bold" } }, { "strong", new[] { "FontWeight", "Bold" } },
            { "i", new[] { "FontStyle", "Italic" } }, { "em", new[] { "FontStyle", "Italic" } },
            { "u", new[] { "TextDecorations", "Underline" } }, { "s", new[] { "TextDecorations", "Strikethrough" } },
            { "strike", new[] { "TextDecorations", "Strikethrough" } }, { "center", new[] { "TextAlignment", "Center" } },
            { "sub", new[] { "BaselineAlignment", "Subscript" } }, { "sup", new[] { "BaselineAlignment", "Superscript" } },
            { "h1", new[] { "FontSize", "32", "FontWeight", "Bold" } }, { "h2", new[] { "FontSize", "24", "FontWeight", "Bold" } },
            { "h3", new[] { "FontSize", "19", "FontWeight", "Bold" } }, { "h4", new[] { "FontSize", "16", "FontWeight", "Bold" } },
            { "h5", new[] { "FontSize", "13", "FontWeight", "Bold" } }, { "h6", new[] { "FontSize", "11", "FontWeight", "Bold" } }
        };

        // Pixel sizes of <font size="1"> to <font size="7">
        private static readonly string[] s_astrFontSizes = { "10", "13", "16", "18", "24", "32", "48" };

        /// <summary>
        /// Returns the XAML of the HTML: a Section (or with asFlowDocument a FlowDocument) in the WPF
        /// presentation namespace, spaces kept, ready for XamlReader.Load or a XAML paste.
        /// </summary>
        public static string ConvertHtmlToXaml(string htmlString, bool asFlowDocument)
        {
            XmlDocument refXaml = new XmlDocument();
            XmlElement refRoot = refXaml.CreateElement(asFlowDocument ? "FlowDocument" : "Section", XamlNamespace);
            // Preserved space keeps the single spaces at the edges of Runs, such as the one
            // between two formatted words, when the XAML is read.
            refRoot.SetAttribute("xml:space", "preserve");
            refXaml.AppendChild(refRoot);
            AddBlocks(refRoot, ParseHtml(htmlString));
            return refXaml.OuterXml;
        }

        /// <summary>
        /// Reads the HTML into an element tree (tag and attribute names lower case, text decoded).
        /// </summary>
        private static XmlElement ParseHtml(string strHtml)
        {
            // The parse tree hangs under a detached "html" element in its own document. refCurrent
            // is the open element that takes the next text or tag, and it starts at that root.
            XmlElement refRoot = new XmlDocument().CreateElement("html");
            XmlElement refCurrent = refRoot;
            HtmlLexicalAnalyzer refLexer = new HtmlLexicalAnalyzer(strHtml);
            refLexer.GetNextToken();
            while (refLexer.TokenType != HtmlTokenType.EOF)
            {
                if (refLexer.TokenType == HtmlTokenType.Text)
                {
                    refCurrent.AppendChild(refRoot.OwnerDocument.CreateTextNode(refLexer.Token));
                    refLexer.GetNextToken();
                }
                else if (refLexer.TokenType == HtmlTokenType.OpeningTagStart)
                {
                    // ReadOpeningTag consumes the whole tag and returns the new current element:
                    // the tag itself, or the unchanged parent for an empty tag.
                    refCurrent = ReadOpeningTag(refLexer, refCurrent);
                }
                else if (refLexer.TokenType == HtmlTokenType.ClosingTagStart)
                {
                    refLexer.GetNextToken();
                    // Encoded the same way as opening tag names, so the comparison below can match
                    // them.
                    string strName = XmlConvert.EncodeLocalName(refLexer.Token);
                    // Any attributes on a closing tag are read and dropped.
                    while (refLexer.TokenType != HtmlTokenType.TagEnd && refLexer.TokenType != HtmlTokenType.EmptyTagEnd && refLexer.TokenType != HtmlTokenType.EOF)
                        refLexer.GetNextToken();
                    // Closes the nearest open element of that name and those opened inside it
                    for (XmlElement refOpen = refCurrent; refOpen != refRoot; refOpen = (XmlElement)refOpen.ParentNode)
                    {
                        // For "<b><i>x</b>y" the search passes i, matches b and makes b's parent
                        // current, so i closes too and "y" follows b. A name with no open match
                        // reaches the root and changes nothing.
                        if (refOpen.LocalName == strName)
                        {
                            refCurrent = (XmlElement)refOpen.ParentNode;
                            break;
                        }
                    }
                    // Steps past the '>' of the closing tag.
                    refLexer.GetNextToken();
                }
                else
                {
                    // Comments, doctypes and processing instructions are dropped here.
                    refLexer.GetNextToken();
                }
            }
            return refRoot;
        }

        /// <summary>
        /// Reads a tag from its name to its end, adds its element and returns the element that
        /// takes the content that follows.
        /// </summary>
        private static XmlElement ReadOpeningTag(HtmlLexicalAnalyzer refLexer, XmlElement refCurrent)
        {
            // The lexer is on OpeningTagStart and a letter always follows '<', so this read gives
            // the tag name.
            refLexer.GetNextToken();
            XmlElement refElement = refCurrent.OwnerDocument.CreateElement(XmlConvert.EncodeLocalName(refLexer.Token));
            refLexer.GetNextToken();
            while (refLexer.TokenType != HtmlTokenType.TagEnd && refLexer.TokenType != HtmlTokenType.EmptyTagEnd && refLexer.TokenType != HtmlTokenType.EOF)
            {
                // Stray tokens, such as a quoted string or an '=' with no name before it, are
                // skipped.
                if (refLexer.TokenType != HtmlTokenType.Name)
                {
                    refLexer.GetNextToken();
                    continue;
                }
                string strAttribute = XmlConvert.EncodeLocalName(refLexer.Token);
                // A name without '=', or with '=' but no value, gets an empty value, e.g. "<input
                // disabled>". A repeated name overwrites the earlier value.
                string strValue = string.Empty;
                refLexer.GetNextToken();
                if (refLexer.TokenType == HtmlTokenType.EqualSign)
                {
                    refLexer.GetNextToken();
                    if (refLexer.TokenType == HtmlTokenType.Atom || refLexer.TokenType == HtmlTokenType.Text)
                    {
                        strValue = refLexer.Token;
                        refLexer.GetNextToken();
                    }
                }
                // Names beginning with xmlns are reserved for namespace declarations in XML, so
                // they are not copied.
                if (!strAttribute.StartsWith("xmlns", StringComparison.Ordinal))
                    refElement.SetAttribute(strAttribute, strValue);
            }
            // Checked before the next read replaces TokenType.
            bool bEmpty = refLexer.TokenType == HtmlTokenType.EmptyTagEnd || s_setVoidTags.Contains(refElement.LocalName);
            // Consumes the '>' or '/>' so ParseHtml resumes at the content.
            refLexer.GetNextToken();

            // In "<li>a<li>b" the second li becomes a sibling of the first. Only the innermost
            // open element is checked, so in "<li><b>a<li>b" the second li nests inside b.
            if (refCurrent.LocalName == refElement.LocalName && s_setSelfClosingTags.Contains(refElement.LocalName))
                refCurrent = (XmlElement)refCurrent.ParentNode;
            refCurrent.AppendChild(refElement);
            return bEmpty ? refCurrent : refElement;
        }

        private static bool IsBlock(XmlNode refHtml)
        {
            return refHtml is XmlElement && s_setBlockTags.Contains(refHtml.LocalName);
        }

        private static XmlElement AddElement(XmlElement refParent, string strName)
        {
            return (XmlElement)refParent.AppendChild(refParent.OwnerDocument.CreateElement(strName, XamlNamespace));
        }

        /// <summary>
        /// Adds the content of an HTML element as blocks; text and inline elements between the
        /// blocks are gathered into paragraphs.
        /// </summary>
        private static void AddBlocks(XmlElement refXamlParent, XmlElement refHtml)
        {
            // Gathers a run of inline siblings into one Paragraph. A block sibling ends the run,
            // so text after a block starts a new Paragraph.
            XmlElement refParagraph = null;
            foreach (XmlNode refChild in refHtml.ChildNodes)
            {
                if (IsBlock(refChild))
                {
                    refParagraph = null;
                    AddBlock(refXamlParent, (XmlElement)refChild);
                }
                else if (!s_setIgnoredTags.Contains(refChild.LocalName) && (refParagraph != null || refChild is XmlElement || refChild.Value.Trim().Length > 0))
                {
                    if (refParagraph == null)
                        refParagraph = AddElement(refXamlParent, "Paragraph");
                    AddInline(refParagraph, refChild);
                }
            }
        }

        private static void AddBlock(XmlElement refXamlParent, XmlElement refHtml)
        {
            string strTag = refHtml.LocalName;
            XmlElement refBlock;
            // html and body add no element of their own: their content joins the parent, and their
            // attributes are not applied.
            if (strTag == "html" || strTag == "body")
            {
                AddBlocks(refXamlParent, refHtml);
                return;
            }
            // hr produces nothing.
            if (strTag == "hr")
                return;
            if (strTag == "ul" || strTag == "ol")
            {
                refBlock = AddElement(refXamlParent, "List");
                if (strTag == "ol")
                    refBlock.SetAttribute("MarkerStyle", "Decimal");
                // Only li elements directly inside the list become ListItems; other children of ul
                // or ol are dropped. Each item's content is laid out as blocks, so nested lists
                // are kept.
                foreach (XmlElement refItem in refHtml.SelectNodes("li"))
                    AddBlocks(ApplyProperties(AddElement(refBlock, "ListItem"), refItem), refItem);
            }
            else if (strTag == "table")
            {
                refBlock = AddElement(refXamlParent, "Table");
                XmlElement refRowGroup = AddElement(refBlock, "TableRowGroup");
                // Rows are tr children of the table or of any child element such as tbody or
                // thead, taken in document order, and everything else in the table is dropped. All
                // rows share one TableRowGroup, and each row's direct td or th children become its
                // cells.
                foreach (XmlElement refRow in refHtml.SelectNodes("tr|*/tr"))
                {
                    XmlElement refXamlRow = ApplyProperties(AddElement(refRowGroup, "TableRow"), refRow);
                    foreach (XmlElement refCell in refRow.SelectNodes("td|th"))
                        AddBlocks(ApplyProperties(AddElement(refXamlRow, "TableCell"), refCell), refCell);
                }
            }
            else if (s_setParagraphTags.Contains(strTag) && !refHtml.ChildNodes.Cast<XmlNode>().Any(IsBlock))
            {
                refBlock = AddElement(refXamlParent, "Paragraph");
                foreach (XmlNode refChild in refHtml.ChildNodes)
                    AddInline(refBlock, refChild);
            }
            else
            {
                refBlock = AddElement(refXamlParent, "Section");
                AddBlocks(refBlock, refHtml);
            }
            // The HTML element's own properties go on the block built for it, whichever branch
            // built that block.
            ApplyProperties(refBlock, refHtml);
        }

        /// <summary>
        /// Adds text as a Run, br as a LineBreak, a link as a Hyperlink and any other element as a
        /// Span with its properties (a block met inside an inline keeps only its content).
        /// </summary>
        private static void AddInline(XmlElement refXamlParent, XmlNode refHtml)
        {
            if (refHtml is XmlText)
            {
                // Each run of HTML white space collapses to one space, so "a\n  b" gives "a b";
                // this happens inside pre as well.
                string strText = Regex.Replace(refHtml.Value, "[ \t\r\n\f]+", " ");
                if (strText.Length > 0)
                    AddElement(refXamlParent, "Run").InnerText = strText;
                return;
            }
            XmlElement refElement = refHtml as XmlElement;
            if (refElement == null || s_setIgnoredTags.Contains(refElement.LocalName))
                return;
            if (refElement.LocalName == "br")
            {
                AddElement(refXamlParent, "LineBreak");
                return;
            }
            string strHref = refElement.LocalName == "a" ? refElement.GetAttribute("href") : string.Empty;
            // Only an a with a well-formed absolute href becomes a Hyperlink; a relative or
            // missing href gives a plain Span. Every other element, a block tag included, also
            // becomes a Span.
            bool bLink = Uri.IsWellFormedUriString(strHref, UriKind.Absolute);
            XmlElement refSpan = AddElement(refXamlParent, bLink ? "Hyperlink" : "Span");
            if (bLink)
                refSpan.SetAttribute("NavigateUri", strHref);
            ApplyProperties(refSpan, refElement);
            foreach (XmlNode refChild in refElement.ChildNodes)
                AddInline(refSpan, refChild);
        }

        /// <summary>
        /// Sets on the XAML element the properties given by the HTML element's tag, its font/align
        /// attributes and its style attribute.
        /// </summary>
        private static XmlElement ApplyProperties(XmlElement refXaml, XmlElement refHtml)
        {
            string[] astrTagProperties;
            // Sources are applied in the order tag, font size, face, color, align, style, and a
            // later SetAttribute replaces an earlier one. So style wins: <h1
            // style="font-size:12px"> ends with FontSize 12.
            if (s_mapTagProperties.TryGetValue(refHtml.LocalName, out astrTagProperties))
            {
                for (int i = 0; i < astrTagProperties.Length; i += 2)
                    SetProperty(refXaml, astrTagProperties[i], astrTagProperties[i + 1]);
            }
            int iFontSize;
            if (refHtml.LocalName == "font" && int.TryParse(refHtml.GetAttribute("size"), out iFontSize))
                SetProperty(refXaml, "FontSize", s_astrFontSizes[Math.Max(1, Math.Min(7, iFontSize)) - 1]);
            // face, color and align are read on every element, not only on font. A missing
            // attribute reads as the empty string, which sets nothing.
            SetProperty(refXaml, "FontFamily", refHtml.GetAttribute("face"));
            SetProperty(refXaml, "Foreground", ToXamlColor(refHtml.GetAttribute("color").Trim().ToLowerInvariant()));
            SetProperty(refXaml, "TextAlignment", ToAlignment(refHtml.GetAttribute("align").Trim().ToLowerInvariant()));

            // Each declaration is split at its first ':', so the value may itself contain ':'.
            // Text without any ':' is skipped.
            foreach (string strDeclaration in refHtml.GetAttribute("style").Split(';'))
            {
                int iColon = strDeclaration.IndexOf(':');
                if (iColon < 0)
                    continue;
                string strValue = strDeclaration.Substring(iColon + 1).Trim();
                // Property names and keyword values are compared in lower case, while font-family
                // keeps its original case.
                string strLower = strValue.ToLowerInvariant();
                int iWeight;
                switch (strDeclaration.Substring(0, iColon).Trim().ToLowerInvariant())
                {
                    case "font-weight":
                        // Numeric weights of 600 and up count as bold: "700" gives Bold and "400"
                        // gives Normal.
                        bool bBold = strLower == "bold" || strLower == "bolder" || (int.TryParse(strLower, out iWeight) && iWeight >= 600);
                        SetProperty(refXaml, "FontWeight", bBold ? "Bold" : "Normal");
                        break;
                    case "font-style":
                        SetProperty(refXaml, "FontStyle", strLower == "italic" || strLower == "oblique" ? "Italic" : "Normal");
                        break;
                    case "font-size":
                        SetProperty(refXaml, "FontSize", ToFontSize(strLower));
                        break;
                    case "font-family":
                        SetProperty(refXaml, "FontFamily", strValue.Replace("\"", string.Empty).Replace("'", string.Empty));
                        break;
                    case "color":
                        SetProperty(refXaml, "Foreground", ToXamlColor(strLower));
                        break;
                    case "background":
                    case "background-color":
                        SetProperty(refXaml, "Background", ToXamlColor(strLower));
                        break;
                    case "text-align":
                        SetProperty(refXaml, "TextAlignment", ToAlignment(strLower));
                        break;
                    case "text-decoration":
                        // Any other value, "none" included, gives null and sets nothing.
                        SetProperty(refXaml, "TextDecorations", strLower.Contains("underline") ? "Underline" : strLower.Contains("line-through") ? "Strikethrough" : null);
                        break;
                }
            }
            return refXaml;
        }

        /// <summary>
        /// Sets a property where the element has it: TextAlignment on blocks and cells, BaselineAlignment
        /// on inlines, TextDecorations on inlines and paragraphs. Empty values set nothing.
        /// </summary>
        private static void SetProperty(XmlElement refXaml, string strName, string strValue)
        {
            // Filters by element type. TextAlignment is skipped on Span, Hyperlink and TableRow;
            // BaselineAlignment is kept only on Span and Hyperlink; TextDecorations only on those
            // and on Paragraph. A font family "{x}" is written as "{}{x}", the XAML escape for a
            // literal brace.
            bool bInline = refXaml.LocalName == "Span" || refXaml.LocalName == "Hyperlink";
            if (string.IsNullOrEmpty(strValue) || (strName == "TextAlignment" && (bInline || refXaml.LocalName == "TableRow")) || (strName == "BaselineAlignment" && !bInline)
                || (strName == "TextDecorations" && !bInline && refXaml.LocalName != "Paragraph"))
                return;
            // A leading '{' would read as a markup extension
            refXaml.SetAttribute(strName, strValue.StartsWith("{", StringComparison.Ordinal) ? "{}" + strValue : strValue);
        }

        /// <summary>
        /// A CSS length (px, pt, em or a plain number) in device-independent pixels, null if none.
        /// </summary>
        private static string ToFontSize(string strValue)
        {
            // The caller passes lower-case text: a number (".5" allowed) with an optional px, pt
            // or em unit. "12pt" gives 12*96/72 = 16, "1.5em" gives 1.5*16 = 24, and "14px" or
            // "14" give 14. Keywords, percentages such as "120%", and zero give null.
            Match refMatch = Regex.Match(strValue, "^([0-9]*\\.?[0-9]+)\\s*(px|pt|em)?$");
            if (!refMatch.Success)
                return null;
            double dSize = double.Parse(refMatch.Groups[1].Value, CultureInfo.InvariantCulture);
            if (refMatch.Groups[2].Value == "pt")
                dSize *= 96.0 / 72.0;
            else if (refMatch.Groups[2].Value == "em")
                dSize *= 16;
            // Rounded to two places and written with a '.' whatever the current culture.
            return dSize > 0 ? Math.Round(dSize, 2).ToString(CultureInfo.InvariantCulture) : null;
        }

        /// <summary>
        /// A CSS colour (#rgb, #rrggbb, rgb(r,g,b) or a named colour) as XAML reads it, null if none.
        /// </summary>
        private static string ToXamlColor(string strValue)
        {
            // rgb(255, 0, 128) gives "#FF0080". Each component is capped at 255, so 300 gives FF,
            // and an rgba alpha is ignored. Percentage components fail the match.
            Match refMatch = Regex.Match(strValue, "^rgba?\\(\\s*(\\d{1,3})\\s*,\\s*(\\d{1,3})\\s*,\\s*(\\d{1,3})");
            if (refMatch.Success)
                return "#" + string.Concat(Enumerable.Range(1, 3).Select(i => Math.Min(255, int.Parse(refMatch.Groups[i].Value)).ToString("X2")));
            // #rgb and #rrggbb pass through unchanged; the callers have already lower-cased them.
            if (Regex.IsMatch(strValue, "^#([0-9a-f]{3}|[0-9a-f]{6})$"))
                return strValue;
            // Anything else is tried as a known colour name. System colours such as "window",
            // unknown names and the empty string all give null.
            System.Drawing.Color refColor = System.Drawing.Color.FromName(strValue);
            return refColor.IsKnownColor && !refColor.IsSystemColor ? refColor.Name : null;
        }

        private static string ToAlignment(string strValue)
        {
            // Only the four CSS keywords map, e.g. "justify" gives "Justify". Callers lower-case
            // the value first, and anything else gives null, so nothing is set.
            if (strValue == "left" || strValue == "right" || strValue == "center" || strValue == "justify")
                return char.ToUpperInvariant(strValue[0]) + strValue.Substring(1);
            return null;
        }
    }
}
