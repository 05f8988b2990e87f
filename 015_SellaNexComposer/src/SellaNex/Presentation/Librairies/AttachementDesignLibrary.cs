/*
 * Gathers category-to-icon-key mappings for triggers and for actions from every loaded attachment
 * plug-in, and answers icon lookups by category. The constructor refreshes the plug-in list
 * through the base library and fills both dictionaries once; later lookups only read them. A
 * category that no plug-in registered, or a null category, yields null rather than a default key.
 */
using System.Collections.Generic;
using SellaNex.Composer.Extensibility.PlugIns;
using SellaNex.Extensibility.Libraries;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Librairies;
using SellaNex.Composer.Extensibility.Services;

namespace SellaNex.Presentation.Librairies
{
    /// <summary>
    /// Library of all design attachments: associate images to triggers/actions categories.
    /// </summary>
    public class AttachementDesignLibrary : IFWPlugInsLibrary<IAttachmentDesignLibraryPlugIn>, IAttachmentDesignLibrary, IIFWService, IIFWServicesClient
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="refServicesLocator"></param>
        public AttachementDesignLibrary(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            UpdateAttachementsList();
        }

        #endregion

        #region IAttachmentDesignLibrary implementation

        /// <summary>
        /// Returns the icon key for a trigger category, or null for a null or unregistered
        /// category. The null check avoids the exception Dictionary throws on a null key.
        /// </summary>
        public string GetTriggerCategoryIcon(string strCategory)
        {
            if (strCategory != null && m_mapTriggerCategoryToKeyIcons.ContainsKey(strCategory))
            {
                return m_mapTriggerCategoryToKeyIcons[strCategory];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Does the same lookup as for triggers, but against the separate action map.
        /// </summary>
        public string GetActionCategoryIcon(string strCategory)
        {
            if (strCategory != null && m_mapActionCategoryToKeyIcons.ContainsKey(strCategory))
            {
                return m_mapActionCategoryToKeyIcons[strCategory];
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// UpdatePlugInsList must run first so that PlugIns holds the current plug-ins. Entries are
        /// written with the indexer, so when two definitions name the same category, the one
        /// enumerated later replaces the earlier key instead of throwing.
        /// </summary>
        private void UpdateAttachementsList()
        {
            UpdatePlugInsList();

            foreach (IAttachmentDesignLibraryPlugIn refPlugIn in PlugIns)
            {
                List<CategoryIconDefinition> lstTriggerDefinitions = refPlugIn.GetTriggerCategoryIconDefinitions();
                foreach (CategoryIconDefinition refDef in lstTriggerDefinitions)
                {
                    m_mapTriggerCategoryToKeyIcons[refDef.Category] = refDef.IconKey;
                }

                List<CategoryIconDefinition> lstActionDefinitions = refPlugIn.GetActionCategoryIconDefinitions();
                foreach (CategoryIconDefinition refDef in lstActionDefinitions)
                {
                    m_mapActionCategoryToKeyIcons[refDef.Category] = refDef.IconKey;
                }
            }
        }

        #endregion

        #region Constants

        private const string DEFAULT_ACTION_TRIGGER_ICON = "DefaultActionTriggerIcon";

        #endregion

        #region Protected fields

        /// <summary>
        /// Triggers and actions have separate maps, so one category name can map to a different
        /// icon for each.
        /// </summary>
        protected Dictionary<string, string> m_mapTriggerCategoryToKeyIcons = new Dictionary<string, string>();

        protected Dictionary<string, string> m_mapActionCategoryToKeyIcons = new Dictionary<string, string>();

        #endregion


        #region IIFWServicesClient implementation

        /// <summary>
        /// Forwards a locator assigned through IIFWServicesClient to the ServicesLocator property.
        /// </summary>
        IIFWServicesLocator IIFWServicesClient.ServicesLocator
        {
            set
            {
                ServicesLocator = value;
            }
        }

        #endregion
    }
}
