/*
 * Looks up style information for view types by asking the loaded style plug-ins. The constructor
 * loads and initializes the plug-ins before any lookup runs. Single-style lookups return the first
 * non-null answer in plug-in order, so earlier plug-ins take precedence, while the list query
 * merges every plug-in's results.
 */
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
    public class IFWStylesLibrary : IFWPlugInsLibrary<IIFWStylesLibraryPlugIn>, IIFWStylesLibrary
    {
        #region Ctor-Dtor

        public IFWStylesLibrary(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
        {
            // Runs in the constructor so each plug-in is initialized before any lookup.
            UpdatePlugInsList();
        }

        #endregion

        #region IIFWStylesLibrary Member
        
        /// <summary>
        /// Returns null when no plug-in offers a default for the type, including when no plug-ins
        /// are loaded.
        /// </summary>
        public IFWStyleInfos GetDefaultStyle(Type refViewType)
        {
            foreach (IIFWStylesLibraryPlugIn refSLPlugIn in PlugIns)
            {
                IFWStyleInfos refInfos;
                refInfos = refSLPlugIn.GetDefaultStyle(refViewType);
                if (refInfos != null)
                    return refInfos;
            }
            return null;
        }

        public List<IFWStyleInfos> ListStylesForView(Type refViewType)
        {
            List<IFWStyleInfos> lstStyles = new List<IFWStyleInfos>();
            // Concat keeps duplicates, so a style offered by two plug-ins appears twice; with no
            // plug-ins the list is empty, not null.
            foreach (IIFWStylesLibraryPlugIn refSLPlugIn in PlugIns)
                lstStyles = lstStyles.Concat(refSLPlugIn.ListStylesForView(refViewType)).ToList();
            return lstStyles;
        }

        /// <summary>
        /// Uses the same first-match order as GetDefaultStyle; how names are matched is up to each
        /// plug-in.
        /// </summary>
        public IFWStyleInfos GetStyleByName(Type refViewType, String strStyleName)
        {
            foreach (IIFWStylesLibraryPlugIn refSLPlugIn in PlugIns)
            {
                IFWStyleInfos refInfos;
                refInfos = refSLPlugIn.GetStyleByName(refViewType, strStyleName);
                if (refInfos != null)
                    return refInfos;
            }
            return null;
        }

        #endregion // IIFWStylesLibrary Member

        #region Private members

        /// <summary>
        /// Looks through the folders and searches for SC plugin libraries
        /// </summary>
        protected override void UpdatePlugInsList()
        {
            // The base call fills PlugIns first; the loop then gives each plug-in this library's
            // services locator and null as the second argument.
            base.UpdatePlugInsList();
            foreach (IIFWStylesLibraryPlugIn refSLPlugIn in PlugIns)
                refSLPlugIn.InitializePlugInRessources(ServicesLocator, null);
        }
        #endregion

        #region IIFWService Member

        /// <summary>
        /// Only replaces the locator; plug-ins are not initialized again when it changes.
        /// </summary>
        IIFWServicesLocator IIFWServicesClient.ServicesLocator
        {
            set { ServicesLocator = value; }
        }
        #endregion // IIFWServicesClient Member
    }
}
