/*
 * A view model for a pop-up menu that mirrors the menu service held by the services locator. The
 * constructor makes sure an IPopUpMenuService is registered and subscribes to its added, removed
 * and cleared events. It then builds Items with one root entry, whose children are the actual menu
 * entries. Each added item becomes a view model tree, and its keyboard shortcut is registered. The
 * root's children are then sorted by IndexInMenu. Separators are added through the service
 * wherever two neighbouring entries fall in different hundred-blocks of IndexInMenu. Removal
 * matches top-level entries by header, and clearing empties the root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Services;
using System.ComponentModel;
using SellaNex.Composer.Utilities;

namespace SellaNex.Composer.ViewModel
{
    public class PopUpMenuVM : IFWViewModel
    {
        #region SellaNex.MVVM.ViewModel.ViewModel members

        #region IsVisible

        protected bool m_refIsVisible;

        [Browsable(true)]
        [IFWViewModelInterfacePropertyAttribute]
        public virtual bool IsVisible
        {
            get
            {
                return m_refIsVisible;
            }
            set
            {
                var refOldValue = m_refIsVisible;

                // Assigning the current value again is rejected by ValidateIsVisibleChange, so no
                // notice or event fires. Otherwise the order is handle hook, property notice,
                // typed event.
                if (ValidateIsVisibleChange(refOldValue, value))
                {
                    m_refIsVisible = value;

                    HandleIsVisibleChanged(refOldValue, m_refIsVisible);
                    NotifyPropertyChanged("IsVisible");
                    RaiseIsVisibleChanged(refOldValue, m_refIsVisible);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsVisibleChanged;

        protected void RaiseIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (IsVisibleChanged != null)
            {
                IsVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Items

        protected IFWObservableCollection<PopUpMenuItemVM> m_refItems;

        [Browsable(true)]
        [IFWViewModelInterfacePropertyAttribute]
        public virtual IFWObservableCollection<PopUpMenuItemVM> Items
        {
            get
            {
                return m_refItems;
            }
            set
            {
                var refOldValue = m_refItems;

                // Reference comparison: the Items setter only reacts when a different collection
                // instance is assigned, not when the current collection's contents change.
                if (ValidateItemsChange(refOldValue, value))
                {
                    m_refItems = value;

                    HandleItemsChanged(refOldValue, m_refItems);
                    NotifyPropertyChanged("Items");
                    RaiseItemsChanged(refOldValue, m_refItems);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<PopUpMenuItemVM>> ItemsChanged;

        protected void RaiseItemsChanged(IFWObservableCollection<PopUpMenuItemVM> refOldValue, IFWObservableCollection<PopUpMenuItemVM> refNewValue)
        {
            if (ItemsChanged != null)
            {
                ItemsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<PopUpMenuItemVM>>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region ServicesLocator

        protected IIFWServicesLocator m_refServicesLocator;

        public IIFWServicesLocator ServicesLocator
        {
            get
            {
                return m_refServicesLocator;
            }
            set
            {
                // Unlike the other properties, this setter has no validate or handle hook and
                // raises no typed event. It only sends the property change notice.
                if (m_refServicesLocator != value)
                {
                    m_refServicesLocator = value;
                    NotifyPropertyChanged("ServicesLocator");
                }
            }
        }

        #endregion

        #endregion

        #region Constructor

        public PopUpMenuVM(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;

            // The service is created only if the locator lacks one. Any other code that uses the
            // same locator therefore shares one IPopUpMenuService with this view model, and menu
            // items added there reach these handlers.
            if (!ServicesLocator.HasService<IPopUpMenuService>())
            {
                ServicesLocator.Add<IPopUpMenuService>(new PopUpMenuService());
            }

            ServicesLocator = refServicesLocator;
            // Subscribing here, before Items and the root entry exist, means an item added during
            // these lines would reach the handlers while m_refPopUpMenu is still null.
            ServicesLocator.Resolve<IPopUpMenuService>().MenuItemAdded += PopUpMenuVM_MenuItemAdded;
            ServicesLocator.Resolve<IPopUpMenuService>().MenuItemRemoved += PopUpMenuVM_MenuItemRemoved;
            ServicesLocator.Resolve<IPopUpMenuService>().MenuItemsCleared += PopUpMenuVM_MenuItemsCleared;

            // Items holds a single root entry, and all menu entries go under its Items rather than
            // into Items directly.
            Items = new IFWObservableCollection<PopUpMenuItemVM>();
            m_refPopUpMenu = new PopUpMenuItemVM();
            m_refPopUpMenu.Header = "_PopUp";
            Items.Add(m_refPopUpMenu);
        }

        #endregion

        #region Property Changed - Validate and Handle

        #region IsVisible

        protected virtual void HandleIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
        }

        protected virtual bool ValidateIsVisibleChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        #endregion

        #region Items

        protected virtual void HandleItemsChanged(IFWObservableCollection<PopUpMenuItemVM> refOldValue, IFWObservableCollection<PopUpMenuItemVM> refNewValue)
        {
        }

        protected virtual bool ValidateItemsChange(IFWObservableCollection<PopUpMenuItemVM> refOldValue, IFWObservableCollection<PopUpMenuItemVM> refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        #endregion

        #endregion
        #region Observable Collections Update and Accessible Properties Values Handling

        /// <summary>
        /// Builds the view model for one item and, recursively, for its sub-items. A sub-item that
        /// is not a PopUpMenuItemInfos is skipped.
        /// </summary>
        protected PopUpMenuItemVM CreateVMForInfos(PopUpMenuItemInfos infos)
        {
            PopUpMenuItemVM menuItem = new PopUpMenuItemVM();
            menuItem.MenuItemInfos = infos;
            menuItem.Header = infos.Header;
            menuItem.MenuItemCommand = GetCommandForItem(infos);
            menuItem.IsSeparator = infos.IsSeparator;
            menuItem.Icon = infos.Icon;
            menuItem.IsCheckable = infos.IsCheckable;
            menuItem.IsChecked = infos.IsChecked;
            menuItem.IsSubmenuOpen = infos.IsSubmenuOpen;
            // The gesture text is only what the item displays. The actual key binding is made
            // separately by RegisterShortcutForItem.
            menuItem.InputGestureText = infos.GetKeyboardShortcut();

            RegisterShortcutForItem(infos);

            // Recursion follows the infos tree, so every level of sub-items also gets its command
            // and shortcut registered.
            foreach (MenuItemInfos subItemInfos in infos.Items)
            {
                PopUpMenuItemInfos popUpSubItemInfos = subItemInfos as PopUpMenuItemInfos;
                if (popUpSubItemInfos == null)
                    continue;
                PopUpMenuItemVM subMenuItem = CreateVMForInfos(popUpSubItemInfos);
                menuItem.Items.Add(subMenuItem);
            }

            return menuItem;
        }

        private void RegisterShortcutForItem(MenuItemInfos infos)
        {
            // A shortcut is registered only when the item runs its own command, opts in to
            // auto-registration and has a key. The overload depends on the modifiers: F5 alone
            // takes the key-only overload, and Ctrl+S passes Control as well. Because
            // UseShortcutAsCommand is false here, the command bound is infos.Command.
            if (!infos.UseShortcutAsCommand && infos.AutoRegisterShortcut && (infos.InputKey != Key.None))
            {
                if (infos.InputModifierKeys == ModifierKeys.None)
                {
                    ServicesLocator.Resolve<IKeyShortCutService>().RegisterKey(infos.InputKey, GetCommandForItem(infos), null);
                }
                else
                {
                    ServicesLocator.Resolve<IKeyShortCutService>().RegisterKey(infos.InputKey, infos.InputModifierKeys, GetCommandForItem(infos), null);
                }
            }
        }

        private IFWDelegateCommand GetCommandForItem(MenuItemInfos infos)
        {
            // When UseShortcutAsCommand is set, infos.Command is ignored. The key-shortcut service
            // supplies a command for InputKey and InputModifierKeys instead, and
            // RegisterShortcutForItem skips binding such items.
            if (infos.UseShortcutAsCommand)
                return ServicesLocator.Resolve<IKeyShortCutService>().GetSimulateShortcutCommand(infos.InputKey, infos.InputModifierKeys);
            else
                return infos.Command;
        }
        #endregion
        #region Services Events Handling

        void PopUpMenuVM_MenuItemAdded(object sender, PopUpMenuEventArgs e)
        {
            PopUpMenuItemInfos itemInfos = e.MenuItem;
            PopUpMenuItemVM menuItem = CreateVMForInfos(itemInfos);
            PopUpMenuItemVM parentMenuItem = null;

            // Every added item goes under the single root entry, whatever its place in the infos
            // tree.
            parentMenuItem = m_refPopUpMenu;

            if (parentMenuItem != null)
            {
                parentMenuItem.Items.Add(menuItem);
                // A separator is appended where it lands and triggers no sorting or separator
                // pass. This also stops separators added from inside this handler from recursing
                // into this block.
                if (!itemInfos.IsSeparator)
                {
                    IFWSortableObservableCollection<PopUpMenuItemVM> sortableCollection;
                    sortableCollection = new IFWSortableObservableCollection<PopUpMenuItemVM>(parentMenuItem.Items);
                    sortableCollection.Sort(x => x.MenuItemInfos.IndexInMenu, ListSortDirection.Ascending);

                    PopUpMenuItemVM previousItemVM = null;
                    List<PopUpMenuItemInfos> itemsToAdd = new List<PopUpMenuItemInfos>();

                    foreach (PopUpMenuItemVM itemVM in sortableCollection)
                    {
                        // Only two neighbouring non-separator entries can cause a separator. For
                        // example, IndexInMenu 105 then 210 gives blocks 1 and 2, so a separator
                        // with IndexInMenu 200 is queued. If a separator already sits between
                        // them, previousItemVM is that separator and nothing is queued.
                        if (previousItemVM != null && !itemVM.IsSeparator && !previousItemVM.IsSeparator)
                        {
                            // Integer division puts 100 to 199 in block 1 and 200 to 299 in block
                            // 2.
                            int categoryNumber = previousItemVM.MenuItemInfos.IndexInMenu / 100;
                            int categoryNumberForVM = itemVM.MenuItemInfos.IndexInMenu / 100;
                            if (categoryNumber < categoryNumberForVM)
                            {
                                PopUpMenuItemInfos infos = new PopUpMenuItemInfos();
                                infos.IsSeparator = true;
                                infos.IndexInMenu = (categoryNumberForVM) * 100;
                                itemsToAdd.Add(infos);
                            }
                        }
                        previousItemVM = itemVM;
                    }

                    // Separators are added through the service rather than straight into Items,
                    // and only after the loop, so the sequence being looped over is not changed
                    // during the loop. The root's Items are then read and sorted again, so that
                    // any separator now among them takes its place by IndexInMenu.
                    if (itemsToAdd.Count > 0)
                    {
                        foreach (PopUpMenuItemInfos iinfos in itemsToAdd)
                        {
                            ServicesLocator.Resolve<IPopUpMenuService>().AddMenuItem(iinfos);
                        }
                        sortableCollection = new IFWSortableObservableCollection<PopUpMenuItemVM>(parentMenuItem.Items);
                        sortableCollection.Sort(x => x.MenuItemInfos.IndexInMenu, ListSortDirection.Ascending);
                    }

                    // The sorted collection replaces the root's Items, even when no separator was
                    // added.
                    parentMenuItem.Items = sortableCollection;
                }
            }
        }

        void PopUpMenuVM_MenuItemRemoved(object sender, PopUpMenuEventArgs e)
        {
            PopUpMenuItemInfos itemInfos = e.MenuItem;
            PopUpMenuItemVM itemVMToRemove = null;
            PopUpMenuItemVM parentItemVM = null;

            parentItemVM = m_refPopUpMenu;

            if (parentItemVM != null)
            {
                // Only the root's direct children are searched, and the match is by Header rather
                // than by infos instance. With duplicate headers, only the first one is removed.
                // If nothing matches, nothing changes.
                itemVMToRemove = parentItemVM.Items.Where(item => item.Header == itemInfos.Header).FirstOrDefault();

                if (itemVMToRemove != null)
                    parentItemVM.Items.Remove(itemVMToRemove);
            }
        }

        void PopUpMenuVM_MenuItemsCleared(object sender, PopUpMenuEventArgs e)
        {
            // Only the root's children are cleared. The root entry stays in Items, ready for later
            // additions.
            m_refPopUpMenu.Items.Clear();
        }

        #endregion

        #region PopUpMenu
        
        /// <summary>
        /// The root entry is created in the constructor. It is the parent that all three service
        /// event handlers add to, remove from or clear.
        /// </summary>
        private PopUpMenuItemVM m_refPopUpMenu;

        #endregion
    }
}
