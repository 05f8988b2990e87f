/*
 * Base for plug-ins that publish the concrete domain component view-model classes found in an
 * assembly. InitializePlugInRessources stores the services locator and scans the assembly into a
 * list of infos and a type-keyed map. ListAvailableDomainComponents returns the list, GetInfos
 * reads the map, and ListAvailableDomainComponentsForContract filters the list by inheritance.
 */
namespace SellaNex.Assets.PlugIns
{
    using SellaNex.Assets.DomainComponents;
    using SellaNex.Assets.Infos;
    using SellaNex.Assets.Librairies.PlugIns;
    using SellaNex.Helpers;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.ServicesLocator.Interfaces.Logger;
    using SellaNex.ServicesLocator.Interfaces.PlugIns;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public abstract class IFWDomainComponentsLibraryPlugIn : IIFWDomainComponentsLibraryPlugIn
    {
        #region Properties

        public IIFWServicesLocator ServicesLocator { protected get; set; }

        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract string Author { get; }

        #endregion

        #region IIFWDomainComponentsLibraryPlugIn

        public virtual void InitializePlugInRessources(IIFWServicesLocator refServicesLocator, Assembly refAssembly)
        {
            // The locator must be in place before the scan, which logs through it.
            this.ServicesLocator = refServicesLocator;
            this.PrepareDomainComponentsInfos(refAssembly);
        }

        public List<IFWDomainComponentInfos> ListAvailableDomainComponents()
        {
            // Returns the internal list instance, not a copy.
            return this.m_lstDomainComponentInfos;
        }

        public List<IFWDomainComponentInfos> ListAvailableDomainComponentsForContract(IFWContractInfos refContractInfos)
        {
            var lstResult = new List<IFWDomainComponentInfos>();

            foreach (IFWDomainComponentInfos refDomainComponentInfos in this.m_lstDomainComponentInfos)
                if (IFWTypeHelper.IsInheritingType(refDomainComponentInfos.Type, refContractInfos.Type))
                    lstResult.Add(refDomainComponentInfos);

            return lstResult;
        }

        public IFWDomainComponentInfos GetInfos(Type typDomainComponent)
        {
            // Returns null for types not found in the scan or lacking infos.
            if (this.m_mapDomainComponentTypeToDomainComponentInfos.ContainsKey(typDomainComponent))
                return this.m_mapDomainComponentTypeToDomainComponentInfos[typDomainComponent];
            return null;
        }
        #endregion

        #region Protected members
        protected void PrepareDomainComponentsInfos(Assembly refCurrentAssembly = null)
        {
            // Defaults to the assembly of the concrete plug-in subclass.
            if (refCurrentAssembly == null)
                refCurrentAssembly = this.GetType().Assembly;

            //Fetch all types defining domain components in the assembly
            var types = refCurrentAssembly.GetTypes().Where(item => IFWTypeHelper.IsInheritingType(item, typeof(IFWDomainComponentVM)) && !item.IsAbstract);

            // Replaced on each scan; the map keeps entries from earlier scans and overwrites those
            // found again.
            this.m_lstDomainComponentInfos = new List<IFWDomainComponentInfos>();

            //Get a IFWDomainComponentInfos object for each domain component type and store it in the internal lists and maps
            foreach (Type type in types)
            {
                IFWDomainComponentInfos infos = IFWDomainComponentInfos.GetInfosForType(type);
                // Both collections receive the same infos object, keyed in the map by the scanned
                // type.
                if (infos != null)
                {
                    this.m_lstDomainComponentInfos.Add(infos);
                    this.m_mapDomainComponentTypeToDomainComponentInfos[type] = infos;
                }
                else if (!type.IsAbstract && !type.IsGenericType)
                {
                    string strMessage = "IFWDomainComponentsLibraryPlugIn.PrepareDomainComponentsInfos : In plug-in '" + this.Name + "' :"
                                      + "The domain component type '" + type + "' doesn't define any information and, thus, is not available for presentation.";
                    IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, strMessage, IFWLogPriority.Low);
                }
            }
        }

        #endregion

        #region Protected attributes

        protected List<IFWDomainComponentInfos> m_lstDomainComponentInfos = new List<IFWDomainComponentInfos>();
        protected Dictionary<Type, IFWDomainComponentInfos> m_mapDomainComponentTypeToDomainComponentInfos = new Dictionary<Type, IFWDomainComponentInfos>();

        #endregion
    }
}
