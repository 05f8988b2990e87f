// Stands in for Microsoft.Practices.EnterpriseLibrary.Common.Configuration.IConfigurationSource of
// Enterprise Library: where configuration sections are read from.
using System.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public interface IConfigurationSource
    {
        /// <summary>
        /// The section of that name, or null when the source has none.
        /// </summary>
        ConfigurationSection GetSection(string sectionName);
    }
}
