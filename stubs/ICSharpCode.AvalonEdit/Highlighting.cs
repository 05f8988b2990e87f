// Stands in for AvalonEdit's highlighting (ICSharpCode.AvalonEdit.Highlighting and .Xshd): reads
// the name of a .xshd syntax definition.
using System.Xml;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
        string Name { get; }
    }

    public class HighlightingManager
    {
        private static readonly HighlightingManager s_refInstance = new HighlightingManager();

        public static HighlightingManager Instance
        {
            get { return s_refInstance; }
        }
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    public static class HighlightingLoader
    {
        private class XshdDefinition : IHighlightingDefinition
        {
            public string Name { get; set; }
        }

        /// <summary>Reads the root SyntaxDefinition element's name attribute.</summary>
        public static IHighlightingDefinition Load(XmlReader reader, HighlightingManager resolver)
        {
            reader.MoveToContent();
            return new XshdDefinition { Name = reader.GetAttribute("name") };
        }
    }
}
