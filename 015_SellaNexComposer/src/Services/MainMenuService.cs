namespace SellaNex.Composer.Services
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using SellaNex.Composer.Contracts.Services;
    using SellaNex.Composer.Contracts;
    using System.Windows;
    using SellaNex.ServicesLocator;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.MVVM.ViewModel;

    #endregion

    /// <summary>
    /// Service managing the MainMenu 
    /// </summary>
    public class MainMenuService : IMainMenuService, IIFWService
    {
        /// <summary>
        /// Items known to this service, used for lookups by token; only items announced while a
        /// listener was attached are kept here.
        /// </summary>
        private List<MainMenuItemInfos> refMainMenuItems = new List<MainMenuItemInfos>();

        #region MenuItemAdded Event

        public event EventHandler<MainMenuEventArgs> MenuItemAdded;

        public void RaiseMenuItemAdded(MainMenuItemInfos menuItemInfos)
        {
            // With no subscriber the item is neither shown nor recorded, so a later GetMenuItem
            // for its token returns null.
            if (MenuItemAdded != null)
            {
                MainMenuEventArgs args = new MainMenuEventArgs();
                args.MenuItem = menuItemInfos;
                // Listeners see the item before it is recorded here; a listener calling
                // GetMenuItem for it during the event will not find it.
                MenuItemAdded(this, args);
                //Add the new item
                refMainMenuItems.Add(menuItemInfos);
            }
        }
        #endregion

        #region MenuItemHeaderChanged Event

        /// <summary>
        /// Event raised when a menu item's header has changed
        /// </summary>
        public event EventHandler<MainMenuHeaderChangedEventArgs> MenuItemHeaderChanged;

        /// <summary>
        /// Raise  MenuItemHeaderChanged event
        /// </summary>
        /// <param name="strToken">Token of the MenuItem</param>
        /// <param name="strHeader">new Header</param>
        public void RaiseMenuItemHeaderChanged(string strToken, string strHeader)
        {
            // Header changes are only relayed; the recorded item's header is not updated here.
            if (MenuItemHeaderChanged != null)
            {
                MainMenuHeaderChangedEventArgs args = new MainMenuHeaderChangedEventArgs();
                args.Token = strToken;
                args.Header = strHeader;
                MenuItemHeaderChanged(this, args);
            }
        }
        #endregion

        #region MenuItemCheckChanged Event

        /// <summary>
        /// Event raised when a menu item's isChecked has changed
        /// </summary>
        public event EventHandler<MainMenuCheckChangedEventArgs> MenuItemCheckChanged;

        /// <summary>
        /// Raise MenuItemCheckChanged event
        /// </summary>
        /// <param name="strToken">Token of the MenuItem</param>
        /// <param name="isChecked">new value of the property isChecked</param>
        public void RaiseMenuItemCheckChanged(string strToken, bool isChecked)
        {
            if (MenuItemCheckChanged != null)
            {
                MainMenuCheckChangedEventArgs args = new MainMenuCheckChangedEventArgs();
                args.Token = strToken;
                args.isChecked = isChecked;
                MenuItemCheckChanged(this, args);
            }
        }
        #endregion
        #region IMainMenuService Members

        public MainMenuItemInfos GetMenuItem(string strToken)
        {
            // Returns the first item whose token matches, or null when none does; duplicate tokens
            // shadow later ones.
            return refMainMenuItems.Find(delegate(MainMenuItemInfos menuItem)
                                { return menuItem.Token == strToken; });    
        }

        /// <summary>
        /// Add a MenuItem to the main menu.
        /// </summary>
        /// <param name="MenuItem">The item to add.</param>
        public void AddMenuItem(Contracts.Services.MainMenuItemInfos MenuItem)
        {
            RaiseMenuItemAdded(MenuItem);
        }

        public void ChangeMenuItemHeader(string strToken, string strHeader)
        {
            RaiseMenuItemHeaderChanged(strToken, strHeader);
        }

        public void ChangeMenuItemCheck(string strToken, bool isChecked)
        {
            // The item is recorded only if it was added while a listener was attached; otherwise Find
            // returns null and only the listeners are told.
            MainMenuItemInfos itemInfos = refMainMenuItems.Find(delegate(MainMenuItemInfos menuItem)
                               { return menuItem.Token == strToken; });
            // The stored item is updated before listeners are told, so they read the new check
            // state from it.
            if (itemInfos != null)
                itemInfos.IsChecked = isChecked;
            RaiseMenuItemCheckChanged(strToken,isChecked);
        }

        #endregion
    }
}
