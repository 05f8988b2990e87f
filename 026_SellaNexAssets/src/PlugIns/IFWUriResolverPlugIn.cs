using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SellaNex.Assets.Librairies.PlugIns;
using SellaNex.Assets.Services.UriResolving;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Assets.PlugIns
{
    /// <summary>
    /// Base class for resolver plug-ins. IFWUriResolver consults them from highest Priority to
    /// lowest.
    /// </summary>
    public abstract class IFWUriResolverPlugIn : IIFWUriResolverPlugIn
    {
        #region Properties

        /// <summary>
        /// Assigned from outside; only subclasses can read it.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { protected get; set; }

        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract string Author { get; }
        public abstract int Priority { get; }
        #endregion

        #region Methods

        #region API

        /// <summary>
        /// Return null when this plug-in cannot handle the URI; the resolver then skips it.
        /// </summary>
        public abstract IFWUriResolutionInfos GetUriResolutionInfos(Uri refContractUri, Type refExceptedContractType, IFWUriResolutionConfiguration refUriResolutionConfiguration);
        /// <summary>
        /// Called on every plug-in for every resolution, not only on the one that produced the
        /// infos. The resolver ignores the returned bool.
        /// </summary>
        public abstract bool FinalizeUriResolution(IFWUriResolutionInfos refResolutionInfo, IFWUriResolutionResult refResult);

        /// <summary>
        /// Get the file path of this plugin configuration file
        /// </summary>
        /// <returns>The plugin configuration file path</returns>
        public virtual string GetConfigurationFile()
        {
            // Get the plugin dir and the executing assembly dir
            List<string> lstPaths = new List<string>();

            // The plug-in's own assembly directory is tried before this base assembly's directory.
            // For example, a type MyResolver looks for MyResolver.xml in each.
            lstPaths.Add(Path.GetDirectoryName(GetType().Assembly.Location) + @"\");
            lstPaths.Add(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\");

            // search for a configuration file named after this plugin type
            foreach (string strPath in lstPaths)
            {
                string strFilePath = strPath + GetType().Name + ".xml";
                if (File.Exists(strFilePath))
                {
                    return strFilePath;
                }
            }

            // If no configuration file was found we return null
            return null;
        }
        #endregion

        #endregion
    }
}
