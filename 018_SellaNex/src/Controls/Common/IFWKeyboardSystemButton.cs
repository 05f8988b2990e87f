/*
 * An on-screen keyboard button for modifier and special keys. Its ButtonType picks a WPF Key, and
 * pressing or releasing the button either toggles a modifier flag on a view model or injects the
 * key as real input through Microsoft TestApi. OnIsPressedChanged drives all of this. For
 * non-modifier keys it also raises the bubbling SendKey event according to ClickMode, and when
 * long press is on it arms a System.Timers.Timer whose ticks are marshalled back to the UI thread
 * to repeat the key while the button stays pressed. SystemKeyDown bubbles on every press and
 * SystemKeyUp on in-bounds releases, so enclosing elements can react. When a DataContext
 * implementing IIFWDisposable reports Disposed, the button disposes itself, which stops the timer
 * and clears its view model.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Input;
using System.Timers;
using System.Windows.Controls;
using System.Windows.Threading;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.Interfaces;
using SellaNex.Maths;
using SellaNex.Controls.Common.Enums;

#endregion

namespace SellaNex.Controls.Common
{
    /// <summary>
    /// The timer is created with the instance and never recreated, so once Dispose has run,
    /// directly or through the DataContext's Disposed event, the button can no longer repeat keys.
    /// </summary>
    public class IFWKeyboardSystemButton : IFWButton, IDisposable
    {
        #region Events

        #region SendKey

        /// <summary>
        /// Raised for non-modifier keys when the button counts as clicked: on press with
        /// ClickMode.Press, on an in-bounds release with ClickMode.Release, and on each long-press
        /// repeat with ClickMode.Press.
        /// </summary>
        public static readonly RoutedEvent SendKeyEvent = EventManager.RegisterRoutedEvent("SendKey",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWKeyboardSystemButton));

        public event RoutedEventHandler SendKey
        {
            add { AddHandler(SendKeyEvent, value); }
            remove { RemoveHandler(SendKeyEvent, value); }
        }

        protected RoutedEventArgs RaiseSendKeyEvent()
        {
            return RaiseSendKeyEvent(this);
        }

        /// <summary>
        /// Returns the raised args so a caller can read Handled afterwards, or returns null without
        /// raising anything when target is null.
        /// </summary>
        internal static RoutedEventArgs RaiseSendKeyEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = SendKeyEvent;
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion

        #region SystemKeyDown

        /// <summary>
        /// Exposed through static Add/Remove methods rather than a CLR event, so handlers can be
        /// attached to any DependencyObject and catch the bubbling event from system buttons below
        /// it.
        /// </summary>
        public static readonly RoutedEvent SystemKeyDownEvent = EventManager.RegisterRoutedEvent("SystemKeyDown",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWKeyboardSystemButton));

        public static void AddSystemKeyDownHandler(DependencyObject element, RoutedEventHandler handler)
        {
            IFWRoutedEventHelper.AddHandler(element, SystemKeyDownEvent, handler);
        }

        public static void RemoveSystemKeyDownHandler(DependencyObject element, RoutedEventHandler handler)
        {
            IFWRoutedEventHelper.RemoveHandler(element, SystemKeyDownEvent, handler);
        }

        /// <summary>
        /// Follows the same null rule as RaiseSendKeyEvent and is called on every press, modifier
        /// keys included, before any key is injected.
        /// </summary>
        internal static RoutedEventArgs RaiseSystemKeyDownEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = SystemKeyDownEvent;
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion

        #region SystemKeyUp

        public static readonly RoutedEvent SystemKeyUpEvent = EventManager.RegisterRoutedEvent("SystemKeyUp",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWKeyboardSystemButton));

        public static void AddSystemKeyUpHandler(DependencyObject element, RoutedEventHandler handler)
        {
            IFWRoutedEventHelper.AddHandler(element, SystemKeyUpEvent, handler);
        }

        public static void RemoveSystemKeyUpHandler(DependencyObject element, RoutedEventHandler handler)
        {
            IFWRoutedEventHelper.RemoveHandler(element, SystemKeyUpEvent, handler);
        }

        /// <summary>
        /// Called only for releases whose last recorded touch position lies within the button's
        /// bounds.
        /// </summary>
        internal static RoutedEventArgs RaiseSystemKeyUpEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = SystemKeyUpEvent;
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion

        #endregion

        #region Properties

        #region KeyValue

        /// <summary>
        /// This is derived from ButtonType, starting as the key of the default Shift type.
        /// </summary>
        public Key KeyValue
        {
            get { return m_KeyValue; }
        }

        /// <summary>
        /// Only OnSystemButtonTypeChanged writes this field. The press, release and repeat paths
        /// read it to choose between toggling a modifier flag and injecting the key.
        /// </summary>
        private Key m_KeyValue = Key.LeftShift;

        #endregion

        #region IsLongPressActivated

        /// <summary>
        /// When true, a press on a non-modifier key arms the repeat timer. Modifier keys ignore it.
        /// </summary>
        public static readonly DependencyProperty IsLongPressActivatedProperty =
            DependencyProperty.Register("IsLongPressActivated", 
            typeof(bool), typeof(IFWKeyboardSystemButton), 
            new FrameworkPropertyMetadata(false, OnIsLongPressActivatedChanged));

        /// <summary>
        /// Defines whether the long press is activated or not. Equal to false by default.
        /// </summary>
        public bool IsLongPressActivated
        {
            get { return (bool)GetValue(IsLongPressActivatedProperty); }
            set { SetValue(IsLongPressActivatedProperty, value); }
        }

        private static void OnIsLongPressActivatedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IFWKeyboardSystemButton).OnIsLongPressActivatedChanged(e);
        }

        #endregion

        #region IntervalBetweenRepeat

        /// <summary>
        /// Milliseconds between repeats once repeating has started, because the value goes straight
        /// into Timer.Interval. Timer rejects zero or negative intervals with an ArgumentException.
        /// </summary>
        public static readonly DependencyProperty IntervalBetweenRepeatProperty =
            DependencyProperty.Register("IntervalBetweenRepeat", 
            typeof(double), typeof(IFWKeyboardSystemButton), 
            new FrameworkPropertyMetadata(
                Convert.ToDouble(IFWKeyboard.s_dDEFAULT_INTERVAL_BETWEEN_REPEAT), OnIntervalBetweenRepeatChanged));

        /// <summary>
        /// Gets or Sets the value of interval between repeat.
        /// </summary>
        public double IntervalBetweenRepeat
        {
            get { return (double)GetValue(IntervalBetweenRepeatProperty); }
            set { SetValue(IntervalBetweenRepeatProperty, value); }
        }

        private static void OnIntervalBetweenRepeatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IFWKeyboardSystemButton).OnIntervalBetweenRepeatChanged(e);
        }

        protected virtual void OnIntervalBetweenRepeatChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        #region FirstIntervalBeforeLongPress

        /// <summary>
        /// Milliseconds from the press to the first repeat. RepeatEventKeyPress also compares the
        /// timer's Interval against this value to tell the first tick from later ones.
        /// </summary>
        public static readonly DependencyProperty FirstIntervalBeforeLongPressProperty =
            DependencyProperty.Register("FirstIntervalBeforeLongPress", 
            typeof(double), typeof(IFWKeyboardSystemButton), 
            new FrameworkPropertyMetadata(
                IFWKeyboard.s_dDEFAULT_FIRST_INTERVAL_BEFORE_LONG_PRESS, OnFirstIntervalBeforeLongPressChanged));

        /// <summary>
        /// Gets or Sets the value of the first interval before long press.
        /// </summary>
        public double FirstIntervalBeforeLongPress
        {
            get { return (double)GetValue(FirstIntervalBeforeLongPressProperty); }
            set { SetValue(FirstIntervalBeforeLongPressProperty, value); }
        }

        private static void OnFirstIntervalBeforeLongPressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IFWKeyboardSystemButton).OnFirstIntervalBeforeLongPressChanged(e);
        }

        protected virtual void OnFirstIntervalBeforeLongPressChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        #region UseSystemInput

        /// <summary>
        /// When false, no key is injected through TestApi. The routed events and view-model toggles
        /// still run, so the key's effect is left to SendKey handlers.
        /// </summary>
        public static readonly DependencyProperty UseSystemInputProperty =
            DependencyProperty.Register("UseSystemInput", 
            typeof(bool), typeof(IFWKeyboardSystemButton), new FrameworkPropertyMetadata(true));

        public bool UseSystemInput
        {
            get { return (bool)GetValue(UseSystemInputProperty); }
            set { SetValue(UseSystemInputProperty, value); }
        }

        #endregion

        #region ButtonType

        public static readonly DependencyProperty ButtonTypeProperty =
            DependencyProperty.Register("ButtonType",
            typeof(IFWKeyboardSystemKey), typeof(IFWKeyboardSystemButton),
            new FrameworkPropertyMetadata(IFWKeyboardSystemKey.Shift, OnButtonTypeChanged));

        public IFWKeyboardSystemKey ButtonType
        {
            get { return (IFWKeyboardSystemKey)GetValue(ButtonTypeProperty); }
            set { SetValue(ButtonTypeProperty, value); }
        }

        private static void OnButtonTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWKeyboardSystemButton button = d as IFWKeyboardSystemButton;
            IFWKeyboardSystemKey oldButtonType = (IFWKeyboardSystemKey)e.OldValue;
            // Reads the new value from the property, which at callback time equals e.NewValue.
            IFWKeyboardSystemKey newButtonType = button.ButtonType;
            button.OnButtonTypeChanged(oldButtonType, newButtonType);
        }

        protected virtual void OnButtonTypeChanged(IFWKeyboardSystemKey oldButtonType, IFWKeyboardSystemKey newButtonType)
        {
            OnSystemButtonTypeChanged();
        }

        #endregion

        #region ViewModel

        /// <summary>
        /// Takes precedence over DataContext in UpdateDataContext. Dispose sets it back to null.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", 
            typeof(IIFWKeyboardSystemButtonViewModel), typeof(IFWKeyboardSystemButton), 
            new FrameworkPropertyMetadata(null, OnViewModelChanged));

        public IIFWKeyboardSystemButtonViewModel ViewModel
        {
            get { return (IIFWKeyboardSystemButtonViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWKeyboardSystemButton button = d as IFWKeyboardSystemButton;
            IIFWKeyboardSystemButtonViewModel oldViewModel = (IIFWKeyboardSystemButtonViewModel)e.OldValue;
            IIFWKeyboardSystemButtonViewModel newViewModel = button.ViewModel;
            button.OnViewModelChanged(oldViewModel, newViewModel);
        }

        protected virtual void OnViewModelChanged(IIFWKeyboardSystemButtonViewModel oldViewModel,
                                                  IIFWKeyboardSystemButtonViewModel newViewModel)
        {
        }

        #endregion

        #endregion

        #region Constructors 

        /// <summary>
        /// Overriding DefaultStyleKey makes WPF look up a theme style keyed by this type instead of
        /// using IFWButton's.
        /// </summary>
        static IFWKeyboardSystemButton()
        {
            var type = typeof(IFWKeyboardSystemButton);
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
        }

        public IFWKeyboardSystemButton()
        {
            // Subscribed once here. Dispose removes the handler and drops the timer.
            m_refTimer.Elapsed += OnTimer_Elapsed;

            // Tracks the DataContext so the button can dispose itself when that context reports
            // Disposed.
            DataContextChanged += OnDataContextChanged;
        }

        #endregion

        #region Methods

        #region On ButtonType

        /// <summary>
        /// This runs only from the ButtonType change callback. A button left at the default Shift
        /// never gets here, so its KeyValue keeps its starting Shift key.
        /// </summary>
        private void OnSystemButtonTypeChanged()
        {
            // Key.Next and Key.Prior are WPF's names for Page Down and Page Up, Key.Capital is
            // Caps Lock and Key.Return is Enter. A ButtonType not listed here leaves m_KeyValue at
            // its previous key.
            switch (ButtonType)
            {
                case IFWKeyboardSystemKey.Shift: 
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
                    m_KeyValue = Key.Delete;
                    break;
                case IFWKeyboardSystemKey.PageDown: 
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

        #endregion

        #region On IsPressed Changed

        /// <summary>
        /// Flips the view-model flag that matches m_KeyValue. It needs ViewModel to be set or the
        /// DataContext to be an IIFWKeyboardSystemButtonViewModel, because a null context is
        /// dereferenced and any other type fails the cast.
        /// </summary>
        private void UpdateDataContext()
        {
            IIFWKeyboardSystemButtonViewModel dataContext = ViewModel ?? (IIFWKeyboardSystemButtonViewModel)DataContext;
            // For an AltGr button KeyValue is RightAlt, so only IsAltGrPressed flips. Keys other
            // than the five listed change nothing.
            switch (m_KeyValue)
            {
                case Key.LeftAlt:
                    dataContext.IsAltPressed = !dataContext.IsAltPressed;
                    break;
                case Key.RightAlt:
                    dataContext.IsAltGrPressed = !dataContext.IsAltGrPressed;
                    break;
                case Key.LeftCtrl:
                    dataContext.IsCtrlPressed = !dataContext.IsCtrlPressed;
                    break;
                case Key.LeftShift:
                    dataContext.IsShiftPressed = !dataContext.IsShiftPressed;
                    break;
                case Key.Capital:
                    dataContext.IsMajPressed = !dataContext.IsMajPressed;
                    break;
            }
        }

        /// <summary>
        /// On press it raises SystemKeyDown, then either toggles the modifier flag or injects the
        /// key, raises SendKey and arms the long-press timer. On release it toggles the flag again
        /// or stops the timer, releases the key and raises SendKey.
        /// </summary>
        protected override void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsPressedChanged(e);

            if ((bool)e.NewValue)
            {
                IFWKeyboardSystemButton.RaiseSystemKeyDownEvent(this);

                if (m_KeyValue != Key.None)
                {
                    // Modifier keys never inject input, raise SendKey or start the timer. They
                    // only flip the view-model flag, so a Shift press turns IsShiftPressed from
                    // false to true.
                    if ((m_KeyValue == Key.LeftShift) || (m_KeyValue == Key.RightShift)
                        || (m_KeyValue == Key.LeftCtrl) || (m_KeyValue == Key.RightCtrl)
                        || (m_KeyValue == Key.LeftAlt) || (m_KeyValue == Key.RightAlt)
                        || (m_KeyValue == Key.Capital))
                    {
                        UpdateDataContext();
                    }
                    else
                    {
                        // The key is pressed through Microsoft TestApi, which injects real input.
                        // The matching Release is sent on every release, in bounds or not.
                        if (UseSystemInput) { Microsoft.Test.Keyboard.Press(m_KeyValue); }

                        if (ClickMode == ClickMode.Press) { RaiseSendKeyEvent(); }

                        if (IsLongPressActivated)
                        {
                            // Stopping before resetting restarts the countdown from zero, so a
                            // quick re-press does not inherit a partly elapsed interval from the
                            // previous press.
                            m_refTimer.Stop();
                            // Setting the first interval here is what makes the next tick take
                            // RepeatEventKeyPress's first branch.
                            m_refTimer.Interval = FirstIntervalBeforeLongPress;
                            m_refTimer.Start();
                        }
                    }
                }
            }
            else
            {
                // A release off the button still lets the key go, but raises neither SystemKeyUp
                // nor SendKey.
                bool bWithinBounds = IFWVisualHelper.IsWithinElementBounds(this, m_ptLastTouchPositionOnMove);
                // Whether the release counts is judged from the last touch position recorded on
                // move, not from where the release itself happened.
                if (bWithinBounds) { IFWKeyboardSystemButton.RaiseSystemKeyUpEvent(this); }

                // A modifier flag is flipped again on release, so each press and release toggles
                // it twice.
                if ((m_KeyValue == Key.LeftShift) || (m_KeyValue == Key.RightShift)
                    || (m_KeyValue == Key.LeftCtrl) || (m_KeyValue == Key.RightCtrl)
                    || (m_KeyValue == Key.LeftAlt) || (m_KeyValue == Key.RightAlt) 
                    || (m_KeyValue == Key.Capital))
                {
                    UpdateDataContext();
                }
                else if (m_KeyValue != Key.None)
                {
                    // The null check covers a button that has already been disposed, since Dispose
                    // sets m_refTimer to null.
                    if (IsLongPressActivated && m_refTimer != null) { m_refTimer.Stop(); }
                    if (UseSystemInput) { Microsoft.Test.Keyboard.Release(m_KeyValue); }

                    // With ClickMode.Hover, neither the press branch nor the release branch raises
                    // SendKey.
                    if (ClickMode == ClickMode.Release && bWithinBounds) { RaiseSendKeyEvent(); }
                }
            }
        }

        #endregion

        #region On Timer_Elapsed

        /// <summary>
        /// Used to queue RepeatEventKeyPress on the button's dispatcher.
        /// </summary>
        public delegate void RepeatEventKeyPressDelegate();

        /// <summary>
        /// Runs on a thread-pool thread, because System.Timers.Timer raises Elapsed there when no
        /// SynchronizingObject is set. Stopping the timer makes each interval yield one tick, and
        /// the repeat itself is queued on the UI dispatcher, where dependency properties can be
        /// read.
        /// </summary>
        protected void OnTimer_Elapsed(object o, ElapsedEventArgs args)
        {
            // The field is copied so that a Dispose on the UI thread nulling it between the check
            // and Stop cannot cause a NullReferenceException.
            Timer refTimer = m_refTimer;
            if (refTimer == null) { return; }
            refTimer.Stop();
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, 
                new RepeatEventKeyPressDelegate(RepeatEventKeyPress));
        }

        #endregion

        #region On Repeat Event 

        /// <summary>
        /// Example with, say, FirstIntervalBeforeLongPress 500 and IntervalBetweenRepeat 50. The
        /// press injects the key at 0 ms. The tick at 500 ms sees an Interval of 500, injects the
        /// key again and switches to 50. Each later tick, every 50 ms, takes the else branch until
        /// the button is released.
        /// </summary>
        private void RepeatEventKeyPress()
        {
            // Checked again because Dispose may have run after this call was queued.
            if (m_refTimer == null) { return; }

            // If IntervalBetweenRepeat equals FirstIntervalBeforeLongPress, every tick takes this
            // branch, with the same effect as the else branch.
            if (IFWMathHelper.Equal(m_refTimer.Interval, FirstIntervalBeforeLongPress))
            {
                if (UseSystemInput) { Microsoft.Test.Keyboard.Press(m_KeyValue); }

                if (ClickMode == ClickMode.Press) { RaiseSendKeyEvent(); }

                // IntervalBetweenRepeat is read only here, so changing it while a key is repeating
                // takes effect from the next long press.
                m_refTimer.Interval = IntervalBetweenRepeat;
                // The timer restarts only while the button is still held, so a release in between
                // leaves it stopped.
                if (IsPressed) { m_refTimer.Start(); }
            }
            else
            {
                if (UseSystemInput) { Microsoft.Test.Keyboard.Press(m_KeyValue); }

                if (ClickMode == ClickMode.Press) { RaiseSendKeyEvent(); }

                if (IsPressed) { m_refTimer.Start(); }
            }
        }

        #endregion

        #region On IsLongPressActivated Changed
        /// <summary>
        /// Empty hook for subclasses. The press and release handlers read IsLongPressActivated
        /// directly each time.
        /// </summary>
        protected virtual void OnIsLongPressActivatedChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        #region DataContext Changed

        /// <summary>
        /// Moves the Disposed subscription from the old context to the new one, so only the current
        /// context can dispose the button. Contexts that are not IIFWDisposable are ignored.
        /// </summary>
        protected virtual void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            IIFWDisposable oldDataContext = e.OldValue as IIFWDisposable;
            IIFWDisposable newDataContext = e.NewValue as IIFWDisposable;

            if (oldDataContext != null)
            {
                oldDataContext.Disposed -= OnDataContextDisposed;
            }

            if (newDataContext != null)
            {
                newDataContext.Disposed += OnDataContextDisposed;
            }
        }

        /// <summary>
        /// Unsubscribes from the sender before disposing the button, so the context keeps no
        /// handler pointing back at it.
        /// </summary>
        private void OnDataContextDisposed(object sender, EventArgs e)
        {
            IIFWDisposable oldDataContext = sender as IIFWDisposable;

            if (oldDataContext != null)
            {
                oldDataContext.Disposed -= OnDataContextDisposed;
            }

            // Dispose also removes the DataContextChanged handler, so later context changes no
            // longer subscribe to Disposed.
            Dispose();
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Can be called more than once: the timer block runs only while m_refTimer is set, and
        /// setting ViewModel to null again changes nothing.
        /// </summary>
        public void Dispose()
        {
            if (m_refTimer != null)
            {
                m_refTimer.Elapsed -= OnTimer_Elapsed;
                m_refTimer.Stop();
                m_refTimer = null;
            }

            // Clearing ViewModel runs OnViewModelChanged with the old model for subclasses.
            ViewModel = null;

            DataContextChanged -= OnDataContextChanged;
        }

        #endregion

        #endregion

        /// <summary>
        /// Never replaced after construction. It is null only after Dispose, which is why the timer
        /// paths check for null.
        /// </summary>
        private Timer m_refTimer = new Timer();     
    }
}
