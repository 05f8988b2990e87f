/*
 * Collects contract descriptions from plug-ins and answers lookups on them. The constructor
 * refreshes and initialises the plug-ins, then caches the concatenation of their contract lists.
 * Name lookups use that cache, while Type lookups ask the plug-ins directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SellaNex.Assets.Librairies.PlugIns;

using SellaNex.Extensibility;
using SellaNex.Extensibility.Libraries;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Assets.Containers.Containers;
using SellaNex.Assets.Containers.Families;
using SellaNex.Assets.Containers.Variations;
using SellaNex.Assets.Infos;

namespace SellaNex.Assets.Librairies
{
    public class IFWContractsLibrary : IFWPlugInsLibrary<IIFWContractsLibraryPlugIn>, SellaNex.Assets.Services.IIFWContractsLibrary, IIFWService, IIFWServicesClient {
    #region IIFWContractsLibrary members
    protected List<IFWContractInfos> m_lstContractInfos = new List<IFWContractInfos>();

    public IFWContractsLibrary(IIFWServicesLocator refServicesLocator) :
        base(refServicesLocator)
        {
            UpdateAvailableDomainComponentsList();
        }

    public List<IFWContractInfos> ListAvailableContracts() {
        return m_lstContractInfos;
    }

    /// <summary>
    /// The plug-ins are queried in order and the first non-null answer wins. The cached list is not
    /// consulted, so a contract can be found by Type even if no plug-in listed it.
    /// </summary>
    public IFWContractInfos GetInfos(Type typContractType) {
        foreach (IIFWContractsLibraryPlugIn refPlugIn in PlugIns) {
            IFWContractInfos refInfos = refPlugIn.GetInfos(typContractType);
            if (refInfos != null) {
                return refInfos;
            }
        }
        return null;
    }

    /// <summary>
    /// The cached list is searched with names upper-cased on both sides. It returns the first match
    /// or null.
    /// </summary>
    public IFWContractInfos GetInfos(String strName) {
            return m_lstContractInfos.Where(item => item.Name.ToUpper() == strName.ToUpper()).FirstOrDefault();
        }
        #endregion
        #region Private methods
        /// <summary>
        /// The cache is rebuilt from scratch, with plug-in order kept and duplicates left in place.
        /// </summary>
        private void UpdateAvailableDomainComponentsList() {
            UpdatePlugInsList();
            m_lstContractInfos = new List<IFWContractInfos>();

            foreach (IIFWContractsLibraryPlugIn refPlugIn in PlugIns)
            {
                m_lstContractInfos = m_lstContractInfos.Concat(refPlugIn.ListAvailableContracts()).ToList();
            }
        }

        /// <summary>
        /// Each plug-in is initialised with the services locator right after the base refresh,
        /// before any of them is asked for contracts.
        /// </summary>
        protected override void UpdatePlugInsList()
        {
            base.UpdatePlugInsList();
            foreach (IIFWContractsLibraryPlugIn refPlugIn in PlugIns)
            {
                refPlugIn.InitializePlugInRessources(ServicesLocator, null);
            }
        }
        #endregion
        #region IIFWServicesClient members
        IIFWServicesLocator IIFWServicesClient.ServicesLocator
        {
            set { ServicesLocator = value; }
        }
        #endregion

    }
}
