using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces.PlugIns;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Contracts.Services;

namespace SellaNex.Composer.Extensibility.Services
{
    /// <summary>
    /// Represents a service to handle import from PowerPoint slides.
    /// </summary>
    [IFWViewModelInterface(Description = "IPPTImportersLibrary", Version = 1)]
    public interface IPPTImportersLibrary : IIFWService, IIFWServicesClient
    {
        /// <summary>
        /// List the available PowerPoint importers.
        /// </summary>
        /// <returns>The available PowerPoint importers.</returns>
        List<IPowerPointImporter> ListAvailablePPTImporters();
    }
}
