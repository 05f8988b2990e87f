/*
 * Tests conversion of HTML to flow-document XAML by flattening the result into one string per run:
 * its text and the formatting it inherits, with line breaks as newlines. The first test checks a
 * well-formed page, including a round trip through HtmlFromXamlConverter. The second checks that
 * broken markup still yields a Section that keeps its text and inherited bold, and sets no
 * attribute from unparseable style values.
 */
using System.Linq;
using System.Xml;
using SellaNex.Parsers.Html;
using Xunit;

namespace Program.Tests
{
    public class HtmlToXamlConverterTests
    {
        private static XmlDocument Load(string xaml, out XmlNamespaceManager ns)
        {
            // Keeps whitespace-only text nodes, so the InnerText comparisons see every space the
            // converter wrote.
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(xaml);
            ns = new XmlNamespaceManager(doc.NameTable);
            // XPath needs a prefix to match names in a namespace, so x is bound to the WPF
            // presentation namespace used by the converter's elements.
            ns.AddNamespace("x", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            return doc;
        }

        // Each run's text with the formatting it inherits, and line breaks, as the rich text box shows them
        private static string[] Describe(string xaml)
        {
            XmlNamespaceManager ns;
            // Runs and breaks stay in document order. For each property, the nearest element that
            // sets it, the run itself or an ancestor, gives the value, or an empty string when
            // none does. For example, a bold run inside an Arial paragraph gives
            // "bold|Bold||Arial||".
            return Load(xaml, out ns).SelectNodes("//x:Run|//x:LineBreak", ns).Cast<XmlElement>().Select(run =>
                run.LocalName == "LineBreak" ? "\n" : run.InnerText + string.Concat(new[] { "FontWeight", "FontStyle", "FontFamily", "FontSize", "Foreground" }
                    .Select(p => "|" + (run.SelectSingleNode("ancestor-or-self::*[@" + p + "][1]/@" + p) as XmlAttribute)?.Value))).ToArray();
        }

        [Fact]
        public void Html_GivesTheSectionCallersRead_AndComesBackThroughHtmlFromXaml()
        {
            string xaml = HtmlToXamlConverter.ConvertHtmlToXaml("<html><body><p style=\"font-family:Arial\">Plain <b>bold</b> and <i>it&amp;alic</i><br>next</p>"
                + "<p><font face=\"Verdana\" size=\"4\" color=\"#ff0000\">red</font></p></body></html>", false);

            XmlNamespaceManager ns;
            var doc = Load(xaml, out ns);
            Assert.Equal("Section", doc.DocumentElement.LocalName);
            Assert.Equal(2, doc.SelectNodes("/x:Section/x:Paragraph", ns).Count);
            string[] runs = Describe(xaml);
            // The br becomes its own line break between runs, the entity is decoded into a literal
            // ampersand, and font size 4 is expected as FontSize 18.
            Assert.Equal(new[] { "Plain |||Arial||", "bold|Bold||Arial||", " and |||Arial||", "it&alic||Italic|Arial||", "\n", "next|||Arial||", "red|||Verdana|18|#ff0000" }, runs);

            // Saved as HTML by HtmlFromXamlConverter and read again, it keeps its text and formatting
            Assert.Equal(runs, Describe(HtmlToXamlConverter.ConvertHtmlToXaml(HtmlFromXamlConverter.ConvertXamlToHtml(xaml, false), false)));
        }

        [Fact]
        public void MalformedHtml_StillGivesASection()
        {
            string xaml = HtmlToXamlConverter.ConvertHtmlToXaml("<div><p>one <b>two<p>three</i></div> a < b &amp; <span style=\"color:bogus;font-size:x\">", false);

            XmlNamespaceManager ns;
            var doc = Load(xaml, out ns);
            // No text is lost or reordered by the unclosed p and b, the stray closing i, the bare
            // '<' or the entity.
            Assert.Equal("one twothree a < b & ", doc.DocumentElement.InnerText);
            // "three" opens a new paragraph while b is still open. The run's grandparent must
            // still carry Bold, so the open b continues past the implicit paragraph break.
            Assert.Equal("Bold", ((XmlElement)doc.SelectSingleNode("//x:Run[.='three']/..", ns).ParentNode).GetAttribute("FontWeight"));
            // The span's colour and font-size values cannot be parsed, so neither Foreground nor
            // FontSize may appear anywhere.
            Assert.Null(doc.SelectSingleNode("//@Foreground|//@FontSize", ns));
        }
    }
}
