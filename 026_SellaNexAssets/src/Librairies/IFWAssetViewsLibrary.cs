using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Common;
using SellaNex.Assets.Controls;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Librairies.PlugIns;
using SellaNex.Assets.Services;
using SellaNex.Events;
using SellaNex.Extensibility.Libraries;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Assets.Librairies
{
    /// <summary>
    /// The library allowing to get the list of available visualization contracts and to create instances of a visualization contract
    /// </summary>
    public class IFWAssetViewsLibrary : IFWPlugInsLibrary<IIFWAssetViewsLibraryPlugIn>, IIFWAssetViewsLibrary
    {

		#region Data

		/// <summary>
		/// The list of available visual contract infos
		/// </summary>
		protected List<IFWAssetViewInfos> m_lstAssetViewInfos = new List<IFWAssetViewInfos>();

		#endregion

		#region Ctor-Dtor

		/// <summary>
		/// Builds the cached view list once; views added by plug-ins later are not seen by the
		/// cache-based lookups.
		/// </summary>
		public IFWAssetViewsLibrary(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
		{
			UpdateAvailableAssetViewsList();
		}

		#endregion

		#region IIFWAssetViewsLibrary Member

		/// <summary>
		/// Returnes the list of available visual contract's infos
		/// </summary>
		/// <returns>The list of available visual contract's infos</returns>
		public List<IFWAssetViewInfos> ListAvailableAssetViews()
		{
			// Returns the cached list itself rather than a copy.
			return m_lstAssetViewInfos;
		}


		/// <summary>
		/// Returns the lists of available visual contract's infos for a given visualization contract
		/// </summary>
		/// <param name="refContractInfos">The contract info of the visualization contract to get associated visual contracts.</param>
		/// <returns>The lists of available visual contract's infos for a given visualization contract</returns>
		public List<IFWAssetViewInfos> ListAvailableAssetViewsForContract(IFWContractInfos refContractInfos)
		{
			List<IFWAssetViewInfos> result = new List<IFWAssetViewInfos>();
			// Queries the plug-ins live rather than the cache, concatenating in plug-in order
			// without removing duplicates.
			foreach (IIFWAssetViewsLibraryPlugIn refVCLPlugin in PlugIns)
				result = result.Concat(refVCLPlugin.ListAvailableAssetViewsForContract(refContractInfos)).ToList();
			return result;
		}

		/// <summary>
		/// Returns the lists of available visual contract's infos for a given domain component's infos
		/// </summary>
		/// <param name="refDomainComponentInfos">The contract info of the visualization contract to get associated visual contracts.</param>
		/// <returns>The lists of available visual contract's infos for a given visualization contract</returns>
		public List<IFWAssetViewInfos> ListAvailableAssetViewsForDomainComponent(IFWDomainComponentInfos refDomainComponentInfos)
		{
			List<IFWAssetViewInfos> result = new List<IFWAssetViewInfos>();
			foreach (IIFWAssetViewsLibraryPlugIn refVCLPlugin in PlugIns)
				result = result.Concat(refVCLPlugin.ListAvailableAssetViewsForDomainComponent(refDomainComponentInfos)).ToList();
			return result;
		}

		/// <summary>
		/// Returns the lists of available visual contract's infos for a given instance of a domain component
		/// </summary>
		/// <param name="refDomainComponent">The domain component instance to get associated visual contracts.</param>
		/// <returns>The lists of available visual contract's infos for a given visualization contract</returns>
		public List<IFWAssetViewInfos> ListAvailableAssetViewsForDomainComponent(IFWDomainComponentVM refDomainComponent)
		{
			List<IFWAssetViewInfos> result = new List<IFWAssetViewInfos>();
			foreach (IIFWAssetViewsLibraryPlugIn refVCLPlugin in PlugIns)
				result = result.Concat(refVCLPlugin.ListAvailableAssetViewsForDomainComponent(refDomainComponent)).ToList();
			return result;
		}

		/// <summary>
		/// Returns the lists of advised visual contract's infos for a given domain component's infos
		/// </summary>
		/// <param name="refDomainComponentInfos">The contract info of the visualization contract to get associated visual contracts.</param>
		/// <returns>The lists of advised visual contract's infos for a given visualization contract</returns>
		public List<IFWAssetViewInfos> ListAdvisedAssetViewsForDomainComponent(IFWDomainComponentInfos refDomainComponentInfos)
		{
			List<IFWAssetViewInfos> result = new List<IFWAssetViewInfos>();
			foreach (IIFWAssetViewsLibraryPlugIn refVCLPlugin in PlugIns)
				result = result.Concat(refVCLPlugin.ListAdvisedAssetViewsForDomainComponent(refDomainComponentInfos)).ToList();
			return result;
		}
		
		/// <summary>
		/// Returnes the default visual contract for a given visualization contract
		/// </summary>
		/// <param name="refContractInfos">The contract info of the visualization contract to get default visual contract</param>
		/// <returns>The default visual contract as an info</returns>
		public IFWAssetViewInfos GetDefaultAssetViewsForContract(IFWContractInfos refContractInfos)
		{
			List<IFWAssetViewInfos> lstAvailableVCInfos = new List<IFWAssetViewInfos>();
			// A null contract leaves the candidate list empty, so the method then returns null.
			if (refContractInfos != null)
				foreach (IFWAssetViewInfos refInfo in m_lstAssetViewInfos)
				{
					// Exact type match only; views declared for a derived or base contract are not
					// candidates here.
					if (refInfo.ContractType == refContractInfos.Type)
						lstAvailableVCInfos.Add(refInfo);
				}

			// Among equal priorities the first in cache order wins, because OrderByDescending is a
			// stable sort.
			IFWAssetViewInfos refVC = GetHighestPriorityView(lstAvailableVCInfos);
			if (refVC != null)
				return refVC;
			return null;
		}

		/// <summary>
		/// Returns the default visual contract for a specific domain component instance. If no visual contract are specified, the first semi-matching contract is returned.
		/// </summary>
		/// <param name="refDomainComponent">The domain component instance to get default visual contract</param>
		/// <returns>The default visual contract as an info</returns>
		public IFWAssetViewInfos GetDefaultAssetViewsForDomainComponent(IFWDomainComponentVM refDomainComponent)
		{
			// An instance whose Infos is not an IFWDomainComponentInfos gets no default view.
			IFWDomainComponentInfos refDomainComponentInfos = refDomainComponent.Infos as IFWDomainComponentInfos;
			if (refDomainComponentInfos != null)
				return GetDefaultAssetViewsForDomainComponent(refDomainComponentInfos);
			else
				return null;
		}
		
		/// <summary>
		/// Returns the default visual contract for a specific domain component info. If no visual contract are specified, the first semi-matching contract is returned.
		/// </summary>
		/// <param name="refDomainComponentInfos">The contract info of the domain component to get default visual contract</param>
		/// <returns>The default visual contract as an info</returns>
		public IFWAssetViewInfos GetDefaultAssetViewsForDomainComponent(IFWDomainComponentInfos refDomainComponentInfos)
		{
			// The component's declared default contract is tried first; the semi-matching fallback
			// is used only when no cached view matches it exactly.
			Type typDefaultVCType = refDomainComponentInfos.DefaultContractType;
			List<IFWAssetViewInfos> lstAvailableVCInfos = new List<IFWAssetViewInfos>();

			if (typDefaultVCType != null)
				foreach (IFWAssetViewInfos refInfo in m_lstAssetViewInfos)
				{
					if (refInfo.ContractType == typDefaultVCType)
						lstAvailableVCInfos.Add(refInfo);
				}

			IFWAssetViewInfos refVC = GetHighestPriorityView(lstAvailableVCInfos);
			if (refVC != null)
				return refVC;

			// The fallback asks the plug-ins live, not the cache, so it can return views the
			// exact-match step could not see.
			List<IFWAssetViewInfos> lstSemiMatchingVCInfos = ListAvailableAssetViewsForDomainComponent(refDomainComponentInfos);

			// The comparison puts more specific contracts and higher priorities towards the end,
			// so Last() picks the most derived contract and, within one contract, the highest
			// priority. Example: priorities 1 and 5 for the same contract sort as 1, 5 and the
			// view with 5 is returned. List.Sort is not stable, so ties have no guaranteed winner.
			lstSemiMatchingVCInfos.Sort(CompareSemiMatchingVisuals);
			if (lstSemiMatchingVCInfos.Count > 0)
				return lstSemiMatchingVCInfos.Last();
			return null;
		}

		/// <summary>
		/// Comparer for semi-matching views - at the same priority level (semi-matching views are all the same)
		/// </summary>
		protected int CompareSemiMatchingVisuals(IFWAssetViewInfos refFirstCandidate, IFWAssetViewInfos refSecondCandidate)
		{
			// Same contract: ascending by priority, so the higher priority sorts later.
			if (refFirstCandidate.ContractType == refSecondCandidate.ContractType) //Organize with priority
			{
				if (refFirstCandidate.Priority > refSecondCandidate.Priority)
					return 1;
				else if (refFirstCandidate.Priority < refSecondCandidate.Priority)
					return -1;
				else
					return 0;
			}
			// A contract that inherits from the other sorts after it; unrelated contracts compare
			// as equal, so the order is not a strict total order across unrelated types.
			if (refFirstCandidate.ContractType.IsInheritingType(refSecondCandidate.ContractType)) //Organize with inheritance
				return 1;
			else if (refSecondCandidate.ContractType.IsInheritingType(refFirstCandidate.ContractType)) //Organize with inheritance
				return -1;
			return 0;
		}
		
		/// <summary>
        /// Creates and binds the visualization contract with the given informations
        /// </summary>
        /// <param name="refAssetViewInfos">The visualization contract's info to create</param>
        /// <returns>The newly created visualization contract with informations</returns>
        public IFWAssetViewVM Create(IFWAssetViewInfos refAssetViewInfos)
        {
            // The info's type must have a public parameterless constructor and implement
            // IFWAssetViewVM.
            IFWAssetViewVM refNewAssetView = (IFWAssetViewVM)Activator.CreateInstance(refAssetViewInfos.Type);
            refNewAssetView.ServicesLocator = ServicesLocator;
            return refNewAssetView;
        }

		/// <summary>
		/// Returns the visual contract's info with the visual contract's type (take it from visual contract's attribute)
		/// </summary>
		/// <param name="typAssetView">The type of the visual contract for which to return infos</param>
		/// <returns>The visual contract's info with the visual contract's type</returns>
		public IFWAssetViewInfos GetInfos(Type typAssetView)
        {
            // The first plug-in that returns a non-null info wins.
            foreach (IIFWAssetViewsLibraryPlugIn refVCLPlugIn in PlugIns)
            {
                IFWAssetViewInfos refDCInfos = refVCLPlugIn.GetInfos(typAssetView);
                if (refDCInfos != null)
                    return refDCInfos;
            }
            return null;
        }

		/// <summary>
		/// Returns the visual contract's info with the visual contract's name (take it from visual contract's attribute)
		/// </summary>
		/// <param name="strName">The name of the visual contract for which to return infos</param>
		/// <returns>The visual contract's info with the visual contract's name</returns>
		public IFWAssetViewInfos GetInfos(String strName)
        {
            // Case-insensitive lookup against the cache; a null strName or a cached info with a
            // null Name throws.
            return m_lstAssetViewInfos.Where(item => (item.Name.ToUpper() == strName.ToUpper())).FirstOrDefault();
        }

        #endregion

        #region Private members

        /// <summary>
        /// Refreshes the list of available visual contracts
        /// </summary>
        private void UpdateAvailableAssetViewsList()
        {
            UpdatePlugInsList();
            // Rebuilt from scratch on every refresh.
            m_lstAssetViewInfos = new List<IFWAssetViewInfos>();
            foreach (IIFWAssetViewsLibraryPlugIn refVCPlugIn in PlugIns)
                m_lstAssetViewInfos = m_lstAssetViewInfos.Concat(refVCPlugIn.ListAvailableAssetViews()).ToList();
        }

        /// <summary>
        /// Looks through the folders and searches for VC plugin libraries
        /// </summary>
        protected override void UpdatePlugInsList()
        {
            base.UpdatePlugInsList();
            foreach (IIFWAssetViewsLibraryPlugIn refVCPlugIn in PlugIns)
                refVCPlugIn.InitializePlugInRessources(ServicesLocator, null);
        }

		/// <summary>
		/// Get the visual contract infos with higher priority
		/// </summary>
		/// <param name="lstAvailableViews">List of visual contract infos for a same contract</param>
		/// <returns>The visual contract infos with higher priority</returns>
		protected IFWAssetViewInfos GetHighestPriorityView(List<IFWAssetViewInfos> lstAvailableViews)
		{
			// An empty list gives null; on equal priority the earliest entry is kept.
			return lstAvailableViews.OrderByDescending(item => item.Priority).FirstOrDefault();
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
