using System;

namespace SellaNex.ServicesLocator.Interfaces
{
    /// <summary>
    /// Represents a base interface for a class containing multiple services instances.
    /// </summary>
    public interface IIFWServicesLocator
    {
        /// <summary>
        /// Raised when a service is added to this service locator.
        /// </summary>
        event EventHandler<Events.IFWGenericEventArgs<IIFWService>> ServiceAdded;

        /// <summary>
        /// Raised when a service previously added has been removed from this service locator.
        /// </summary>
        event EventHandler<Events.IFWGenericEventArgs<IIFWService>> ServiceRemoved;

        /// <summary>
        /// Adds or replaces a service to this services locator.
        /// </summary>
        /// <typeparam name="T">Type of the service interface.</typeparam>
        /// <param name="refService">Service instance.</param>
        void Add<T>(T refService) where T : class, IIFWService;

        /// <summary>
        /// Removes a service that may be stored in this services locator.
        /// </summary>
        /// <typeparam name="T">Type of the service interface.</typeparam>
        /// <returns>True if the service that implements the T interface has been removed; false otherwise.</returns>
        bool Remove<T>() where T : class, IIFWService;

        /// <summary>
        /// Determine whether or not a specific service is stored in this service locator.
        /// </summary>
        /// <typeparam name="T">Type of the service.</typeparam>
        /// <returns>True if the service has succesfully been retrieved; false otherwise.</returns>
        bool HasService<T>() where T : class, IIFWService;

        /// <summary>
        /// Determine whether or not a specific service is stored in this service locator.
        /// </summary>
        /// <typeparam name="T">Type of the service.</typeparam>
        /// <returns>True if the service has succesfully been retrieved; false otherwise.</returns>
        bool HasServiceForInterface<T>() where T : class, IIFWService;

        /// <summary>
        /// Retrieves a service that has previously be stored in this services locator.
        /// </summary>
        /// <typeparam name="T">Type of the service to be retrived.</typeparam>
        /// <returns>An instance of the service; or null if the service was not added to this service locator.</returns>
        T Resolve<T>() where T : class, IIFWService;
    }
}
