using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Concurrent;

namespace SellaNex.ServicesLocator
{
    /// <summary>
    /// Each service is stored under the type it was added with. Lookups by another interface are
    /// answered by scanning, and the answer is cached in the inherited-interface map.
    /// </summary>
    public class IFWServicesLocator : IIFWServicesLocator
    {
        private ConcurrentDictionary<Type, IIFWService> m_mapInheritedInterfacesToProvider = new ConcurrentDictionary<Type, IIFWService>();
        private ConcurrentDictionary<Type, IIFWService> m_mapServicesToProvider = new ConcurrentDictionary<Type, IIFWService>();

        public event EventHandler<Events.IFWGenericEventArgs<IIFWService>> ServiceAdded;
        public event EventHandler<Events.IFWGenericEventArgs<IIFWService>> ServiceRemoved;

        /// <summary>
        /// Add a service in the locator.
        /// </summary>
        public void Add<T>(T refServiceProvider) where T : class, IIFWService
        {
            // T is rejected not only on an exact match but whenever a lookup for T already finds a
            // registered service, including a cached one.
            if (HasServiceForInterface<T>())
            {
                throw new ArgumentException("Service is already added or is in conflict with another service");
            }

            m_mapServicesToProvider.TryAdd(typeof(T), refServiceProvider);

            // The locator is set before ServiceAdded fires, so handlers see the service already
            // wired to it.
            if (refServiceProvider is IIFWServicesClient)
            {
                (refServiceProvider as IIFWServicesClient).ServicesLocator = this;
            }

            // Send and event to notify that a service has been added
            ServiceAdded?.Invoke(this, new Events.IFWGenericEventArgs<IIFWService>(refServiceProvider));
        }

        /// <summary>
        /// Delete a service from the locator.
        /// </summary>
        /// <param name="TInterface">Interface of the service.</param>
        public bool Remove<T>() where T : class, IIFWService
        {
            // Only the exact type used in Add is found here; asking with an inherited interface
            // returns false.
            if (!HasService<T>())
            {
                return false;
            }

            var refServiceProvider = m_mapServicesToProvider[typeof(T)];

            if (refServiceProvider is IIFWServicesClient)
            {
                (refServiceProvider as IIFWServicesClient).ServicesLocator = null;
            }

            // Remove exported service interfaces
            var deleKeysToRemove = new System.Collections.Generic.List<Type>();
            // Cached lookups pointing at this provider are dropped; otherwise Resolve would keep
            // returning the removed service.
            foreach (var item in m_mapInheritedInterfacesToProvider)
            {
                if (item.Value == refServiceProvider)
                {
                    deleKeysToRemove.Add(item.Key);
                }
            }
            foreach (var refKeyToRemove in deleKeysToRemove)
            {
                m_mapInheritedInterfacesToProvider.TryRemove(refKeyToRemove, out _);
            }

            // Send and event to notify that a service has been removed
            ServiceRemoved?.Invoke(this, new Events.IFWGenericEventArgs<IIFWService>(refServiceProvider));

            return m_mapServicesToProvider.TryRemove(typeof(T), out _);
        }

        /// <summary>
        /// Check if a service exists
        /// </summary>
        /// <param name="TInterface">Interface of the service.</param>
        public bool HasService<T>() where T : class, IIFWService
        {
            return m_mapServicesToProvider.ContainsKey(typeof(T));
        }

        /// <summary>
        /// Check if a service exists
        /// </summary>
        /// <param name="TInterface">Interface of the service.</param>
        public bool HasServiceForInterface<T>() where T : class, IIFWService
        {
            return GetServiceForInheritedInterface<T>() != null;
        }

        /// <summary>
        /// Resolve a service
        /// </summary>
        /// <param name="TInterface">Interface of the service to retrieve.</param>
        /// <returns>Throws an ArgumentException if the service is not available.</returns>
        public T Resolve<T>() where T : class, IIFWService
        {
            var refService = GetServiceForInheritedInterface<T>();
            if (refService == null)
            {
                throw new ArgumentException("Service " + typeof(T) + " hasn't been added !");
            }
            else
            {
                return refService;
            }
        }

        /// <summary>
        /// When several registrations satisfy T, the first one in dictionary enumeration order
        /// wins. That answer stays cached until its provider is removed.
        /// </summary>
        protected T GetServiceForInheritedInterface<T>() where T : class, IIFWService
        {
            if (m_mapInheritedInterfacesToProvider.TryGetValue(typeof(T), out var refInheritedInterface))
            {
                return (T)refInheritedInterface;
            }

            foreach (var item in m_mapServicesToProvider)
            {
                if (IFWTypeHelper.IsInheritingType(item.Key, typeof(T)))
                {
                    var refInheritingType = (T)item.Value;
                    m_mapInheritedInterfacesToProvider[typeof(T)] = refInheritingType;
                    return refInheritingType;
                }
            }

            return default;
        }
    }
}
