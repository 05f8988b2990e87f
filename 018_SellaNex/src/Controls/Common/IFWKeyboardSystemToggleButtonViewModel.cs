/*
 * Holds the state of a keyboard system key as a bindable view model: five modifier flags, the key
 * kind, its displayed text and a flag for hiding it in default mode. Every property setter follows
 * the same pipeline. It asks a virtual Validate method whether the change is allowed, stores the
 * value, calls a virtual Handle hook, raises the general property-changed notification, and
 * finally fires a typed event carrying the old and new values. By default, Validate only rejects a
 * value equal to the current one, so re-setting a value is a silent no-op. Subclasses change
 * behaviour by overriding the Validate and Handle pairs rather than the setters.
 */
using SellaNex.Attributes;
using SellaNex.Controls.Common.Enums;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;


namespace SellaNex.Controls.Common
{
    /// <summary>
    /// Adds the pressed-state flags, key type, text and hide flag on top of the abstract keyboard
    /// button base; the constructor only fixes the width.
    /// </summary>
    public class IFWKeyboardSystemToggleButtonViewModel : IFWAbstractKeyboardButtonViewModel, IIFWKeyboardSystemButtonViewModel
    {
        [IFWComposer(Description = "Indicates if the shift button is currently pressed",
                 DisplayedName = " ", Category = " ",
                 IsBrowsable = false)]
        [IFWViewModelInterfacePropertyAttribute()]
        public bool IsShiftPressed
        {
            get
            {
                return m_refIsShiftPressed;
            }
            set
            {
                // The old value is captured before the field is overwritten so that the hook and
                // both notifications can report the transition.
                bool refOldValue = m_refIsShiftPressed;
                // Example: with the flag false, assigning true passes validation and raises
                // notifications with (false, true). Assigning true again fails validation, and
                // nothing is stored or raised.
                if (ValidateIsShiftPressedChange(refOldValue, value))
                {
                    // The field is written before the hook and notifications run, so any of them
                    // reading IsShiftPressed already see the new value.
                    m_refIsShiftPressed = value;
                    // The hook runs before any listener is told, so a subclass can react to or
                    // adjust related state before bindings refresh.
                    HandleIsShiftPressedChanged(refOldValue, m_refIsShiftPressed);
                    NotifyPropertyChanged("IsShiftPressed");
                    // The typed event fires last, after the untyped property-changed notification,
                    // and carries both values in IFWPropertyChangedEventArgs.
                    RaiseIsShiftPressedChanged(refOldValue, m_refIsShiftPressed);
                }
            }
        }

        /// <summary>
        /// Subscribers receive the sender and the old and new flag values, and only when the setter
        /// accepted a real change.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsShiftPressedChanged;

