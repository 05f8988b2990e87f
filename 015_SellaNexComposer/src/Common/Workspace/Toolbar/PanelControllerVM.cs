using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Common.Workspace.Panels;
using System.Windows;
using System.Windows.Input;

namespace SellaNex.Composer.Common.Workspace.Toolbar
{
	/// <summary>
	/// This is the toolbar item bound to one side panel. It exposes the panel's show, hide and
	/// toggle commands, a symbol, four state icons and a shortcut, and it maintains
	/// IsNotificationDisplayed as "panel hidden and notification count above zero".
	/// </summary>
	public class PanelControllerVM : ToolbarItemVM
	{
//---------------------------------------------------------------------------------------------

		#region Symbol

		/// Validation handling
		protected virtual bool ValidateSymbolChange
			( string refOldValue
			, string refRequestedValue
			)
		{
			return refOldValue != refRequestedValue;
		}

		/// Additional actions against the change
		protected virtual void HandleSymbolChanged
			( string refOldValue
			, string refNewValue
			)
		{
		}


		/// (Protected)Event trigger
		protected void RaiseSymbolChanged
			( string refOldValue
			, string refNewValue
			)
		{
			// A null check guards the event, because raising an event with no subscribers would
			// throw.
			if(SymbolChanged != null)
				SymbolChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
		}

		/// On mofification raise event
		public event IFWPropertyChangedEventHandler<string> SymbolChanged;

		/// Property mofification test and setter
		public string Symbol
		{
			get { return m_refSymbol; }
			set
			{
				string refOldvalue = m_refSymbol;
				// All the property setters follow one order: validate, store, Handle hook,
				// NotifyPropertyChanged, then the typed event. Handlers and listeners therefore
				// always see the new value already stored. Setting an equal value does nothing,
				// because the default validation rejects it.
				if(ValidateSymbolChange(refOldvalue, value))
				{
					m_refSymbol = value;
					HandleSymbolChanged(refOldvalue, m_refSymbol);
					NotifyPropertyChanged("Symbol");
					RaiseSymbolChanged(refOldvalue, m_refSymbol);
				}
			}
		}
		/// Member variable whose access is done through the matching property
		protected string m_refSymbol;


		#endregion

		//-----------------------------------------------------------------------------------------

		#region Icon

		/// Validation handling
		protected virtual bool ValidateIconChange
			( Uri refOldValue
			, Uri refRequestedValue
			)
		{
			// Uri's != operator compares by value, not by reference, so assigning an equal Uri
			// instance is treated as no change and raises nothing.
			return refOldValue != refRequestedValue;
		}

		/// Additional actions against the change
		protected virtual void HandleIconChanged
			( Uri refOldValue
			, Uri refNewValue
			)
		{
		}


		/// (Protected)Event trigger
		protected void RaiseIconChanged
			( Uri refOldValue
			, Uri refNewValue
			)
		{
			if(IconChanged != null)
				IconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
		}

		/// On mofification raise event
		public event IFWPropertyChangedEventHandler<Uri> IconChanged;

		/// Property mofification test and setter
		public Uri Icon
		{
			get { return m_refIcon; }
			set
			{
				Uri refOldvalue = m_refIcon;
				if(ValidateIconChange(refOldvalue, value))
				{
					m_refIcon = value;
					HandleIconChanged(refOldvalue, m_refIcon);
					NotifyPropertyChanged("Icon");
					RaiseIconChanged(refOldvalue, m_refIcon);
				}
			}
		}
		/// Member variable whose access is done through the matching property
		protected Uri m_refIcon;


		#endregion

		//-----------------------------------------------------------------------------------------

		#region IconOver

		/// Validation handling
		protected virtual bool ValidateIconOverChange
			( Uri refOldValue
			, Uri refRequestedValue
			)
		{
			return refOldValue != refRequestedValue;
		}

		/// Additional actions against the change
		protected virtual void HandleIconOverChanged
			( Uri refOldValue
			, Uri refNewValue
			)
		{
		}


		/// (Protected)Event trigger
		protected void RaiseIconOverChanged
			( Uri refOldValue
			, Uri refNewValue
			)
		{
			if(IconOverChanged != null)
				IconOverChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
		}

		/// On mofification raise event
		public event IFWPropertyChangedEventHandler<Uri> IconOverChanged;

		/// Property mofification test and setter
		public Uri IconOver
		{
			// With no hover icon set, this falls back to Icon. The setter, its validation and the
			// change event work only on the explicit field, so the old value passed to handlers
			// can be null even while the getter returns Icon.
			get { return m_refIconOver ?? Icon; }
			set
			{
				Uri refOldvalue = m_refIconOver;
				if(ValidateIconOverChange(refOldvalue, value))
				{
					m_refIconOver = value;
					HandleIconOverChanged(refOldvalue, m_refIconOver);
					NotifyPropertyChanged("IconOver");
					RaiseIconOverChanged(refOldvalue, m_refIconOver);
				}
			}
		}
		/// Member variable whose access is done through the matching property
		protected Uri m_refIconOver;


