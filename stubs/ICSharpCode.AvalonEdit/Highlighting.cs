// Stands in for AvalonEdit's highlighting (ICSharpCode.AvalonEdit.Highlighting and .Xshd): reads
// the name of a .xshd syntax definition and registers it by that name.
using System.Collections.Generic;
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
        private readonly Dictionary<string, IHighlightingDefinition> m_dicDefinitions = new Dictionary<string, IHighlightingDefinition>();

        public static HighlightingManager Instance
        {
            get { return s_refInstance; }
        }

        public IHighlightingDefinition GetDefinition(string name)
        {
            IHighlightingDefinition definition;
            return m_dicDefinitions.TryGetValue(name, out definition) ? definition : null;
        }

        internal void Register(IHighlightingDefinition definition)
        {
            if (!string.IsNullOrEmpty(definition.Name))
                m_dicDefinitions[definition.Name] = definition;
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
            var definition = new XshdDefinition { Name = reader.GetAttribute("name") };
            if (resolver != null)
                resolver.Register(definition);
            return definition;
        }
    }
}
