using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Presentation.Infos;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Views;
using System.Collections.Generic;

namespace SellaNex.Presentation.Services
{
    /// <summary>
    /// Presentation player services dedicated to the screen views library
    /// </summary>
    [IFWViewModelInterface(Description = "IPlayerViewsLibrary", Version = 1.0)]
    public interface IPlayerViewsLibrary : IIFWService, IIFWServicesClient
    {
        /// <summary>
        /// The available screen views infos
        /// </summary>
        /// <returns>A list of screen views infos available</returns>
        List<ScreenViewInfos> ListAvailableScreenViews(); 
        /// <summary>
        /// Gets the default screen view infos
        /// </summary>
        /// <returns>An IFW asset adapter model</returns>
        ScreenViewInfos GetDefaultScreenView();

        /// <summary>
        /// Create a new screen view
        /// </summary>
        /// <param name="refGroupViewInfos">The infos of the screen view to create</param>
        /// <returns>A screen view created</returns>
        ScreenViewVM CreateScreenView(ScreenViewInfos refGroupViewInfos);

        /// <summary>
        /// Two lookups for the same infos: one from a live screen view, the other by name without
        /// needing a view.
        /// </summary>
        ScreenViewInfos GetScreenInfos(ScreenViewVM refScreenView);
        /// <summary>
        /// Looks up the infos by name. Use this when only the name of the screen view is known.
        /// </summary>
        ScreenViewInfos GetScreenInfos(string strName);
    }
}
