using System.Collections.Generic;
using System.Linq;
using SellaNex.Composer.Contracts.Services;
using SellaNex.ServicesLocator.Interfaces.PlugIns;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extensibility.PlugIns
{
    /// <summary>
    /// Defines the contract of a plug-in to handle imports of libraries from directories.
    /// </summary>
    public interface IFolderImporterPlugIn : IIFWPlugIn, IIFWServicesClient
    {
        /// <summary>
        /// Lists the available folder importers.
        /// </summary>
        /// <returns>The available folder importers.</returns>
        List<IFolderImporter> ListAvailableFolderImporters();
    }
}
