#region "Using Directives"


using System;
using System.Collections.Generic;
using System.Linq;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Helpers;

using SellaNex.Assets.Services;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Collections;
using SellaNex.Assets.Librairies.PlugIns;


#endregion

namespace SellaNex.Assets.Librairies
{
    /// <summary>
    /// Provides all new collection view available for the current uService.
    /// </summary>
    public class IFWCollectionViewsLibrary : Extensibility.Libraries.IFWPlugInsLibrary<IIFWCollectionViewsLibraryPlugIn>, IIFWCollectionViewsLibrary
    {
        /// <summary>
        /// List of all available collection views
        /// </summary>
        protected List<IFWCollectionViewInfos> m_lstCollectionViewInfos = new List<IFWCollectionViewInfos>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refServicesLocator">Reference to all underlying services</param>
        public IFWCollectionViewsLibrary(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
        {
            // The list is built once here; plug-ins added after construction are not seen unless
            // UpdateAvailableCollectionViewsList runs again.
            UpdateAvailableCollectionViewsList();
        }

        #region "IIFWCollectionViewsLibrary"

        /// <summary>
        /// List all available collection views
        /// </summary>
        /// <returns>List of collection views</returns>
        public List<IFWCollectionViewInfos> ListAvailableCollectionViews()
        {
            // Returns the live list, not a copy, so callers that modify it change what every later
            // lookup sees.
            return m_lstCollectionViewInfos;
        }

        /// <summary>
        /// Retrieves the default collection view
        /// </summary>
        /// <returns>Infos for default collection view</returns>
        public IFWCollectionViewInfos GetDefaultCollectionView()
        {
            IFWCollectionViewInfos refResult;

            //Do the job
            refResult = m_lstCollectionViewInfos.OrderByDescending(item => item.Priority).FirstOrDefault();

            // Highest Priority wins; with equal priorities OrderByDescending is stable, so the one
            // listed first wins; an empty list gives null.
            return refResult;
        }

        /// <summary>
        /// Gets a new instance of a collection view
        /// </summary>
        /// <param name="refCollectionViewInfos">Informations about the collection view</param>
        /// <returns>New collection view instance</returns>
        public IFWCollectionViewVM Create(IFWCollectionViewInfos refCollectionViewInfos)
        {
            IFWCollectionViewVM refResult;


            // The described type needs a public parameterless constructor and must implement
            // IFWCollectionViewVM, otherwise this throws.
            refResult = (IFWCollectionViewVM)Activator.CreateInstance(refCollectionViewInfos.Type);
            // The services locator is set after construction, so the view's constructor cannot use
            // it yet.
            refResult.ServicesLocator = ServicesLocator;

            return refResult;
        }

        /// <summary>
        /// Retrieves informations about given type of collection view
        /// </summary>
        /// <param name="typCollectionView">Collection view</param>
        /// <returns>Informations about this collection view.</returns>
        public IFWCollectionViewInfos GetInfos(Type typCollectionView)
        {
            IFWCollectionViewInfos refResult;


            //Do the job
            foreach (var refPlugIns in PlugIns)
            {
                // Plug-ins are asked in order and the first non-null answer wins, so a type
                // described by two plug-ins resolves to the earlier one.
                refResult = refPlugIns.GetInfos(typCollectionView);
                if (refResult != null)
                {
                    return refResult;
                }
            }

            return null;
        }

        /// <summary>
        /// Retrieves informations about given collection view
        /// </summary>
        /// <param name="strName">Name of the collection view</param>
        /// <returns>Informations about this collection view.</returns>
        public IFWCollectionViewInfos GetInfos(string strName)
        {
            // The name match ignores case through ToUpper; a null strName or a null Name on an
            // entry throws, and a missing name gives null.
            return m_lstCollectionViewInfos.Where(item => item.Name.ToUpper() == strName.ToUpper()).FirstOrDefault();
        }
        #endregion


        #region "Functions"

        /// <summary>
        /// Load the list of all available collection views
        /// </summary>
        private void UpdateAvailableCollectionViewsList()
        {
            // Plug-ins must be loaded and initialized before their collection views are listed.
            UpdatePlugInsList();

            m_lstCollectionViewInfos = new List<IFWCollectionViewInfos>();
            foreach (var refPlugIn in PlugIns)
            {
                // Lists from all plug-ins are appended in plug-in order with no duplicate removal,
                // so that order also decides ties in GetDefaultCollectionView.
                m_lstCollectionViewInfos = m_lstCollectionViewInfos.Concat(refPlugIn.ListAvailableCollectionViews()).ToList();
            }
        }

        protected override void UpdatePlugInsList()
        {
            base.UpdatePlugInsList();

            //Initialize all plugIns
            foreach (var refPlugIn in PlugIns)
            {
                // Each plug-in gets the services locator before any of its list methods is called.
                refPlugIn.InitializePlugInRessources(ServicesLocator, null);
            }
        }

        #endregion
    }
}
