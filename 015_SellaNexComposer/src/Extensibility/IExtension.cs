using System;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extensibility
{
    /// <summary>
    /// An extension loaded into the application.
    /// </summary>
    public interface IExtension : IDisposable
    {
        /// <summary>
        /// Loads the extension.
        /// </summary>
        /// <param name="services">The services locator.</param>
        void Load(IIFWServicesLocator services);
    }
}
