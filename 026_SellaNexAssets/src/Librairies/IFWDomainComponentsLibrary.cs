using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Librairies.PlugIns;
using SellaNex.Assets.Services;
using SellaNex.Extensibility.Libraries;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Assets.Librairies
{
    /// <summary>
    /// The library used to list all available domain component
    /// </summary>
    public class IFWDomainComponentsLibrary : IFWPlugInsLibrary<IIFWDomainComponentsLibraryPlugIn>, IIFWDomainComponentsLibrary
    {
        #region Data

        /// <summary>
        /// The list of domain component's info available with the local plugins
        /// </summary>
        protected List<IFWDomainComponentInfos> m_lstDomainComponentInfos = new List<IFWDomainComponentInfos>();

        #endregion

        #region Ctor-Dtor

        /// <summary>
        /// The plug-in list is loaded and every plug-in initialised once here, so the cached list
        /// reflects the extensions present at construction time only.
        /// </summary>
        public IFWDomainComponentsLibrary(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
        {
            UpdateAvailableDomainComponentsList();
        }

        #endregion

        #region IIFWDomainComponentsLibrary Member

        /// <summary>
        /// Returns the list of available domain components' informations
        /// </summary>
        /// <returns>The list of available domain components' informations</returns>
        public List<IFWDomainComponentInfos> ListAvailableDomainComponents()
        {
            // Returns the cached list itself, not a copy, so callers that modify it change what
            // later calls and the name lookup see.
            return m_lstDomainComponentInfos;
        }

        /// <summary>
        /// Returns the list of available domain component's information depending on the given contract information
        /// </summary>
        /// <param name="refContractInfos">Contract information of the contract that domain component have to implement</param>
        /// <returns>The list of available domain components' informations</returns>
        public List<IFWDomainComponentInfos> ListAvailableDomainComponentsForContract(IFWContractInfos refContractInfos)
        {
            List<IFWDomainComponentInfos> lstDomainComponents = new List<IFWDomainComponentInfos>();
            // Results are appended in plug-in order; an info offered by two plug-ins appears
            // twice.
            foreach (IIFWDomainComponentsLibraryPlugIn refDCPlugIn in PlugIns)
                lstDomainComponents = lstDomainComponents.Concat(refDCPlugIn.ListAvailableDomainComponentsForContract(refContractInfos)).ToList();
            return lstDomainComponents;
        }

        /// <summary>
        /// Creates and binds the domain component with the given informations
        /// </summary>
        /// <param name="refDomainComponentInfos">The domain component's info to create</param>
        /// <returns>The newly created domain component with informations</returns>
        public IFWDomainComponentVM Create(IFWDomainComponentInfos refDomainComponentInfos)
        {
            // The info's type must have a public parameterless constructor and derive from
            // IFWDomainComponentVM, otherwise this throws.
            IFWDomainComponentVM refNewDomainComponent = (IFWDomainComponentVM)Activator.CreateInstance(refDomainComponentInfos.Type);
            refNewDomainComponent.ServicesLocator = ServicesLocator;
            return refNewDomainComponent;
        }

        /// <summary>
        /// Returns the domain component's info with the domain component's type (take it from domain component's attribute)
        /// </summary>
        /// <param name="typDomainComponent">The type of the domain component for which to return infos</param>
        /// <returns>The domain component's info with the domain component's type</returns>
        public IFWDomainComponentInfos GetInfos(Type typDomainComponent)
        {
            // The first plug-in that returns a non-null info wins; later plug-ins are not asked.
            foreach (IIFWDomainComponentsLibraryPlugIn refDCPlugIn in PlugIns)
            {
                IFWDomainComponentInfos refDCInfos = refDCPlugIn.GetInfos(typDomainComponent);
                if (refDCInfos != null)
                    return refDCInfos;
            }
            return null;
        }

        /// <summary>
        /// Returns the domain component's info with the domain component's name (take it from domain component's attribute)
        /// </summary>
        /// <param name="strName">The name of the domain component for which to return infos</param>
        /// <returns>The domain component's info with the domain component's name</returns>
        public IFWDomainComponentInfos GetInfos(String strName)
        {
            // Case-insensitive match against the cached list, returning the first hit or null. A
            // null strName throws, as does any cached info with a null Name.
            return m_lstDomainComponentInfos.Where(item => (item.Name.ToUpper() == strName.ToUpper())).FirstOrDefault();
        }

        #endregion

        #region Private members

        /// <summary>
        /// Refreshes the list of available domain components
        /// </summary>
        private void UpdateAvailableDomainComponentsList()
        {
            // Plug-ins must be loaded and initialised before they are asked for their components.
            UpdatePlugInsList();
            // Rebuilt from scratch so a refresh never keeps entries from plug-ins loaded earlier.
            m_lstDomainComponentInfos = new List<IFWDomainComponentInfos>();
            foreach (IIFWDomainComponentsLibraryPlugIn refDCPlugIn in PlugIns)
                m_lstDomainComponentInfos = m_lstDomainComponentInfos.Concat(refDCPlugIn.ListAvailableDomainComponents()).ToList();
        }

        /// <summary>
        /// Looks through the folders and searches for DC plugin libraries
        /// </summary>
        protected override void UpdatePlugInsList()
        {
            base.UpdatePlugInsList();
            foreach (IIFWDomainComponentsLibraryPlugIn refDCPlugIn in PlugIns)
                refDCPlugIn.InitializePlugInRessources(ServicesLocator, null);
        }

        #endregion

        #region IIFWService Member

        IIFWServicesLocator IIFWServicesClient.ServicesLocator
        {
            set { ServicesLocator = value; }
        }
        #endregion // IIFWServicesClient Member
    
    }
}
