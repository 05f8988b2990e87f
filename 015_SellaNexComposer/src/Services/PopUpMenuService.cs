/*
 * Keeps a popup menu's item list and a registry of named item-provider delegates, turning add,
 * remove, clear and show requests into events for listeners. Add, remove and clear each go through
 * their Raise method. That method fires the event and only then updates the local list, and it
 * does nothing at all when no handler is attached. So GetMenuItem can find only items added while
 * a listener was subscribed.
 */
namespace SellaNex.Composer.Services
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SellaNex.Composer.Contracts.Services;
    using SellaNex.Composer.Contracts;
    using SellaNex.ServicesLocator.Interfaces;
    using System.Windows;

    #endregion

    /// <summary>
    /// Service managing the viewer's popup menu  
    /// </summary>
    public class PopUpMenuService : IPopUpMenuService, IIFWService
    {
        #region Private Fields
        
        /// <summary>
        /// Mirrors what listeners have been told; it changes only inside the Raise methods, after
        /// the event has been handled.
        /// </summary>
        private List<PopUpMenuItemInfos> refMainMenuItems = new List<PopUpMenuItemInfos>();
        #endregion

        #region MenuItemAdded Event

        public event EventHandler<PopUpMenuEventArgs> MenuItemAdded;
      
        public void RaiseMenuItemAdded(PopUpMenuItemInfos menuItemInfos)
        {
            // With no subscriber the item is neither announced nor stored, so a later GetMenuItem
            // by its header returns null.
            if (MenuItemAdded != null)
            {
                PopUpMenuEventArgs args = new PopUpMenuEventArgs();
                args.MenuItem = menuItemInfos;
                MenuItemAdded(this, args);
                //Add the new item
                refMainMenuItems.Add(menuItemInfos);
            }
        }
        #endregion
        
        #region MenuItemRemoved Event

        public event EventHandler<PopUpMenuEventArgs> MenuItemRemoved;

        public void RaiseMenuItemRemoved(PopUpMenuItemInfos menuItemInfos)
        {
            // As with adding, removal from the local list happens only when a listener is
            // attached.
            if (MenuItemRemoved != null)
            {
                PopUpMenuEventArgs args = new PopUpMenuEventArgs();
                args.MenuItem = menuItemInfos;
                MenuItemRemoved(this, args);
                //Remove the item
                refMainMenuItems.Remove(menuItemInfos);
            }
        }
        #endregion

        #region MenuItemsCleared Event

        public event EventHandler<PopUpMenuEventArgs> MenuItemsCleared;

        public void RaiseMenuItemsCleared()
        {
            // The cleared event carries empty args, and the list is emptied only if a handler is
            // attached.
            if (MenuItemsCleared != null)
            {
                PopUpMenuEventArgs args = new PopUpMenuEventArgs();
                MenuItemsCleared(this, args);
                //Clear items
                refMainMenuItems.Clear();
            }
        }
        #endregion
        #region PopUpDisplayRequested Event

        public event EventHandler<PopUpMenuEventArgs> PopUpDisplayRequested;

        public void RaisePopUpDisplayRequested()
        {
            // Nothing is stored; this only signals listeners to show the menu.
            if (PopUpDisplayRequested != null)
            {
                PopUpMenuEventArgs args = new PopUpMenuEventArgs();
                PopUpDisplayRequested(this, args);
            }
        }
        #endregion

        #region IPopUpMenuService Members
        protected Dictionary<string, ItemsProviderDelegate> m_mapItemsProviderNameToDelegate = new Dictionary<string, ItemsProviderDelegate>();

        public void RegisterItemsProviderDelegate(string strProviderName, ItemsProviderDelegate dlgProvider)
        {
            // A second registration under the same name replaces the earlier delegate.
            m_mapItemsProviderNameToDelegate[strProviderName] = dlgProvider;
        }

        public ItemsProviderDelegate RetrieveItemsProviderDelegate(string strProviderName)
        {
            // Returns null for an unknown name instead of throwing.
            if (m_mapItemsProviderNameToDelegate.ContainsKey(strProviderName))
            {
                return m_mapItemsProviderNameToDelegate[strProviderName];
            }
            return null;
        }

        /// <summary>
        /// Add a MenuItem to the Pop-Up menu.
        /// </summary>
        /// <param name="MenuItem">The item to add.</param>
        public void AddMenuItem(PopUpMenuItemInfos MenuItem)
        {
            RaiseMenuItemAdded(MenuItem);
        }

        /// <summary>
        /// Remove a MenuItem from the Pop-Upmenu 
        /// </summary>
        /// <param name="MenuItem">The item to remove</param>
        public void RemoveMenuItem(PopUpMenuItemInfos MenuItem)
        {
            RaiseMenuItemRemoved(MenuItem);
        }

        /// <summary>
        /// Matches on header text and returns the first match or null, so duplicate headers resolve
        /// to the earliest added item.
        /// </summary>
        public PopUpMenuItemInfos GetMenuItem(string strHeader)
        {
            return refMainMenuItems.Find(delegate(PopUpMenuItemInfos menuItem)
                                { return menuItem.Header == strHeader; });
        }

        /// <summary>
        /// Clear the Pop-Up menu 
        /// </summary>
        public void ClearMenuItems()
        {
            RaiseMenuItemsCleared();
        }

        /// <summary>
        /// Ask the Pop-Up menu to be showns
        /// </summary>
        public void ShowPopUpMenu()
        {
            RaisePopUpDisplayRequested();
        }
        #endregion
    }
}
