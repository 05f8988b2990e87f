/*
 * Builds the scene panel's user entry points: right-click popups for guidelines and rulers,
 * keyboard shortcuts and main-menu items. Each popup method resolves the popup menu service into
 * the shared refPopUpMenuService field, clears it, adds items bound to the delete-guide commands
 * with their parameters, and then shows the menu. InitializeKeyShortcuts binds key and modifier
 * combinations to the view model's commands through refKeyshortcutService. AddMenuItems adds the
 * zoom and play items at once, then queues a background-priority UI-thread pass that checks for
 * the HTML5 player, setting m_bCanUsePlayerHTML, and adds the player-choice, guide and magnetism
 * items.
 */
using SellaNex.Composer.Common.Services;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.Contracts;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Composer.Utilities;
using SellaNex.Helpers;
using SellaNex.IO;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Common.Services;
using SellaNex.Presentation.Model;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using Microsoft.Windows.Controls;
using Scene.Plugin.Composer.Controls;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Windows.Input;
using SellaNex.Composer.ExternalAssets;
using Microsoft.Surface.Presentation.Input;
using System.Windows;
using System.Windows.Controls;
using SellaNex.Presentation.View.WPF;
using System.Drawing.Imaging;
using System.Windows.Media.Animation;
using ItemCollection = System.Windows.Controls.ItemCollection;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using SellaNex.Composer.Common;
using System.Windows.Interop;
using SellaNex.Composer.Common.Workspace;
namespace Scene.Plugin.Composer
{
    public partial class ScenePanelVM : AbstractScenePanelVM
    {
        /// <summary>
        /// Display a custom context menu on MMD issued from guideline
        /// </summary>
        /// <param name="refGuideLineVM"></param>
        public void GuidelineShowPopup(GuideLineVM refGuideLineVM)
        {
            // Both conditions must hold; if the locator is null or the popup service is not
            // registered, the call does nothing and no menu appears.
            if (ServicesLocator != null && ServicesLocator.HasService<IPopUpMenuService>())
            {
                // The service is resolved again on every call and stored in the
                // refPopUpMenuService field, which RulerShowPopup also writes.
                refPopUpMenuService = ServicesLocator.Resolve<IPopUpMenuService>();
                // The popup service is shared between the guideline and ruler menus, so the items
                // from the previous popup must be removed first or they would pile up in this
                // menu.
                refPopUpMenuService.ClearMenuItems();

                #region Manage specific MenuItem
                // This first item acts on the single guide that was clicked, so its command
                // parameter is the guide view model itself.
                PopUpMenuItemInfos popupMenuItemInfos_ = new PopUpMenuItemInfos();
                popupMenuItemInfos_.Header = "Delete guide";
                popupMenuItemInfos_.IndexInMenu = 0;
                #region manage commands
                popupMenuItemInfos_.Commands.Add(DeleteGuidelineCommand);
                #endregion manage commands
                popupMenuItemInfos_.CommandParameter = refGuideLineVM;
                refPopUpMenuService.AddMenuItem(popupMenuItemInfos_);

                popupMenuItemInfos_ = new PopUpMenuItemInfos();
                // The header is built from the enum name in lower case; for example, a guide whose
                // Orientation is Vertical gives "Delete all vertical guides".
                popupMenuItemInfos_.Header = "Delete all " + refGuideLineVM.Orientation.ToString().ToLowerInvariant() + " guides";
                popupMenuItemInfos_.IndexInMenu = 1;
                #region manage commands
                popupMenuItemInfos_.Commands.Add(DeleteAllGuidesCommand);
                #endregion manage commands
                // The parameter here is the orientation value, not the guide, so
                // DeleteAllGuidesCommand receives the same kind of argument as it does from
                // RulerShowPopup.
                popupMenuItemInfos_.CommandParameter = refGuideLineVM.Orientation;
                refPopUpMenuService.AddMenuItem(popupMenuItemInfos_);
                #endregion Manage specific MenuItem

                // The menu is shown only after both items are added, so it opens with both
                // entries.
                refPopUpMenuService.ShowPopUpMenu();
            }
        }
        /// <summary>
        /// Display a custom context menu on MMD issued from ruler
        /// </summary>
        /// <param name="refRulerOrientation">Desired Ruler orientation</param>
        public void RulerShowPopup(RulerOrientation refRulerOrientation)
        {

            if (ServicesLocator != null && ServicesLocator.HasService<IPopUpMenuService>())
            {
                refPopUpMenuService = ServicesLocator.Resolve<IPopUpMenuService>();
                refPopUpMenuService.ClearMenuItems();

                // The ruler orientation is swapped to pick the guides: a Horizontal ruler gives
                // Vertical guides, so the menu reads "Delete all vertical guides", and any other
                // ruler value gives Horizontal guides.
                GuideLineOrientation refGuideLineOrientation;
                if (refRulerOrientation == RulerOrientation.Horizontal)
                    refGuideLineOrientation = GuideLineOrientation.Vertical;
                else
                    refGuideLineOrientation = GuideLineOrientation.Horizontal;

                #region Manage specific MenuItem
                PopUpMenuItemInfos popupMenuItemInfos_ = new PopUpMenuItemInfos();
                popupMenuItemInfos_.Header = "Delete all " + refGuideLineOrientation.ToString().ToLowerInvariant() + " guides";
                popupMenuItemInfos_.IndexInMenu = 0;
                #region manage commands
                popupMenuItemInfos_.Commands.Add(DeleteAllGuidesCommand);
                #endregion manage commands
                // The parameter is a GuideLineOrientation, matching the second item of the
                // guideline popup, so one command serves both menus.
                popupMenuItemInfos_.CommandParameter = refGuideLineOrientation;
                refPopUpMenuService.AddMenuItem(popupMenuItemInfos_);
                #endregion Manage specific MenuItem

                refPopUpMenuService.ShowPopUpMenu();
            }
        }        