		#endregion

		//-----------------------------------------------------------------------------------------

		#region IconSelected

		/// Validation handling
		protected virtual bool ValidateIconSelectedChange
			( Uri refOldValue
			, Uri refRequestedValue
			)
		{
			return refOldValue != refRequestedValue;
		}

		/// Additional actions against the change
		protected virtual void HandleIconSelectedChanged
			( Uri refOldValue
			, Uri refNewValue
			)
		{
		}


		/// (Protected)Event trigger
		protected void RaiseIconSelectedChanged
			( Uri refOldValue
			, Uri refNewValue
			)
		{
			if(IconSelectedChanged != null)
				IconSelectedChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
		}

		/// On mofification raise event
		public event IFWPropertyChangedEventHandler<Uri> IconSelectedChanged;

		/// Property mofification test and setter
		public Uri IconSelected
		{
			get { return m_refIconSelected; }
			set
			{
				Uri refOldvalue = m_refIconSelected;
				if(ValidateIconSelectedChange(refOldvalue, value))
				{
					m_refIconSelected = value;
					HandleIconSelectedChanged(refOldvalue, m_refIconSelected);
					NotifyPropertyChanged("IconSelected");
					RaiseIconSelectedChanged(refOldvalue, m_refIconSelected);
				}
			}
		}
		/// Member variable whose access is done through the matching property
		protected Uri m_refIconSelected;


		#endregion

		//-----------------------------------------------------------------------------------------

		#region IconSelectedOver

		/// Validation handling
		protected virtual bool ValidateIconSelectedOverChange
			( Uri refOldValue
			, Uri refRequestedValue
			)
		{
			return refOldValue != refRequestedValue;
		}

		/// Additional actions against the change
		protected virtual void HandleIconSelectedOverChanged
			( Uri refOldValue
			, Uri refNewValue
			)
		{
		}


		/// (Protected)Event trigger
		protected void RaiseIconSelectedOverChanged
			( Uri refOldValue
			, Uri refNewValue
			)
		{
			if(IconSelectedOverChanged != null)
				IconSelectedOverChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
		}

		/// On mofification raise event
		public event IFWPropertyChangedEventHandler<Uri> IconSelectedOverChanged;

		/// Property mofification test and setter
		public Uri IconSelectedOver
		{
			// With no selected-hover icon set, this falls back to IconSelected. As with IconOver,
			// the old value passed to handlers is the raw field, which may be null.
			get { return m_refIconSelectedOver ?? IconSelected; }
			set
			{
				Uri refOldvalue = m_refIconSelectedOver;
				if(ValidateIconSelectedOverChange(refOldvalue, value))
				{
					m_refIconSelectedOver = value;
					HandleIconSelectedOverChanged(refOldvalue, m_refIconSelectedOver);
					NotifyPropertyChanged("IconSelectedOver");
					RaiseIconSelectedOverChanged(refOldvalue, m_refIconSelectedOver);
				}
			}
		}
		/// Member variable whose access is done through the matching property
		protected Uri m_refIconSelectedOver;


		#endregion

		//-----------------------------------------------------------------------------------------

		#region Panel

		/// Validation handling
		protected virtual bool ValidatePanelChange
			( IPanel refOldValue
			, IPanel refRequestedValue
			)
		{
			// IPanel is an interface, so this != compares references. Assigning the same panel
			// again does not resubscribe its handlers, which prevents double subscription.
			return refOldValue != refRequestedValue;
		}

		/// Additional actions against the change
		protected virtual void HandlePanelChanged
			( IPanel refOldValue
			, IPanel refNewValue
			)
		{
			// The handlers are detached from the outgoing panel so that it can no longer drive
			// this button's badge. The badge is cleared before any new panel is evaluated.
			if (refOldValue != null)
			{
				refOldValue.IsVisibleChanged -= OnPanelIsVisibleChanged;
				refOldValue.NotificationCountChanged -= OnPanelNotificationCountChanged;
				IsNotificationDisplayed = false;
			}

			if (refNewValue != null)
			{
				refNewValue.IsVisibleChanged += OnPanelIsVisibleChanged;
				refNewValue.NotificationCountChanged += OnPanelNotificationCountChanged;
				// The badge is seeded from the new panel's current state because its change events
				// fire only on later changes. Without this line, a panel that is already hidden
				// with pending notifications would show no badge until something changed.
				IsNotificationDisplayed = !refNewValue.IsVisible && refNewValue.NotificationCount > 0;
			}
		}

