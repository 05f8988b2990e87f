using System.Collections.Generic;
using System.Linq;
using SellaNex.Composer.Contracts.Services;
using SellaNex.ServicesLocator.Interfaces.PlugIns;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extensibility.PlugIns
{
    /// <summary>
    /// Defines the contract of a plug-in to handle imports from PowerPoint slides.
    /// </summary>
    public interface IPowerPointImporterPlugIn : IIFWPlugIn, IIFWServicesClient
    {
        /// <summary>
        /// List the available PowerPoint importers.
        /// </summary>
        /// <returns>The available PowerPoint importers.</returns>
        List<IPowerPointImporter> ListAvailablePPTImporters();
    }
}
