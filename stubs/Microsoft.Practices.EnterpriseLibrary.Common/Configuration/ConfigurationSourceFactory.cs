// Stands in for Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ConfigurationSourceFactory of
// Enterprise Library: gives the configuration source of the application.
namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public static class ConfigurationSourceFactory
    {
        /// <summary>
        /// The application configuration file.
        /// </summary>
        public static IConfigurationSource Create()
        {
            return new SystemConfigurationSource();
        }
    }
}
