using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Assets.ExternalAssets.DomainComponents;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.ExternalAssets.Protocols.Dll
{
    /// <summary>
    /// Serves the classes of .NET assemblies named in the dependencies of a descriptor: each
    /// interface asset resource names a class, whose instance is wrapped for the player.
    /// </summary>
    public class IFWExternalAssetDllProtocol : IFWAbstractExternalAssetProtocol
    {
        private readonly List<Assembly> m_lstAssemblies = new List<Assembly>();

        public override int RequestDelay { get; protected set; }

        public IFWExternalAssetDllProtocol(IIFWServicesLocator servicesLocator, IFWExternalAssetDescriptor descriptor)
            : base(servicesLocator, descriptor)
        {
            // Without a descriptor no assembly is loaded.
            if (descriptor != null)
            {
                LoadAssemblies();
            }
        }

        /// <summary>
        /// Loads every dependency ending with ".dll", in descriptor order.
        /// </summary>
        protected void LoadAssemblies()
        {
            foreach (Uri dependency in Descriptor.Dependencies)
            {
                string path = dependency.LocalPath;
                if (!path.EndsWith(".dll", StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }
                if (!System.IO.File.Exists(path))
                {
                    throw new IFWExternalAssetException("Assembly " + path + " does not exist !");
                }
                m_lstAssemblies.Add(Assembly.LoadFrom(path));
            }
        }

        /// <summary>
        /// The class of a resource: the loaded type whose full name, or else whose name, is the
        /// resource name.
        /// </summary>
        protected Type FindType(string name)
        {
            foreach (Assembly assembly in m_lstAssemblies)
            {
                Type type = assembly.GetType(name, false);
                if (type != null)
                {
                    return type;
                }
            }
            return m_lstAssemblies.SelectMany(a => a.GetExportedTypes()).FirstOrDefault(t => t.Name == name);
        }

        /// <summary>
        /// Creates an instance of the class named by the summary's resource and wraps it.
        /// </summary>
        public override IFWAbstractDynamicDCVM GetExternalAssetInstance(IFWExternalAssetSummary summary)
        {
            string name = string.IsNullOrEmpty(summary.Path) ? summary.Name : summary.Path;
            Type type = FindType(name);
            if (type == null)
            {
                throw new IFWExternalAssetException("Interface Asset '" + name + "' not found in the assemblies of the IFD file");
            }

            object instance;
            try
            {
                instance = Activator.CreateInstance(type);
            }
            catch (Exception e)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error during external asset instance creation !", e, IFWLogPriority.Medium);
                return null;
            }

            IFWTypeDescriptor typeDescriptor = Descriptor.GetDescriptorTypeByName(summary.Name) ?? IFWExplicitTypeDescriptor.GetTypeDescriptor(type);
            return CreateObjectWrapper(typeDescriptor, instance);
        }

        protected override IFWAbstractExternalObjectWrapper CreateObjectWrapperOverride(IFWTypeDescriptor wrappedObjectType, object wrappedObject)
        {
            if (wrappedObjectType != null && wrappedObjectType.CheckIsCollection())
            {
                return new IFWExternalDllCollectionWrapper(wrappedObjectType, wrappedObject, this, ServicesLocator);
            }
            return new IFWExternalAssetDllWrapper(wrappedObjectType, wrappedObject, this, ServicesLocator);
        }
    }
}
