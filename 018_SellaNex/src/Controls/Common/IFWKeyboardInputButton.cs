/*
 * Implements an on-screen keyboard key as a button whose emitted character depends on modifier
 * flags. Setting a modifier flag or most of the key-value strings calls UpdateContent, which picks
 * the caption and a secondary opposite value. A click asks GetCurrentKeyValue for the value,
 * optionally passes it to Microsoft.Test.Keyboard.Type, and raises the bubbling SendKey event.
 * Press and release raise this class's own KeyDown and KeyUp events, and in Press or Hover click
 * mode a System.Timers.Timer repeats the key while it is held, marshalling each repeat back to the
 * dispatcher. Dispose detaches the timer and the handlers, and it also runs when a disposable
 * DataContext reports its own disposal.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Timers;
using System.Windows;
using SellaNex.Maths;
using SellaNex.Events;
using SellaNex.Interfaces;

namespace SellaNex.Controls.Common
{
    /// <summary>
    /// A button that may be used as part of an IFWKeyboard paneel. It contains several extra property in order to be able to manage a Keyboard when used alone (without the help of IFWKeyboard method).
    /// </summary>
    public class IFWKeyboardInputButton : IFWButton, IDisposable
    {
        #region Properties

        /// <summary>
        /// Dependency property, defining if the shift key is pressed.
        /// </summary>
        public static readonly DependencyProperty IsShiftPressedProperty = DependencyProperty.Register("IsShiftPressed", typeof(bool), typeof(IFWKeyboardInputButton),
                new FrameworkPropertyMetadata { DefaultValue = false, PropertyChangedCallback = OnSpecialKeyPressedChanged });

        /// <summary>
        /// All five modifier flags share OnSpecialKeyPressedChanged, so flipping any of them
        /// recomputes Content and CurrentOppositeValue at once.
        /// </summary>
        public bool IsShiftPressed
        {
            get { return (bool)GetValue(IsShiftPressedProperty); }
            set { SetValue(IsShiftPressedProperty, value); }
        }

        /// <summary>
        /// Dependency property, defining if the Ctrl key is pressed
        /// </summary>
        public static readonly DependencyProperty IsCtrlPressedProperty = DependencyProperty.Register("IsCtrlPressed", typeof(bool), typeof(IFWKeyboardInputButton),
                new FrameworkPropertyMetadata { DefaultValue = false, PropertyChangedCallback = OnSpecialKeyPressedChanged });

        public bool IsCtrlPressed
        {
            get { return (bool)GetValue(IsCtrlPressedProperty); }
            set { SetValue(IsCtrlPressedProperty, value); }
        }

        /// <summary>
        /// Dependency property, defining if the alt key is pressed
        /// </summary>
        public static readonly DependencyProperty IsAltPressedProperty = DependencyProperty.Register("IsAltPressed", typeof(bool), typeof(IFWKeyboardInputButton),
                new FrameworkPropertyMetadata { DefaultValue = false, PropertyChangedCallback = OnSpecialKeyPressedChanged });

        public bool IsAltPressed
        {
            get { return (bool)GetValue(IsAltPressedProperty); }
            set { SetValue(IsAltPressedProperty, value); }
        }

        /// <summary>
        /// Dependency property, defining if the AltGr key is pressed
        /// </summary>
        public static readonly DependencyProperty IsAltGrPressedProperty = DependencyProperty.Register("IsAltGrPressed", typeof(bool), typeof(IFWKeyboardInputButton),
                new FrameworkPropertyMetadata { DefaultValue = false, PropertyChangedCallback = OnSpecialKeyPressedChanged });

        public bool IsAltGrPressed
        {
            get { return (bool)GetValue(IsAltGrPressedProperty); }
            set { SetValue(IsAltGrPressedProperty, value); }
        }

        /// <summary>
        /// Dependency property, defining if the Caps Lock is active 
        /// </summary>
        public static readonly DependencyProperty IsMajPressedProperty = DependencyProperty.Register("IsMajPressed", typeof(bool), typeof(IFWKeyboardInputButton),
                new FrameworkPropertyMetadata { DefaultValue = false, PropertyChangedCallback = OnSpecialKeyPressedChanged });

        /// <summary>
        /// Treated like Shift in both value lookups; outside the Alt combinations, Shift and Caps
        /// Lock on together cancel back to DefaultKeyValue.
        /// </summary>
        public bool IsMajPressed
        {
            get { return (bool)GetValue(IsMajPressedProperty); }
            set { SetValue(IsMajPressedProperty, value); }
        }

        /// <summary>
        /// Dependency property, defining if the LongPressFeature is activated. The several repeat will be immediatly launched if true
        /// </summary>
        public static readonly DependencyProperty IsLongPressActivatedProperty = DependencyProperty.Register("IsLongPressActivated", typeof(bool), typeof(IFWKeyboardInputButton),
                new FrameworkPropertyMetadata { DefaultValue = false, PropertyChangedCallback = OnIsLongPressActivatedChanged });

        /// <summary>
        /// Read only at the moment the key goes down, in OnIsPressedChanged; its change callback is
        /// empty, so a change made while the key is held takes effect on the next press.
        /// </summary>
        public bool IsLongPressActivated
        {
            get { return (bool)GetValue(IsLongPressActivatedProperty); }
            set { SetValue(IsLongPressActivatedProperty, value); }
        }

        private static void OnIsLongPressActivatedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWKeyboardInputButton keyboard = (IFWKeyboardInputButton)d;
            keyboard.OnIsLongPressActivatedChanged(e);
        }

        /// <summary>
        /// Dependency property, giving the time between 2 events during the repeat of the event during the long press
        /// </summary>
        public static readonly DependencyProperty IntervalBetweenRepeatProperty = DependencyProperty.Register("IntervalBetweenRepeat", typeof(double), typeof(IFWKeyboardInputButton),
                new FrameworkPropertyMetadata { DefaultValue = IFWKeyboard.s_dDEFAULT_INTERVAL_BETWEEN_REPEAT, PropertyChangedCallback = OnIntervalBetweenRepeatChanged });

        /// <summary>
        /// Milliseconds, the unit of System.Timers.Timer.Interval; copied into the timer when the
        /// first repeat fires, and the timer keeps that interval for the rest of the hold.
        /// </summary>
        public double IntervalBetweenRepeat
        {
            get { return (double)GetValue(IntervalBetweenRepeatProperty); }
            set { SetValue(IntervalBetweenRepeatProperty, value); }
        }

        private static void OnIntervalBetweenRepeatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWKeyboardInputButton keyboard = (IFWKeyboardInputButton)d;
            keyboard.OnIntervalBetweenRepeatChanged(e);
        }

        /// <summary>
        /// Dependency property, giving the time before the first repeat of the event place during the long press
        /// </summary>
        public static readonly DependencyProperty FirstIntervalBeforeLongPressProperty = DependencyProperty.Register("FirstIntervalBeforeLongPress", typeof(double), typeof(IFWKeyboardInputButton),
                new FrameworkPropertyMetadata { DefaultValue = IFWKeyboard.s_dDEFAULT_FIRST_INTERVAL_BEFORE_LONG_PRESS, PropertyChangedCallback = OnFirstIntervalBeforeLongPressChanged });

        /// <summary>
        /// Also milliseconds; RepeatEventKeyPress compares the timer's current Interval with this
        /// value to tell the first repeat from later ones.
        /// </summary>
        public double FirstIntervalBeforeLongPress
        {
            get { return (double)GetValue(FirstIntervalBeforeLongPressProperty); }
            set { SetValue(FirstIntervalBeforeLongPressProperty, value); }
        }

        private static void OnFirstIntervalBeforeLongPressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWKeyboardInputButton keyboard = (IFWKeyboardInputButton)d;
            keyboard.OnFirstIntervalBeforeLongPressChanged(e);
        }

        /// <summary>
        /// Empty hook for derived classes; the new value is picked up at the next press, when
        /// OnIsPressedChanged copies it into the timer.
        /// </summary>
        protected virtual void OnFirstIntervalBeforeLongPressChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Dependency property, designed a a keyboard and used to know if the PInvoke on Key event must be used for them, or if the update must be done
        /// </summary>
        public static readonly DependencyProperty UseSystemInputProperty = DependencyProperty.Register("UseSystemInput", typeof(bool), typeof(IFWKeyboardInputButton),
                new FrameworkPropertyMetadata
                {
                    DefaultValue = true
                });

        /// <summary>
        /// When true, clicks and repeats also pass the key value to Microsoft.Test.Keyboard.Type;
        /// SendKey is raised either way, so listeners can insert the text themselves when it is
        /// false.
        /// </summary>
        public bool UseSystemInput
        {
            get { return (bool)GetValue(UseSystemInputProperty); }
            set { SetValue(UseSystemInputProperty, value); }
        }

        /// <summary>
        /// Dependency property, defining if the value of the key must be taken with or without diacritic
        /// </summary>
        public static readonly DependencyProperty IgnoreDiacriticProperty = DependencyProperty.Register("IgnoreDiacritic", typeof(bool), typeof(IFWKeyboardInputButton), new FrameworkPropertyMetadata { DefaultValue = false });

        /// <summary>
        /// Only carried into IFWSendKeyRoutedEventArgs; this class never alters the key value
        /// itself.
        /// </summary>
        public bool IgnoreDiacritic
        {
            get { return (bool)GetValue(IgnoreDiacriticProperty); }
            set { SetValue(IgnoreDiacriticProperty, value); }
        }
        #endregion

        #region Events
        #region SendKey

        /// <summary>
        /// Event SendKey event.
        /// </summary>
        public static readonly RoutedEvent SendKeyEvent = EventManager.RegisterRoutedEvent("SendKey", RoutingStrategy.Bubble, typeof(IFWSendKeyRoutedEventHandler), typeof(IFWKeyboardInputButton));

        /// <summary>
        /// SendKey custom routed event.
        /// </summary>
        public event IFWSendKeyRoutedEventHandler SendKey
        {
            add { AddHandler(SendKeyEvent, value); }
            remove { RemoveHandler(SendKeyEvent, value); }
        }

        /// <summary>
        /// An event reporting that the SendKey key has been pushed
        /// </summary>
        protected IFWSendKeyRoutedEventArgs RaiseSendKeyEvent(string inputValue)
        {
            // Uses this button as the event source and the current IgnoreDiacritic setting.
            return RaiseSendKeyEvent(this, inputValue, IgnoreDiacritic);
        }
        
        /// <summary>
        /// Static, so other code in the assembly can raise SendKey on any element. It returns null
        /// without raising for a null target; otherwise it returns the args after routing, so the
        /// caller can inspect them, for example Handled.
        /// </summary>
        internal static IFWSendKeyRoutedEventArgs RaiseSendKeyEvent(DependencyObject target, string inputValue, bool ignoreDiacritic)
        {
            if (target == null)
                return null;

            IFWSendKeyRoutedEventArgs args = new IFWSendKeyRoutedEventArgs(inputValue, ignoreDiacritic);
            args.RoutedEvent = SendKeyEvent;
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion

        #region KeyDown

        /// <summary>
        /// Registered with this class as owner, so it is a routed event distinct from any other
        /// KeyDown; it is raised from this button's press state, not from physical keyboard input.
        /// </summary>
        public static readonly RoutedEvent KeyDownEvent = EventManager.RegisterRoutedEvent("KeyDown", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWKeyboardInputButton));

        /// <summary>
        /// Static accessors let any element on the route listen for KeyDown bubbling up from key
        /// buttons below it, without holding a reference to them.
        /// </summary>
        public static void AddKeyDownHandler(DependencyObject element, RoutedEventHandler handler)
        {
            IFWRoutedEventHelper.AddHandler(element, KeyDownEvent, handler);
        }

        public static void RemoveKeyDownHandler(DependencyObject element, RoutedEventHandler handler)
        {
            IFWRoutedEventHelper.RemoveHandler(element, KeyDownEvent, handler);
        }

        /// <summary>
        /// Same null guard as RaiseSendKeyEvent; plain RoutedEventArgs are enough because the event
        /// carries no key value.
        /// </summary>
        internal static RoutedEventArgs RaiseKeyDownEvent(DependencyObject target)
        {
            if (target == null)
                return null;

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = KeyDownEvent;
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion

        #region KeyUp

        /// <summary>
        /// Raised whenever IsPressed turns false, from OnIsPressedChanged.
        /// </summary>
        public static readonly RoutedEvent KeyUpEvent = EventManager.RegisterRoutedEvent("KeyUp", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWKeyboardInputButton));

        public static void AddKeyUpHandler(DependencyObject element, RoutedEventHandler handler)
        {
            IFWRoutedEventHelper.AddHandler(element, KeyUpEvent, handler);
        }

        public static void RemoveKeyUpHandler(DependencyObject element, RoutedEventHandler handler)
        {
            IFWRoutedEventHelper.RemoveHandler(element, KeyUpEvent, handler);
        }

        internal static RoutedEventArgs RaiseKeyUpEvent(DependencyObject target)
        {
            if (target == null)
                return null;

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = KeyUpEvent;
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion

        #endregion

        #region Properties for Keyboard
        /// <summary>
        /// Dependency property, giving the default key value, the value for this key if ShiftLock is not activated
        /// </summary>
        public static readonly DependencyProperty DefaultKeyValueProperty = DependencyProperty.Register("DefaultKeyValue", typeof(string), typeof(IFWKeyboardInputButton),
            new FrameworkPropertyMetadata
            {
                DefaultValue = "",
                PropertyChangedCallback = OnDefaultKeyValueChanged
            });

        /// <summary>
        /// Each key-value string defaults to empty. GetCurrentKeyValue chooses which one is emitted
        /// and UpdateContent chooses which one is shown, and the two use different rules.
        /// </summary>
        public string DefaultKeyValue
        {
            get { return (string)GetValue(DefaultKeyValueProperty); }
            set { SetValue(DefaultKeyValueProperty, value); }
        }

        private static void OnDefaultKeyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWKeyboardInputButton keyboard = (IFWKeyboardInputButton)d;
            keyboard.OnDefaultKeyValueChanged(e);
        }

        /// <summary>
        /// Virtual so derived keys can extend the refresh; an override that skips the base call
        /// leaves Content unchanged after the value changes.
        /// </summary>
        protected virtual void OnDefaultKeyValueChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateContent();
        }

        /// <summary>
        /// Dependency property, giving the Shift key value, the value for this key if Shift or Caps Lock is active
        /// </summary>
        public static readonly DependencyProperty ShiftKeyValueProperty = DependencyProperty.Register("ShiftKeyValue", typeof(string), typeof(IFWKeyboardInputButton),
            new FrameworkPropertyMetadata
            {
                DefaultValue = "",
                PropertyChangedCallback = OnShiftKeyValueChanged
            });

        public string ShiftKeyValue
        {
            get { return (string)GetValue(ShiftKeyValueProperty); }
            set { SetValue(ShiftKeyValueProperty, value); }
        }

        private static void OnShiftKeyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWKeyboardInputButton keyboard = (IFWKeyboardInputButton)d;
            keyboard.OnShiftKeyValueChanged(e);
        }

        protected virtual void OnShiftKeyValueChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateContent();
        }

        /// <summary>
        /// Dependency property, giving the Ctrl key value, the value for this key if the Ctrl key is pressed
        /// </summary>
        public static readonly DependencyProperty CtrlKeyValueProperty = DependencyProperty.Register("CtrlKeyValue", typeof(string), typeof(IFWKeyboardInputButton),
            new FrameworkPropertyMetadata
            {
                DefaultValue = "",
                PropertyChangedCallback = OnCtrlKeyValueChanged
            });

        public string CtrlKeyValue
        {
            get { return (string)GetValue(CtrlKeyValueProperty); }
            set { SetValue(CtrlKeyValueProperty, value); }
        }

        private static void OnCtrlKeyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWKeyboardInputButton keyboard = (IFWKeyboardInputButton)d;
            keyboard.OnCtrlKeyValueChanged(e);
        }

        protected virtual void OnCtrlKeyValueChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateContent();
        }

        /// <summary>
        /// Dependency property, holding the value that must be taken for this key if the Alt key is pressed.
        /// </summary>
        public static readonly DependencyProperty AltKeyValueProperty = DependencyProperty.Register("AltKeyValue", typeof(string), typeof(IFWKeyboardInputButton),
            new FrameworkPropertyMetadata
            {
                DefaultValue = "",
                PropertyChangedCallback = OnAltKeyValueChanged
            });

        public string AltKeyValue
        {
            get { return (string)GetValue(AltKeyValueProperty); }
            set { SetValue(AltKeyValueProperty, value); }
        }

        private static void OnAltKeyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWKeyboardInputButton keyboard = (IFWKeyboardInputButton)d;
            keyboard.OnAltKeyValueChanged(e);
        }

        protected virtual void OnAltKeyValueChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateContent();
        }


        /// <summary>
        /// Dependency property, holding the value that must be taken for this key if the AltGr key is pressed.
        /// </summary>
        public static readonly DependencyProperty AltGrKeyValueProperty = DependencyProperty.Register("AltGrKeyValue", typeof(string), typeof(IFWKeyboardInputButton),
            new FrameworkPropertyMetadata
            {
                DefaultValue = "",
                PropertyChangedCallback = OnAltGrKeyValueChanged
            });

        public string AltGrKeyValue
        {
            get { return (string)GetValue(AltGrKeyValueProperty); }
            set { SetValue(AltGrKeyValueProperty, value); }
        }

        private static void OnAltGrKeyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWKeyboardInputButton keyboard = (IFWKeyboardInputButton)d;
            keyboard.OnAltGrKeyValueChanged(e);
        }

        protected virtual void OnAltGrKeyValueChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateContent();
        }

        /// <summary>
        /// Dependency property, holding the value that must be taken for this key if the Alt and Shift key are pressed.
        /// </summary>
        public static readonly DependencyProperty AltShiftKeyValueProperty = DependencyProperty.Register("AltShiftKeyValue", typeof(string), typeof(IFWKeyboardInputButton),
            new FrameworkPropertyMetadata
            {
                DefaultValue = "",
                PropertyChangedCallback = OnAltShiftKeyValueChanged
            });

        public string AltShiftKeyValue
        {
            get { return (string)GetValue(AltShiftKeyValueProperty); }
            set { SetValue(AltShiftKeyValueProperty, value); }
        }

        /// <summary>
        /// Unlike the other key-value callbacks, this one does not call UpdateContent, so a new
        /// AltShiftKeyValue appears only after a modifier or another key value changes.
        /// </summary>
        private static void OnAltShiftKeyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWKeyboardInputButton keyboard = (IFWKeyboardInputButton)d;
            string oldAltShiftKeyValue = (string)e.OldValue;
            string newAltShiftKeyValue = keyboard.AltShiftKeyValue;

            keyboard.OnAltShiftKeyValueChanged(oldAltShiftKeyValue, newAltShiftKeyValue);
        }

        protected virtual void OnAltShiftKeyValueChanged(string oldAltShiftKeyValue, string newAltShiftKeyValue)
        {
        }

        /// <summary>
        /// Outside code can only read it: SetCurrentOppositeValue, called from UpdateContent, is
        /// the only writer, and the value stays null until UpdateContent first runs.
        /// </summary>
        private static readonly DependencyPropertyKey CurrentOppositeValuePropertyKey = DependencyProperty.RegisterReadOnly("CurrentOppositeValue", typeof(string), typeof(IFWKeyboardInputButton),
            new FrameworkPropertyMetadata
            {
                DefaultValue = null
            });

        /// <summary>
        /// Dependency property, defining the the current apposite value of the Key. If AltShiftKeyValue must be 
        /// represented, the AltKeyValue fill be the contect and the AltShiftKeyValue will be the Apposite Value.
        /// </summary>
        public static readonly DependencyProperty CurrentOppositeValueProperty = CurrentOppositeValuePropertyKey.DependencyProperty;

        public string CurrentOppositeValue
        {
            get { return (string)GetValue(CurrentOppositeValueProperty); }
        }

        protected void SetCurrentOppositeValue(string value)
        {
            SetValue(CurrentOppositeValuePropertyKey, value);
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Points the default style key at this type, so the theme style defined for
        /// IFWKeyboardInputButton is applied rather than the base button's.
        /// </summary>
        static IFWKeyboardInputButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWKeyboardInputButton), new FrameworkPropertyMetadata(typeof(IFWKeyboardInputButton)));
        }

        /// <summary>
        /// Created per instance and reused for every hold; Dispose sets it to null, and that null
        /// is how the timer callbacks detect a disposed button.
        /// </summary>
        private Timer m_refTimer = new Timer();
        /// <summary>
        /// Subscribes the three handlers that Dispose later removes.
        /// </summary>
        public IFWKeyboardInputButton()
        {

            m_refTimer.Elapsed += new ElapsedEventHandler(this.OnTimer_Elapsed);
            this.Click += new RoutedEventHandler(this.OnClicked);
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(OnDataContextChanged);
        }
        #endregion

        #region Methods for Keyboard
        /// <summary>
        /// Priority order: Alt with Shift or Caps, then Ctrl, Alt, AltGr, then Shift and Caps
        /// together (which cancel), then either one, then the default. With DefaultKeyValue "a" and
        /// ShiftKeyValue "A": Shift alone gives "A", Shift plus Caps gives "a", and Ctrl plus Shift
        /// gives CtrlKeyValue. An empty string is returned as is, with no fallback to
        /// DefaultKeyValue.
        /// </summary>
        public string GetCurrentKeyValue()
        {
            if (IsAltPressed && (IsShiftPressed || IsMajPressed))
                return AltShiftKeyValue;

            if (IsCtrlPressed)
                return CtrlKeyValue;

            if (IsAltPressed)
                return AltKeyValue;

            if (IsAltGrPressed)
                return AltGrKeyValue;

            if (IsShiftPressed && IsMajPressed)
                return DefaultKeyValue;

            if (IsShiftPressed || IsMajPressed)
                return ShiftKeyValue;

            return DefaultKeyValue;
        }

        /// <summary>
        /// Chooses the caption and the secondary value for the current modifiers. AltGr wins only
        /// when AltGrKeyValue is non-empty, and Ctrl is never consulted, so with Ctrl held the key
        /// shows its default caption while a click emits CtrlKeyValue.
        /// </summary>
        public void UpdateContent()
        {
            string result = DefaultKeyValue;
            // These starting values cover two cases: no modifiers, and Shift plus Caps together,
            // which passes through the inner branch below unchanged. Either way the caption is
            // DefaultKeyValue and the opposite is ShiftKeyValue.
            string oppositeResult = ShiftKeyValue;
            if (IsAltGrPressed && !string.IsNullOrEmpty(AltGrKeyValue))
            {
                result = AltGrKeyValue;
                oppositeResult = DefaultKeyValue;
            }
            else if (IsAltPressed && (IsShiftPressed || IsMajPressed))
            {
                result = AltShiftKeyValue;
                oppositeResult = AltKeyValue;
            }
            else if (IsShiftPressed || IsMajPressed)
            {
                // Shift and Caps together cancel, as in GetCurrentKeyValue, so the shifted caption
                // appears only when exactly one of them is on.
                if (!(IsShiftPressed && IsMajPressed))
                {
                    result = ShiftKeyValue;
                    oppositeResult = DefaultKeyValue;
                }
            }
            else if (IsAltPressed)
            {
                result = AltKeyValue;
                // Alt alone has no second value to show, so the opposite becomes empty instead of
                // keeping ShiftKeyValue.
                oppositeResult = string.Empty;
            }

            // Reading and writing these dependency properties needs the UI thread, so this method
            // is reached only through property callbacks, never from the timer thread.
            Content = result;
            SetCurrentOppositeValue(oppositeResult);
        }

        /// <summary>
        /// Runs on Click, so when it fires depends on ClickMode. The value is read at click time,
        /// after any modifier change. An empty value skips typing, but SendKey is still raised, so
        /// listeners see the empty string too.
        /// </summary>
        protected virtual void OnClicked(object sender, RoutedEventArgs e)
        {
            string valueOfKey = GetCurrentKeyValue();
            if (UseSystemInput && valueOfKey != string.Empty)
                Microsoft.Test.Keyboard.Type(valueOfKey);
            RaiseSendKeyEvent(valueOfKey);
        }

        /// <summary>
        /// Calls the base first so the button's own press handling runs before KeyDown or KeyUp is
        /// raised.
        /// </summary>
        protected override void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsPressedChanged(e);
            bool newIsPressed = (bool)e.NewValue;

            if (newIsPressed)
            {
                RaiseKeyDownEvent(this);

                // Repeats are armed only in Press or Hover mode; in Release mode Click fires on
                // release, so no timer starts.
                if (ClickMode == System.Windows.Controls.ClickMode.Press || ClickMode == System.Windows.Controls.ClickMode.Hover)
                {
                    if (IsLongPressActivated)
                    {
                        // Stopping first discards any countdown left from an earlier hold, so the
                        // first repeat always waits the full FirstIntervalBeforeLongPress after
                        // this press.
                        m_refTimer.Stop();

                        m_refTimer.Interval = FirstIntervalBeforeLongPress;
                        m_refTimer.Start();
                    }
                }
            }
            else
            {
                RaiseKeyUpEvent(this);

                // The timer is stopped on every release, even if long press was switched off
                // while the key was held.
                if (m_refTimer != null)
                    m_refTimer.Stop();
            }
        }

        /// <summary>
        /// Gives RepeatEventKeyPress a concrete delegate type for the Dispatcher.BeginInvoke
        /// overload that takes a Delegate.
        /// </summary>
        public delegate void RepeatEventKeyPressDelegate();
        /// <summary>
        /// Runs on a thread-pool thread, where System.Timers.Timer raises Elapsed. The field is
        /// read once into a local because Dispose on the UI thread may set it to null meanwhile.
        /// AutoReset is left at its default, so stopping here makes each tick one-shot; the
        /// dispatched repeat restarts the timer after sending, so slow dispatching cannot pile up
        /// ticks.
        /// </summary>
        protected void OnTimer_Elapsed(object o, System.Timers.ElapsedEventArgs args)
        {
            Timer timer = m_refTimer;
            if (timer == null)
                return;
            timer.Stop();

            // Because this is happening in another thread
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                 new RepeatEventKeyPressDelegate(RepeatEventKeyPress));
        }

        /// <summary>
        /// Runs on the UI thread. It returns without restarting when the button was disposed or
        /// released, which ends the repeat chain. The first tick is recognised because the timer
        /// still has FirstIntervalBeforeLongPress: with 500 and 50, the key is sent at 500 ms, the
        /// interval switches to 50, and later copies follow about every 50 ms plus dispatch time.
        /// If both intervals are equal, every tick takes the first branch, with the same outcome.
        /// </summary>
        private void RepeatEventKeyPress()
        {
            if (m_refTimer == null || !IsPressed)
                return;

            // Looked up again on each repeat, so changing a modifier mid-hold changes the value
            // being repeated.
            string valueOfKey = GetCurrentKeyValue();
            if (IFWMathHelper.Equal(m_refTimer.Interval, FirstIntervalBeforeLongPress))
            {
                if (UseSystemInput)
                    Microsoft.Test.Keyboard.Type(valueOfKey);
                RaiseSendKeyEvent(valueOfKey);

                m_refTimer.Interval = IntervalBetweenRepeat;
                m_refTimer.Start();
            }
            else
            {
                if (UseSystemInput)
                    Microsoft.Test.Keyboard.Type(valueOfKey);
                RaiseSendKeyEvent(valueOfKey);

                // Restarts only while the key is still pressed; a repeat queued after release
                // or Dispose returns early above.
                m_refTimer.Start();
            }
        }

        /// <summary>
        /// Shared by all five modifier properties.
        /// </summary>
        private static void OnSpecialKeyPressedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWKeyboardInputButton spButton = (IFWKeyboardInputButton)d;
            spButton.OnSpecialKeyPressedChanged(e);
        }

        /// <summary>
        /// Only refreshes the display; the emitted value is looked up fresh on each click or
        /// repeat, so nothing needs caching here.
        /// </summary>
        protected virtual void OnSpecialKeyPressedChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateContent();
        }

        /// <summary>
        /// Empty hook for derived classes; the flag is next read when the key goes down.
        /// </summary>
        protected virtual void OnIsLongPressActivatedChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Empty hook for derived classes; the new value is picked up the next time a first repeat
        /// fires.
        /// </summary>
        protected virtual void OnIntervalBetweenRepeatChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Moves the Disposed subscription from the old DataContext to the new one, so a replaced
        /// context no longer disposes this button. Contexts that are not IIFWDisposable are
        /// ignored.
        /// </summary>
        protected virtual void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldValue = e.OldValue as IIFWDisposable;
            var newValue = e.NewValue as IIFWDisposable;

            if (oldValue != null)
            {
                oldValue.Disposed -= OnDataContextDisposed;
            }

            if (newValue != null)
            {
                newValue.Disposed += OnDataContextDisposed;
            }
        }

        /// <summary>
        /// Unsubscribes from the sender before disposing, so the context keeps no handler back to
        /// this button; a sender that is not IIFWDisposable still causes disposal.
        /// </summary>
        private void OnDataContextDisposed(object sender, EventArgs e)
        {
            var dataContext = sender as IIFWDisposable;

            if (dataContext != null)
            {
                dataContext.Disposed -= OnDataContextDisposed;
            }

            Dispose();
        }

        /// <summary>
        /// Removing Elapsed before stopping keeps a late tick from reaching OnTimer_Elapsed, and
        /// any repeat already queued on the dispatcher finds m_refTimer null and returns. A second
        /// call skips the timer block. With Click detached, the button no longer types its key or
        /// raises SendKey when clicked.
        /// </summary>
        public void Dispose()
        {
            if (m_refTimer != null)
            {
                m_refTimer.Elapsed -= OnTimer_Elapsed;
                m_refTimer.Stop();
                m_refTimer = null;
            }

            this.Click -= OnClicked;

            this.DataContextChanged -= OnDataContextChanged;
        }
        #endregion
    }
}
