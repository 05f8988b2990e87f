/*
 * Base for plug-ins that find their screen views by reflection. InitializePlugInRessources stores
 * the services locator. It then scans an assembly, this plug-in's own when none is given, for
 * types carrying ScreenViewDefinitionAttribute. The scan builds both a list of their infos and a
 * map from type to info. The list answers ListAvailableScreenViews, and the map answers GetInfos
 * for a view instance, so both stay empty until initialization runs. Subclasses supply only the
 * descriptive Name, Description and Author.
 */
using SellaNex.Assets.Librairies.PlugIns;
using SellaNex.Presentation.Attributes;
using SellaNex.Presentation.Infos;
using SellaNex.Presentation.Librairies.PlugIns;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SellaNex.Presentation.PlugIns
{
    /// <summary>
    /// This kind of plugIn can register several ScreenVM by providing ScreenDefinition attributes for each <see cref="SellaNex.Presentation.Views.ScreenViewVM" />
    /// </summary>
    public abstract class PlayerViewsLibraryPlugIn : IPlayerViewsLibraryPlugIn
    {
        protected List<ScreenViewInfos> m_lstScreenViewInfos = new List<ScreenViewInfos>();
        protected Dictionary<Type, ScreenViewInfos> m_mapScreenViewTypeToViewInfos = new Dictionary<Type, ScreenViewInfos>();

        #region PlugInsHelper

        public PlayerViewsLibraryPlugIn()
        {
        }

        protected void PrepareViewsInfos(Assembly refCurrentAssembly)
        {
            if (refCurrentAssembly == null)
            {
                refCurrentAssembly = this.GetType().Assembly;
            }

            this.m_lstScreenViewInfos = new List<ScreenViewInfos>();

            foreach (Type currentType in refCurrentAssembly.GetTypes())
            {
                // With inherit set to false, a subclass of an attributed view is picked up only if
                // it carries the attribute itself.
                object[] screenAttribute = currentType.GetCustomAttributes(typeof(ScreenViewDefinitionAttribute), false);
                if (screenAttribute.Count() != 0)
                {
                    this.m_lstScreenViewInfos.Add(ScreenViewInfos.GetInfosForType(currentType));
                }
            }

            foreach (var item in this.m_lstScreenViewInfos)
            {
                // Indexer assignment rather than Add, so a type listed twice overwrites its entry
                // instead of throwing.
                this.m_mapScreenViewTypeToViewInfos[item.Type] = item;
            }
        }

        #endregion

        #region IFWPlayerViewsPlugIn members

        public virtual void InitializePlugInRessources(ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator, Assembly refAssembly)
        {
            this.ServicesLocator = refServicesLocator;
            this.PrepareViewsInfos(refAssembly);
        }

        #endregion

        #region IFWPlayerViewsLibraryPlugIn members

        public List<ScreenViewInfos> ListAvailableScreenViews()
        {
            return this.m_lstScreenViewInfos;
        }

        public ScreenViewInfos GetInfos(Views.ScreenViewVM refScreenView)
        {
            Type refType = refScreenView.GetType();

            // The match is on the exact runtime type; a subclass of a registered view that is not
            // registered itself returns null.
            if (m_mapScreenViewTypeToViewInfos.ContainsKey(refType))
                return m_mapScreenViewTypeToViewInfos[refType];
            else
                return null;
        }

        #endregion

        #region IIFWPlugIn members

        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract string Author { get; }

        #endregion

        #region IIFWServicesClient members

        public ServicesLocator.Interfaces.IIFWServicesLocator ServicesLocator
        {
            protected get;
            set;
        }

        #endregion
    }
}
