/*
 * Builds one catalog of container families, variations and interfaces, and answers lookups against
 * it. The constructor loads it once: built-in default entries come first, then each plug-in's
 * entries in plug-in order. The query methods search the three cached lists. Type-based lookups go
 * straight to the static GetInfosForType helpers instead. GetContainerInterfaceInfos pairs a
 * family with a variation, falling back when the requested variation is missing.
 * CreateContainerInterface then turns the chosen interface into a view model that carries this
 * library's services locator.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SellaNex.Assets.Containers;
using SellaNex.Assets.Containers.Families;
using SellaNex.Assets.Containers.Variations;
using SellaNex.Assets.Containers.Containers;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Librairies.PlugIns;

using SellaNex.Extensibility;
using SellaNex.Extensibility.Libraries;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

using SellaNex.Helpers;

namespace SellaNex.Assets.Librairies
{
    public class IFWContainersLibrary : IFWPlugInsLibrary<IIFWContainersLibraryPlugIn>, SellaNex.Assets.Services.IIFWContainersLibrary, IIFWService, IIFWServicesClient
    {
        #region IIFWContainersLibrary members
        /// <summary>
        /// The three lists are parallel catalogs. An interface entry links a family Type to a
        /// variation Type, and the family-based queries filter on those links.
        /// </summary>
        protected List<IFWContainerInterfaceInfos> m_lstContainerInterfaceInfos = new List<IFWContainerInterfaceInfos>();
        protected List<IFWContainerFamilyInfos> m_lstContainerFamilyInfos = new List<IFWContainerFamilyInfos>();
        protected List<IFWContainerVariationInfos> m_lstContainerVariationInfos = new List<IFWContainerVariationInfos>();

        /// <summary>
        /// The catalog is built once here, after the base constructor has stored the services
        /// locator. Nothing shown rebuilds it later.
        /// </summary>
        public IFWContainersLibrary(IIFWServicesLocator refServicesLocator) :
            base(refServicesLocator)
        {
            UpdateAvailableContainerInfosList();
        }

        /// <summary>
        /// Returns the live cached list rather than a copy, so a caller that changes it also
        /// changes what later lookups in this library see.
        /// </summary>
        public List<IFWContainerFamilyInfos>ListAvailableContainerFamilies()
        {
            return m_lstContainerFamilyInfos;
        }


        public List<IFWContainerVariationInfos> ListAvailableContainerVariations()
        {
            return m_lstContainerVariationInfos;
        }
        /// <summary>
        /// Resolves the name through GetContainerFamilyInfos(string). It returns null when no
        /// family matches, rather than an empty list.
        /// </summary>
        public List<IFWContainerVariationInfos> ListAvailableContainerVariationsForFamily(String strFamily)
        {
            IFWContainerFamilyInfos refContainerFamilyInfos = GetContainerFamilyInfos(strFamily);
            if (refContainerFamilyInfos != null)
                return ListAvailableContainerVariationsForFamily(refContainerFamilyInfos);
            return null;
        }
        /// <summary>
        /// Variations are collected from the interface entries, not from
        /// m_lstContainerVariationInfos. A variation appears only if some interface pairs it with
        /// this family. For example, interfaces (F,A), (F,Default), (F,A) give [A, Default]. Order
        /// is the first appearance in the interface list.
        /// </summary>
        public List<IFWContainerVariationInfos> ListAvailableContainerVariationsForFamily(IFWContainerFamilyInfos refFamilyInfos)
        {
            List<Type> lstTypeAlreadyAdded = new List<Type>();
            List<IFWContainerVariationInfos> lstReturn = new List<IFWContainerVariationInfos>();

            Type refContainerFamily = refFamilyInfos.Type;
            foreach (IFWContainerInterfaceInfos refContainerInterfaceInfos in m_lstContainerInterfaceInfos)
            {
                // The Type list de-duplicates variations so that several interfaces sharing one
                // variation add it only once.
                if (refContainerInterfaceInfos.Family == refContainerFamily && !lstTypeAlreadyAdded.Contains(refContainerInterfaceInfos.Variation))
                {
                    lstTypeAlreadyAdded.Add(refContainerInterfaceInfos.Variation);
                    lstReturn.Add(IFWContainerVariationInfos.GetInfosForType(refContainerInterfaceInfos.Variation));
                }
            }

            return lstReturn;
        }
        public List<IFWContainerInterfaceInfos> ListAvailableContainerInterfaces()
        {
            return m_lstContainerInterfaceInfos;
        }

        public List<IFWContainerInterfaceInfos> ListAvailableContainerInterfacesForFamily(String strFamily)
        {
            IFWContainerFamilyInfos refContainerFamilyInfos = GetContainerFamilyInfos(strFamily);
            if (refContainerFamilyInfos != null)
                return ListAvailableContainerInterfacesForFamily(refContainerFamilyInfos);
            return null;
        }

        /// <summary>
        /// Filters on the family Type, so the result can be empty but is never null.
        /// </summary>
        public List<IFWContainerInterfaceInfos> ListAvailableContainerInterfacesForFamily(IFWContainerFamilyInfos refFamilyInfos)
        {
            Type typContainerFamily = refFamilyInfos.Type;
            return m_lstContainerInterfaceInfos.Where(item => item.Family == typContainerFamily).ToList();
        }


        /// <summary>
        /// The interface's Type is created through its parameterless constructor and cast to
        /// IFWContainerVM. The services locator is assigned before the instance is returned, so
        /// callers receive a ready-wired view model.
        /// </summary>
        public IFWContainerVM CreateContainerInterface(IFWContainerInterfaceInfos refContainerInterfaceInfos)
        {
            IFWContainerVM refContainer = (IFWContainerVM)Activator.CreateInstance(refContainerInterfaceInfos.Type);
            refContainer.ServicesLocator = ServicesLocator;
            return refContainer;
        }

        public IFWContainerFamilyInfos GetContainerFamilyInfos(Type typContainerFamily)
        {
            return IFWContainerFamilyInfos.GetInfosForType(typContainerFamily);
        }
        /// <summary>
        /// The names are compared after upper-casing both sides, so "Default" and "DEFAULT" match.
        /// When names repeat, the first entry wins, which is a built-in default entry ahead of any
        /// plug-in entry.
        /// </summary>
        public IFWContainerFamilyInfos GetContainerFamilyInfos(String strName)
        {
            return m_lstContainerFamilyInfos.Where(item => item.Name.ToUpper() == strName.ToUpper()).FirstOrDefault();
        }

        public IFWContainerVariationInfos GetContainerVariationInfos(Type typContainerVariation)
        {
            return IFWContainerVariationInfos.GetInfosForType(typContainerVariation);
        }
        public IFWContainerVariationInfos GetContainerVariationInfos(String strName)
        {
            return m_lstContainerVariationInfos.Where(item => item.Name.ToUpper() == strName.ToUpper()).FirstOrDefault();
        }

        public IFWContainerInterfaceInfos GetContainerInterfaceInfos(Type typContainerInterface)
        {
            return IFWContainerInterfaceInfos.GetInfosForType(typContainerInterface);
        }
        public IFWContainerInterfaceInfos GetContainerInterfaceInfos(String strName)
        {
            return m_lstContainerInterfaceInfos.Where(item => item.Name.ToUpper() == strName.ToUpper()).FirstOrDefault();
        }
        /// <summary>
        /// In strict mode, the exact family and variation pair is required, and a null variation
        /// yields null. Otherwise a variation is picked in this order: the requested one if the
        /// family offers it, then the default variation, then the family's first variation. The
        /// method then recurses in strict mode with that choice. For example, if B is requested for
        /// a family offering [A, Default], Default is chosen.
        /// </summary>
        public IFWContainerInterfaceInfos GetContainerInterfaceInfos(IFWContainerFamilyInfos refFamilyInfos, IFWContainerVariationInfos refVariationInfos, bool bStrictSearch)
        {
            if (bStrictSearch)
            {
                if (refVariationInfos != null)
                {
                    return m_lstContainerInterfaceInfos.Where(item => item.Family == refFamilyInfos.Type && item.Variation == refVariationInfos.Type).FirstOrDefault();
                }
                else
                {
                    return null;
                }
            }
            else
            {

                IFWContainerVariationInfos refUserVariationInfos = null;

                // Get the container variations available for the family
                List<IFWContainerVariationInfos> lstAvailableContainerVariationsForFamily = ListAvailableContainerVariationsForFamily(refFamilyInfos);

                // A requested variation that the family does not offer is silently ignored here,
                // and the fallbacks below take over.
                if (refVariationInfos != null && lstAvailableContainerVariationsForFamily.Contains(refVariationInfos))
                    refUserVariationInfos = refVariationInfos;

                // If container variation not specified (default) or forced and doesn't exists
                // Try container variation default
                if (refUserVariationInfos == null)
                {
                    // The default variation is used only if some interface actually links it to
                    // this family.
                    IFWContainerVariationInfos refDefaultVariationInfos = IFWContainerVariationInfos.GetInfosForType(typeof(IIFWDefaultContainerVariation));
                    if (lstAvailableContainerVariationsForFamily.Contains(refDefaultVariationInfos))
                        refUserVariationInfos = refDefaultVariationInfos;
                }

                // If default container variation not define
                if (refUserVariationInfos == null)
                {
                    // Try the first container variation available
                    if (lstAvailableContainerVariationsForFamily.Count > 0)
                        refUserVariationInfos = lstAvailableContainerVariationsForFamily[0];
                    else // No container available
                        {
                            // This is reached only when no interface references the family. A
                            // high-priority warning is logged and null is returned.
                            IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "IFWContainersLibrary.IFWContainerInterfaceInfos : No variation for container family '" + refFamilyInfos.Name + "' !", IFWLogPriority.High);
                            return null;
                        }
                }
                // The strict recursion cannot take the non-strict branch again, so this path
                // resolves in at most one more call.
                return GetContainerInterfaceInfos(refFamilyInfos, refUserVariationInfos, true);
            }
        }
            #endregion
        #region Private methods
        /// <summary>
        /// Plug-ins are refreshed and initialised before their catalogs are read, so each plug-in
        /// is set up when it is asked for its lists.
        /// </summary>
        private void UpdateAvailableContainerInfosList()
        {
            UpdatePlugInsList();
            m_lstContainerFamilyInfos = new List<IFWContainerFamilyInfos>();
            m_lstContainerVariationInfos = new List<IFWContainerVariationInfos>();
            m_lstContainerInterfaceInfos = new List<IFWContainerInterfaceInfos>();

            // The built-in default family, variation and interface are seeded first. They
            // therefore sit at index 0, and name lookups prefer them over same-named plug-in
            // entries.
            m_lstContainerFamilyInfos.Add(IFWContainerFamilyInfos.GetInfosForType(typeof(IIFWDefaultContainerFamily)));
            m_lstContainerVariationInfos.Add(IFWContainerVariationInfos.GetInfosForType(typeof(IIFWDefaultContainerVariation)));
            m_lstContainerInterfaceInfos.Add(IFWContainerInterfaceInfos.GetInfosForType(typeof(IFWDefaultContainerVM)));

            foreach (IIFWContainersLibraryPlugIn refPlugIn in PlugIns)
            {
                // Concat plus ToList builds new lists each time and keeps duplicates. Entries from
                // two plug-ins that describe the same item both remain.
                m_lstContainerFamilyInfos = m_lstContainerFamilyInfos.Concat(refPlugIn.ListAvailableContainerFamilies()).ToList();
                m_lstContainerVariationInfos = m_lstContainerVariationInfos.Concat(refPlugIn.ListAvailableContainerVariations()).ToList();
                m_lstContainerInterfaceInfos = m_lstContainerInterfaceInfos.Concat(refPlugIn.ListAvailableContainerInterfaces()).ToList();
            }

        }

        /// <summary>
        /// The base refresh runs first so that PlugIns is current. Each plug-in then receives this
        /// library's services locator, with null as the second argument.
        /// </summary>
        protected override void UpdatePlugInsList()
        {
            base.UpdatePlugInsList();
            foreach (IIFWContainersLibraryPlugIn refPlugIn in PlugIns)
            {
                refPlugIn.InitializePlugInRessources(ServicesLocator, null);
            }
        }

        #endregion

        #region IIFWServicesClient members
        /// <summary>
        /// This write-only explicit implementation forwards to the inherited ServicesLocator, so
        /// the locator can be injected through the client interface.
        /// </summary>
        IIFWServicesLocator IIFWServicesClient.ServicesLocator
        {
            set { ServicesLocator = value; }
        }
        #endregion
    }
}
