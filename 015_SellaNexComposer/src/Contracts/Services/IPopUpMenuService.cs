using System;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Contracts.Services {
	#region interface IPopUpMenuService

	/// <summary>
	/// Interface of pop up menu service
	/// </summary>
	public interface IPopUpMenuService : IIFWService {
		/// <summary>
		/// Registers a delegate under a name; RetrieveItemsProviderDelegate returns it by that
		/// name.
		/// </summary>
		void RegisterItemsProviderDelegate(string strProviderName, ItemsProviderDelegate dlgProvider);
		ItemsProviderDelegate RetrieveItemsProviderDelegate(string strProviderName);
		/// <summary>
		/// Adds a new menu item
		/// </summary>
		/// <param name="MenuItemInfos">Menu item information</param>
		void AddMenuItem(PopUpMenuItemInfos MenuItemInfos);
		/// <summary>
		/// Removes menu item
		/// </summary>
		/// <param name="MenuItemInfos">Menu item information</param>
		void RemoveMenuItem(PopUpMenuItemInfos MenuItemInfos);
		/// <summary>
		/// Returns the menu item with the given header.
		/// </summary>
		PopUpMenuItemInfos GetMenuItem(string strHeader);
		/// <summary>
		/// Removes all items and raises MenuItemsCleared.
		/// </summary>
		void ClearMenuItems();
		/// <summary>
		/// Asks for the popup menu to be shown through PopUpDisplayRequested.
		/// </summary>
		void ShowPopUpMenu();

		event EventHandler<PopUpMenuEventArgs> MenuItemAdded;
		event EventHandler<PopUpMenuEventArgs> MenuItemRemoved;
		event EventHandler<PopUpMenuEventArgs> PopUpDisplayRequested;
		event EventHandler<PopUpMenuEventArgs> MenuItemsCleared;
	}
	#endregion
}
