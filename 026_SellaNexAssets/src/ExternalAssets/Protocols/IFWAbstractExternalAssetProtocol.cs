/*
 * Base for external asset protocols. It holds the descriptor and services locator, answers
 * property lookups from descriptor parameters and resources, and builds and caches wrappers around
 * external objects. GetPropertyValue checks parameters, then resources already created, then
 * creates a resource wrapper on first access and holds a reference on it until ClearResources.
 * CreateObjectWrapper makes primitive wrappers fresh on each call and caches every other wrapper
 * by its wrapped object until that wrapper's Disposed event removes it. Subclasses supply the
 * concrete wrapper through CreateObjectWrapperOverride.
 */
#region Namespaces

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Google.Apis.Discovery;
using Google.Apis.Discovery.Schema;
using Google.Apis.Json;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Helpers;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using System.Linq;

#endregion

namespace SellaNex.Assets.ExternalAssets.Protocols
{
    /// <summary>
    /// Base class for all external asset protocols.
    /// </summary>
    public abstract class IFWAbstractExternalAssetProtocol : IFWViewModel, IIFWExternalAssetProtocol
    {
        #region members

        /// <summary>
        /// Backing delegate for ProtocolChanged. It is replaced atomically by the event accessors
        /// rather than under a lock.
        /// </summary>
        private EventHandler m_ProtocolChanged;
        /// <summary>
        /// Resource wrappers created on demand, keyed by property name. Each holds a reference
        /// taken in GetPropertyValue and released by ClearResources.
        /// </summary>
        protected Dictionary<string, object> m_refResources;

        #endregion

        #region Abstract members

        public abstract int RequestDelay
        {
            get;
            protected set;
        }

        #endregion

        #region events

        public event EventHandler ProtocolChanged
        {
            add
            {
                EventHandler refOld;
                EventHandler refCurrent = m_ProtocolChanged;
                // Compare-exchange loop: if another thread changed the delegate between the read
                // and the swap, the loop retries with the newer value, so concurrent subscriptions
                // are not lost.
                do
                {
                    refOld = refCurrent;
                    EventHandler refNew = (EventHandler)Delegate.Combine(refOld, value);
                    refCurrent = System.Threading.Interlocked.CompareExchange(ref m_ProtocolChanged, refNew, refOld);
                }
                while (refCurrent != refOld);
            }
            remove
            {
                EventHandler refOld;
                EventHandler refCurrent = m_ProtocolChanged;
                // Same retry loop as add, applied to removal, so concurrent unsubscriptions do not
                // overwrite each other.
                do
                {
                    refOld = refCurrent;
                    EventHandler refNew = (EventHandler)Delegate.Remove(refOld, value);
                    refCurrent = System.Threading.Interlocked.CompareExchange(ref m_ProtocolChanged, refNew, refOld);
                }
                while (refCurrent != refOld);
            }
        }

        protected void RaiseProtocolChanged()
        {
            if (m_ProtocolChanged != null)
                m_ProtocolChanged(this, new EventArgs());
        }

        #endregion

        #region properties

        public IFWExternalAssetDescriptor Descriptor { get; protected set; }

        protected IIFWServicesLocator ServicesLocator { get; set; }

        #endregion

        /// <summary>
        /// Keys are the wrapped objects themselves, so lookups depend on their Equals and
        /// GetHashCode.
        /// </summary>
        protected ConcurrentDictionary<object, IFWAbstractExternalObjectWrapper> m_refUsedWrappers = new ConcurrentDictionary<object, IFWAbstractExternalObjectWrapper>();

        protected IFWAbstractExternalAssetProtocol(IIFWServicesLocator servicesLocator,
            IFWExternalAssetDescriptor descriptor)
        {
            ServicesLocator = servicesLocator;
            Descriptor = descriptor;
            // RequestDelay is assigned through the abstract property, so the derived setter runs
            // before the derived constructor body. Without a descriptor it keeps its default.
            if (descriptor != null)
            {
                RequestDelay = descriptor.RequestDelay;
            }
            m_refResources = new Dictionary<string, object>();
        }

        public virtual List<IMethod> GetTopMethods()
        {
            // empty protocol
            return null;
        }

        public virtual List<IParameter> GetTopProperties(bool bIncludeResources)
        {
            // Returns a list even when the descriptor has no parameters or resources; the list is
            // then empty.
            var refResult = new List<IParameter>();

            // parameters declared in the descriptor
            if (Descriptor.Parameters != null && Descriptor.Parameters.Count > 0)
                refResult.AddRange(Descriptor.Parameters.Values);

            // properties that are either objects or resources descriptions ...
            if (bIncludeResources && Descriptor.Resources != null && Descriptor.Resources.Count > 0)
            {
                foreach (var refResource in Descriptor.Resources.Values)
                {
                    // Each resource is presented as a parameter whose definition only references
                    // the type "object", so callers see it as an object-valued property.
                    var refPropertyDefinition = new JsonDictionary
                    {
                        {"$ref", "object"}
                    };
                    var refResource2 = Descriptor.Factory.CreateParameter(refResource.Name, refPropertyDefinition);
                    refResult.Add(refResource2);
                }
            }

            return refResult;
        }

        public virtual IParameter GetTopProperty(string propertyName, bool bIncludeResources)
        {
            var refParameters = GetTopProperties(bIncludeResources);
            if (refParameters != null)
            {
                foreach (var refParameter in refParameters)
                {
                    // Matching ignores case and returns the first hit. Parameters are added before
                    // resources, so a parameter shadows a resource with the same name.
                    if (propertyName.Equals(refParameter.Name, StringComparison.InvariantCultureIgnoreCase))
                        return refParameter;
                }
            }
            return null;
        }

        public virtual List<ISchema> GetTopEvents()
        {
            // empty protocol
            return null;
        }

