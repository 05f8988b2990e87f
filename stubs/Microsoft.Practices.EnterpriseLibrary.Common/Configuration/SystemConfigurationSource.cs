// Stands in for Microsoft.Practices.EnterpriseLibrary.Common.Configuration.SystemConfigurationSource of
// Enterprise Library: the sections of the application configuration file.
using System.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public class SystemConfigurationSource : IConfigurationSource
    {
        public ConfigurationSection GetSection(string sectionName)
        {
            return ConfigurationManager.GetSection(sectionName) as ConfigurationSection;
        }
    }
}
