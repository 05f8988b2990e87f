/*
 * Describes how an external asset appears in the designer. It offers a single name property shared
 * across all instances, no triggers, and a fixed list of navigation and launch actions. The only
 * editor it supplies is a quick-access editor. The blacklist, structure, impactor, section editor,
 * menu, double-click and default trigger name hooks all return null, so callers must accept null
 * from them.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Interfaces.Editors;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.DotNet.Editors.QuickAccess;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System.Collections.Generic;

namespace InteractivityPanel.Plugin.Composer.DesignInfos.Infos
{
    public class DefaultDesignExternalAssetDefinitionInfos : IDesignCompositeDefinitionInfos
    {
        /// <summary>
        /// Static and created lazily on the first GetVirtualProperties call, using that first
        /// composite's locator. Every later call, for any composite, returns this same instance.
        /// </summary>
        protected static DesignNamePropertyDefinitionVM s_refNamePropertyDefinition;

        public string ConfigurationName { get; set; }
        public IconsSetDefinition IconsSet { get; set; }

        protected IIFWServicesLocator m_refServicesLocator;

        public DefaultDesignExternalAssetDefinitionInfos(IIFWServicesLocator refServicesLocator)
        {
            m_refServicesLocator = refServicesLocator;
            // The configuration name starts as an empty string, and IconsSet stays null until a
            // caller assigns it.
            ConfigurationName = "";
            IconsSet = null;
        }

        public virtual List<DesignPropertyDefinitionVM> GetVirtualProperties(DesignCompositeDefinitionVM refComposite)
        {
            if (s_refNamePropertyDefinition == null)
            {
                s_refNamePropertyDefinition = new DesignNamePropertyDefinitionVM(refComposite.ServicesLocator);
                // The reference is added only once, when the shared definition is created, not on
                // every call.
                s_refNamePropertyDefinition.AddReference("DDCVI_NPD");
            }

            return new List<DesignPropertyDefinitionVM>()
            {
                s_refNamePropertyDefinition
            };
        }

        /// <summary>
        /// Always returns a new empty list, so external assets expose no virtual triggers.
        /// </summary>
        public virtual List<DesignTriggerDefinitionVM> GetVirtualTriggers(DesignCompositeDefinitionVM refComposite)
        {
            IIFWServicesLocator refLoc = refComposite.ServicesLocator;
            return new List<DesignTriggerDefinitionVM>();
        }

        /// <summary>
        /// Creates nine new action definitions on each call, all built with the given composite's
        /// locator, so no instances are shared between calls.
        /// </summary>
        public virtual List<DesignActionDefinitionVM> GetVirtualActions(DesignCompositeDefinitionVM refComposite)
        {
            IIFWServicesLocator refLoc = refComposite.ServicesLocator;

            return new List<DesignActionDefinitionVM>()
            {
                new DesignBackwardActionDefinition(refLoc),
                new DesignCallUrlActionDefinition(refLoc),
                new DesignExitActionDefinition(refLoc),
                new DesignFlipPresentationActionDefinition(refLoc),
                new DesignForwardActionDefinition(refLoc),
                new DesignGoToNextActionDefinition(refLoc),
                new DesignGoToPreviousActionDefinition(refLoc),
                new DesignGoToSpaceActionDefinition(refLoc),
                new DesignLaunchApplicationActionDefinition(refLoc)
            };
        }

        /// <summary>
        /// Returns null rather than an empty list, and the trigger and action variants below do the
        /// same.
        /// </summary>
        public virtual List<BlacklistedItemDefinition> GetBlackListedProperties(DesignCompositeDefinitionVM refComposite)
        {
            return null;
        }

        public virtual List<BlacklistedItemDefinition> GetBlackListedTriggers(DesignCompositeDefinitionVM refComposite)
        {
            return null;
        }

        public virtual List<BlacklistedItemDefinition> GetBlackListedActions(DesignCompositeDefinitionVM refComposite)
        {
            return null;
        }

        public virtual IPropertiesViewImpactor GetEditionImpactor()
        {
            return null;
        }

        public virtual PropertiesStructureDefinition GetStructureDefinition()
        {
            return null;
        }

        public virtual IPropertiesSectionEditor GetPropertiesSectionEditor()
        {
            return null;
        }

        /// <summary>
        /// A new quick-access editor is created per call, and no services locator is passed to it
        /// here.
        /// </summary>
        public virtual IPropertiesSectionEditor GetPropertiesQuickAccessEditor()
        {
            return new DefaulExternalAssetQuicAccessEditorVM();
        }

        /// <summary>
        /// Not virtual, so subclasses cannot override it through this class.
        /// </summary>
        public string GetDefaultNewTriggerName()
        {
            return null;
        }

        public virtual List<PopUpMenuItemInfos> GetPopUpMenu(CompositeModel refComposite)
        {
            return null;
        }

        public virtual IFWDelegateCommand GetDoubleClickedOnSceneAction()
        {
            return null;
        }
    }
}