        /// <summary>
        /// Manage shortcut
        /// </summary>
        private void InitializeKeyShortcuts()
        {
            // Unlike the popup methods, there is no null or HasService check here, so
            // ServicesLocator must be set and the shortcut service registered before this runs.
            refKeyshortcutService = ServicesLocator.Resolve<IKeyShortCutService>();
            // The editing shortcuts pass this as the last argument, while the view-toggle, zoom
            // and preview bindings further down use overloads that leave it out.
            refKeyshortcutService.RegisterKey(Key.C, ModifierKeys.Control, CopyCommand, this);
            refKeyshortcutService.RegisterKey(Key.V, ModifierKeys.Control, PasteCommand, this);
            // Both Delete and Backspace map to DeleteCommand with no modifier.
            refKeyshortcutService.RegisterKey(Key.Delete, ModifierKeys.None, DeleteCommand, this);
            refKeyshortcutService.RegisterKey(Key.Back, ModifierKeys.None, DeleteCommand, this);
            refKeyshortcutService.RegisterKey(Key.X, ModifierKeys.Control, CutCommand, this);
            refKeyshortcutService.RegisterKey(Key.A, ModifierKeys.Control, SelectAllCommand, this);
            refKeyshortcutService.RegisterKey(Key.D, ModifierKeys.Control, DuplicateCommand, this);
            refKeyshortcutService.RegisterKey(Key.G, ModifierKeys.Control, GroupCommand, this);
            // Ctrl+G and Ctrl+Shift+G use the same key and differ only in modifiers, so the Shift
            // flag alone selects UngroupCommand over GroupCommand.
            refKeyshortcutService.RegisterKey(Key.G, ModifierKeys.Control | ModifierKeys.Shift, UngroupCommand, this);
            refKeyshortcutService.RegisterKey(Key.I, ModifierKeys.Control, ToggleGridsVisibilityCommand);
            refKeyshortcutService.RegisterKey(Key.J, ModifierKeys.Control, ToggleGuidesVisibilityCommand);
            // Zoom shortcuts are registered for both the top-row digit and the numeric keypad
            // digit, so either keyboard layout triggers the same command.
            refKeyshortcutService.RegisterKey(Key.D0, ModifierKeys.Control, ZoomToFillCommand);
            refKeyshortcutService.RegisterKey(Key.NumPad0, ModifierKeys.Control, ZoomToFillCommand);
            refKeyshortcutService.RegisterKey(Key.D1, ModifierKeys.Control, ZoomToOriginalCommand);
            refKeyshortcutService.RegisterKey(Key.NumPad1, ModifierKeys.Control, ZoomToOriginalCommand);
            refKeyshortcutService.RegisterKey(Key.D1, ModifierKeys.Control, ZoomToOriginalCommand);
            refKeyshortcutService.RegisterKey(Key.NumPad1, ModifierKeys.Control, ZoomToOriginalCommand);
            refKeyshortcutService.RegisterKey(Key.OemPlus, ModifierKeys.Control, ZoomInCommand);
            refKeyshortcutService.RegisterKey(Key.Add, ModifierKeys.Control, ZoomInCommand);
            // Zoom out has three bindings: Ctrl+6, Ctrl+minus and Ctrl+keypad subtract.
            refKeyshortcutService.RegisterKey(Key.D6, ModifierKeys.Control, ZoomOutCommand);
            refKeyshortcutService.RegisterKey(Key.OemMinus, ModifierKeys.Control, ZoomOutCommand);
            refKeyshortcutService.RegisterKey(Key.Subtract, ModifierKeys.Control, ZoomOutCommand);
            // F5 uses the overload without modifiers, and Shift+F5 is registered separately, so
            // both start the preview.
            refKeyshortcutService.RegisterKey(Key.F5, RunPreviewCommand);
            refKeyshortcutService.RegisterKey(Key.F5, ModifierKeys.Shift, RunPreviewCommand);

            // All twelve arrow combinations (four keys, each with no modifier, Shift or Control)
            // go to the single KeyShortcutCommand, and no key-specific parameter is passed here.
            refKeyshortcutService.RegisterKey(Key.Left, KeyShortcutCommand, this);
            refKeyshortcutService.RegisterKey(Key.Left, ModifierKeys.Shift, KeyShortcutCommand, this);
            refKeyshortcutService.RegisterKey(Key.Left, ModifierKeys.Control, KeyShortcutCommand, this);
            refKeyshortcutService.RegisterKey(Key.Right, KeyShortcutCommand, this);
            refKeyshortcutService.RegisterKey(Key.Right, ModifierKeys.Shift, KeyShortcutCommand, this);
            refKeyshortcutService.RegisterKey(Key.Right, ModifierKeys.Control, KeyShortcutCommand, this);
            refKeyshortcutService.RegisterKey(Key.Up, KeyShortcutCommand, this);
            refKeyshortcutService.RegisterKey(Key.Up, ModifierKeys.Shift, KeyShortcutCommand, this);
            refKeyshortcutService.RegisterKey(Key.Up, ModifierKeys.Control, KeyShortcutCommand, this);
            refKeyshortcutService.RegisterKey(Key.Down, KeyShortcutCommand, this);
            refKeyshortcutService.RegisterKey(Key.Down, ModifierKeys.Shift, KeyShortcutCommand, this);
            refKeyshortcutService.RegisterKey(Key.Down, ModifierKeys.Control, KeyShortcutCommand, this);
        }

