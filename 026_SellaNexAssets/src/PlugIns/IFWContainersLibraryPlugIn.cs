/*
 * Base for plug-ins that publish container metadata found in an assembly, in three separate
 * catalogues. Container families and container variations are both taken from interface types, and
 * container interfaces are taken from concrete container view-model classes.
 * InitializePlugInRessources stores the services locator first, because each scan logs types
 * lacking infos through it, then runs the three scans in turn. Each scan fills a list, which the
 * matching query returns, and a type-keyed map.
 */
namespace SellaNex.Assets.PlugIns
{
    using SellaNex.Assets.Containers;
    using SellaNex.Assets.Containers.Families;
    using SellaNex.Assets.Containers.Variations;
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

    public abstract class IFWContainersLibraryPlugIn : IIFWContainersLibraryPlugIn
    {
        #region Properties

        public IIFWServicesLocator ServicesLocator { protected get; set; }

        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract string Author { get; }

        #endregion

        #region IIFWContainersLibraryPlugIn

        public virtual void InitializePlugInRessources(IIFWServicesLocator refServicesLocator, Assembly refAssembly)
        {
            // Must come before the scans, which pass the locator to the logger.
            this.ServicesLocator = refServicesLocator;
            this.PrepareContainerFamiliesInfos(refAssembly);
            this.PrepareContainerVariationsInfos(refAssembly);
            this.PrepareContainersInfos(refAssembly);
        }

        /// <summary>
        /// Returns the internal list without copying; it stays empty until initialization has run.
        /// </summary>
        public List<IFWContainerFamilyInfos> ListAvailableContainerFamilies()
        {
            return this.m_lstContainerFamilyInfos;
        }

        /// <summary>
        /// Returns the live internal list, so a caller that modifies it changes what later queries
        /// see.
        /// </summary>
        public List<IFWContainerVariationInfos> ListAvailableContainerVariations()
        {
            return this.m_lstContainerVariationInfos;
        }

        public List<IFWContainerInterfaceInfos> ListAvailableContainerInterfaces()
        {
            return this.m_lstContainerInterfaceInfos;
        }

        #endregion

        #region Protected members

        protected void PrepareContainerFamiliesInfos(Assembly refCurrentAssembly = null)
        {
            if (refCurrentAssembly == null)
                refCurrentAssembly = this.GetType().Assembly;

            //Fetch all types defining container families in the assembly
            var types = refCurrentAssembly.GetTypes().Where(item => IFWTypeHelper.IsInheritingType(item, typeof(IIFWContainerFamily)) && item.IsInterface);

            // A fresh list is built for each scan, but the map is not cleared, so a repeated scan
            // overwrites entries for types found again.
            this.m_lstContainerFamilyInfos = new List<IFWContainerFamilyInfos>();

            //Get a IFWContainerFamilyInfos object for each container family type and store it in the internal lists and maps
            foreach (Type type in types)
            {
                // A null result means the type defines no information, as the logged message
                // states; the type is then left out of both collections.
                IFWContainerFamilyInfos infos = IFWContainerFamilyInfos.GetInfosForType(type);
                if (infos != null) {
                    this.m_lstContainerFamilyInfos.Add(infos);
                    this.m_mapContainerFamilyTypeToContainerFamilyInfos[type] = infos;
                } else {
                    string strMessage = "IFWContainerInterfacesLibraryPlugIn.PrepareContainerFamiliesInfos : In plug-in '" + this.Name + "' :"
                                      + "The container family type '" + type.ToString() + "' doesn't define any information and, thus, is not available for presentation.";
                    IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, strMessage, IFWLogPriority.Low);
                }
            }
        }

        protected void PrepareContainerVariationsInfos(Assembly refCurrentAssembly = null)
        {
            if (refCurrentAssembly == null)
                refCurrentAssembly = this.GetType().Assembly;

            //Fetch all types defining container variations in the assembly
            var types = refCurrentAssembly.GetTypes().Where(item => IFWTypeHelper.IsInheritingType(item, typeof(IIFWContainerVariation)) && item.IsInterface);

            this.m_lstContainerVariationInfos = new List<IFWContainerVariationInfos>();

            //Get a IFWContainerVariationInfos object for each container variation type and store it in the internal lists and maps
            foreach (Type type in types)
            {
                IFWContainerVariationInfos infos = IFWContainerVariationInfos.GetInfosForType(type);
                if (infos != null)
                {
                    this.m_lstContainerVariationInfos.Add(infos);
                    this.m_mapContainerVariationTypeToContainerVariationInfos[type] = infos;
                }
                else
                {
                    string strMessage = "IFWContainerInterfacesLibraryPlugIn.PrepareContainerVariationsInfos : In plug-in '" + this.Name + "' :"
                                      + "The container interface type '" + type.ToString() + "' doesn't define any information and, thus, is not available for presentation.";
                    IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, strMessage, IFWLogPriority.Low);
                }
            }
        }

        protected void PrepareContainersInfos(Assembly refCurrentAssembly = null)
        {
            if (refCurrentAssembly == null)
                refCurrentAssembly = this.GetType().Assembly;

            //Fetch all types defining container interfaces in the assembly
            var types = refCurrentAssembly.GetTypes().Where(item => IFWTypeHelper.IsInheritingType(item, typeof(IFWContainerVM)) && !item.IsAbstract);

            this.m_lstContainerInterfaceInfos = new List<IFWContainerInterfaceInfos>();

            //Get a IFWContainerInterfaceInfos object for each container interface type and store it in the internal lists and maps
            foreach (Type type in types)
            {
                IFWContainerInterfaceInfos infos = IFWContainerInterfaceInfos.GetInfosForType(type);
                if (infos != null)
                {
                    this.m_lstContainerInterfaceInfos.Add(infos);
                    this.m_mapContainerInterfaceTypeToContainerInterfaceInfos[type] = infos;
                }
                else if (!type.IsAbstract && !type.IsGenericType)
                {
                    string strMessage = "IFWContainerInterfacesLibraryPlugIn.PrepareContainerInterfacesInfos : In plug-in '" + this.Name + "' :"
                                      + "The container interface type '" + type.ToString() + "' doesn't define any information and, thus, is not available for presentation.";
                    IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, strMessage, IFWLogPriority.Low);
                }
            }
        }

        #endregion

        #region Protected attributes

        /// <summary>
        /// Each list and map pair is filled in parallel by one scan. The list keeps discovery order
        /// for the query methods, and the map gives lookup by type.
        /// </summary>
        protected List<IFWContainerFamilyInfos> m_lstContainerFamilyInfos = new List<IFWContainerFamilyInfos>();
        protected Dictionary<Type, IFWContainerFamilyInfos> m_mapContainerFamilyTypeToContainerFamilyInfos = new Dictionary<Type, IFWContainerFamilyInfos>();

        protected List<IFWContainerVariationInfos> m_lstContainerVariationInfos = new List<IFWContainerVariationInfos>();
        protected Dictionary<Type, IFWContainerVariationInfos> m_mapContainerVariationTypeToContainerVariationInfos = new Dictionary<Type, IFWContainerVariationInfos>();

        protected List<IFWContainerInterfaceInfos> m_lstContainerInterfaceInfos = new List<IFWContainerInterfaceInfos>();
        protected Dictionary<Type, IFWContainerInterfaceInfos> m_mapContainerInterfaceTypeToContainerInterfaceInfos = new Dictionary<Type, IFWContainerInterfaceInfos>();

        #endregion
    }
}
