using System.Configuration;
using System.ServiceModel.Configuration;
using SellaNex.Network.AutoUpdate;
using SellaNex.Network.Datasets;

namespace SellaNex.Network
{
    /// <summary>
    /// Represents the Telvefen server configuration.
    /// </summary>
    public class TelveFenServerConfiguration : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets the endpoints that describes the way to reach the server.
        /// </summary>
        /// <value>
        /// The endpoints.
        /// </value>
        [ConfigurationProperty("endpoints", IsDefaultCollection = true)]
        public ChannelEndpointElementCollection Endpoints
        {
            // The endpoints are the default collection, so endpoint entries may appear directly
            // inside this element without a wrapping tag.
            get { return (ChannelEndpointElementCollection)base["endpoints"]; }
            set { base["endpoints"] = value; }
        }

        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        /// <value>
        /// The key.
        /// </value>
        [ConfigurationProperty("key", IsRequired = true)]
        public string Key
        {
            // Required: loading a configuration without a key attribute fails when the section is
            // read.
            get { return (string)base["key"]; }
            set { base["key"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the application.
        /// </summary>
        /// <value>
        /// The name of the application.
        /// </value>
        [ConfigurationProperty("ApplicationName", IsRequired = false)]
        public string ApplicationName
        {
            get { return (string)base["ApplicationName"]; }
            set { base["ApplicationName"] = value; }
        }

        /// <summary>
        /// Gets or sets the Mc.
        /// </summary>
        /// <value>
        /// The Mc.
        /// </value>
        [ConfigurationProperty("Mc", DefaultValue = "https://portal.example", IsRequired = false)]
        public string McUrl
        {
            get { return (string)base["Mc"]; }
            set { base["Mc"] = value; }
        }

        /// <summary>
        /// Derived from McUrl, not stored in the configuration, so it cannot be set in the config
        /// file.
        /// </summary>
        public string SharingUrl
        {
            get
            {
                // The default portal address maps to a separate sharing address; any other
                // configured portal address is used as the sharing address unchanged.
                return McUrl == "https://portal.example" ? "https://sharing.example/xp/v2" : McUrl;
            }
        }
        #region AutoUpdate
        /// <summary>
        /// Auto update configuration
        /// </summary>
        [ConfigurationProperty("AutoUpdate", DefaultValue = null, IsRequired = false)]
        public IFWAutoUpdateServiceConfiguration AutoUpdate
        {
            // Optional; when the element is absent this returns the configuration system's default
            // element, not a value read from the file.
            get { return (IFWAutoUpdateServiceConfiguration)base["AutoUpdate"]; }
            set { base["AutoUpdate"] = value; }
        }

        #endregion

        #region DataSets
        /// <summary>
        /// Datasets configuration
        /// </summary>
        [ConfigurationProperty("DataSets", DefaultValue = null, IsRequired = false)]
        public IFWDataSetsServiceConfiguration DataSets
        {
            get { return (IFWDataSetsServiceConfiguration)base["DataSets"]; }
            set { base["DataSets"] = value; }
        }

        #endregion

    }



}