        /// <summary>
        /// Add menu items to the main menu
        /// </summary>
        private void AddMenuItems()
        {
            // The menu service is resolved once, and the deferred lambda below captures this same
            // reference.
            IMainMenuService refMainMenuService = ServicesLocator.Resolve<IMainMenuService>();
            // The menuItem variable is reused for every entry, including inside the lambda through
            // the closure; each entry gets a fresh instance before it is filled and added.
            MainMenuItemInfos menuItem = new MainMenuItemInfos();

            menuItem.Commands.Add(ZoomInCommand);
            menuItem.Header = "Zoom in";
            menuItem.IndexInMenu = 0;
            menuItem.MenuCategory = MainMenuItemInfos.MenuCategories.ViewMenu;
            // The key shown on the menu item matches a binding made in InitializeKeyShortcuts,
            // here Ctrl+OemPlus for ZoomInCommand.
            menuItem.InputKey = Key.OemPlus;
            menuItem.InputModifierKeys = ModifierKeys.Control;
            refMainMenuService.AddMenuItem(menuItem);

            menuItem = new MainMenuItemInfos();
            menuItem.Commands.Add(ZoomOutCommand);
            menuItem.Header = "Zoom out";
            menuItem.IndexInMenu = 1;
            menuItem.InputKey = Key.OemMinus;
            menuItem.InputModifierKeys = ModifierKeys.Control;
            menuItem.MenuCategory = MainMenuItemInfos.MenuCategories.ViewMenu;
            refMainMenuService.AddMenuItem(menuItem);

            menuItem = new MainMenuItemInfos();
            menuItem.Commands.Add(ZoomToFillCommand);
            menuItem.Header = "Fit scene";
            menuItem.IndexInMenu = 2;
            menuItem.InputKey = Key.D0;
            menuItem.InputModifierKeys = ModifierKeys.Control;
            menuItem.MenuCategory = MainMenuItemInfos.MenuCategories.ViewMenu;
            refMainMenuService.AddMenuItem(menuItem);

            menuItem = new MainMenuItemInfos();
            menuItem.Commands.Add(ZoomToOriginalCommand);
            menuItem.Header = "Zoom to 100%";
            menuItem.InputKey = Key.D1;
            menuItem.InputModifierKeys = ModifierKeys.Control;
            menuItem.IndexInMenu = 3;
            menuItem.MenuCategory = MainMenuItemInfos.MenuCategories.ViewMenu;
            refMainMenuService.AddMenuItem(menuItem);

            menuItem = new MainMenuItemInfos();
            menuItem.Commands.Add(RunPreviewCommand);
            menuItem.Header = "Start Play Mode";
            menuItem.InputKey = Key.F5;
            menuItem.InputModifierKeys = ModifierKeys.None;
            // This item goes to the Presentation menu rather than the View menu; the player items
            // added later in that category use indices 2 to 4.
            menuItem.IndexInMenu = 1;
            menuItem.MenuCategory = MainMenuItemInfos.MenuCategories.PresentationMenu;
            refMainMenuService.AddMenuItem(menuItem);

            // The rest runs later on the UI thread at Background priority, so AddMenuItems returns
            // before the player check, the dialog and the remaining menu items happen.
            this.InvokeOnUIThread(() =>
            {
                string sPlayerRoot = IFWFileHelper.GetSessionTempDirectory("TelveFenPlayerHTML5");
                // The player choices are offered only if the HTML5 player's main script exists
                // under the session temp directory; the result is kept in m_bCanUsePlayerHTML.
                m_bCanUsePlayerHTML = File.Exists(sPlayerRoot + "\\src\\app\\main.js");

                if (m_bCanUsePlayerHTML)
                {
                    menuItem = new MainMenuItemInfos();
                    menuItem.IndexInMenu = 2;
                    // A separator at index 2 sits between "Start Play Mode" and the two player
                    // choices.
                    menuItem.IsSeparator = true;
                    menuItem.MenuCategory = MainMenuItemInfos.MenuCategories.PresentationMenu;
                    refMainMenuService.AddMenuItem(menuItem);

                    menuItem = new MainMenuItemInfos();
                    menuItem.Commands.Add(ChangePlayerCommand);
                    menuItem.Header = m_sPlayerWindowsHeader;
                    // Both player items use the same ChangePlayerCommand, so each one's header is
                    // also set as its token, which is what tells the two apart.
                    menuItem.Token = m_sPlayerWindowsHeader;
                    menuItem.IndexInMenu = 3;
                    menuItem.IsCheckable = true;
                    // The two checkable items take opposite values of UsePlayerWindows, so exactly
                    // one of them is checked when they are created.
                    menuItem.IsChecked = UsePlayerWindows;
                    menuItem.MenuCategory = MainMenuItemInfos.MenuCategories.PresentationMenu;
                    refMainMenuService.AddMenuItem(menuItem);

                    menuItem = new MainMenuItemInfos();
                    menuItem.Commands.Add(ChangePlayerCommand);
                    menuItem.Header = m_sPlayerTabletsHeader;
                    menuItem.Token = m_sPlayerTabletsHeader;
                    menuItem.IndexInMenu = 4;
                    menuItem.IsCheckable = true;
                    menuItem.IsChecked = !UsePlayerWindows;
                    menuItem.MenuCategory = MainMenuItemInfos.MenuCategories.PresentationMenu;
                    refMainMenuService.AddMenuItem(menuItem);
                }
                else
                {
                    // When the player files are missing, no player items are added, and the
                    // warning log and error dialog are skipped while unit tests are running.
                    if (!(ServicesLocator.Resolve<IIFWRuntimeService>() as IPlayerRuntimeStatusService).IsRunningUnitTests)
                    {
                        string sErrorMsg = "Exception while checking HTML5 Player.";
                        // A high-priority warning is logged before the modal error box, so the
                        // entry is recorded even while the dialog is open.
                        IFWLoggerHelper.WriteWarningEntry(ServicesLocator, sErrorMsg, IFWLogPriority.High);
                        Microsoft.Windows.Controls.MessageBox.Show(sErrorMsg, "HTML5 Player error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }

                // Show dynamic guides "Hide/Show dynamic alignment guides" menu item
                menuItem = new MainMenuItemInfos();
                // The header reflects the guide service's state at the time the menu is built, for
                // example the hide text when dynamic guides are already visible, while the token
                // stays fixed whatever the header says.
                menuItem.Header = ServicesLocator.Resolve<IVisualGuidesManagementService>().AreDynamicGuidesVisible ? HIDE_DYNAMIC_GUIDES : SHOW_DYNAMIC_GUIDES;
                menuItem.Token = DYNAMIC_GUIDES_VISIBILITY_TOKEN;
                menuItem.InputKey = Key.H;
                menuItem.InputModifierKeys = ModifierKeys.Control;
                // Ctrl+H is not among the bindings in InitializeKeyShortcuts; this item names it
                // and sets AutoRegisterShortcut.
                menuItem.AutoRegisterShortcut = true;
                menuItem.MenuCategory = MainMenuItemInfos.MenuCategories.ViewMenu;
                menuItem.IndexInMenu = 5;
                menuItem.Commands.Add(ToggleDynamicGuidesVisibilityCommand);
                refMainMenuService.AddMenuItem(menuItem);

                // Enable magnetism "Enable/Disable magnetism" menu item
                menuItem = new MainMenuItemInfos();
                // Like the dynamic-guides item, the header comes from the current magnetism state,
                // and Ctrl+M is declared only here, with AutoRegisterShortcut set.
                menuItem.Header = ServicesLocator.Resolve<IVisualGuidesManagementService>().IsMagnetismEnabled ? DISABLE_MAGNETISM : ENABLE_MAGNETISM;
                menuItem.Token = MAGNETISM_AVAILABILITY_TOKEN;
                menuItem.InputKey = Key.M;
                menuItem.InputModifierKeys = ModifierKeys.Control;
                menuItem.AutoRegisterShortcut = true;
                menuItem.MenuCategory = MainMenuItemInfos.MenuCategories.ViewMenu;
                menuItem.IndexInMenu = 6;
                menuItem.Commands.Add(ToggleMagnetismCommand);
                refMainMenuService.AddMenuItem(menuItem);

                // show/hide rulers grids and guides
                menuItem = new MainMenuItemInfos();
                // This item sets no InputKey, so the rulers, grids and guides window is opened
                // only from the View menu.
                menuItem.Header = "Rulers, grids & guides...";
                menuItem.MenuCategory = MainMenuItemInfos.MenuCategories.ViewMenu;
                menuItem.IndexInMenu = 7;
                menuItem.Commands.Add(ToggleRulersAndGridsWindowCommand);
                refMainMenuService.AddMenuItem(menuItem);

            }, System.Windows.Threading.DispatcherPriority.Background);
        }
    }
}
