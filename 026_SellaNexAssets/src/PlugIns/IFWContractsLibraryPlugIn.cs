/*
 * Base for plug-ins that publish the contract interfaces declared in an assembly.
 * InitializePlugInRessources stores the services locator and scans for interfaces deriving from
 * the base contract interface. It keeps a list of their infos, plus a map from each contract's
 * type to its infos, which GetInfos reads.
 */
namespace SellaNex.Assets.PlugIns
{
    using SellaNex.Assets.Contracts;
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

    public abstract class IFWContractsLibraryPlugIn : IIFWContractsLibraryPlugIn
    {
        #region Properties

        public IIFWServicesLocator ServicesLocator { protected get; set; }

        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract string Author { get; }

        #endregion

        #region IIFWContractsLibraryPlugIn

        public virtual void InitializePlugInRessources(IIFWServicesLocator refServicesLocator, Assembly refAssembly)
        {
            // Set first because PrepareContractsInfos logs through this locator.
            this.ServicesLocator = refServicesLocator;
            this.PrepareContractsInfos(refAssembly);
        }

        /// <summary>
        /// Returns the internal list itself, which is empty until InitializePlugInRessources has
        /// run.
        /// </summary>
        public List<IFWContractInfos> ListAvailableContracts()
        {
            return this.m_lstContractInfos;
        }

        public IFWContractInfos GetInfos(Type typContract)
        {
            // Returns null for a type that was never scanned or had no infos, rather than
            // throwing.
            if (this.m_mapContractTypeToContractInfos.ContainsKey(typContract))
                return this.m_mapContractTypeToContractInfos[typContract];
            return null;
        }

        #endregion

        #region Protected members

        protected void PrepareContractsInfos(Assembly refCurrentAssembly = null)
        {
            if (refCurrentAssembly == null)
                refCurrentAssembly = this.GetType().Assembly;

            //Fetch all types defining contracts in the assembly
            var types = refCurrentAssembly.GetTypes().Where(item => IFWTypeHelper.IsInheritingType(item, typeof(IIFWContract)) && item.IsInterface).ToList();

            // The list is replaced on each scan while the map is only added to.
            this.m_lstContractInfos = new List<IFWContractInfos>();

            //Get a IFWContractInfos object for each contract type and store it in the internal lists and maps
            foreach (Type type in types)
            {
                IFWContractInfos infos = IFWContractInfos.GetInfosForType(type);
                if (infos != null)
                    this.m_lstContractInfos.Add(infos);
                else if (!type.IsAbstract && !type.IsGenericType)
                {
                    string strMessage = "IFWContractsLibraryPlugIn.PrepareContractsInfos : In plug-in '" + this.Name + "' :"
                                      + "The contract type '" + type.ToString() + "' doesn't define any information and, thus, is not available for presentation.";
                    IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, strMessage, IFWLogPriority.Low);
                }
            }

            // The map is built after the loop and keyed by the Type recorded in each infos object
            // rather than by the scanned type; if two infos share a Type value, the later one
            // wins.
            foreach (IFWContractInfos contractInfos in this.m_lstContractInfos)
                this.m_mapContractTypeToContractInfos[contractInfos.Type] = contractInfos;
        }
        #endregion

        #region Protected attributes

        protected List<IFWContractInfos> m_lstContractInfos = new List<IFWContractInfos>();
        protected Dictionary<Type, IFWContractInfos> m_mapContractTypeToContractInfos = new Dictionary<Type, IFWContractInfos>();

        #endregion
    }
}