		private void OnPanelIsVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
		{
			// The panel's current NotificationCount is read instead of a cached value, so the
			// badge reflects the count at the moment visibility flips. For example, if the panel
			// is hidden with 3 pending notifications, the badge turns on; if it is shown, the
			// badge turns off whatever the count.
			IsNotificationDisplayed = !args.NewValue && Panel.NotificationCount > 0;
		}

		private void OnPanelNotificationCountChanged(object sender, IFWPropertyChangedEventArgs<int> args)
		{
			// This mirrors the visibility handler: a count of 0 or less clears the badge, and a
			// positive count shows it only while the panel is hidden. For example, a hidden panel
			// going from 0 to 2 turns the badge on.
			IsNotificationDisplayed = !Panel.IsVisible && args.NewValue > 0;
		}

		/// Property mofification test and setter
		public IPanel Panel
		{
			get { return m_refPanel; }
			// The setter is private, so the panel can only be set by the constructor. Unlike the
			// other properties, no PanelChanged event exists and none is raised.
			private set
			{
				IPanel refOldvalue = m_refPanel;
				if(ValidatePanelChange(refOldvalue, value))
				{
					m_refPanel = value;
					HandlePanelChanged(refOldvalue, m_refPanel);
					NotifyPropertyChanged("Panel");
				}
			}
		}
		/// Member variable whose access is done through the matching property
		protected IPanel m_refPanel;


		#endregion

		//-----------------------------------------------------------------------------------------

		#region IsNotificationDisplayed

		/// Validation handling
		protected virtual bool ValidateIsNotificationDisplayedChange
			( bool refOldValue
			, bool refRequestedValue
			)
		{
			return refOldValue != refRequestedValue;
		}

		/// Additional actions against the change
		protected virtual void HandleIsNotificationDisplayedChanged
			( bool refOldValue
			, bool refNewValue
			)
		{
		}


		/// (Protected)Event trigger
		protected void RaiseIsNotificationDisplayedChanged
			( bool refOldValue
			, bool refNewValue
			)
		{
			if(IsNotificationDisplayedChanged != null)
				IsNotificationDisplayedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
		}

		/// On mofification raise event
		public event IFWPropertyChangedEventHandler<bool> IsNotificationDisplayedChanged;

		/// Property mofification test and setter
		public bool IsNotificationDisplayed
		{
			// This is true only while a panel is attached, the panel is hidden, and its
			// notification count is positive. It is recomputed by the panel handlers above and is
			// also publicly settable, in which case the next panel event overwrites the value.
			get { return m_refIsNotificationDisplayed; }
			set
			{
				bool refOldvalue = m_refIsNotificationDisplayed;
				if(ValidateIsNotificationDisplayedChange(refOldvalue, value))
				{
					m_refIsNotificationDisplayed = value;
					HandleIsNotificationDisplayedChanged(refOldvalue, m_refIsNotificationDisplayed);
					NotifyPropertyChanged("IsNotificationDisplayed");
					RaiseIsNotificationDisplayedChanged(refOldvalue, m_refIsNotificationDisplayed);
				}
			}
		}
		/// Member variable whose access is done through the matching property
		protected bool m_refIsNotificationDisplayed;


		#endregion

		//-----------------------------------------------------------------------------------------

		#region ShowCommand

		/// Validation handling
		protected virtual bool ValidateShowCommandChange
			( IFWDelegateCommand refOldValue
			, IFWDelegateCommand refRequestedValue
			)
		{
			return refOldValue != refRequestedValue;
		}

		/// Additional actions against the change
		protected virtual void HandleShowCommandChanged
			( IFWDelegateCommand refOldValue
			, IFWDelegateCommand refNewValue
			)
		{
		}


		/// (Protected)Event trigger
		protected void RaiseShowCommandChanged
			( IFWDelegateCommand refOldValue
			, IFWDelegateCommand refNewValue
			)
		{
			if(ShowCommandChanged != null)
				ShowCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
		}

		/// On mofification raise event
		public event IFWPropertyChangedEventHandler<IFWDelegateCommand> ShowCommandChanged;

		/// Property mofification test and setter
		public IFWDelegateCommand ShowCommand
		{
			get { return m_refShowCommand; }
			// The command setters are protected. Derived classes may replace a command, and
			// replacing one raises both NotifyPropertyChanged and the typed event.
			protected set
			{
				IFWDelegateCommand refOldvalue = m_refShowCommand;
				if(ValidateShowCommandChange(refOldvalue, value))
				{
					m_refShowCommand = value;
					HandleShowCommandChanged(refOldvalue, m_refShowCommand);
					NotifyPropertyChanged("ShowCommand");
					RaiseShowCommandChanged(refOldvalue, m_refShowCommand);
				}
			}
		}
		/// Member variable whose access is done through the matching property
		protected IFWDelegateCommand m_refShowCommand;