        protected void RaiseIsShiftPressedChanged(bool refOldValue, bool refNewValue)
        {
            // With no subscribers the event field is null, so the check skips the invocation
            // instead of dereferencing null.
            if (IsShiftPressedChanged != null)
            {
                IsShiftPressedChanged.Invoke(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Override to veto changes or to let equal values through; returning false blocks the
        /// store, the hook and both notifications.
        /// </summary>
        protected virtual bool ValidateIsShiftPressedChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Empty by default; called with the value already stored.
        /// </summary>
        protected virtual void HandleIsShiftPressedChanged(bool refOldValue, bool refNewValue)
        {
        }

        [IFWComposer(Description = "Indicates if the Ctrl Button is currently pressed",
                 DisplayedName = " ", Category = " ",
                 IsBrowsable = false)]
        [IFWViewModelInterfacePropertyAttribute()]
        public bool IsCtrlPressed
        {
            get
            {
                return m_refIsCtrlPressed;
            }
            set
            {
                bool refOldValue = m_refIsCtrlPressed;
                // Same validate, store, hook, notify, raise pipeline as IsShiftPressed; equal
                // values are ignored.
                if (ValidateIsCtrlPressedChange(refOldValue, value))
                {
                    m_refIsCtrlPressed = value;
                    HandleIsCtrlPressedChanged(refOldValue, m_refIsCtrlPressed);
                    NotifyPropertyChanged("IsCtrlPressed");
                    RaiseIsCtrlPressedChanged(refOldValue, m_refIsCtrlPressed);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsCtrlPressedChanged;

        protected void RaiseIsCtrlPressedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsCtrlPressedChanged != null)
            {
                IsCtrlPressedChanged.Invoke(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Default rule is plain inequality, so toggling between true and false always passes.
        /// </summary>
        protected virtual bool ValidateIsCtrlPressedChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsCtrlPressedChanged(bool refOldValue, bool refNewValue)
        {
        }

        [IFWComposer(Description = "Indicates if the Alt Button is currently pressed",
                 DisplayedName = " ", Category = " ",
                 IsBrowsable = false)]
        [IFWViewModelInterfacePropertyAttribute()]
        public bool IsAltPressed
        {
            get
            {
                return m_refIsAltPressed;
            }
            set
            {
                bool refOldValue = m_refIsAltPressed;
                // Follows the shared pipeline, so nothing fires when the assigned value equals the
                // stored one.
                if (ValidateIsAltPressedChange(refOldValue, value))
                {
                    m_refIsAltPressed = value;
                    HandleIsAltPressedChanged(refOldValue, m_refIsAltPressed);
                    NotifyPropertyChanged("IsAltPressed");
                    RaiseIsAltPressedChanged(refOldValue, m_refIsAltPressed);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsAltPressedChanged;

        protected void RaiseIsAltPressedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsAltPressedChanged != null)
            {
                IsAltPressedChanged.Invoke(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsAltPressedChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsAltPressedChanged(bool refOldValue, bool refNewValue)
        {
        }

        [IFWComposer(Description = "Indicates if the AltGrButton is currently pressed",
                     DisplayedName = " ", Category = " ",
                     IsBrowsable = false)]
        [IFWViewModelInterfacePropertyAttribute()]
        public bool IsAltGrPressed
        {
            get
            {
                return m_refIsAltGrPressed;
            }
            set
            {
                bool refOldValue = m_refIsAltGrPressed;
                // Follows the shared pipeline; the stored field is updated before
                // HandleIsAltGrPressedChanged sees it.
                if (ValidateIsAltGrPressedChange(refOldValue, value))
                {
                    m_refIsAltGrPressed = value;
                    HandleIsAltGrPressedChanged(refOldValue, m_refIsAltGrPressed);
                    NotifyPropertyChanged("IsAltGrPressed");
                    RaiseIsAltGrPressedChanged(refOldValue, m_refIsAltGrPressed);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsAltGrPressedChanged;

        protected void RaiseIsAltGrPressedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsAltGrPressedChanged != null)
            {
                IsAltGrPressedChanged.Invoke(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsAltGrPressedChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsAltGrPressedChanged(bool refOldValue, bool refNewValue)
        {
        }

        [IFWComposer(Description = "Indicates if the CapsLock Button is currently activated or not",
                 DisplayedName = " ", Category = " ",
                 IsBrowsable = false)]
        [IFWViewModelInterfacePropertyAttribute()]
        public bool IsMajPressed
        {
            get
            {
                return m_refIsMajPressed;
            }
            set
            {
                bool refOldValue = m_refIsMajPressed;
                // Follows the shared pipeline under the name IsMajPressed; the property name
                // string passed to NotifyPropertyChanged must match it exactly for bindings to
                // refresh.
                if (ValidateIsMajPressedChange(refOldValue, value))
                {
                    m_refIsMajPressed = value;
                    HandleIsMajPressedChanged(refOldValue, m_refIsMajPressed);
                    NotifyPropertyChanged("IsMajPressed");
                    RaiseIsMajPressedChanged(refOldValue, m_refIsMajPressed);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsMajPressedChanged;

        protected void RaiseIsMajPressedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsMajPressedChanged != null)
            {
                IsMajPressedChanged.Invoke(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsMajPressedChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsMajPressedChanged(bool refOldValue, bool refNewValue)
        {
        }

        [IFWViewModelInterfacePropertyAttribute()]
        [IFWComposer(Description = "Indicates the button type",
                 DisplayedName = " ", Category = " ",
                 IsBrowsable = false)]
        public IFWKeyboardSystemKey ButtonType
        {
            get
            {
                return m_refButtonType;
            }
            set
            {
                // The enum value is copied before assignment so that the transition can be
                // reported, starting from Return on a fresh instance.
                var refOldValue = this.m_refButtonType;
                // Enum values compare by value, so re-assigning the current key type is ignored.
                if (this.ValidateButtonTypeChange(refOldValue, value))
                {
                    this.m_refButtonType = value;
                    this.HandleButtonTypeChanged(refOldValue, this.m_refButtonType);
                    NotifyPropertyChanged("ButtonType");
                    this.RaiseButtonTypeChanged(refOldValue, this.m_refButtonType);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWKeyboardSystemKey> ButtonTypeChanged;

        protected void RaiseButtonTypeChanged(IFWKeyboardSystemKey refOldValue, IFWKeyboardSystemKey refNewValue)
        {
            if (ButtonTypeChanged != null)
            {
                ButtonTypeChanged.Invoke(this, new IFWPropertyChangedEventArgs<IFWKeyboardSystemKey>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Example: from Return, requesting Return returns false and nothing is raised; any other
        /// member returns true.
        /// </summary>
        protected virtual bool ValidateButtonTypeChange(IFWKeyboardSystemKey refOldValue, IFWKeyboardSystemKey refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleButtonTypeChanged(IFWKeyboardSystemKey refOldValue, IFWKeyboardSystemKey refNewValue)
        {
        }

        [IFWComposer(Description = "Indicates the content of button",
                 DisplayedName = " ", Category = " ",
                 IsBrowsable = false)]
        [IFWViewModelInterfacePropertyAttribute()]
        public string Content
        {
            get
            {
                return m_refContent;
            }
            set
            {
                string refOldValue = m_refContent;
                // String inequality compares contents, not references, so assigning an equal
                // string built elsewhere is still ignored.
                if (ValidateContentChange(refOldValue, value))
                {
                    this.m_refContent = value;
                    HandleContentChanged(refOldValue, this.m_refContent);
                    NotifyPropertyChanged("Content");
                    RaiseContentChanged(refOldValue, this.m_refContent);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> ContentChanged;

        protected void RaiseContentChanged(string refOldValue, string refNewValue)
        {
            if (ContentChanged != null)
            {
                ContentChanged.Invoke(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Because Content starts as an empty string, assigning null is not equal to it and passes,
        /// raising a change from "" to null.
        /// </summary>
        protected virtual bool ValidateContentChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Receives the new text, which may be null if a caller assigned null.
        /// </summary>
        protected virtual void HandleContentChanged(string refOldValue, string refNewValue)
        {
        }

        [IFWComposer(Description = "Indicates if we hide this button in default mode",
                 DisplayedName = " ", Category = " ",
                 IsBrowsable = false)]
        [IFWViewModelInterfacePropertyAttribute()]
        public bool HideInDefaultMode
        {
            get
            {
                return m_refHideInDefaultMode;
            }
            set
            {
                bool refOldValue = m_refHideInDefaultMode;
                // Follows the shared pipeline; only a real flip of the flag reaches
                // HandleHideInDefaultModeChanged and the events.
                if (ValidateHideInDefaultModeChange(refOldValue, value))
                {
                    m_refHideInDefaultMode = value;
                    HandleHideInDefaultModeChanged(refOldValue, m_refHideInDefaultMode);
                    NotifyPropertyChanged("HideInDefaultMode");
                    RaiseHideInDefaultModeChanged(refOldValue, m_refHideInDefaultMode);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> HideInDefaultModeChanged;

        protected void RaiseHideInDefaultModeChanged(bool refOldValue, bool refNewValue)
        {
            if (HideInDefaultModeChanged != null)
            {
                HideInDefaultModeChanged.Invoke(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateHideInDefaultModeChange(bool refOldValue, bool refRequestedValue)
        {
            // Inequality of the two flags is the only rule, so this accepts every true/false flip.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleHideInDefaultModeChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Backing fields are protected, so subclasses can write them directly, but that bypasses
        /// validation, the hooks and every notification.
        /// </summary>
        protected bool m_refIsShiftPressed;

        protected bool m_refIsCtrlPressed;

        protected bool m_refIsAltPressed;

        protected bool m_refIsAltGrPressed;

        protected bool m_refIsMajPressed;

        /// <summary>
        /// A new instance reports Return as its key type until ButtonType is assigned.
        /// </summary>
        protected IFWKeyboardSystemKey m_refButtonType = IFWKeyboardSystemKey.Return;

        /// <summary>
        /// Starts as an empty string rather than null, so readers of Content get a non-null value
        /// until null is assigned.
        /// </summary>
        protected string m_refContent = string.Empty;

        protected bool m_refHideInDefaultMode;

        /// <summary>
        /// Sets Width through its own path rather than the pipeline above; none of this class's
        /// typed change events are raised here.
        /// </summary>
        public IFWKeyboardSystemToggleButtonViewModel()
        {
            // The width comes from s_SYSTEM_KEY_WIDTH, so every instance starts at that size.
            this.Width = s_SYSTEM_KEY_WIDTH;
        }

    }
}
