using System.ComponentModel;
using System.Windows;
using SellaNex.Composer.Common.Workspace.Settings;
using SellaNex.Composer.Common.States;
using SellaNex.Composer.Common.Workspace.Toolbar;
using SellaNex.Composer.Common.Workspace.Help;
using SellaNex.Composer.Extensibility;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common.Workspace.Panels {
	/// <summary>
	/// Defines panel information.
	/// </summary>
	public interface IPanel : IExtension, INotifyPropertyChanged, IIFWServicesClient, IIFWDisposable, IIFWReferencable {

		/// <summary>
		/// Panel name.
		/// </summary>
		string Name {
			get;
		}

		/// <summary>
		/// Gets or sets panel settings.
		/// </summary>
		PanelSettings Settings {
			get;
			set;
		}

		/// <summary>
		/// Raised when panel settings change.
		/// </summary>
		event IFWPropertyChangedEventHandler<PanelSettings> SettingsChanged;

		/// <summary>
		/// Composer state the panel belongs to.
		/// </summary>
		ComposerState WorkspaceState {
			get;
			set;
		}

		PanelControllerVM Controller { get; }
		PanelHelpVM Help { get; }

		/// <summary>
		/// Gets or sets wether the panel is focused.
		/// </summary>
		bool IsFocused {
			get;
			set;
		}

		/// <summary>
		/// Gets wether the panel can be docked.
		/// </summary>
		bool IsDockingEnabled {
			get;
		}

		/// <summary>
		/// Gets wether the panel can change to temporary mode.
		/// </summary>
		bool IsTemporaryModeEnabled {
			get;
		}

		/// <summary>
		/// Gets wether the panel can be minimized.
		/// </summary>
		bool CanBeMinimized {
			get;
		}

		/// <summary>
		/// Indicates whether the panel needs to be hidden because other panels have been clicked. Only temporary mode panels are concerned.
		/// </summary>
		bool HideTemporaryPanelsWhenClicked {
			get;
		}

		/// <summary>
		/// Gets or sets wether the panel is visible.
		/// NB: At least one panel has to be visible at all times.
		/// </summary>
		bool IsVisible {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets wether the panel is enabled.
		/// </summary>
		bool IsEnabled {
			get;
			set;
		}

		/// <summary>
		/// Raised when property <see cref="IsVisible"/> changes.
		/// </summary>
		event IFWPropertyChangedEventHandler<bool> IsVisibleChanged;

		/// <summary>
		/// Raised when property <see cref="IsFocused"/> changes.
		/// </summary>
		event IFWPropertyChangedEventHandler<bool> IsFocusedChanged;

		/// <summary>
		/// Gets wether the panel is floating.
		/// </summary>
		bool IsFloating {
			get;
		}

		/// <summary>
		/// Pending notifications; PushNotification adds to it and ClearNotification resets it.
		/// </summary>
		int NotificationCount {
			get;
		}

		/// <summary>
		/// When true, visibility changes are animated.
		/// </summary>
		bool AnimateVisibility {
			get;
			set;
		}

		event IFWPropertyChangedEventHandler<int> NotificationCountChanged;

		/// <summary>
		/// True when the panel is in temporary mode; see HideTemporaryPanelsWhenClicked.
		/// </summary>
		bool IsTemporary {
			get;
		}

		/// <summary>
		/// Tells whether the user may resize the panel.
		/// </summary>
		bool AllowResize {
			get;
		}

		/// <summary>
		/// Commands behind the dock, minimize and visibility actions of the panel.
		/// </summary>
		IFWDelegateCommand DockCommand {
			get;
		}

		IFWDelegateCommand UndockCommand {
			get;
		}

		IFWDelegateCommand ToggleDockCommand {
			get;
		}

		IFWDelegateCommand MinimizeCommand {
			get;
		}

		IFWDelegateCommand ShowCommand {
			get;
		}

		IFWDelegateCommand HideCommand {
			get;
		}

		IFWDelegateCommand ToggleVisibilityCommand {
			get;
		}

		/// <summary>
		/// Puts the panel settings back to their default values.
		/// </summary>
		void SetDefaultSettingsValues();
		/// <summary>
		/// Migrates saved panel settings from one settings version to another.
		/// </summary>
		void UpgradeSettings(PanelSettings panelSettings, int fromVersion, int toVersion);
		/// <summary>
		/// Adds newNotifications to NotificationCount.
		/// </summary>
		void PushNotification(int newNotifications);
		void ClearNotification();
	}
}
