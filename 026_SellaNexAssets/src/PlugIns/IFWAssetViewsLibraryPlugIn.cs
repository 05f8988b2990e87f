/*
 * Base for plug-ins that publish the asset view types found in an assembly.
 * InitializePlugInRessources stores the services locator and then scans the assembly, building a
 * list and a type-keyed map of view infos. Every query afterwards reads those two collections, so
 * they stay empty until initialization runs. Queries filter by contract type: available views are
 * those whose contract type the given type inherits, and advised views are those whose contract
 * equals a domain component's default contract.
 */
namespace SellaNex.Assets.PlugIns
{
    using SellaNex.Assets.AssetViews;
    using SellaNex.Assets.Contracts;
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

    public abstract class IFWAssetViewsLibraryPlugIn : IIFWAssetViewsLibraryPlugIn
    {
        #region Properties

        public IIFWServicesLocator ServicesLocator { protected get; set; }

        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract string Author { get; }

        #endregion

        #region IIFWAssetViewsLibraryPlugIn

        public virtual void InitializePlugInRessources(IIFWServicesLocator refServicesLocator, Assembly refAssembly)
        {
            // The locator must be set before scanning because PrepareAssetViewsInfos passes it to
            // the logger for skipped types.
            this.ServicesLocator = refServicesLocator;
            this.PrepareAssetViewsInfos(refAssembly);
        }

        public List<IFWAssetViewInfos> ListAvailableAssetViews()
        {
            // Returns the internal list instance rather than a copy. A later
            // PrepareAssetViewsInfos assigns a fresh list, so references handed out earlier keep
            // the old contents.
            return this.m_lstAssetViewInfos;
        }

        public List<IFWAssetViewInfos> ListAvailableAssetViewsForContract(IFWContractInfos refContractInfos)
        {
            return ListAvailableAssetViewsForType(refContractInfos.Type);
        }

        public List<IFWAssetViewInfos> ListAvailableAssetViewsForDomainComponent(IFWDomainComponentInfos refDomainComponentInfos)
        {
            return ListAvailableAssetViewsForType(refDomainComponentInfos.Type);
        }

        public List<IFWAssetViewInfos> ListAvailableAssetViewsForDomainComponent(IFWDomainComponentVM refDomainComponent)
        {
            // Uses the runtime type of the instance, so a derived component matches views for any
            // contract its class inherits.
            return ListAvailableAssetViewsForType(refDomainComponent.GetType());
        }

        public List<IFWAssetViewInfos> ListAdvisedAssetViewsForDomainComponent(IFWDomainComponentInfos refDomainComponentInfos)
        {
            var lstResult = new List<IFWAssetViewInfos>();

            foreach (IFWAssetViewInfos refAssetViewInfos in this.m_lstAssetViewInfos)
                if (refDomainComponentInfos.DefaultContractType == refAssetViewInfos.ContractType)
                    lstResult.Add(refAssetViewInfos);

            return lstResult;
        }

        public IFWAssetViewInfos GetInfos(Type typAssetView)
        {
            if (this.m_mapAssetViewTypeToAssetViewInfos.ContainsKey(typAssetView))
                return this.m_mapAssetViewTypeToAssetViewInfos[typAssetView];
            return null;
        }

        #endregion

        #region Protected members

        protected void PrepareAssetViewsInfos(Assembly refCurrentAssembly = null)
        {
            // A null assembly means the assembly that declares the concrete plug-in subclass.
            if (refCurrentAssembly == null)
                refCurrentAssembly = this.GetType().Assembly;

            //Fetch all types defining asset views in the assembly
            var types = refCurrentAssembly.GetTypes().Where(item => IFWTypeHelper.IsInheritingType(item, typeof(IFWAssetViewVM)) && !item.IsAbstract);

            // The list is rebuilt on each scan while the map keeps earlier entries, overwriting
            // those whose type is found again.
            this.m_lstAssetViewInfos = new List<IFWAssetViewInfos>();

            //Get a IFWAssetViewInfo object for each asset view type and store it in the internal lists and maps
            foreach (Type type in types)
            {
                IFWAssetViewInfos infos = IFWAssetViewInfos.GetInfosForType(type);
                if (infos != null)
                {
                    this.m_lstAssetViewInfos.Add(infos);
                    this.m_mapAssetViewTypeToAssetViewInfos[type] = infos;
                }
                else if (!type.IsAbstract && !type.IsGenericType)
                {
                    string strMessage = "IFWAssetViewsLibraryPlugIn.PrepareAssetViewsInfos : In plug-in '" + this.Name + "' :"
                                      + "The Asset view type '" + type.ToString() + "' doesn't define any information and, thus, is not available for presentation.";
                    IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, strMessage, IFWLogPriority.Low);
                }
            }
        }

        protected List<IFWAssetViewInfos> ListAvailableAssetViewsForType(Type typContractType)
        {
            var lstResult = new List<IFWAssetViewInfos>();

            foreach (IFWAssetViewInfos refAssetViewInfos in this.m_lstAssetViewInfos)
                if (IFWTypeHelper.IsInheritingType(typContractType, refAssetViewInfos.ContractType))
                    lstResult.Add(refAssetViewInfos);

            return lstResult;
        }

        #endregion

        #region Protected attributes

        protected List<IFWAssetViewInfos> m_lstAssetViewInfos = new List<IFWAssetViewInfos>();
        protected Dictionary<Type, IFWAssetViewInfos> m_mapAssetViewTypeToAssetViewInfos = new Dictionary<Type, IFWAssetViewInfos>();

        #endregion
    }
}
