/*
 * Holds the composer's shared application state as observable properties and gives states a way to
 * ask for a state switch. Every setter runs the same pipeline: a virtual Validate...Change check,
 * which by default lets only a real change through, then the store, a virtual Handle...Changed
 * hook, the NotifyPropertyChanged call and finally the typed ...Changed event carrying the old and
 * new values. The handlers for the file name, read-only and modified flags call UpdateTitle, so
 * MainWindowTitle is derived from those three values. The request methods never switch states
 * themselves; they fill a SwitchStateRequestedEventArgs and raise SwitchStateRequested for whoever
 * listens.
 */
using System;

using SellaNex.Composer.Common.States.Arguments;
using SellaNex.Presentation.Common.Services;
using SellaNex.Composer.Common.Services;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common.States
{
	public class ComposerStatesContext : IFWViewModel
	{
		#region Constants

		/// <summary>
		/// Fixed prefix of every title; UpdateTitle starts each rebuild from it.
		/// </summary>
		private const string WindowTitle = "TelveFen Composer";

		#endregion // Constants

		#region Constructors

		public ComposerStatesContext()
		{
			// Gives MainWindowTitle the product name before any project is set; because the field
			// starts as "", the first assignment counts as a change and goes through the full
			// setter pipeline.
			this.UpdateTitle();
		}

		#endregion // Constructors

		#region Properties

		public bool IsFirstRun
		{
			get { return this.m_refIsFirstRun; }
			set
			{
				var refOldValue = this.m_refIsFirstRun;
				// The hook runs before both notifications, so in the properties whose hooks call
				// UpdateTitle, the title is already current when listeners hear about the change.
				if (this.ValidateIsFirstRunChange(refOldValue, value))
				{
					this.m_refIsFirstRun = value;
					this.HandleIsFirstRunChanged(refOldValue, this.m_refIsFirstRun);
					this.NotifyPropertyChanged("IsFirstRun");
					this.RaiseIsFirstRunChanged(refOldValue, this.m_refIsFirstRun);
				}
			}
		}

		public bool ExitRequested
		{
			get { return this.m_refExitRequested; }
			// Only RequestExit, CancelExit or a subclass can change this flag.
			protected set
			{
				var refOldValue = this.m_refExitRequested;
				if (this.ValidateExitRequestedChange(refOldValue, value))
				{
					this.m_refExitRequested = value;
					this.HandleExitRequestedChanged(refOldValue, this.m_refExitRequested);
					this.NotifyPropertyChanged("ExitRequested");
					this.RaiseExitRequestedChanged(refOldValue, this.m_refExitRequested);
				}
			}
		}

		public string ProjectFileName
		{
			get { return this.m_refProjectFileName; }
			// Setting a file name notifies MainWindowTitle listeners first, from inside the hook,
			// and ProjectFileName listeners only afterwards.
			set
			{
				var refOldValue = this.m_refProjectFileName;
				if (this.ValidateProjectFileNameChange(refOldValue, value))
				{
					this.m_refProjectFileName = value;
					this.HandleProjectFileNameChanged(refOldValue, this.m_refProjectFileName);
					this.NotifyPropertyChanged("ProjectFileName");
					this.RaiseProjectFileNameChanged(refOldValue, this.m_refProjectFileName);
				}
			}
		}

		public bool IsProjectReadOnly
		{
			get { return this.m_refIsProjectReadOnly; }
			set
			{
				var refOldValue = this.m_refIsProjectReadOnly;
				if (this.ValidateIsProjectReadOnlyChange(refOldValue, value))
				{
					this.m_refIsProjectReadOnly = value;
					this.HandleIsProjectReadOnlyChanged(refOldValue, this.m_refIsProjectReadOnly);
					this.NotifyPropertyChanged("IsProjectReadOnly");
					this.RaiseIsProjectReadOnlyChanged(refOldValue, this.m_refIsProjectReadOnly);
				}
			}
		}

		public bool IsProjectPlayOnly
		{
			get { return this.m_refIsProjectPlayOnly; }
			set
			{
				var refOldValue = this.m_refIsProjectPlayOnly;
				if (this.ValidateIsProjectPlayOnlyChange(refOldValue, value))
				{
					this.m_refIsProjectPlayOnly = value;
					this.HandleIsProjectPlayOnlyChanged(refOldValue, this.m_refIsProjectPlayOnly);
					this.NotifyPropertyChanged("IsProjectPlayOnly");
					this.RaiseIsProjectPlayOnlyChanged(refOldValue, this.m_refIsProjectPlayOnly);
				}
			}
		}

		public bool IsProjectModified
		{
			get { return this.m_refIsProjectModified; }
			set
			{
				var refOldValue = this.m_refIsProjectModified;
				if (this.ValidateIsProjectModifiedChange(refOldValue, value))
				{
					this.m_refIsProjectModified = value;
					this.HandleIsProjectModifiedChanged(refOldValue, this.m_refIsProjectModified);
					this.NotifyPropertyChanged("IsProjectModified");
					this.RaiseIsProjectModifiedChanged(refOldValue, this.m_refIsProjectModified);
				}
			}
		}
		
		public string MainWindowTitle
		{
			get { return this.m_refMainWindowTitle; }
			// Derived value; within this class only UpdateTitle writes it.
			protected set
			{
				var refOldValue = this.m_refMainWindowTitle;
				if (this.ValidateMainWindowTitleChange(refOldValue, value))
				{
					this.m_refMainWindowTitle = value;
					this.HandleMainWindowTitleChanged(refOldValue, this.m_refMainWindowTitle);
					this.NotifyPropertyChanged("MainWindowTitle");
					this.RaiseMainWindowTitleChanged(refOldValue, this.m_refMainWindowTitle);
				}
			}
		}

		#endregion // Properties

		#region Events

		#region IsFirstRunChanged event

		public event IFWPropertyChangedEventHandler<bool> IsFirstRunChanged;

		protected void RaiseIsFirstRunChanged(bool refOldValue, bool refNewValue)
		{
			// With no subscribers the change is still stored and notified through
			// NotifyPropertyChanged; only this typed event is skipped.
			if (this.IsFirstRunChanged != null)
			{
				this.IsFirstRunChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Returning false vetoes the assignment completely: nothing is stored, no hook runs and no
		/// notification is raised. Subclasses can override this to reject values.
		/// </summary>
		protected virtual bool ValidateIsFirstRunChange(bool refOldValue, bool refRequestedValue) { return (refOldValue != refRequestedValue); }
		protected virtual void HandleIsFirstRunChanged(bool refOldValue, bool refNewValue) { }

		#endregion // IsFirstRunChanged event

		#region ExitRequestedChanged event

		public event IFWPropertyChangedEventHandler<bool> ExitRequestedChanged;

		protected void RaiseExitRequestedChanged(bool refOldValue, bool refNewValue)
		{
			if (this.ExitRequestedChanged != null)
			{
				this.ExitRequestedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
			}
		}

		protected virtual bool ValidateExitRequestedChange(bool refOldValue, bool refRequestedValue) { return (refOldValue != refRequestedValue); }
		protected virtual void HandleExitRequestedChanged(bool refOldValue, bool refNewValue) { }

		#endregion // ExitRequestedChanged event

		#region ProjectFileNameChanged event

		public event IFWPropertyChangedEventHandler<string> ProjectFileNameChanged;

		protected void RaiseProjectFileNameChanged(string refOldValue, string refNewValue)
		{
			if (this.ProjectFileNameChanged != null)
			{
				this.ProjectFileNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// The string != operator compares content, so assigning an equal string does nothing,
		/// while null and "" count as different values and do trigger a title rebuild.
		/// </summary>
		protected virtual bool ValidateProjectFileNameChange(string refOldValue, string refRequestedValue) { return (refOldValue != refRequestedValue); }
		protected virtual void HandleProjectFileNameChanged(string refOldValue, string refNewValue)
		{
			this.UpdateTitle();
		}

		#endregion // ProjectFileNameChanged event

		#region IsProjectReadOnlyChanged event

		public event IFWPropertyChangedEventHandler<bool> IsProjectReadOnlyChanged;

		protected void RaiseIsProjectReadOnlyChanged(bool refOldValue, bool refNewValue)
		{
			if (this.IsProjectReadOnlyChanged != null)
			{
				this.IsProjectReadOnlyChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
			}
		}

		protected virtual bool ValidateIsProjectReadOnlyChange(bool refOldValue, bool refRequestedValue) { return (refOldValue != refRequestedValue); }
		protected virtual void HandleIsProjectReadOnlyChanged(bool refOldValue, bool refNewValue)
		{
			this.UpdateTitle();
		}

		#endregion // IsProjectReadOnlyChanged event

		#region IsProjectPlayOnlyChanged event

		public event IFWPropertyChangedEventHandler<bool> IsProjectPlayOnlyChanged;

		protected void RaiseIsProjectPlayOnlyChanged(bool refOldValue, bool refNewValue)
		{
			if (this.IsProjectPlayOnlyChanged != null)
			{
				this.IsProjectPlayOnlyChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
			}
		}

		protected virtual bool ValidateIsProjectPlayOnlyChange(bool refOldValue, bool refRequestedValue) { return (refOldValue != refRequestedValue); }
		/// <summary>
		/// Unlike the read-only flag, play-only has no effect on the title.
		/// </summary>
		protected virtual void HandleIsProjectPlayOnlyChanged(bool refOldValue, bool refNewValue)
		{ }

		#endregion // IsProjectPlayOnlyChanged event

		#region IsProjectModifiedChanged event

		public event IFWPropertyChangedEventHandler<bool> IsProjectModifiedChanged;

		protected void RaiseIsProjectModifiedChanged(bool refOldValue, bool refNewValue)
		{
			if (this.IsProjectModifiedChanged != null)
			{
				this.IsProjectModifiedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
			}
		}

		protected virtual bool ValidateIsProjectModifiedChange(bool refOldValue, bool refRequestedValue) { return (refOldValue != refRequestedValue); }
		protected virtual void HandleIsProjectModifiedChanged(bool refOldValue, bool refNewValue)
		{
			this.UpdateTitle();
		}

		#endregion // IsProjectModifiedChanged event

		#region MainWindowTitleChanged event

		public event IFWPropertyChangedEventHandler<string> MainWindowTitleChanged;

		protected void RaiseMainWindowTitleChanged(string refOldValue, string refNewValue)
		{
			if (this.MainWindowTitleChanged != null)
			{
				this.MainWindowTitleChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}

		protected virtual bool ValidateMainWindowTitleChange(string refOldValue, string refRequestedValue) { return (refOldValue != refRequestedValue); }
		protected virtual void HandleMainWindowTitleChanged(string refOldValue, string refNewValue) { }

		#endregion // MainWindowTitleChanged event

		/// <summary>
		/// Subscribers receive null as the sender; everything they need is in the event arguments.
		/// </summary>
		public event SwitchStateRequestedEventHandler SwitchStateRequested;

		#endregion // Events

		#region Public methods

		public void RequestExit()
		{
			// If the flag is already true, the setter does nothing, but the check below still
			// passes, so each call raises another switch request.
			this.ExitRequested = true;

			// Reads the property back instead of assuming success, so a subclass that vetoes the
			// change in ValidateExitRequestedChange also blocks the switch to CloseState.
			if (this.ExitRequested)
			{
				this.RequestSwitchState(typeof(CloseState), false, null);
			}
		}

		public void CancelExit()
		{
			// Only clears the flag; a CloseState switch request that has already been raised is
			// not withdrawn.
			this.ExitRequested = false;
		}

		public void RequestSwitchState(Type nextState, bool requireIdleMode, ComposerStateArguments args, bool exitAllIdleStates = false)
		{
			// With no subscriber the request is silently dropped.
			if (this.SwitchStateRequested != null)
			{
				var args2 = new SwitchStateRequestedEventArgs();
				args2.NextState = nextState;
				args2.IdleModeRequested = requireIdleMode;
				args2.Arguments = args;
				args2.ExitAllIdleStates = exitAllIdleStates;
				this.SwitchStateRequested(null, args2);
			}
		}
		
		#endregion // Public methods

		#region Protected methods

		/// <summary>
		/// Leaves NextState and Arguments unset; the GoToPrevious flag tells the listener to pick
		/// the target itself.
		/// </summary>
		protected void RequestGoToPrevious(bool requireIdleMode)
		{
			if (this.SwitchStateRequested != null)
			{
				var args2 = new SwitchStateRequestedEventArgs();
				args2.GoToPrevious = true;
				args2.IdleModeRequested = requireIdleMode;
				this.SwitchStateRequested(null, args2);
			}
		}

		#endregion // Protected methods

		#region Private members

		/// <summary>
		/// Protected, so subclasses can write these fields directly, which skips validation, hooks,
		/// events and title updates.
		/// </summary>
		protected bool m_refIsFirstRun;
		protected bool m_refExitRequested;
		protected string m_refProjectFileName;
		protected bool m_refIsProjectReadOnly;
		protected bool m_refIsProjectPlayOnly;
		protected bool m_refIsProjectModified;
		/// <summary>
		/// Starts as "" rather than null, so the first UpdateTitle call sees a change and raises
		/// it.
		/// </summary>
		protected string m_refMainWindowTitle = "";

		/// <summary>
		/// Rebuilds the title from scratch on each call, so read-only and modified marks never pile
		/// up. Example: file "Demo", read-only and modified gives "TelveFen Composer - Demo (Read
		/// only)*". With a null or whitespace file name the title is just the product name, and
		/// both flags are ignored.
		/// </summary>
		protected void UpdateTitle()
		{
			// Each assignment below goes through the setter, so listeners can see intermediate
			// titles. For example, marking "Demo" as modified moves the title from "TelveFen
			// Composer - Demo" to "TelveFen Composer", then back to "TelveFen Composer - Demo",
			// then to "TelveFen Composer - Demo*", raising three change events.
			this.MainWindowTitle = WindowTitle;

			if (!string.IsNullOrWhiteSpace(this.ProjectFileName))
			{
				this.MainWindowTitle = this.MainWindowTitle + " - " + this.ProjectFileName;

				if (this.IsProjectReadOnly)
				{
					this.MainWindowTitle += " (Read only)";
				}

				if (this.IsProjectModified)
				{
					this.MainWindowTitle += "*";
				}
			}
		}

		#endregion // Private members
	}
}
