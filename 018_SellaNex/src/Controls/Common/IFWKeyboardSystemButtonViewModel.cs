/*
 * Holds the state of a keyboard system key: five boolean modifier flags, the key kind, its text
 * content, and a width that follows from the kind. Every property setter follows the same path: it
 * reads the old value and asks a virtual Validate hook whether to accept the new one. If accepted,
 * it stores the value, runs a virtual Handle hook, calls the inherited NotifyPropertyChanged with
 * the property name, and finally raises a typed event carrying the old and new values. Width is
 * shared with the base class; ComputeButtonSize writes it from the constructor and again whenever
 * ButtonType changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using SellaNex.Attributes;
using SellaNex.Controls.Common.Enums;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Controls.Common
{
    public class IFWKeyboardSystemButtonViewModel : IFWAbstractKeyboardButtonViewModel, IIFWKeyboardSystemButtonViewModel
    {
        /// <summary>
        /// Backing field for IsShiftPressed; writing it directly, as a subclass can, bypasses the
        /// Validate and Handle hooks, the notification and the typed event.
        /// </summary>
        protected bool m_refIsShiftPressed;
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if the shift button is currently pressed", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public bool IsShiftPressed
        {
            get { return m_refIsShiftPressed; }
            set
            {
                // The old value is captured before assignment so the Handle hook and the event
                // both receive the pair, for example false then true when shift goes down.
                var refOldValue = m_refIsShiftPressed;

                // By default a change is accepted only when the value differs, so assigning true
                // while already true does nothing: no hook, no notification, no event.
                if (ValidateIsShiftPressedChange(refOldValue, value))
                {
                    m_refIsShiftPressed = value;

                    // Runs after the field is stored but before any listener is told, so an
                    // override can update dependent state that listeners may read when notified.
                    HandleIsShiftPressedChanged(refOldValue, m_refIsShiftPressed);

                    // The literal must match the property name; if the property is renamed and
                    // this string is not, listeners that filter on the name stop seeing the
                    // change.
                    NotifyPropertyChanged("IsShiftPressed");

                    // The typed event fires last, after the name-based notification.
                    RaiseIsShiftPressedChanged(refOldValue, m_refIsShiftPressed);
                }
            }
        }

        /// <summary>
        /// Handlers receive both the previous and the new flag value, not just the fact that it
        /// changed.
        /// </summary>
        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<bool> IsShiftPressedChanged;

        protected void RaiseIsShiftPressedChanged(bool refOldValue, bool refNewValue)
        {
            // When nobody has subscribed, no event arguments are created.
            if (IsShiftPressedChanged != null)
            {
                IsShiftPressedChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Overrides can return false to veto a change; the default only filters out equal values.
        /// </summary>
        protected virtual bool ValidateIsShiftPressedChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Empty extension point; nothing in this class depends on the shift flag.
        /// </summary>
        protected virtual void HandleIsShiftPressedChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Backing field for IsCtrlPressed, driven by the same validate, store, handle, notify and
        /// raise sequence as IsShiftPressed.
        /// </summary>
        protected bool m_refIsCtrlPressed;
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if the Ctrl Button is currently pressed", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public bool IsCtrlPressed
        {
            get { return m_refIsCtrlPressed; }
            set
            {
                var refOldValue = m_refIsCtrlPressed;

                if (ValidateIsCtrlPressedChange(refOldValue, value))
                {
                    m_refIsCtrlPressed = value;

                    HandleIsCtrlPressedChanged(refOldValue, m_refIsCtrlPressed);

                    NotifyPropertyChanged("IsCtrlPressed");

                    RaiseIsCtrlPressedChanged(refOldValue, m_refIsCtrlPressed);
                }
            }
        }

        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<bool> IsCtrlPressedChanged;

        protected void RaiseIsCtrlPressedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsCtrlPressedChanged != null)
            {
                IsCtrlPressedChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsCtrlPressedChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleIsCtrlPressedChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Backing field for IsAltPressed; its setter, event and hooks mirror the shift flag one
        /// for one.
        /// </summary>
        protected bool m_refIsAltPressed;
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if the Alt Button is currently pressed", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public bool IsAltPressed
        {
            get { return m_refIsAltPressed; }
            set
            {
                var refOldValue = m_refIsAltPressed;

                if (ValidateIsAltPressedChange(refOldValue, value))
                {
                    m_refIsAltPressed = value;

                    HandleIsAltPressedChanged(refOldValue, m_refIsAltPressed);

                    NotifyPropertyChanged("IsAltPressed");

                    RaiseIsAltPressedChanged(refOldValue, m_refIsAltPressed);
                }
            }
        }

        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<bool> IsAltPressedChanged;

        protected void RaiseIsAltPressedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsAltPressedChanged != null)
            {
                IsAltPressedChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsAltPressedChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleIsAltPressedChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Backing field for IsAltGrPressed, kept separate from IsAltPressed so each flag is set
        /// and announced on its own.
        /// </summary>
        protected bool m_refIsAltGrPressed;
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if the AltGrButton is currently pressed", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public bool IsAltGrPressed
        {
            get { return m_refIsAltGrPressed; }
            set
            {
                var refOldValue = m_refIsAltGrPressed;

                if (ValidateIsAltGrPressedChange(refOldValue, value))
                {
                    m_refIsAltGrPressed = value;

                    HandleIsAltGrPressedChanged(refOldValue, m_refIsAltGrPressed);

                    NotifyPropertyChanged("IsAltGrPressed");

                    RaiseIsAltGrPressedChanged(refOldValue, m_refIsAltGrPressed);
                }
            }
        }

        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<bool> IsAltGrPressedChanged;

        protected void RaiseIsAltGrPressedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsAltGrPressedChanged != null)
            {
                IsAltGrPressedChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsAltGrPressedChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleIsAltGrPressedChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Backing field for IsMajPressed; like the other flags it starts false and only reports
        /// real changes.
        /// </summary>
        protected bool m_refIsMajPressed;
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if the CapsLock Button is currently activated or not", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public bool IsMajPressed
        {
            get { return m_refIsMajPressed; }
            set
            {
                var refOldValue = m_refIsMajPressed;

                if (ValidateIsMajPressedChange(refOldValue, value))
                {
                    m_refIsMajPressed = value;

                    HandleIsMajPressedChanged(refOldValue, m_refIsMajPressed);

                    NotifyPropertyChanged("IsMajPressed");

                    RaiseIsMajPressedChanged(refOldValue, m_refIsMajPressed);
                }
            }
        }

        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<bool> IsMajPressedChanged;

        protected void RaiseIsMajPressedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsMajPressedChanged != null)
            {
                IsMajPressedChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsMajPressedChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleIsMajPressedChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Starts as Return, so a new instance takes the system key width; the constructor relies
        /// on this initializer having run before its body.
        /// </summary>
        protected IFWKeyboardSystemKey m_refButtonType = IFWKeyboardSystemKey.Return;
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the button type", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public IFWKeyboardSystemKey ButtonType
        {
            get { return m_refButtonType; }
            set
            {
                var refOldValue = m_refButtonType;

                if (ValidateButtonTypeChange(refOldValue, value))
                {
                    m_refButtonType = value;

                    // The Handle step recomputes Width, so Width already matches the new type when
                    // ButtonType listeners are notified.
                    HandleButtonTypeChanged(refOldValue, m_refButtonType);

                    NotifyPropertyChanged("ButtonType");

                    RaiseButtonTypeChanged(refOldValue, m_refButtonType);
                }
            }
        }

        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWKeyboardSystemKey> ButtonTypeChanged;

        protected void RaiseButtonTypeChanged(IFWKeyboardSystemKey refOldValue, IFWKeyboardSystemKey refNewValue)
        {
            if (ButtonTypeChanged != null)
            {
                ButtonTypeChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<IFWKeyboardSystemKey>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Overriding this to always return true would recompute the width and re-raise
        /// ButtonTypeChanged even when the type is unchanged.
        /// </summary>
        protected virtual bool ValidateButtonTypeChange(IFWKeyboardSystemKey refOldValue, IFWKeyboardSystemKey refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleButtonTypeChanged(IFWKeyboardSystemKey refOldValue, IFWKeyboardSystemKey refNewValue)
        {
            // Example: changing Return to Space passes validation and stores Space. This call then
            // sets Width to s_SPACE_KEY_WIDTH before the (Return, Space) event is raised. An
            // override that skips the base call leaves Width at the old size.
            ComputeButtonSize();
        }

        /// <summary>
        /// Starts as the empty string rather than null.
        /// </summary>
        protected string m_refContent = string.Empty;
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the content of button", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public string Content
        {
            get { return m_refContent; }
            set
            {
                var refOldValue = m_refContent;

                if (ValidateContentChange(refOldValue, value))
                {
                    m_refContent = value;

                    HandleContentChanged(refOldValue, m_refContent);

                    NotifyPropertyChanged("Content");

                    RaiseContentChanged(refOldValue, m_refContent);
                }
            }
        }

        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<string> ContentChanged;

        protected void RaiseContentChanged(string refOldValue, string refNewValue)
        {
            if (ContentChanged != null)
            {
                ContentChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateContentChange(string refOldValue, string refRequestedValue)
        {
            // String inequality compares by value, so assigning an equal but separate string is
            // ignored. Null differs from the empty default, so it is stored and announced.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleContentChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// Assigning ButtonType = Return on a new instance would not size the key, because the
        /// validate hook rejects an unchanged value; this explicit call is what gives the default
        /// type its width.
        /// </summary>
        public IFWKeyboardSystemButtonViewModel()
        {
            ComputeButtonSize();
        }

        /// <summary>
        /// Maps the key type to a width: Space gets s_SPACE_KEY_WIDTH, and every other
        /// IFWKeyboardSystemKey value falls to the default branch and gets s_SYSTEM_KEY_WIDTH.
        /// </summary>
        void ComputeButtonSize()
        {
            switch (ButtonType)
            {
                case IFWKeyboardSystemKey.Space:
                    Width = IFWAbstractKeyboardButtonViewModel.s_SPACE_KEY_WIDTH;
                    break;
                // Any type without its own case, Return included, lands here, so giving another
                // key a distinct width needs a new case above.
                default:
                    Width = IFWAbstractKeyboardButtonViewModel.s_SYSTEM_KEY_WIDTH;
                    break;
            }
        }
    }
}
