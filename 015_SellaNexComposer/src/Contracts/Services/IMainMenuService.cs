using System;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Contracts.Services {
	#region interface IMainMenuService
	/// <summary>
	/// Interface of main menu service 
	/// </summary>
	public interface IMainMenuService : IIFWService {
		/// <summary>
		/// Gets menu item identified by header
		/// </summary>
		/// <param name="strHeader">Header value</param>
		/// <returns>Corresponding item else null</returns>
		MainMenuItemInfos GetMenuItem(string strHeader);
		/// <summary>
		/// Adds a new menu item
		/// </summary>
		/// <param name="MenuItemInfos">Menu item information</param>
		void AddMenuItem(MainMenuItemInfos MenuItemInfos);
		/// <summary>
		/// Changes header value
		/// </summary>
		/// <param name="strToken">Menu item token</param>
		/// <param name="strHeader">New header value</param>
		void ChangeMenuItemHeader(string strToken, string strHeader);
		/// <summary>
		/// Changes header check state
		/// </summary>
		/// <param name="strToken">Menu item token</param>
		/// <param name="isChecked">True if checked else false</param>
		void ChangeMenuItemCheck(string strToken, bool isChecked);

		/// <summary>
		/// Raised when an item is added, its header changes or its check state changes.
		/// </summary>
		event EventHandler<MainMenuEventArgs> MenuItemAdded;
		event EventHandler<MainMenuHeaderChangedEventArgs> MenuItemHeaderChanged;
		event EventHandler<MainMenuCheckChangedEventArgs> MenuItemCheckChanged;
	}
	#endregion
}
