#region Usings

using SellaNex.Diagnostics;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Composer.Common.Dialogs;
using SellaNex.Composer.Common.Properties;
using SellaNex.Composer.Contracts.Services;

#endregion

namespace SellaNex.Composer.Common.States
{
	///<summary>
	/// A state to switch to the AboutState application screen.
	///</summary>
	public class AboutState : ComposerState
	{
		// Model Events
		/// <summary>
		/// An event invoked when the value of the 'AboutDialog' Property has changed.
		/// </summary>
		public event IFWPropertyChangedEventHandler<AboutDialogVM> AboutDialogChanged;

		protected void RaiseAboutDialogChanged(AboutDialogVM refOldValue, AboutDialogVM refNewValue)
		{
			if (AboutDialogChanged != null)
				AboutDialogChanged(this, new IFWPropertyChangedEventArgs<AboutDialogVM>(refOldValue, refNewValue));
		}


		// properties
		protected AboutDialogVM m_refAboutDialog = null;
		/// <summary>
		/// Holds the dialog only while the state is active: set on enter, cleared on exit and on
		/// dispose.
		/// </summary>
		public AboutDialogVM AboutDialog
		{
			get { return m_refAboutDialog; }
			set
			{
				AboutDialogVM refOldValue = m_refAboutDialog;
				// The default validation rejects only same-reference assignments, so assigning
				// null twice raises nothing.
				if (ValidateAboutDialogChange(refOldValue, value))
				{
					m_refAboutDialog = value;

					HandleAboutDialogChanged(refOldValue, m_refAboutDialog);
					NotifyPropertyChanged("AboutDialog");
					RaiseAboutDialogChanged(refOldValue, m_refAboutDialog);
				}
			}
		}

		/// <summary>
		/// Tests whether a change to the 'AboutDialog' property value should be accepted.
		/// </summary>
		/// <param name="refOldValue">The property's old value.</param>
		/// <param name="refRequestedValue">The new value requested for the property.</param>
		/// <returns>True if the change is accepted.</returns>
		protected virtual bool ValidateAboutDialogChange(AboutDialogVM refOldValue, AboutDialogVM refRequestedValue)
		{
			// Returning false here also skips the reference counting and event wiring in
			// HandleAboutDialogChanged.
			return refOldValue != refRequestedValue;
		}

		/// <summary>
		/// Handle a change to the 'AboutDialog' property value.
		/// </summary>
		/// <param name="refOldValue">The property's old value.</param>
		/// <param name="refNewValue">The property's new value.</param>
		protected virtual void HandleAboutDialogChanged(AboutDialogVM refOldValue, AboutDialogVM refNewValue)
		{
			// Detaches both exits before releasing the reference, so a dialog being released can
			// no longer trigger navigation.
			if (refOldValue != null)
			{
				refOldValue.CancelEvent -= OnAboutDialogExit;
				refOldValue.SubmitEvent -= OnAboutDialogExit;
				refOldValue.RemoveReference();
			}
			// The reference is taken before subscribing, so the dialog is held for as long as its
			// events can reach this state.
			if (refNewValue != null)
			{
				refNewValue.AddReference();
				refNewValue.CancelEvent += OnAboutDialogExit;
				refNewValue.SubmitEvent += OnAboutDialogExit;
			}
		}

		// Model Events
		/// <summary>
		/// An event invoked when the value of the 'ShowAboutDialog' Property has changed.
		/// </summary>
		public event IFWPropertyChangedEventHandler<IFWDelegateCommand> ShowAboutDialogChanged;

		protected void RaiseShowAboutDialogChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
		{
			if (ShowAboutDialogChanged != null)
				ShowAboutDialogChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
		}


		// properties
		protected IFWDelegateCommand m_refShowAboutDialog = null;
		public IFWDelegateCommand ShowAboutDialog
		{
			get { return m_refShowAboutDialog; }
			set
			{
				IFWDelegateCommand refOldValue = m_refShowAboutDialog;
				if (ValidateShowAboutDialogChange(refOldValue, value))
				{
					m_refShowAboutDialog = value;

					HandleShowAboutDialogChanged(refOldValue, m_refShowAboutDialog);
					NotifyPropertyChanged("ShowAboutDialog");
					RaiseShowAboutDialogChanged(refOldValue, m_refShowAboutDialog);
				}
			}
		}

		/// <summary>
		/// Tests whether a change to the 'ShowAboutDialog' property value should be accepted.
		/// </summary>
		/// <param name="refOldValue">The property's old value.</param>
		/// <param name="refRequestedValue">The new value requested for the property.</param>
		/// <returns>True if the change is accepted.</returns>
		protected virtual bool ValidateShowAboutDialogChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		/// <summary>
		/// Handle a change to the 'ShowAboutDialog' property value.
		/// </summary>
		/// <param name="refOldValue">The property's old value.</param>
		/// <param name="refNewValue">The property's new value.</param>
		protected virtual void HandleShowAboutDialogChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
		{
		}


		public AboutState()
		{
			// Created in the constructor so the menu item added in InitializeMenusAndShortcuts
			// always has a command.
			ShowAboutDialog = new IFWDelegateCommand(ExecuteShowAboutDialog);
		}
		
		protected override void Initialize()
		{
		}

		protected override void EnterOverride()
		{
			// A fresh dialog view model on every entry; the previous one was released on exit.
			AboutDialog = new AboutDialogVM();
		}

		public override void ExecuteState()
		{
			// Uses the dialog created in EnterOverride, so this assumes the state was entered
			// first; after exit AboutDialog is null.
			ServicesLocator.Resolve<IDialogService>().ShowDialog(AboutDialog, true, true);
		}

		protected override bool ExitOverride()
		{
			// Clearing the property runs HandleAboutDialogChanged, which unsubscribes and releases
			// the dialog.
			AboutDialog = null;
			return true;
		}

		protected override void IdleOverride()
		{
		}

		public override void Dispose()
		{
			// Released before base disposal, in case the state is disposed while still active.
			AboutDialog = null;
			base.Dispose();
		}

		public override void InitializeMenusAndShortcuts()
		{
			base.InitializeMenusAndShortcuts();

			MainMenuItemInfos newItem = new MainMenuItemInfos();
			newItem.Header = "About TelveFen Composer";
			newItem.MenuCategory = MainMenuItemInfos.MenuCategories.HelpMenu;
			newItem.Commands.Add(ShowAboutDialog);
			// Sets the item's position in the Help menu.
			newItem.IndexInMenu = 202;


			ServicesLocator.Resolve<IMainMenuService>().AddMenuItem(newItem);
		}

		private void OnAboutDialogExit(object sender , IFWGenericEventArgs<object> args)
		{
			// Both Cancel and Submit lead here: closing the dialog either way returns to the
			// previous state.
			RequestGoToPrevious(false);
		}



		private void ExecuteShowAboutDialog( object param )
		{
			// Switches to this same state type; entering it creates the dialog, and ExecuteState
			// then shows it.
			RequestSwitchState( GetType(), true );
		}
	}
}
