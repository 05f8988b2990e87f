using SellaNex.Composer.Common.Perspective;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using System;

namespace SellaNex.Composer.Services
{
    /// <summary>
    /// Represents a service able to receive a perspective and to treat it.
    /// </summary>
    public interface IPlayerPerspectiveProviderService : IIFWService, IIFWServicesClient
    {
        /// <summary>
        /// Gets the current PlayerPerspectiveProvider.
        /// </summary>
        AbstractPlayerPerspectiveProviderVM PlayerPerspectiveProvider { get; }

        /// <summary>
        /// Occurs when the value of <see cref="PlayerPerspectiveProvider"/> changed.
        /// </summary>
        event IFWPropertyChangedEventHandler<AbstractPlayerPerspectiveProviderVM> PlayerPerspectiveProviderChanged;

        /// <summary>
        /// Configures the provider with the provider name.
        /// </summary>
        /// <param name="strProviderName">The name of the provider target.</param>
        bool ConfigurePlayerPerspectiveProvider(String strProviderName);
    }
}
