using System.Configuration;

namespace SellaNex.Network.Datasets
{
    /// <summary>
    /// The DataSets element of the TelveFenServer configuration: whether the data sets service
    /// runs, and where it keeps the data sets.
    /// </summary>
    public class IFWDataSetsServiceConfiguration : ConfigurationElement
    {
        [ConfigurationProperty("IsEnabled", DefaultValue = false, IsRequired = false)]
        public bool IsEnabled
        {
            get { return (bool)base["IsEnabled"]; }
            set { base["IsEnabled"] = value; }
        }

        /// <summary>
        /// Folder of the data sets; environment variables are expanded. Empty for the default
        /// folder under the application's permanent temporary directory.
        /// </summary>
        [ConfigurationProperty("Path", DefaultValue = "", IsRequired = false)]
        public string Path
        {
            get { return (string)base["Path"]; }
            set { base["Path"] = value; }
        }
    }
}
