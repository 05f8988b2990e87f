using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.PlugIns;
using System;
using System.Collections.Generic;

namespace SellaNex.Composer.Extensibility.PlugIns
{
    /// <summary>
    /// Defines the contract for a plug-in giving category icons to the main application's tool box.
    /// </summary>
    [IFWViewModelInterface(Description = "IAttachementDesignLibraryPlugIn", Version = 1)]
    public interface IAttachmentDesignLibraryPlugIn : IIFWPlugIn, IIFWServicesClient
    {
        #region Methods

        /// <summary>
        /// Returns the contributed triggers categories icon definitions.
        /// </summary>
        /// <returns>The icon definitions by categories.</returns>
        /// <remarks>
        /// Should return a fresh list of <see cref="CategoryIconDefinition"/> on every call.
        /// </remarks>
        List<CategoryIconDefinition> GetTriggerCategoryIconDefinitions();

        /// <summary>
        /// Returns the contributed actions categories icon definitions.
        /// </summary>
        /// <returns>The icon definitions by categories.</returns>
        /// <remarks>
        /// Should return a fresh list of <see cref="CategoryIconDefinition"/> on every call.
        /// </remarks>
        List<CategoryIconDefinition> GetActionCategoryIconDefinitions();
        #endregion
    }
}
