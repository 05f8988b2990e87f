/*
 * Provides the Collections toolbox panel, which MEF discovers as an IPanel for the .NET and HTML
 * perspectives. The constructor sets the panel controller, the help button and temporary mode.
 * Load must run afterwards: it binds Items to the "CollectionsDefinitions" entries of the player's
 * available-items library and registers the "InsertCollection" pop-up menu provider. Each
 * definition becomes a CollectionPanelItem that shares the panel's InsertCommand, so the panel's
 * items and the pop-up entries run the same command. Default settings and a version-0 upgrade set
 * the width limits.
 */
using SellaNex.Composer.Common.Workspace.Settings;
using SellaNex.Composer.Common.Workspace.Toolbar;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using SellaNex.Composer.Common.Workspace.Help;

namespace SellaNex.Composer.Common.Workspace.Panels
{
    /// <summary>
    /// The minimized view comes from this resource key, and Export makes the class discoverable by
    /// MEF as an IPanel under both perspectives.
    /// </summary>
    [PanelTemplate(TemplateType = PanelTemplateType.Minimized, TemplateKey = "CollectionsPanel_MinimizedDataTemplate")]
    [Export(typeof (IPanel))]
    [AssociatedPerspective(Perspective = ".NET")]
    [AssociatedPerspective(Perspective = "HTML")]
    public class CollectionsPanel : AbstractToolboxPanel
    {
        #region Non inherited properties

        public override string Name
        {
            get { return "Collections"; }
        }

        #endregion

        #region Constructors

        public CollectionsPanel()
        {
            // Index 2 matches GetVisibilityMenuIndex, and Alt+C opens the panel. Unlike the assets
            // panel, this controller sets no alignment or maximum width. The icons cover the
            // normal, selected, hover and selected-hover states.
            Controller = new PanelControllerVM(this)
                {
                    Index = 2,
                    Symbol = "Co",
                    Icon = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/collection_54_OFF.png", UriKind.RelativeOrAbsolute),
                    IconSelected = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/collection_54_ON.png", UriKind.RelativeOrAbsolute),
                    IconOver = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/collection_58_OFF.png", UriKind.RelativeOrAbsolute),
                    IconSelectedOver = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/collection_58_ON.png", UriKind.RelativeOrAbsolute),
                    ShortcutKey = Key.C,
                    ShortcutModifierKeys = ModifierKeys.Alt
                };

            // Help button defaults
            Help = new PanelHelpVM(this)
            {
                IsVisible = true
            };
            
            IsTemporaryModeEnabled = true;
        }

        #endregion

        #region Public methods

        public override void Load(IIFWServicesLocator services)
        {
            // The base load runs before Items is built. CreateItemFromDefinition depends on
            // ServicesLocator, which this class does not assign itself.
            base.Load(services);
            // Each Load replaces Items with a collection synchronized to the
            // "CollectionsDefinitions" entries, creating items through CreateItemFromDefinition
            // and passing FinalizeRemoveItem as the removal callback.
            Items = new IFWSynchronizedCollection<SellaNex.Composer.Common.Toolbox.ToolboxItemDefinitionVM, IPanelItemVM>(services.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.PlayerAvailableItemsLibrary,
                                                                 "CollectionsDefinitions", CreateItemFromDefinition, FinalizeRemoveItem);

            // The menu service calls this provider by the "InsertCollection" name, so each menu
            // reflects Items at the moment it is built.
            ServicesLocator.Resolve<IPopUpMenuService>().RegisterItemsProviderDelegate("InsertCollection", PopUpMenuItemsProviderDelegate);
        }

        #endregion

        /// <summary>
        /// Returns one entry for each CollectionPanelItem in Items and ignores objArgument. No
        /// matching items give an empty list.
        /// </summary>
        private List<PopUpMenuItemInfos> PopUpMenuItemsProviderDelegate(object objArgument)
        {
            // The loop runs over a copied list rather than the live collection.
            List<IPanelItemVM> lstPanelItemVMItems = Items.ToList();
            List<PopUpMenuItemInfos> lstPopUpMenuItemsInfos = new List<PopUpMenuItemInfos>();

            int iIndexInMenu = 0;
            foreach (IPanelItemVM refItem in lstPanelItemVMItems)
            {
                CollectionPanelItem refPanelItemVM = refItem as CollectionPanelItem;
                // Items of other types are skipped without using up an index. For example,
                // [collection, other, collection] produce IndexInMenu 0 and 1.
                if (refPanelItemVM != null)
                {
                    PopUpMenuItemInfos refCurrentContentMenuItemInfos = new PopUpMenuItemInfos();
                    refCurrentContentMenuItemInfos.Header = refPanelItemVM.Name;
                    refCurrentContentMenuItemInfos.ToolTip = refPanelItemVM.Description;
                    // The menu entry runs the item's InsertCommand with the item as its parameter.
                    refCurrentContentMenuItemInfos.Commands.Add(refPanelItemVM.InsertCommand);
                    refCurrentContentMenuItemInfos.CommandParameter = refPanelItemVM;
                    refCurrentContentMenuItemInfos.IndexInMenu = iIndexInMenu;

                    lstPopUpMenuItemsInfos.Add(refCurrentContentMenuItemInfos);
                    ++iIndexInMenu;
                }
            }

            return lstPopUpMenuItemsInfos;
        }

        #region Callbacks

        #region Panel itemsvm processing
        /// <summary>
        /// Defaults give a 236 width within a 46–500 range, an item size of 70 and placement in the
        /// first column. Help visibility is set only when HelpSettings exists. Settings.IsVisible
        /// is left untouched here.
        /// </summary>
        public override void SetDefaultSettingsValues()
        {
            Settings.ItemsSettings.ItemsSize = 70;
            Settings.Width = 236;
            Settings.MinWidth = 46;
            Settings.MaxWidth = 500;
            if (Settings.HelpSettings != null)
            {
                Settings.HelpSettings.IsVisible = true;
            }
            Settings.Zone = PanelZone.FirstColumn;
        }

        public override void UpgradeSettings(PanelSettings panelSettings, int fromVersion, int toVersion)
        {
            // Only settings saved at version 0 receive the 46–500 width limits. toVersion is not
            // read, and other versions are unchanged.
            if (fromVersion == 0)
            {
                panelSettings.MinWidth = 46;
                panelSettings.MaxWidth = 500;
            }
        }

        protected override int GetVisibilityMenuIndex()
        {
            return 2;
        }

        private void FinalizeRemoveItem(IPanelItemVM refSource)
        {
        }

        private CollectionPanelItem CreateItemFromDefinition(SellaNex.Composer.Common.Toolbox.ToolboxItemDefinitionVM definition)
        {
            // All created items share the panel's InsertCommand.
            return new CollectionPanelItem(ServicesLocator, definition, InsertCommand);
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Adds nothing to its base; its type is what the pop-up builder filters on.
    /// </summary>
    public class CollectionPanelItem : AbstractToolboxPanelItem
    {
        #region Constructors
        public CollectionPanelItem(IIFWServicesLocator servicesLocator, SellaNex.Composer.Common.Toolbox.ToolboxItemDefinitionVM definition, SellaNex.MVVM.ViewModel.IFWDelegateCommand insertCommand)
            : base(servicesLocator, definition, insertCommand)
        {
        }
        #endregion
    }
}
