/*
 * A view model that describes a window: its title, visibility, focus, resizing, position, size and
 * size limits, plus submit, cancel and hide commands. Each observable property goes through the
 * same setter sequence: a virtual Validate check, storing the value, a virtual Handle hook,
 * NotifyPropertyChanged, and then a typed changed event carrying the old and new values. Derived
 * classes change behaviour by overriding those hooks and the command methods. Submit and cancel
 * reach outside code only through SubmitEvent and CancelEvent. Hide works only by setting
 * IsVisible to false.
 */
using System;
using System.ComponentModel;
using SellaNex.Events;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Presentation.Common.Interfaces.Dialogs
{
    public class WindowContent : IFWViewModel, IWindowContent
	{
		#region Constructors

		/// <summary>
		/// Passes WindowType.Normal to the typed constructor, so both constructors share one setup
		/// path.
		/// </summary>
		public WindowContent() : this(WindowType.Normal)
		{
		}

		/// <summary>
		/// The type is stored in a readonly field that has no setter, so it is fixed once the
		/// object is built.
		/// </summary>
		public WindowContent(WindowType type)
		{
			_type = type;

			// Submit and cancel get can-execute predicates that derived classes can override. Hide
			// is built without one.
			m_cmdSubmitCommand = new IFWDelegateCommand(ExecuteSubmitCommand, CanExecuteSubmitCommand);
			m_cmdCancelCommand = new IFWDelegateCommand(ExecuteCancelCommand, CanExecuteCancelCommand);
			m_cmdHideCommand = new IFWDelegateCommand(ExecuteHideCommand);
			
			// A minimum of 0 and a maximum of +Infinity leave the size unconstrained until a
			// caller narrows them. These auto-properties raise no change notification.
			MinWidth = 0;
			MinHeight = 0;
			MaxWidth = Double.PositiveInfinity;
			MaxHeight = Double.PositiveInfinity;
		}

		#endregion


		#region Properties

	    /// <summary>
	    /// The title starts as an empty string rather than null.
	    /// </summary>
	    protected string m_refTitle = "";
	    public virtual string Title
		{
			get { return m_refTitle; }
			set
			{
				// The old value is captured before the field is overwritten so the hook and the
				// event can both receive it.
				string refOldValue = m_refTitle;

				// The default check rejects an equal string, so assigning "Dialog" over "Dialog"
				// stores nothing and raises nothing.
				if (ValidateTitleChange(refOldValue, value))
				{
					m_refTitle = value;
					// The hook runs after the field is updated but before any notification, so an
					// override sees the new value and can adjust other state before bindings or
					// listeners read it.
					HandleTitleChanged(refOldValue, m_refTitle);
					NotifyPropertyChanged("Title");
					RaiseTitleChanged(refOldValue, m_refTitle);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<string> TitleChanged;
		/// <summary>
		/// Raises nothing when no handler is attached. Handlers receive both the previous and the
		/// new title.
		/// </summary>
		protected void RaiseTitleChanged(string refOldValue, string refNewValue)
		{
			if (TitleChanged != null)
				TitleChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
		}

		/// <summary>
		/// An override that returns false rejects the change: the field keeps its old value and no
		/// hook, notification or event runs.
		/// </summary>
		protected virtual bool ValidateTitleChange(string refOldValue, string refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		protected virtual void HandleTitleChanged(string refOldValue, string refNewValue)
		{
		}

	    /// <summary>
	    /// Visible by default. ExecuteHideCommand clears it through the normal setter, so hiding
	    /// still raises IsVisibleChanged.
	    /// </summary>
	    protected bool m_refIsVisible = true;
	    public bool IsVisible
		{
			get { return m_refIsVisible; }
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

		public event IFWPropertyChangedEventHandler<bool> IsVisibleChanged;
		protected void RaiseIsVisibleChanged(bool refOldValue, bool refNewValue)
		{
			if (IsVisibleChanged != null)
				IsVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
		}

		protected virtual bool ValidateIsVisibleChange(bool refOldValue, bool refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		protected virtual void HandleIsVisibleChanged(bool refOldValue, bool refNewValue)
		{
		}

        /// <summary>
        /// Starts unfocused and follows the same validate, store, hook, notify and raise order as
        /// Title.
        /// </summary>
        protected bool m_refIsFocused = false;
		public bool IsFocused
		{
			get { return m_refIsFocused; }
			set
			{
				bool refOldValue = m_refIsFocused;

				if (ValidateIsFocusedChange(refOldValue, value))
				{
					m_refIsFocused = value;
					HandleIsFocusedChanged(refOldValue, m_refIsFocused);
					NotifyPropertyChanged("IsFocused");
					RaiseIsFocusedChanged(refOldValue, m_refIsFocused);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<bool> IsFocusedChanged;
		protected void RaiseIsFocusedChanged(bool refOldValue, bool refNewValue)
		{
			if (IsFocusedChanged != null)
				IsFocusedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
		}

		protected virtual bool ValidateIsFocusedChange(bool refOldValue, bool refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		protected virtual void HandleIsFocusedChanged(bool refOldValue, bool refNewValue)
		{
		}

        /// <summary>
        /// Nothing in this class assigns it, so it stays false unless a derived class sets it.
        /// </summary>
        public bool HideToClose { get; protected set; }

	    /// <summary>
	    /// Resizing is off by default.
	    /// </summary>
	    protected bool m_refCanResize = false;
		public bool CanResize
		{
			get { return m_refCanResize; }
			set
			{
				bool refOldValue = m_refCanResize;

				if (ValidateCanResizeChange(refOldValue, value))
				{
					m_refCanResize = value;
					HandleCanResizeChanged(refOldValue, m_refCanResize);
					NotifyPropertyChanged("CanResize");
					RaiseCanResizeChanged(refOldValue, m_refCanResize);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<bool> CanResizeChanged;
		protected void RaiseCanResizeChanged(bool refOldValue, bool refNewValue)
		{
			if (CanResizeChanged != null)
				CanResizeChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
		}

		protected virtual bool ValidateCanResizeChange(bool refOldValue, bool refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		protected virtual void HandleCanResizeChanged(bool refOldValue, bool refNewValue)
		{
		}
		
		/// <summary>
		/// Top starts at NaN like Left, Width and Height.
		/// </summary>
		protected double m_refTop = Double.NaN;
		public double Top
		{
			get { return m_refTop; }
			set
			{
				double refOldValue = m_refTop;

				if (ValidateTopChange(refOldValue, value))
				{
					m_refTop = value;
					HandleTopChanged(refOldValue, m_refTop);
					NotifyPropertyChanged("Top");
					RaiseTopChanged(refOldValue, m_refTop);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<double> TopChanged;
		protected void RaiseTopChanged(double refOldValue, double refNewValue)
		{
			if (TopChanged != null)
				TopChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
		}

		protected virtual bool ValidateTopChange(double refOldValue, double refRequestedValue)
		{
			// Double properties compare through IFWMathHelper.Equal instead of !=, so whatever
			// equality that helper applies decides whether a new position is applied and
			// announced.
			return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
		}

		protected virtual void HandleTopChanged(double refOldValue, double refNewValue)
		{
		}
		
		protected double m_refLeft = Double.NaN;
		public double Left
		{
			get { return m_refLeft; }
			set
			{
				double refOldValue = m_refLeft;

				if (ValidateLeftChange(refOldValue, value))
				{
					m_refLeft = value;
					HandleLeftChanged(refOldValue, m_refLeft);
					NotifyPropertyChanged("Left");
					RaiseLeftChanged(refOldValue, m_refLeft);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<double> LeftChanged;
		protected void RaiseLeftChanged(double refOldValue, double refNewValue)
		{
			if (LeftChanged != null)
				LeftChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
		}

		protected virtual bool ValidateLeftChange(double refOldValue, double refRequestedValue)
		{
			// Uses the same helper comparison as Top. A value that the helper treats as equal is
			// dropped silently.
			return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
		}

		protected virtual void HandleLeftChanged(double refOldValue, double refNewValue)
		{
		}
		
		protected double m_refWidth = Double.NaN;
		public double Width
		{
			get { return m_refWidth; }
			set
			{
				double refOldValue = m_refWidth;

				if (ValidateWidthChange(refOldValue, value))
				{
					m_refWidth = value;
					HandleWidthChanged(refOldValue, m_refWidth);
					NotifyPropertyChanged("Width");
					RaiseWidthChanged(refOldValue, m_refWidth);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<double> WidthChanged;
		protected void RaiseWidthChanged(double refOldValue, double refNewValue)
		{
			if (WidthChanged != null)
				WidthChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
		}

		protected virtual bool ValidateWidthChange(double refOldValue, double refRequestedValue)
		{
			// An override could, for example, reject widths outside MinWidth and MaxWidth. By
			// default only the equality check applies.
			return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
		}

		protected virtual void HandleWidthChanged(double refOldValue, double refNewValue)
		{
		}
		
		/// <summary>
		/// Like the other size and position fields this one starts at NaN, so an unset
		/// height leaves the window to size itself.
		/// </summary>
		protected double m_refHeight = Double.NaN;
		public double Height
		{
			get { return m_refHeight; }
			set
			{
				double refOldValue = m_refHeight;

				if (ValidateHeightChange(refOldValue, value))
				{
					m_refHeight = value;
					HandleHeightChanged(refOldValue, m_refHeight);
					NotifyPropertyChanged("Height");
					RaiseHeightChanged(refOldValue, m_refHeight);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<double> HeightChanged;
		protected void RaiseHeightChanged(double refOldValue, double refNewValue)
		{
			if (HeightChanged != null)
				HeightChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
		}

		protected virtual bool ValidateHeightChange(double refOldValue, double refRequestedValue)
		{
			// Returning false here also suppresses HeightChanged, not only the stored value.
			return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
		}

		protected virtual void HandleHeightChanged(double refOldValue, double refNewValue)
		{
		}

		public double MinWidth { get; set; }
        public double MinHeight { get; set; }
        public double MaxWidth { get; set; }
        public double MaxHeight { get; set; }

	    /// <summary>
	    /// Unlike the properties above, Showing has no validation, hook or typed event, and every
	    /// assignment raises PropertyChanged, even one that repeats the current value.
	    /// </summary>
	    private bool m_refShowing = true;
	    public bool Showing
		{
			get { return m_refShowing;}
			set { m_refShowing = value;
				NotifyPropertyChanged("Showing");}
		}

		/// <summary>
		/// Transparency is allowed by default. Like Showing, each assignment notifies
		/// unconditionally.
		/// </summary>
		private bool m_bCanAllowTransparency = true;
		public bool CanAllowTransparency
		{
			get { return m_bCanAllowTransparency; }
			set { m_bCanAllowTransparency = value;
				NotifyPropertyChanged("CanAllowTransparency"); }
		}

		private readonly WindowType _type;
        public WindowType Type { get { return _type;} }

		#endregion


		#region EventManagement

	    /// <summary>
	    /// The event argument wraps an arbitrary object payload. The built-in submit path always
	    /// sends null.
	    /// </summary>
	    public event EventHandler<IFWGenericEventArgs<object>> SubmitEvent;
		protected void RaiseSubmitEvent(object objUnused)
		{
			// Raises nothing when no handler is attached.
			if (SubmitEvent != null)
				SubmitEvent(this, new IFWGenericEventArgs<object>(objUnused));
		}

	    public event EventHandler<IFWGenericEventArgs<object>> CancelEvent;
		/// <summary>
		/// The parameter becomes the event payload unchanged. ExecuteCancelCommand passes null, so
		/// listeners should not rely on it for data.
		/// </summary>
		protected void RaiseCancelEvent(object objUnused)
		{
			if (CancelEvent != null)
				// Propagate Event
				CancelEvent(this, new IFWGenericEventArgs<object>(objUnused));
		}

		#endregion


		#region Commands

	    /// <summary>
	    /// These command fields are protected and not readonly, and the properties are virtual, so
	    /// a derived class can substitute its own command.
	    /// </summary>
	    protected IFWDelegateCommand m_cmdSubmitCommand;
	    [Browsable(false)]
		public virtual IFWDelegateCommand SubmitCommand
		{
			get { return m_cmdSubmitCommand; }
		}

	    protected IFWDelegateCommand m_cmdCancelCommand;
	    [Browsable(false)]
		public virtual IFWDelegateCommand CancelCommand
		{
			get { return m_cmdCancelCommand; }
		}

	    protected IFWDelegateCommand m_cmdHideCommand;
	    [Browsable(false)]
		public virtual IFWDelegateCommand HideCommand
		{
			get { return m_cmdHideCommand; }
		}

		#endregion


		#region Methods

		/// <summary>
		/// The command argument is ignored. Submitting only raises SubmitEvent with a null payload,
		/// and what follows depends on its subscribers.
		/// </summary>
		protected virtual void ExecuteSubmitCommand(object objArguments)
		{
			RaiseSubmitEvent(null);
		}

		protected virtual void ExecuteCancelCommand(object objArguments)
		{
			// Cancel does not touch IsVisible. Closing or hiding the window is left to CancelEvent
			// subscribers.
			RaiseCancelEvent(null);
		}

		protected virtual void ExecuteHideCommand(object o)
		{
			// Hiding raises neither SubmitEvent nor CancelEvent. Its only effect is the IsVisible
			// change and its notifications.
			IsVisible = false;
		}

		protected virtual bool CanExecuteSubmitCommand(object objArguments)
		{
			// Submit is always enabled by default. Override to disable it, for example while input
			// is incomplete.
			return true;
		}

		protected virtual bool CanExecuteCancelCommand(object objArguments)
		{
			// Cancel is likewise always enabled unless a derived class overrides this check.
			return true;
		}

		#endregion
	}
}
