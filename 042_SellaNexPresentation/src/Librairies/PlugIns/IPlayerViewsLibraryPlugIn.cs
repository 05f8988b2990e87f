using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Presentation.Infos;
using SellaNex.Presentation.Views;
using SellaNex.Assets.Librairies.PlugIns;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.PlugIns;
using System.Collections.Generic;

namespace SellaNex.Presentation.Librairies.PlugIns
{
    /// <summary>
    /// Plug-in providing screen views to the presentation player
    /// </summary>
    [IFWViewModelInterface(Description = "IPlayerViewsLibraryPlugIn", Version = 1.0)]
    public interface IPlayerViewsLibraryPlugIn : IIFWLibraryPlugIn, IIFWPlugIn, IIFWServicesClient
    {
        /// <summary>
        /// The available screen views infos
        /// </summary>
        /// <returns>A list of screen views infos available</returns>
        List<ScreenViewInfos> ListAvailableScreenViews();

        /// <summary>
        /// Gets the infos of a screen view
        /// </summary>
        /// <param name="refScreenView">The screen view.</param>
        /// <returns>The screen view infos</returns>
        ScreenViewInfos GetInfos(ScreenViewVM refScreenView);
    }
}