		#endregion

		//-----------------------------------------------------------------------------------------

		#region HideCommand

		/// Validation handling
		protected virtual bool ValidateHideCommandChange
			( IFWDelegateCommand refOldValue
			, IFWDelegateCommand refRequestedValue
			)
		{
			return refOldValue != refRequestedValue;
		}

		/// Additional actions against the change
		protected virtual void HandleHideCommandChanged
			( IFWDelegateCommand refOldValue
			, IFWDelegateCommand refNewValue
			)
		{
		}


		/// (Protected)Event trigger
		protected void RaiseHideCommandChanged
			( IFWDelegateCommand refOldValue
			, IFWDelegateCommand refNewValue
			)
		{
			if(HideCommandChanged != null)
				HideCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
		}

		/// On mofification raise event
		public event IFWPropertyChangedEventHandler<IFWDelegateCommand> HideCommandChanged;

		/// Property mofification test and setter
		public IFWDelegateCommand HideCommand
		{
			get { return m_refHideCommand; }
			protected set
			{
				IFWDelegateCommand refOldvalue = m_refHideCommand;
				if(ValidateHideCommandChange(refOldvalue, value))
				{
					m_refHideCommand = value;
					HandleHideCommandChanged(refOldvalue, m_refHideCommand);
					NotifyPropertyChanged("HideCommand");
					RaiseHideCommandChanged(refOldvalue, m_refHideCommand);
				}
			}
		}
		/// Member variable whose access is done through the matching property
		protected IFWDelegateCommand m_refHideCommand;


		#endregion

		//-----------------------------------------------------------------------------------------

		#region ToggleVisibilityCommand

		/// Validation handling
		protected virtual bool ValidateToggleVisibilityCommandChange
			( IFWDelegateCommand refOldValue
			, IFWDelegateCommand refRequestedValue
			)
		{
			return refOldValue != refRequestedValue;
		}

		/// Additional actions against the change
		protected virtual void HandleToggleVisibilityCommandChanged
			( IFWDelegateCommand refOldValue
			, IFWDelegateCommand refNewValue
			)
		{
		}


		/// (Protected)Event trigger
		protected void RaiseToggleVisibilityCommandChanged
			( IFWDelegateCommand refOldValue
			, IFWDelegateCommand refNewValue
			)
		{
			if(ToggleVisibilityCommandChanged != null)
				ToggleVisibilityCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
		}

		/// On mofification raise event
		public event IFWPropertyChangedEventHandler<IFWDelegateCommand> ToggleVisibilityCommandChanged;

		/// Property mofification test and setter
		public IFWDelegateCommand ToggleVisibilityCommand
		{
			get { return m_refToggleVisibilityCommand; }
			protected set
			{
				IFWDelegateCommand refOldvalue = m_refToggleVisibilityCommand;
				if(ValidateToggleVisibilityCommandChange(refOldvalue, value))
				{
					m_refToggleVisibilityCommand = value;
					HandleToggleVisibilityCommandChanged(refOldvalue, m_refToggleVisibilityCommand);
					NotifyPropertyChanged("ToggleVisibilityCommand");
					RaiseToggleVisibilityCommandChanged(refOldvalue, m_refToggleVisibilityCommand);
				}
			}
		}
		/// Member variable whose access is done through the matching property
		protected IFWDelegateCommand m_refToggleVisibilityCommand;


		#endregion

		//-----------------------------------------------------------------------------------------

		/// <summary>
		/// The shortcut key of the panel
		/// </summary>
		public Key ShortcutKey { get; set; }
		/// <summary>
		/// The modifier key used with shortcut key of the panel
		/// </summary>
		public ModifierKeys ShortcutModifierKeys { get; set; }

		/// <summary>
		/// Constructor of the controller takes the panel
		/// </summary>
		public PanelControllerVM(IPanel panel)
		{
			// Panel is assigned first so HandlePanelChanged subscribes to the panel's events and
			// computes the initial badge state before the commands are copied. A null panel gets
			// past the Panel setter, because null equals the initial null field and the change is
			// skipped, but the next line then throws when it reads panel.ShowCommand.
			Panel = panel;
			// The three commands are copied once from the panel at construction. Later changes to
			// the panel's own command properties are not followed here.
			ShowCommand = panel.ShowCommand;
			HideCommand = panel.HideCommand;
			ToggleVisibilityCommand = panel.ToggleVisibilityCommand;
			// The button takes one star share of the toolbar width, clamped between 64 and 90
			// units by the next two lines.
			Width = new GridLength(1, GridUnitType.Star);
			MinWidth = 64;
			MaxWidth = 90;
		}
	}
}
