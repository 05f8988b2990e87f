// Stands in for Microsoft.Practices.EnterpriseLibrary.Logging.Configuration.TraceListenerData of
// Enterprise Library: one listener of the loggingConfiguration section, known by its name. The
// listener's other attributes (type, listenerDataType, formatter, ...) are accepted and not kept.
using System.Configuration;
using System.Xml;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    public class TraceListenerData : ConfigurationElement
    {
        [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
        public string Name
        {
            get { return (string)base["name"]; }
            set { base["name"] = value; }
        }

        internal void Deserialize(XmlReader reader)
        {
            DeserializeElement(reader, false);
        }

        protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
        {
            return true;
        }
    }
}
