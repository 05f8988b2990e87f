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
    /// Represents a service to handle import from folders.
    /// </summary>
    [IFWViewModelInterface(Description = "IFolderImportersLibrary", Version = 1)]
    public interface IFolderImportersLibrary : IIFWService, IIFWServicesClient
    {
        /// <summary>
        /// List the available folder importers.
        /// </summary>
        /// <returns>The available folder importers.</returns>
        List<IFolderImporter> ListAvailableFolderImporters();
    }
}
