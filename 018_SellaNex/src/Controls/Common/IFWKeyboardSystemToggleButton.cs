/*
 * A toggle button that turns its ButtonType enum into a WPF Key whenever ButtonType changes,
 * stores it in m_KeyValue and exposes it through KeyValue. When checked, it raises the bubbling
 * SystemToggleKeyDown routed event. For the five modifier keys (LeftShift, LeftCtrl, LeftAlt,
 * RightAlt, Capital) it then writes the checked state into the view model; for any other key it
 * presses the key through Microsoft.Test.Keyboard. Unchecking does the same with SystemToggleKeyUp
 * and a key release, so a non-modifier key stays held down between check and uncheck. Dispose
 * clears ViewModel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SellaNex.Controls.Common.Enums;
using System.Windows.Input;
using SellaNex.Controls.Common.Primitives;
using SellaNex.Events;

namespace SellaNex.Controls.Common
{
    /// <summary>
    /// Toggle button of a virtual keyboard that emulates a system key.
    /// </summary>
    public class IFWKeyboardSystemToggleButton : IFWToggleButton, IDisposable
    {
        #region Fields

        /// <summary>
        /// Holds the system key derived from ButtonType, starting as the key of the default Return
        /// type; it is otherwise only written by OnSystemButtonTypeChanged.
        /// </summary>
        private Key m_KeyValue = Key.Return;
        #endregion

        #region Routed Events


        /// <summary>
        ///  définition de l'évènement SystemToggleKeyDownEvent.
        /// </summary>
        public static readonly RoutedEvent SystemToggleKeyDownEvent = EventManager.RegisterRoutedEvent(
                "SystemToggleKeyDown",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(IFWKeyboardInputButton));

        /// <summary>
        ///  Helper method to add and remove handlers for the event.
        /// </summary>
        public static void AddSystemToggleKeyDownHandler(DependencyObject element, RoutedEventHandler handler)
        {
            // Delegates to IFWRoutedEventHelper, so handlers can be attached to any
            // DependencyObject, not only to this button.
            IFWRoutedEventHelper.AddHandler(element, SystemToggleKeyDownEvent, handler);
        }

        /// <summary>
        ///  Helper method to remove handlers for the event.
        /// </summary>
        public static void RemoveSystemToggleKeyDownHandler(DependencyObject element, RoutedEventHandler handler)
        {
            IFWRoutedEventHelper.RemoveHandler(element, SystemToggleKeyDownEvent, handler);
        }

        /// <summary>
        ///  Method to raise the event.
        /// </summary>
        internal static RoutedEventArgs RaiseSystemToggleKeyDownEvent(DependencyObject target)
        {
            // A null target raises nothing and returns null. Otherwise the raised args come back
            // to the caller, which can read Handled after routing.
            if (target == null)
                return null;

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = SystemToggleKeyDownEvent;

            // The owner type given at registration is IFWKeyboardInputButton, so the event is
            // registered under that class.
            IFWRoutedEventHelper.RaiseEvent(target, args);

            return args;
        }

        #endregion

        #region Routed Event

        /// <summary>
        ///  Déclaration de l'évènement SystemToggleKeyUp
        /// </summary>
        /// <remarks>
        ///  L'évènement a été déclaré en Bubble
        /// </remarks>
        public static readonly RoutedEvent SystemToggleKeyUpEvent = EventManager.RegisterRoutedEvent(
                "SystemToggleKeyUp",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(IFWKeyboardInputButton));

        /// <summary>
        ///  Méthode d'assistance pour ajouter les gestionnaires de l'évènement "SystemToggleKeyUp"
        /// </summary>
        public static void AddSystemToggleKeyUpHandler(DependencyObject element, RoutedEventHandler handler)
        {
            IFWRoutedEventHelper.AddHandler(element, SystemToggleKeyUpEvent, handler);
        }

        /// <summary>
        ///  Méthode d'assistance pour supprimer les gestionnaires de l'évènement "SystemToggleKeyUp"
        /// </summary>
        public static void RemoveSystemToggleKeyUpHandler(DependencyObject element, RoutedEventHandler handler)
        {
            IFWRoutedEventHelper.RemoveHandler(element, SystemToggleKeyUpEvent, handler);
        }

        /// <summary>
        /// Méthode pour signaler que l'évènement a été activé.
        /// </summary>
        /// <param name="target"></param>
        internal static RoutedEventArgs RaiseSystemToggleKeyUpEvent(DependencyObject target)
        {
            if (target == null)
                return null;

            var args = new RoutedEventArgs();
            args.RoutedEvent = SystemToggleKeyUpEvent;

            // Called from OnUnchecked before any key release or view model update, so handlers see
            // the key-up notice first.
            IFWRoutedEventHelper.RaiseEvent(target, args);

            return args;
        }

        #endregion
        #region Dependency Properties
        /// <summary>
        ///  Définition de la DependencyProperty ButtonType
        /// </summary>
        public static readonly DependencyProperty ButtonTypeProperty = DependencyProperty.Register(
                    "ButtonType",
                    typeof(IFWKeyboardSystemKey),
                    typeof(IFWKeyboardSystemToggleButton),
                    new FrameworkPropertyMetadata(IFWKeyboardSystemKey.Return, OnButtonTypeChanged));

        /// <summary>
        /// Keyboard System Button type
        /// </summary>
        public IFWKeyboardSystemKey ButtonType
        {
            get { return (IFWKeyboardSystemKey)GetValue(ButtonTypeProperty); }
            set { SetValue(ButtonTypeProperty, value); }
        }

        /// <summary>
        /// WPF runs this callback only when the effective value changes. A button left at the
        /// default Return never reaches it, which is why m_KeyValue starts as Key.Return.
        /// </summary>
        private static void OnButtonTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWKeyboardSystemToggleButton item = (IFWKeyboardSystemToggleButton)d;

            IFWKeyboardSystemKey oldValue = (IFWKeyboardSystemKey)e.OldValue;
            // The new value is read back from the property rather than from e.NewValue; inside the
            // callback both hold the same effective value.
            IFWKeyboardSystemKey newValue = item.ButtonType;
            item.OnButtonTypeChanged(oldValue, newValue);
        }

        ///<summary>
        ///Deals with ButtonType Dependency Property changed
        ///</summary>
        protected virtual void OnButtonTypeChanged(IFWKeyboardSystemKey oldButtonType, IFWKeyboardSystemKey newButtonType)
        {
            // Both arguments are ignored; the mapping rereads ButtonType. An override that skips
            // the base call leaves m_KeyValue and KeyValue stale.
            OnSystemButtonTypeChanged();
        }

        /// <summary>
        /// Declaration ViewModel properties
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
                    "ViewModel",
                    typeof(IIFWKeyboardSystemButtonViewModel),
                    typeof(IFWKeyboardSystemToggleButton),
                    new FrameworkPropertyMetadata(null, OnViewModelChanged));

        /// <summary>
        ///  ViewModel properties,
        /// A ViewModel to bind with and display in the control
        /// </summary>
        public IIFWKeyboardSystemButtonViewModel ViewModel
        {
            get { return (IIFWKeyboardSystemButtonViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWKeyboardSystemToggleButton item = (IFWKeyboardSystemToggleButton)d;

            IIFWKeyboardSystemButtonViewModel oldValue = (IIFWKeyboardSystemButtonViewModel)e.OldValue;
            IIFWKeyboardSystemButtonViewModel newValue = item.ViewModel;
            // The instance overload is empty, so a ViewModel change does nothing here beyond
            // storing the value.
            item.OnViewModelChanged(oldValue, newValue);
        }

        ///<summary>
        ///    Deals with ViewModel Dependency Property changed
        ///</summary>
        protected virtual void OnViewModelChanged(IIFWKeyboardSystemButtonViewModel oldViewModel, IIFWKeyboardSystemButtonViewModel newViewModel)
        {

        }
        #endregion

        #region Properties

        /// <summary>
        /// Read-only; it changes only through ButtonType, so set ButtonType to change which key the
        /// button emulates.
        /// </summary>
        public Key KeyValue
        {
            get { return m_KeyValue; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Static constructor
        /// </summary>
        static IFWKeyboardSystemToggleButton()
        {
            var defaultStyleKey = typeof(IFWKeyboardSystemToggleButton);
            // Makes the theme look up a style keyed by this type, instead of inheriting the
            // IFWToggleButton style.
            DefaultStyleKeyProperty.OverrideMetadata(defaultStyleKey, new FrameworkPropertyMetadata(defaultStyleKey));
        }
        #endregion

        #region Methods

        /// <summary>
        /// Triggered when button type is changed
        /// </summary>
        private void OnSystemButtonTypeChanged()
        {
            // A ButtonType value that no case matches leaves m_KeyValue holding the previous key.
            switch (ButtonType)
            {
                case IFWKeyboardSystemKey.Shift:
                    // Shift, Ctrl and Alt map to the left-hand keys; AltGr maps to RightAlt.
                    m_KeyValue = Key.LeftShift;
                    break;

                case IFWKeyboardSystemKey.Alt:
                    m_KeyValue = Key.LeftAlt;
                    break;

                case IFWKeyboardSystemKey.AltGr:
                    m_KeyValue = Key.RightAlt;
                    break;

                case IFWKeyboardSystemKey.Ctrl:
                    m_KeyValue = Key.LeftCtrl;
                    break;

                case IFWKeyboardSystemKey.Maj:
                    // Maj maps to Caps Lock (Key.Capital), which OnChecked and OnUnchecked treat
                    // as a modifier stored in the view model.
                    m_KeyValue = Key.Capital;
                    break;

                case IFWKeyboardSystemKey.Space:
                    m_KeyValue = Key.Space;
                    break;

                case IFWKeyboardSystemKey.Tab:
                    m_KeyValue = Key.Tab;
                    break;

                case IFWKeyboardSystemKey.Backspace:
                    m_KeyValue = Key.Back;
                    break;

                case IFWKeyboardSystemKey.Return:
                    m_KeyValue = Key.Return;
                    break;

                case IFWKeyboardSystemKey.Escape:
                    m_KeyValue = Key.Escape;
                    break;

                //Keyboard arrows
                case IFWKeyboardSystemKey.KeyDown:
                    m_KeyValue = Key.Down;
                    break;

                case IFWKeyboardSystemKey.KeyUp:
                    m_KeyValue = Key.Up;
                    break;

                case IFWKeyboardSystemKey.KeyLeft:
                    m_KeyValue = Key.Left;
                    break;

                case IFWKeyboardSystemKey.KeyRight:
                    m_KeyValue = Key.Right;
                    break;

                case IFWKeyboardSystemKey.Suppr:
                    // Suppr maps to Key.Delete, so the simulated key is
                    // Delete.
                    m_KeyValue = Key.Delete;
                    break;

                case IFWKeyboardSystemKey.PageDown:
                    // In the WPF Key enum, Next and Prior share their values with PageDown and
                    // PageUp.
                    m_KeyValue = Key.Next;
                    break;

                case IFWKeyboardSystemKey.PageUp:
                    m_KeyValue = Key.Prior;
                    break;

                case IFWKeyboardSystemKey.Insert:
                    m_KeyValue = Key.Insert;
                    break;

                case IFWKeyboardSystemKey.End:
                    m_KeyValue = Key.End;
                    break;

                case IFWKeyboardSystemKey.Beginning:
                    m_KeyValue = Key.Home;
                    break;
            }
        }

        /// <summary>
        /// Sets the corresponding implicit value in ViewModel
        /// </summary>
        private void UpdateDataContext()
        {
            // An explicit ViewModel wins; otherwise DataContext is cast. One of them must
            // implement IIFWKeyboardSystemButtonViewModel and be non-null, or the cast or the
            // later property set throws.
            var viewModel = ViewModel ?? (IIFWKeyboardSystemButtonViewModel)DataContext;
            // An indeterminate (null) IsChecked counts as not pressed.
            var isChecked = IsChecked ?? false;

            // Only the five modifier keys set a flag; any other key falls through and nothing
            // changes. For example, a checked Ctrl button sets IsCtrlPressed to true.
            switch (m_KeyValue)
            {
                case Key.LeftAlt:
                    viewModel.IsAltPressed = isChecked;
                    break;
                case Key.RightAlt:
                    viewModel.IsAltGrPressed = isChecked;
                    break;
                case Key.LeftCtrl:
                    viewModel.IsCtrlPressed = isChecked;
                    break;
                case Key.LeftShift:
                    viewModel.IsShiftPressed = isChecked;
                    break;
                case Key.Capital:
                    viewModel.IsMajPressed = isChecked;
                    break;
            }
        }
        #endregion

        #region Event Handlers

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);

            // Acts only when IsChecked is true, so entering the indeterminate state raises no
            // key-down.
            if (IsChecked != null && (bool)IsChecked)
            {
                // The event is raised before the key is pressed or the view model is updated.
                RaiseSystemToggleKeyDownEvent(this);

                if (m_KeyValue != Key.None)
                {
                    // Sets the value for implicit Keys
                    if (m_KeyValue == Key.LeftShift || m_KeyValue == Key.LeftCtrl || m_KeyValue == Key.LeftAlt
                        || m_KeyValue == Key.Capital || m_KeyValue == Key.RightAlt)
                    {
                        // Modifiers are recorded as state for the view model instead of being
                        // injected as real input. For example, checking a Shift button sets
                        // IsShiftPressed to true, and no Shift key-down reaches the system.
                        UpdateDataContext();
                    }
                    else
                    {
                        //Sets the keyboard's key value
                        Microsoft.Test.Keyboard.Press(m_KeyValue);
                    }
                }
            }
            // Set after the base call, so the Checked event is still raised to this control's
            // handlers. It is then marked handled, which stops ordinary handlers on ancestors from
            // seeing it.
            e.Handled = true;
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);

            // Equivalent to IsChecked being anything but true, so both the unchecked and
            // indeterminate states raise key-up and release the key.
            if ((IsChecked != null && !(bool)IsChecked) || IsChecked == null)
            {
                RaiseSystemToggleKeyUpEvent(this);

                if (m_KeyValue != Key.None)
                {
                    // Sets the value for implicit Keys
                    if (m_KeyValue == Key.LeftShift || m_KeyValue == Key.LeftCtrl || m_KeyValue == Key.LeftAlt
                        || m_KeyValue == Key.Capital || m_KeyValue == Key.RightAlt)
                    {
                        // The same isChecked rule now writes false, clearing the modifier flag
                        // that OnChecked set.
                        UpdateDataContext();
                    }
                    else
                    {
                        //Sets the keyboard's key value
                        Microsoft.Test.Keyboard.Release(m_KeyValue);
                    }
                }
            }
            // Marked handled for the same reason as in OnChecked.
            e.Handled = true;
        }

        public void Dispose()
        {
            // Setting ViewModel to null runs OnViewModelChanged with a null new value.
            // UpdateDataContext then falls back to DataContext.
            ViewModel = null;
        }
        #endregion
    }
}