        /// <summary>
        /// Lookup order: a parameter's default value, then an already created resource, then a
        /// resource created now. Names found in none of these are logged and return null.
        /// </summary>
        public virtual object GetPropertyValue(string strPropertyName)
        {
            // return values of parameters
            if (Descriptor.Parameters != null && Descriptor.Parameters.ContainsKey(strPropertyName))
                return Descriptor.Parameters[strPropertyName].DefaultValue;

            // resources get created at first access on demand.
            if (m_refResources.ContainsKey(strPropertyName))
                return m_refResources[strPropertyName];

            if (Descriptor.Resources != null && Descriptor.Resources.ContainsKey(strPropertyName))
            {
                var refResource = Descriptor.Resources[strPropertyName];
                var refTypeDescriptor = Descriptor.GetDescriptorTypeByName(refResource.Name);
                // The resource descriptor entry itself is the wrapped object, so the wrapper cache
                // is keyed by that entry.
                var refPStruct = CreateObjectWrapper(refTypeDescriptor, refResource);
                m_refResources[strPropertyName] = refPStruct;
                // This reference belongs to m_refResources and is released in ClearResources.
                refPStruct.AddReference();
                return refPStruct;
            }

            IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Property value not found " + strPropertyName, IFWLogPriority.Medium);
            return null;
        }

        public virtual bool SetPropertyValue(string strPropertyValue, object value)
        {
            IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Not implemented : Set Property Value in External Asset protocol, returning false...", IFWLogPriority.Medium);
            return false;
        }

        public virtual object InvokeDynamicMethod(string strMethodName, Dictionary<string, object> dicParameters)
        {
            IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Not implemented : Invoke Dynamic Protocol in External Asset protocol, returning null...", IFWLogPriority.Medium);
            return null;
        }

        /// <summary>
        /// Permet la création d'un wrapper d'un objet d'un type donné. (Primitif, à partir d'un Descriptor Type ou un JSON)
        /// il réalise une mise en cache des objets déjà wrappés. dans le cas d'un objet DynamicJSON, l'utilisation
        /// d'une référence unique (key dans le ConcurrentDictionary) permet de revenir sur le même objet Wrap !
        /// Avec un objet JSON, un Equals sera nécessaire pour retrouver l'objet déjà wrappé si l'objet DynamicJson
        /// a été recréer entre temps.
        /// </summary>
        public IFWAbstractExternalObjectWrapper CreateObjectWrapper(IFWTypeDescriptor wrappedObjectType,
            object wrappedObject)
        {
            // Primitive wrappers bypass the cache, so every call returns a new one. A null type
            // descriptor takes the cached path, and a null wrappedObject makes GetOrAdd throw
            // ArgumentNullException.
            if (wrappedObjectType != null && wrappedObjectType.CheckIsPrimitive())
                return new IFWExternalPrimitiveObjectWrapper(wrappedObjectType, wrappedObject, this, ServicesLocator);

            // Under concurrent calls for the same key the factory may run more than once. The
            // TryAdd inside it stores the first wrapper, and GetOrAdd then returns whatever value
            // the dictionary holds for that key.
            var refWrapper = m_refUsedWrappers.GetOrAdd(wrappedObject, key =>
            {
                var refDelegateWrapper = CreateObjectWrapperOverride(wrappedObjectType, key);
                refDelegateWrapper.InitializeWrapperFromTypeDescriptor();
                m_refUsedWrappers.TryAdd(wrappedObject, refDelegateWrapper);
                // Subscribing to Disposed lets OnWrapperDisposed evict the wrapper, so a disposed
                // wrapper is not handed out again.
                refDelegateWrapper.Disposed += OnWrapperDisposed;
                return refDelegateWrapper;
            });
            return refWrapper;
        }

        protected abstract IFWAbstractExternalObjectWrapper CreateObjectWrapperOverride(IFWTypeDescriptor wrappedObjectType,
                                                                                        object wrappedObject);

        protected virtual void OnWrapperDisposed(object sender, EventArgs eventArgs)
        {
            var refWrapper = sender as IFWAbstractExternalObjectWrapper;
            // Searches by value because the handler only knows the wrapper. When nothing matches,
            // the default pair's null key skips the removal.
            var refPair = m_refUsedWrappers.FirstOrDefault(pair => pair.Value == refWrapper);
            if (refPair.Key != null)
                m_refUsedWrappers.TryRemove(refPair.Key, out refWrapper);
        }

        public virtual IFWAbstractDynamicDCVM GetExternalAssetInstance(IFWExternalAssetSummary summary)
        {
            IFWLoggerHelper.WriteWarningEntry(
                ServicesLocator,
                "Not implemented : GetExternalAssetInstance in External Asset protocol (" +
                GetType().Name + "), returning null...", IFWLogPriority.Medium);
            return null;
        }

        public virtual void Reset()
        {
        }

        public void ClearResources()
        {
            // Null once Dispose has run, so later calls do nothing.
            if (m_refResources != null)
            {
                // Only entries that implement IIFWReferencable have a reference to release; the
                // dictionary is then emptied regardless.
                foreach (var refResource in m_refResources.Values.OfType<IIFWReferencable>())
                    refResource.RemoveReference();

                m_refResources.Clear();
            }
        }

        public override void Dispose()
        {
            // Resources are released while the dictionary still exists; only afterwards are the
            // descriptor and locator dropped.
            ClearResources();
            m_refResources = null;
            Descriptor = null;
            ServicesLocator = null;
            base.Dispose();
        }

        public virtual IIFWExternalAssetDescriptor GenerateDescriptor(string contextPath)
        {
            // Returns the current descriptor, which is null after Dispose.
            if (Descriptor != null)
                return Descriptor;
            return null;
        }
    }
}
