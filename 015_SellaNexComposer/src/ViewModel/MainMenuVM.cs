/*
 * Builds and maintains the view model for the application's main menu: seven fixed top-level menus
 * whose children come from IMainMenuService events. When the service reports a new
 * MainMenuItemInfos, the item and its children are turned into MainMenuItemVM objects recursively,
 * filed under the top-level menu matching its category, sorted by IndexInMenu, and given
 * separators between groups of one hundred indices. Items that carry a token are remembered so
 * that later header and check-state events from the service can find them. The services locator
 * must be set before anything else, because every handler and shortcut registration resolves
 * services through it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Services;
using SellaNex.Composer.Utilities;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Composer.ViewModel
{
    public class MainMenuVM : IFWViewModel, IMainMenu
    {
        #region Event Handlers

        public event IFWPropertyChangedEventHandler<bool> IsVisibleChanged;

        #endregion

        #region Variables and Properties

        /// <summary>
        /// Starts true, so the menu is visible until a caller sets otherwise.
        /// </summary>
        protected bool m_refIsVisible = true;

        [Browsable(true)]
        [IFWViewModelInterfaceProperty]
        public virtual bool IsVisible
        {
            get { return m_refIsVisible; }
            // A value reaches the field only if the validation hook accepts it. The subclass hook
            // then runs, then the generic property notification, then the typed event with old and
            // new values.
            set
            {
                bool refOldValue = m_refIsVisible;

                if (ValidateIsVisibleChange(refOldValue, value))
                {
                    m_refIsVisible = value;
                    HandleIsVisibleChanged(refOldValue, m_refIsVisible);
                    NotifyPropertyChanged("IsVisible");
                    RaiseIsVisibleChanged(refOldValue, m_refIsVisible);
                }
            }
        }

        /// <summary>
        /// Holds the top-level menus; the seven fields below keep direct references to them so
        /// incoming items can be routed by category without searching.
        /// </summary>
        protected IFWObservableCollection<MainMenuItemVM> m_refItems;
        private MainMenuItemVM m_refFileMenu;
        private MainMenuItemVM m_refEditMenu;
        private MainMenuItemVM m_refPresentationMenu;
        private MainMenuItemVM m_refInsertMenu;
        private MainMenuItemVM m_refViewMenu;
        private MainMenuItemVM m_refWindowMenu;
        private MainMenuItemVM m_refHelpMenu;

        [Browsable(true)]
        [IFWViewModelInterfaceProperty]
        public virtual IFWObservableCollection<MainMenuItemVM> Items
        {
            get { return m_refItems; }
            set
            {
                IFWObservableCollection<MainMenuItemVM> refOldValue = m_refItems;

                if (ValidateItemsChange(refOldValue, value))
                {
                    m_refItems = value;
                    HandleItemsChanged(refOldValue, m_refItems);
                    NotifyPropertyChanged("Items");
                    RaiseItemsChanged(refOldValue, m_refItems);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The locator is assigned first because the next lines resolve IMainMenuService through
        /// it. The three subscriptions happen before Items exists, so a service raising
        /// MenuItemAdded during construction would reach a handler whose category fields are still
        /// null.
        /// </summary>
        public MainMenuVM(IIFWServicesLocator refServicesLocator)
        {
            this.ServicesLocator = refServicesLocator;
            // Registers a default MainMenuService only when none is present, so an existing
            // service instance is shared rather than replaced.
            if (!this.ServicesLocator.HasService<IMainMenuService>())
                this.ServicesLocator.Add<IMainMenuService>(new MainMenuService());

            this.ServicesLocator.Resolve<IMainMenuService>().MenuItemAdded += MainMenuVM_MenuItemAdded;
            this.ServicesLocator.Resolve<IMainMenuService>().MenuItemHeaderChanged += MainMenuVM_MenuItemHeaderChanged;
            this.ServicesLocator.Resolve<IMainMenuService>().MenuItemCheckChanged += MainMenuVM_MenuItemCheckChanged;

            // Display order is File, Edit, View, Insert, Project, Window, Help; the Project menu
            // is the one stored in m_refPresentationMenu.
            Items = new IFWObservableCollection<MainMenuItemVM>();
            m_refFileMenu = new MainMenuItemVM { Header = "_File" };
            Items.Add(m_refFileMenu);
            m_refEditMenu = new MainMenuItemVM { Header = "_Edit" };
            Items.Add(m_refEditMenu);
            m_refViewMenu = new MainMenuItemVM { Header = "_View" };
            Items.Add(m_refViewMenu);
            m_refInsertMenu = new MainMenuItemVM { Header = "_Insert" };
            Items.Add(m_refInsertMenu);
            m_refPresentationMenu = new MainMenuItemVM { Header = "_Project" };
            Items.Add(m_refPresentationMenu);
            m_refWindowMenu = new MainMenuItemVM { Header = "_Window" };
            Items.Add(m_refWindowMenu);
            m_refHelpMenu = new MainMenuItemVM { Header = "_Help" };
            Items.Add(m_refHelpMenu);

            // Every top-level menu is still empty here, so this hides all seven until items
            // arrive.
            UpdateMenusVisibility();
        }

        protected virtual void HandleIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Rejects a set to the current value, so assigning the same value raises no notifications.
        /// </summary>
        protected virtual bool ValidateIsVisibleChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected void RaiseIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (IsVisibleChanged != null)
            {
                IsVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<MainMenuItemVM>> ItemsChanged;

        protected virtual void HandleItemsChanged(IFWObservableCollection<MainMenuItemVM> refOldValue, IFWObservableCollection<MainMenuItemVM> refNewValue)
        {
        }

        protected virtual bool ValidateItemsChange(IFWObservableCollection<MainMenuItemVM> refOldValue, IFWObservableCollection<MainMenuItemVM> refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected void RaiseItemsChanged(IFWObservableCollection<MainMenuItemVM> refOldValue, IFWObservableCollection<MainMenuItemVM> refNewValue)
        {
            if (ItemsChanged != null)
            {
                ItemsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<MainMenuItemVM>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Copies the display fields from the infos, picks the command, sets the shortcut text and
        /// registers the shortcut, then recurses into the children. Because each child VM keeps its
        /// MenuItemInfos, the parent handler can sort by IndexInMenu later.
        /// </summary>
        protected MainMenuItemVM CreateVMForInfos(MainMenuItemInfos itemInfos)
        {
            MainMenuItemVM refVM = new MainMenuItemVM();
            refVM.MenuItemInfos = itemInfos;
            refVM.Header = itemInfos.Header;
            refVM.MenuItemCommand = GetCommandForItem(itemInfos);
            refVM.IsSeparator = itemInfos.IsSeparator;
            refVM.Icon = itemInfos.Icon;
            refVM.IsCheckable = itemInfos.IsCheckable;
            refVM.IsChecked = itemInfos.IsChecked;
            refVM.IsTextInput = itemInfos.IsTextInput;
            refVM.ToolTip = itemInfos.ToolTip;
            refVM.IsSubmenuOpen = itemInfos.IsSubmenuOpen;

            refVM.InputGestureText = itemInfos.GetKeyboardShortcut();

            RegisterShortcutForItem(itemInfos);

            // Builds child view models depth first. A child that is not a MainMenuItemInfos
            // is skipped.
            foreach (MenuItemInfos refChildInfos in itemInfos.Items)
            {
                MainMenuItemInfos refChildMainInfos = refChildInfos as MainMenuItemInfos;
                if (refChildMainInfos == null)
                    continue;
                MainMenuItemVM refChildVM = CreateVMForInfos(refChildMainInfos);
                refVM.Items.Add(refChildVM);
            }
            return refVM;
        }

        /// <summary>
        /// Runs once per item the service announces; the VM and its shortcut are created even when
        /// no top-level menu matches.
        /// </summary>
        private void MainMenuVM_MenuItemAdded(object sender, MainMenuEventArgs e)
        {
            MainMenuItemInfos refInfos = e.MenuItem;
            MainMenuItemVM refVM = CreateVMForInfos(refInfos);

            // A category not listed in the switch leaves this null, so the item is never shown,
            // although its token is still recorded below.
            MainMenuItemVM refMenuItem = null;
            switch (refInfos.MenuCategory)
            {
                case MainMenuItemInfos.MenuCategories.FileMenu:
                    refMenuItem = m_refFileMenu;
                    break;
                case MainMenuItemInfos.MenuCategories.EditMenu:
                    refMenuItem = m_refEditMenu;
                    break;
                case MainMenuItemInfos.MenuCategories.PresentationMenu:
                    refMenuItem = m_refPresentationMenu;
                    break;
                case MainMenuItemInfos.MenuCategories.InsertMenu:
                    refMenuItem = m_refInsertMenu;
                    break;
                case MainMenuItemInfos.MenuCategories.ViewMenu:
                    refMenuItem = m_refViewMenu;
                    break;
                case MainMenuItemInfos.MenuCategories.WindowMenu:
                    refMenuItem = m_refWindowMenu;
                    break;
                case MainMenuItemInfos.MenuCategories.HelpMenu:
                    refMenuItem = m_refHelpMenu;
                    break;
            }

            if (refMenuItem != null)
            {
                refMenuItem.Items.Add(refVM);


                //Create temporary collection to avoid update flood (bad performance)
                if (!refInfos.IsSeparator)
                {
                    IFWSortableObservableCollection<MainMenuItemVM> refTmpItems =
                    new IFWSortableObservableCollection<MainMenuItemVM>(refMenuItem.Items);
                    // Sorts a copy so the displayed collection is replaced once instead of being
                    // reordered item by item.
                    refTmpItems.Sort(x => x.MenuItemInfos.IndexInMenu, ListSortDirection.Ascending);

                    MainMenuItemVM refMenuItemPrevious = null;
                    List<MainMenuItemInfos> infos = new List<MainMenuItemInfos>();
                    foreach (var e1 in refTmpItems)
                    {
                        // Only two adjacent ordinary items can trigger a separator, so an existing
                        // separator between two groups keeps another from being added.
                        if (refMenuItemPrevious != null
                            && !e1.IsSeparator && !refMenuItemPrevious.IsSeparator)
                        {
                            // Integer division groups indices by hundreds: previous 105 and
                            // current 210 give groups 1 and 2, so a separator with IndexInMenu 200
                            // is queued; 105 and 150 share group 1 and get none.
                            int refPreviousGropuIndex = refMenuItemPrevious.MenuItemInfos.IndexInMenu / 100;
                            int refCurrGropuIndex = e1.MenuItemInfos.IndexInMenu / 100;

                            if (refPreviousGropuIndex < refCurrGropuIndex)
                            {
                                MainMenuItemInfos refMenuItemInfos = new MainMenuItemInfos();
                                refMenuItemInfos.IsSeparator = true;
                                refMenuItemInfos.MenuCategory = refInfos.MenuCategory;
                                refMenuItemInfos.IndexInMenu = refCurrGropuIndex * 100;

                                infos.Add(refMenuItemInfos);
                            }
                        }

                        refMenuItemPrevious = e1;
                    }

                    // New separators go through the service rather than straight into the
                    // collection, so they are announced to every subscriber like any other item.
                    if (infos.Count > 0)
                    {
                        foreach (var info in infos)
                        {
                            ServicesLocator.Resolve<IMainMenuService>().AddMenuItem(info);
                        }

                        // The copy is rebuilt from refMenuItem.Items because the separators added
                        // through the service may have changed that collection since the first
                        // copy was made.
                        refTmpItems = new IFWSortableObservableCollection<MainMenuItemVM>(refMenuItem.Items);
                        refTmpItems.Sort(x => x.MenuItemInfos.IndexInMenu, ListSortDirection.Ascending);
                    }

                    //Update displayed collection
                    refMenuItem.Items = refTmpItems;
                    // Re-evaluates all top-level menus, showing one as soon as it gains its first
                    // item.
                    UpdateMenusVisibility();
                }
            }

            // Items without a token cannot be changed later; a repeated token overwrites the
            // earlier entry, so later events reach only the newest VM.
            if (refInfos.Token != null)
            {
                m_mapTokenToMenuItems[refInfos.Token] = refVM;
            }
        }

        /// <summary>
        /// When UseShortcutAsCommand is set, the item runs a command from the shortcut service that
        /// simulates its key combination instead of using its own Command.
        /// </summary>
        private IFWDelegateCommand GetCommandForItem(MenuItemInfos infos)
        {
            if (infos.UseShortcutAsCommand)
            {
                return ServicesLocator.Resolve<IKeyShortCutService>().GetSimulateShortcutCommand(infos.InputKey, infos.InputModifierKeys);
            }
            else
            {
                return infos.Command;
            }
        }

        private void RegisterShortcutForItem(MenuItemInfos infos)
        {
            // A shortcut is registered only when the item has a real command of its own, asks for
            // auto-registration and has a key. The overload without modifiers is used when no
            // modifier is set.
            if (!infos.UseShortcutAsCommand && infos.AutoRegisterShortcut
                && infos.InputKey != Key.None)
            {
                if (infos.InputModifierKeys == ModifierKeys.None)
                    ServicesLocator.Resolve<IKeyShortCutService>().RegisterKey(infos.InputKey, GetCommandForItem(infos), null);
                else
                    ServicesLocator.Resolve<IKeyShortCutService>().RegisterKey(infos.InputKey, infos.InputModifierKeys, GetCommandForItem(infos), null);
            }
        }

        private void MainMenuVM_MenuItemHeaderChanged(object sender, MainMenuHeaderChangedEventArgs e)
        {
            // Events for unknown tokens are ignored, so a change announced before its item was
            // added is lost.
            if (m_mapTokenToMenuItems.ContainsKey(e.Token))
            {
                m_mapTokenToMenuItems[e.Token].Header = e.Header;
            }
        }

        private void MainMenuVM_MenuItemCheckChanged(object sender, MainMenuCheckChangedEventArgs e)
        {
            if (m_mapTokenToMenuItems.ContainsKey(e.Token))
            {
                m_mapTokenToMenuItems[e.Token].IsChecked = e.isChecked;
            }
        }

        /// <summary>
        /// Maps service tokens to the VM last created for them; it is filled by the item-added
        /// handler and read by the header and check handlers.
        /// </summary>
        protected Dictionary<string, MainMenuItemVM> m_mapTokenToMenuItems =
        new Dictionary<string, MainMenuItemVM>();

        public IIFWServicesLocator ServicesLocator
        {
            get { return m_refServicesLocator; }
            set
            {
                // Notifies only on an actual change of reference.
                if (m_refServicesLocator != value)
                {
                    m_refServicesLocator = value;
                    NotifyPropertyChanged("ServicesLocator");
                }
            }
        }

        protected IIFWServicesLocator m_refServicesLocator;

        private void UpdateMenusVisibility()
        {
            // A top-level menu is visible exactly when it has at least one child, separators
            // included.
            foreach (MainMenuItemVM refMenu in Items)
            {
                refMenu.IsVisible = refMenu.Items.Count > 0;
            }
        }

        public override void Dispose()
        {
        }

        #endregion
    }
}
