/*
 * Provides the Assets toolbox panel, which MEF discovers as an IPanel for the HTML and .NET
 * perspectives. The constructor sets up the panel controller, the help button and temporary mode.
 * Load must run afterwards: it binds Items to the "AssetsDefinitions" entries of the player's
 * available-items library and registers the "InsertAsset" pop-up menu provider. Each definition
 * becomes an AssetPanelItem that shares the panel's InsertCommand, and the pop-up provider turns
 * those items into menu entries that run the same command. Default settings and a version-0
 * upgrade set the panel's width limits.
 */
using SellaNex.Composer.Common.Workspace.Settings;
using SellaNex.Composer.Common.Workspace.Toolbar;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Services;
using SellaNex.Composer.Common.Toolbox;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SellaNex.Composer.Common.Workspace.Help;

namespace SellaNex.Composer.Common.Workspace.Panels
{
    /// <summary>
    /// The minimized view is looked up by this resource key, and Export lets MEF find the class as
    /// an IPanel listed under both perspectives.
    /// </summary>
    [PanelTemplate(TemplateType = PanelTemplateType.Minimized, TemplateKey = "AssetsPanel_MinimizedDataTemplate")]
    [Export(typeof (IPanel))]
    [AssociatedPerspective(Perspective = "HTML")]
    [AssociatedPerspective(Perspective = ".NET")]
    public class AssetsPanel : AbstractToolboxPanel
    {
        #region Non inherited properties

        public override string Name
        {
            get { return "Assets"; }
        }

        #endregion

        #region Constructors

        public AssetsPanel()
        {
            // Index 1 matches the value GetVisibilityMenuIndex returns, and Alt+A opens the panel.
            // The four icon URIs cover the normal, selected, hover and selected-hover states.
            Controller = new PanelControllerVM(this)
                {
                    Index = 1,
                    Symbol = "As",
                    HorizontalAlignment = HorizontalAlignment.Left,
                    MaxWidth = 77,
                    Icon = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/asset_54_OFF.png", UriKind.RelativeOrAbsolute),
                    IconSelected = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/asset_54_ON.png", UriKind.RelativeOrAbsolute),
                    IconOver = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/asset_58_OFF.png", UriKind.RelativeOrAbsolute),
                    IconSelectedOver = new Uri("/SellaNex.Composer.Common;component/Resources/PanelIcons/asset_58_ON.png", UriKind.RelativeOrAbsolute),
                    ShortcutKey = Key.A,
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
            // Base loading runs first. CreateItemFromDefinition reads ServicesLocator, and this
            // class never sets that property itself.
            base.Load(services);
            // Each Load rebuilds Items from the definitions stored under the "AssetsDefinitions"
            // key. CreateItemFromDefinition turns each definition into a panel item, and
            // FinalizeRemoveItem is passed as the removal callback.
            Items = new IFWSynchronizedCollection<SellaNex.Composer.Common.Toolbox.ToolboxItemDefinitionVM, IPanelItemVM>(services.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.PlayerAvailableItemsLibrary,
                                                                 "AssetsDefinitions", CreateItemFromDefinition, FinalizeRemoveItem);

            // The pop-up menu service calls the provider by the "InsertAsset" name, so each menu
            // is built from Items as they are at that moment.
            ServicesLocator.Resolve<IPopUpMenuService>().RegisterItemsProviderDelegate("InsertAsset", PopUpMenuItemsProviderDelegate);
        }

        #endregion

        /// <summary>
        /// Builds one menu entry for each AssetPanelItem in Items and does not read objArgument. An
        /// empty Items gives an empty list.
        /// </summary>
        private List<PopUpMenuItemInfos> PopUpMenuItemsProviderDelegate(object objArgument)
        {
            // ToList copies the items, so the loop runs over a fixed snapshot.
            List<IPanelItemVM> lstPanelItemVMItems = Items.ToList();
            List<PopUpMenuItemInfos> lstPopUpMenuItemsInfos = new List<PopUpMenuItemInfos>();

            int iIndexInMenu = 0;
            foreach (IPanelItemVM refItem in lstPanelItemVMItems)
            {
                AssetPanelItem refPanelItemVM = refItem as AssetPanelItem;
                // Items of any other type are skipped and use up no index, so the indexes stay
                // contiguous. For example, items [asset, other, asset] get IndexInMenu 0 and 1.
                if (refPanelItemVM != null)
                {
                    PopUpMenuItemInfos refCurrentContentMenuItemInfos = new PopUpMenuItemInfos();
                    refCurrentContentMenuItemInfos.Header = refPanelItemVM.Name;
                    refCurrentContentMenuItemInfos.ToolTip = refPanelItemVM.Description;
                    // The entry runs the item's InsertCommand with the item itself as its
                    // parameter; this is the same command the panel gives every item it creates.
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

        /// <summary>
        /// Fresh settings make the panel 236 wide within a 46–500 range, with items sized 70,
        /// visible, in the first column. HelpSettings may be null, so help visibility is set only
        /// when it exists.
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
            Settings.IsVisible = true;
            Settings.Zone = PanelZone.FirstColumn;
        }

        public override void UpgradeSettings(PanelSettings panelSettings, int fromVersion, int toVersion)
        {
            // Only settings saved at version 0 are changed, and they get the same 46–500 width
            // limits as the defaults. toVersion is not read, and other versions are left as they
            // are.
            if (fromVersion == 0)
            {
                panelSettings.MinWidth = 46;
                panelSettings.MaxWidth = 500;
            }
        }

        protected override int GetVisibilityMenuIndex()
        {
            return 1;
        }

        private void FinalizeRemoveItem(IPanelItemVM refSource)
        {
        }

        private AssetPanelItem CreateItemFromDefinition(SellaNex.Composer.Common.Toolbox.ToolboxItemDefinitionVM definition)
        {
            // Every item shares the panel's InsertCommand, which the pop-up entries also run.
            return new AssetPanelItem(ServicesLocator, definition, InsertCommand);
        }
        #endregion
    }

    /// <summary>
    /// Adds nothing to its base; the pop-up builder selects items by this type.
    /// </summary>
    public class AssetPanelItem : AbstractToolboxPanelItem
    {
        #region Constructors
        public AssetPanelItem(IIFWServicesLocator servicesLocator, SellaNex.Composer.Common.Toolbox.ToolboxItemDefinitionVM definition, SellaNex.MVVM.ViewModel.IFWDelegateCommand insertCommand)
            : base(servicesLocator, definition, insertCommand)
        {
        }
        #endregion
    }

}
