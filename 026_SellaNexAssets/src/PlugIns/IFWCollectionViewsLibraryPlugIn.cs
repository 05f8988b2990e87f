/*
 * Base for plug-in packages that scan an assembly by reflection for concrete IFWCollectionViewVM
 * types and catalog the info object each one yields. InitializePlugInRessources stores the
 * services locator and then runs the scan, so the log entries written during the scan can reach
 * it. The scan fills a list and a type-keyed map together. ListAvailableCollectionViews and
 * GetInfos read from these. Types that yield no info are logged instead of cataloged. Subclasses
 * supply Name, Description and Author.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SellaNex.Assets.Collections;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Librairies.PlugIns;
using SellaNex.Assets.PlugIns;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.ServicesLocator.Interfaces.PlugIns;


namespace SellaNex.Assets.PlugIns
{
    /// <summary>
    /// Library plug-in package for the collection views.
    /// </summary>
    public abstract class IFWCollectionViewsLibraryPlugIn : IIFWCollectionViewsLibraryPlugIn
    {
        public IFWCollectionViewsLibraryPlugIn()
        { }

        #region Initialization
        #region Plug-in independant

        protected List<IFWCollectionViewInfos> m_lstCollectionViewInfos = new List<IFWCollectionViewInfos>();
        protected Dictionary<Type, IFWCollectionViewInfos> m_mapCollectionViewTypeToCollectionViewInfos = new Dictionary<Type, IFWCollectionViewInfos>();

        /// <summary>
        /// A null assembly falls back to the assembly of the concrete plug-in subclass, not of this
        /// base class.
        /// </summary>
        protected void PrepareCollectionViewsInfos(Assembly refCurrentAssembly = null)
        {
            if (refCurrentAssembly == null)
            {
                refCurrentAssembly = this.GetType().Assembly;
            }

            // The query is deferred and runs in the foreach. Assembly.GetTypes throws
            // ReflectionTypeLoadException if any type cannot be loaded.
            IEnumerable<Type> lstTypes = (from item in refCurrentAssembly.GetTypes()
                                          where item.IsInheritingType(typeof(IFWCollectionViewVM))
                                             && item.IsAbstract == false
                                          select item);

            // Look at all VM having an IFWCollectionViewDefinitionAttribute to fill m_lstCollectionViewInfos
            m_lstCollectionViewInfos = new List<IFWCollectionViewInfos>();
            // The list is rebuilt on each call, while the map is only added to, so a repeated call
            // leaves earlier map entries in place.
            foreach (var typ in lstTypes)
            {
                IFWCollectionViewInfos infos = IFWCollectionViewInfos.GetInfosForType(typ);
                if (infos != null)
                {
                    m_lstCollectionViewInfos.Add(infos);
                    // The indexer overwrites an existing key instead of throwing.
                    m_mapCollectionViewTypeToCollectionViewInfos[typ] = infos;
                }
                else if (typ.IsAbstract == false && typ.IsGenericType == false)
                {
                    // Writing into log
                    string message = "IFWCollectionViewsLibraryPlugIn.PrepareCollectionViewsInfos : In plug-in '" + this.Name + "' :The Asset view type '" + typ.ToString() + "' doesn't define any information and, thus, is not available for presentation.";
                    // The entry goes through whatever locator is set when the scan runs, and the
                    // message includes the subclass's Name.
                    IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, message, IFWLogPriority.High);
                }
            }
        }

        #endregion
        #region Plug-in specialized

        /// <summary>
        /// Gets/sets the services locator of the plug-in package.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { protected get; set; }

        /// <summary>
        /// Initializes ressources of the plug-in package for the current application.
        /// </summary>
        public virtual void InitializePlugInRessources(IIFWServicesLocator refServicesLocator, Assembly refAssembly)
        {
            // The locator is assigned first so that the scan's log entries can use it.
            ServicesLocator = refServicesLocator;
            PrepareCollectionViewsInfos(refAssembly);
        }

        #endregion
        #endregion

        #region Management of the available collection views

        /// <summary>
        /// Returns the list of available collection views.
        /// </summary>
        public List<IFWCollectionViewInfos> ListAvailableCollectionViews()
        {
            // Callers get the live list, not a copy. It is empty until the scan has run.
            return m_lstCollectionViewInfos;
        }

        /// <summary>
        /// Returns the information for the given collection view type.
        /// </summary>
        public IFWCollectionViewInfos GetInfos(Type typCollectionView)
        {
            // An unknown type returns null, while a null type makes ContainsKey throw
            // ArgumentNullException.
            if (m_mapCollectionViewTypeToCollectionViewInfos.ContainsKey(typCollectionView))
            {
                return m_mapCollectionViewTypeToCollectionViewInfos[typCollectionView];
            }
            return null;
        }

        #endregion

        #region Abstracts

        /// <summary>
        /// Used in the scan's log messages to identify which plug-in logged a type.
        /// </summary>
        public abstract string Name { get; }

        public abstract string Description { get; }

        public abstract string Author { get; }

        #endregion        
    }
}
