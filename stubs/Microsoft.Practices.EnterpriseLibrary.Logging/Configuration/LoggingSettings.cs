// Stands in for Microsoft.Practices.EnterpriseLibrary.Logging.Configuration.LoggingSettings of
// Enterprise Library: the loggingConfiguration section. This stand-in reads its trace listeners; the
// other attributes and elements of the section (formatters, categories, ...) are read past.
using System.Configuration;
using System.Xml;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    public class LoggingSettings : ConfigurationSection
    {
        public const string SectionName = "loggingConfiguration";

        /// <summary>
        /// The section of the source, or null when the source has none.
        /// </summary>
        public static LoggingSettings GetLoggingSettings(IConfigurationSource configurationSource)
        {
            return (LoggingSettings)configurationSource.GetSection(SectionName);
        }

        [ConfigurationProperty("listeners")]
        public TraceListenerDataCollection TraceListeners
        {
            get { return (TraceListenerDataCollection)base["listeners"]; }
        }

        protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
        {
            return true;
        }

        protected override bool OnDeserializeUnrecognizedElement(string elementName, XmlReader reader)
        {
            reader.Skip();
            return true;
        }
    }
}
