using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.PlugIns;
using System;
using System.ComponentModel;

namespace SellaNex.Composer.Extensibility.Services
{
    /// <summary>
    /// Defines the contract to handle loading of any attachment plug-in with category icons definitions.
    /// </summary>
    [IFWViewModelInterface(Description = "IAttachmentDesignLibrary", Version = 1)]
    public interface IAttachmentDesignLibrary : IIFWService, IIFWServicesClient
    {
        /// <summary>
        /// Returns the category icon for a triggers category key.
        /// </summary>
        /// <param name="strCategory">The category.</param>
        /// <returns>The icon if found in the contributions; <c>null</c> otherwise.</returns>
        string GetTriggerCategoryIcon(String strCategory);

        /// <summary>
        /// Returns the category icon for an actions category key.
        /// </summary>
        /// <param name="strCategory">The category.</param>
        /// <returns>The icon if found in the contributions; <c>null</c> otherwise.</returns>
        string GetActionCategoryIcon(String strCategory);
    }
}
