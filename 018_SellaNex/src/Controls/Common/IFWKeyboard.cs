using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Automation;
using System.Windows.Automation.Peers;

using SellaNex.SystemCore;
using SellaNex.Maths;
using SellaNex.Controls.Common.Enums;
using SellaNex.Common;
using SellaNex.Events;
using SellaNex.Commands;
using SellaNex.Controls.Common.Primitives;

namespace SellaNex.Controls.Common
{
    /// <summary>
    /// IFWKeyboard is a complete custom keyboard for IFW whit similar functionnality for the keyboard
    /// and fully customizable.
    /// 
    /// 
    /// Functionalities include:
    ///     - virtual Keyboard with different types (numeric, alphanum, ...)
    ///     - Datamodel Binding (object edition)
    ///     - basics system keyboard capabilities (mouse and arrow navigation, text selection, ...)
    ///     - handling of key long press (if needed)
    ///     
    ///     -Elements:
    ///         ValueText :                 label where the value is displayed
    ///         ObjectLabelText :           label whitch contains the name of the object we're currently editing
    ///         KeyPad :                    Contains the input buttons
    ///         SystemButtons :             Contains the system buttons (special caracters, accents, clear, backspace, ...)
    ///         WarningText :               Display the limit of caracters (in certain modes)
    /// 
    /// Typical usages :
    ///         In code with <Controls:IFWKeyboard />
    ///         and with object edition:
    ///             labelText.DataContext   = keyboard.ObjectToEdit;
    ///             labelText.SetBinding(TextBox.TextProperty, "ParameterX");
    ///             keyboard.EditObject(labelText.DataContext, "Name", "ParameterX");
    /// </summary>
    public class IFWKeyboard : Control
    {

        #region Keyboard commands


        private static readonly RoutedUICommand m_cmdClear = new RoutedUICommand("Clear", "Clear", typeof(FrameworkElement));
        /// <summary>
        /// Command to clear the value of the value displayed on the keyboard.
        /// </summary>
        public static RoutedUICommand Clear
        {
            get
            {
                return m_cmdClear;
            }
        }

        private static readonly RoutedUICommand m_cmdClearDiacriticBuffer = new RoutedUICommand("ClearDiacriticBuffer", "ClearDiacriticBuffer", typeof(FrameworkElement));
        /// <summary>
        /// Command to clear the diacritic buffer
        /// </summary>
        public static RoutedUICommand ClearDiacriticBuffer
        {
            get
            {
                return m_cmdClearDiacriticBuffer;
            }
        }
        #endregion

        #region SpecialSystemKeyDown/SpecialSystemKeyUp attatched events
        /// <summary>
        /// A key was pressed that causes a change on the mode of others keys (for example
        /// SHIFT or CTRL)
        /// </summary>
        public static readonly RoutedEvent SpecialSystemKeyDownEvent = EventManager.RegisterRoutedEvent("SpecialSystemKeyDown", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWKeyboard));
        /// <summary>
        /// Adds a handler for the SpecialSystemKeyDown event.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="handler"></param>
        public static void AddSpecialSystemKeyDownHandler(DependencyObject element, RoutedEventHandler handler)
        {
            IFWRoutedEventHelper.AddHandler(element, SpecialSystemKeyDownEvent, handler);
        }
        /// <summary>
        /// Removes a handler for the SpecialSystemKeyDown event.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="handler"></param>
        public static void RemoveSpecialSystemKeyDownHandler(DependencyObject element, RoutedEventHandler handler)
        {
            IFWRoutedEventHelper.RemoveHandler(element, SpecialSystemKeyDownEvent, handler);
        }

        /// <summary>
        /// Returns null when there is no target. Otherwise it returns the raised args so the caller
        /// can inspect them after routing.
        /// </summary>
        internal static RoutedEventArgs RaiseSpecialSystemKeyDownEvent(DependencyObject target, Key KeyValue)
        {
            if (target == null) return null;

            RoutedEventArgs args = new IFWGenericRoutedEventArgs<Key>(KeyValue);
            args.RoutedEvent = SpecialSystemKeyDownEvent;
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        /// <summary>
        /// A key was released that causes a change on the mode of others keys (for example
        /// SHIFT or CTRL)
        /// </summary>
        public static readonly RoutedEvent SpecialSystemKeyUpEvent = EventManager.RegisterRoutedEvent("SpecialSystemKeyUp", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWKeyboard));

        /// <summary>
        /// Adds a handler for the SpecialSystemKeyUp event.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="handler"></param>
        public static void AddSpecialSystemKeyUpHandler(DependencyObject element, RoutedEventHandler handler)
        {
            IFWRoutedEventHelper.AddHandler(element, SpecialSystemKeyUpEvent, handler);
        }
        /// <summary>
        /// Removes a handler for the SpecialSystemKeyUp event.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="handler"></param>
        public static void RemoveSpecialSystemKeyUpHandler(DependencyObject element, RoutedEventHandler handler)
        {
            IFWRoutedEventHelper.RemoveHandler(element, SpecialSystemKeyUpEvent, handler);
        }

        /// <summary>
        /// Same contract as the key down raiser: null target gives null, otherwise the raised args.
        /// </summary>
        internal static RoutedEventArgs RaiseSpecialSystemKeyUpEvent(DependencyObject target, Key KeyValue)
        {
            if (target == null) return null;

            RoutedEventArgs args = new IFWGenericRoutedEventArgs<Key>(KeyValue);
            args.RoutedEvent = SpecialSystemKeyUpEvent;
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion

        #region ViewModel dependency property

        /// <summary>
        /// Identifies the <see cref="P:SellaNex.Controls.Common.IFWKeyboard.ViewModel"/> dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey ViewModelPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "ViewModel",
                typeof(IFWKeyboardViewModel),
                typeof(IFWKeyboard),
                new FrameworkPropertyMetadata(default(IFWKeyboardViewModel), OnViewModelChanged));
        /// <summary>
        /// Identifies the <see cref="P:SellaNex.Controls.Common.IFWKeyboard.ViewModel"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = ViewModelPropertyKey.DependencyProperty;

        /// <summary>
        /// The <see cref="P:SellaNex.Controls.Common.IFWKeyboard.ViewModel"/> property that defines the <see cref="IFWKeyboard"/>'s ViewModel.
        /// </summary>
        public IFWKeyboardViewModel ViewModel
        {
            get
            {
                return (IFWKeyboardViewModel)GetValue(ViewModelProperty);
            }
        }

        /// <summary>
        /// Sets the value of the <see cref="P:SellaNex.Controls.Common.IFWKeyboard.ViewModel"/> property.
        /// This method is protected.  Implementers should put constraint and sanity checking logic here.
        /// </summary>
        protected void SetViewModel(IFWKeyboardViewModel value)
        {
            SetValue(ViewModelPropertyKey, value);
        }

        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWKeyboard ctrl = (IFWKeyboard)d;
            IFWKeyboardViewModel oldViewModel = (IFWKeyboardViewModel)e.OldValue;
            // Reads the new value back from the property instead of from the event args. Both give
            // the same result here.
            IFWKeyboardViewModel newViewModel = ctrl.ViewModel;
            ctrl.OnViewModelChanged(oldViewModel, newViewModel);
        }

        /// <summary>
        /// Implements any custom behaviour that the control might have when its ViewModel changes.
        /// </summary>
        /// <param name="oldViewModel">The old value of the ViewModel property.</param>
        /// <param name="newViewModel">The new value of the ViewModel property.</param>
        protected virtual void OnViewModelChanged(IFWKeyboardViewModel oldViewModel, IFWKeyboardViewModel newViewModel)
        {
        }
        #endregion

        #region IsLongPressEnabled dependency property

        /// <summary>
        /// Identifies the IsLongPressEnabled dependency property.
        /// </summary>
        public static readonly DependencyProperty IsLongPressEnabledProperty = DependencyProperty.Register("IsLongPressEnabled", typeof(bool), typeof(IFWKeyboard), new FrameworkPropertyMetadata(false, OnIsLongPressEnabledChanged));

        /// <summary>
        /// IsLongPressEnabled is a dependancy property indicating if we want to use the long press on the 
        /// keyboard or not.
        /// </summary>
        public bool IsLongPressEnabled
        {
            get { return (bool)GetValue(IsLongPressEnabledProperty); }
            set { SetValue(IsLongPressEnabledProperty, value); }
        }

        private static void OnIsLongPressEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWKeyboard)d).OnIsLongPressEnabledChanged(e);
        }

        /// <summary>
        /// Called when IsLongPressEnbled changed, set the ViewModel value
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnIsLongPressEnabledChanged(DependencyPropertyChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                // Forwarded only when the view model exists. A value set while it is null is not
                // pushed later.
                ViewModel.IsLongPressEnabled = (bool)e.NewValue;
            }
        }
        #endregion

        #region IsPressOnEnterEnabled dependency property

        /// <summary>
        /// Identifies the IsPressOnEnterEnabled dependency property.
        /// </summary>
        public static readonly DependencyProperty IsPressOnEnterEnabledProperty = DependencyProperty.Register("IsPressOnEnterEnabled", typeof(bool), typeof(IFWKeyboard), new FrameworkPropertyMetadata(false, OnIsPressOnEnterEnabledChanged));

        /// <summary>
        /// IsPressOnEnterEnabled is a dependancy property indicating if we want to get the press on the
        /// return key of the keyboard
        /// </summary>
        public bool IsPressOnEnterEnabled
        {
            get { return (bool)GetValue(IsPressOnEnterEnabledProperty); }
            set { SetValue(IsPressOnEnterEnabledProperty, value); }
        }

        private static void OnIsPressOnEnterEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWKeyboard ctrl = (IFWKeyboard)d;
            Boolean oldIsPressOnEnterEnabled = (Boolean)e.OldValue;
            Boolean newIsPressOnEnterEnabled = ctrl.IsPressOnEnterEnabled;
            ctrl.OnIsPressOnEnterEnabledChanged(oldIsPressOnEnterEnabled, newIsPressOnEnterEnabled);
        }

        /// <summary>
        /// Called when IsPressOnEnterEnabled changed, set the ViewModel value
        /// </summary>
        /// <param name="oldIsPressOnEnterEnabled"></param>
        /// <param name="newIsPressOnEnterEnabled"></param>
        protected virtual void OnIsPressOnEnterEnabledChanged(Boolean oldIsPressOnEnterEnabled, Boolean newIsPressOnEnterEnabled)
        {
            if (ViewModel != null)
            {
                ViewModel.IsPressOnEnterEnabled = newIsPressOnEnterEnabled;
            }
        }
        #endregion

        #region CurrentClickMode dependency property

        /// <summary>
        /// Identifies the CurrentClickMode dependency property.
        /// </summary>
        public static readonly DependencyProperty CurrentClickModeProperty = DependencyProperty.Register("CurrentClickMode", typeof(ClickMode), typeof(IFWKeyboard), new FrameworkPropertyMetadata(ClickMode.Press, OnCurrentClickModeChanged));

        /// <summary>
        /// CurrentClickMode is a dependancy property stating the current click mode of the keyboard.
        /// </summary>
        public ClickMode CurrentClickMode
        {
            get { return (ClickMode)GetValue(CurrentClickModeProperty); }
            set { SetValue(CurrentClickModeProperty, value); }
        }

        private static void OnCurrentClickModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWKeyboard)d).OnCurrentClickModeChanged(e);
        }

        /// <summary>
        /// Called when CurrentClickMode changed, set the ViewModel value
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnCurrentClickModeChanged(DependencyPropertyChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.KeyboardClickMode = (ClickMode)e.NewValue;
            }
        }
        #endregion

        #region FirstIntervalBeforeLongPress dependency property

        /// <summary>
        /// Default delay before long-press repeat starts. It is only forwarded to the view model
        /// once the property changes.
        /// </summary>
        public static readonly double s_dDEFAULT_FIRST_INTERVAL_BEFORE_LONG_PRESS = 500;

        /// <summary>
        /// Identifies the FirstIntervalBeforeLongPress dependency property.
        /// </summary>
        public static readonly DependencyProperty FirstIntervalBeforeLongPressProperty = DependencyProperty.Register("FirstIntervalBeforeLongPress", typeof(double), typeof(IFWKeyboard), new FrameworkPropertyMetadata(s_dDEFAULT_FIRST_INTERVAL_BEFORE_LONG_PRESS, OnFirstIntervalBeforeLongPressChanged));

        /// <summary>
        /// FirstIntervalBeforeLongPress is a dependancy property which tells how much time it should take 
        /// before the action of key press is fired on the first time.
        /// </summary>
        public double FirstIntervalBeforeLongPress
        {
            get { return (double)GetValue(FirstIntervalBeforeLongPressProperty); }
            set { SetValue(FirstIntervalBeforeLongPressProperty, value); }
        }

        private static void OnFirstIntervalBeforeLongPressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWKeyboard)d).OnFirstIntervalBeforeLongPressChanged(e);
        }

        /// <summary>
        /// Called when FirstIntervalBeforeLongPress changed, set the ViewModel value
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnFirstIntervalBeforeLongPressChanged(DependencyPropertyChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.FirstIntervalBeforeLongPress = (double)e.NewValue;
            }
        }
        #endregion

        #region IntervalBetweenRepeat dependency property

        /// <summary>
        /// Default delay between repeats while a key stays pressed.
        /// </summary>
        public static readonly double s_dDEFAULT_INTERVAL_BETWEEN_REPEAT = 80;

        /// <summary>
        /// Identifies the IntervalBetweenRepeat dependency property.
        /// </summary>
        public static readonly DependencyProperty IntervalBetweenRepeatProperty = DependencyProperty.Register("IntervalBetweenRepeat", typeof(double), typeof(IFWKeyboard), new FrameworkPropertyMetadata(s_dDEFAULT_INTERVAL_BETWEEN_REPEAT, OnIntervalBetweenRepeatChanged));

        /// <summary>
        /// IntervalBetweenRepeat is a dependancy property.  It tells how much time it should take before
        /// the action of key press is fired when the key ist continously pressed
        /// </summary>
        public double IntervalBetweenRepeat
        {
            get { return (double)GetValue(IntervalBetweenRepeatProperty); }
            set { SetValue(IntervalBetweenRepeatProperty, value); }
        }

        private static void OnIntervalBetweenRepeatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWKeyboard)d).OnIntervalBetweenRepeatChanged(e);
        }

        /// <summary>
        /// Called when IntervalBetweenRepeat changed, set the ViewModel value
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnIntervalBetweenRepeatChanged(DependencyPropertyChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.IntervalBetweenRepeat = (double)e.NewValue;
            }
        }
        #endregion

        #region UseSystemInput dependency property

        /// <summary>
        /// Identifies the UseSystemInput dependency property.
        /// </summary>
        public static readonly DependencyProperty UseSystemInputProperty = DependencyProperty.Register("UseSystemInput", typeof(bool), typeof(IFWKeyboard), new FrameworkPropertyMetadata(true, OnUseSystemInputChanged));

        /// <summary>
        /// UseSystemInput is a dependancy property who tells if we want to use system input or
        /// to emulate the key pressed
        /// </summary>
        public bool UseSystemInput
        {
            get { return (bool)GetValue(UseSystemInputProperty); }
            set { SetValue(UseSystemInputProperty, value); }
        }

        private static void OnUseSystemInputChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWKeyboard)d).OnUseSystemInputChanged(e);
        }

        /// <summary>
        /// Called when UseSystemInput changed, set the ViewModel value
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnUseSystemInputChanged(DependencyPropertyChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.UseSystemInput = (bool)e.NewValue;
            }
        }
        #endregion

        #region ObjectToEdit dependency property

        /// <summary>
        /// ObjectToEdit is the current edited object on the keyboard. This changes during the successive calls of editObject()
        /// Initialized at the keyboard creation to null.
        /// </summary>
        public static readonly DependencyProperty ObjectToEditProperty = DependencyProperty.Register("ObjectToEdit", typeof(object), typeof(IFWKeyboard), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// ObjectToEdit is the current edited object on the keyboard. This changes during the successive calls of EditObject()
        /// </summary>
        public object ObjectToEdit
        {
            get { return GetValue(ObjectToEditProperty); }
            set { SetValue(ObjectToEditProperty, value); }
        }
        #endregion

        #region LabelPropertyName dependency property

        /// <summary>
        /// Identifies the LabelPropertyName dependency property.
        /// </summary>
        public static readonly DependencyProperty LabelPropertyNameProperty = DependencyProperty.Register("LabelPropertyName", typeof(string), typeof(IFWKeyboard), new FrameworkPropertyMetadata(""));

        /// <summary>
        /// LabelPropertyName is a dependancy property.  This is the name of the property which will be used to get/set
        /// the object's label.  Empty string indicates no label to display and used for the ObjectLabelText Content, it should be set in 
        /// the editObject() method.
        /// </summary>
        public string LabelPropertyName
        {
            get { return (string)GetValue(LabelPropertyNameProperty); }
            set { SetValue(LabelPropertyNameProperty, value); }
        }
        #endregion

        #region ValuePropertyName dependency property

        /// <summary>
        /// Identifies the ValuePropertyName dependency property.
        /// </summary>
        public static readonly DependencyProperty ValuePropertyNameProperty = DependencyProperty.Register("ValuePropertyName", typeof(string), typeof(IFWKeyboard), new FrameworkPropertyMetadata(""));

        /// <summary>
        /// ValuePropertyName is a dependancy property.  This is the name of the property which will be used to get/set
        /// the object's value.  Empty string indicates no value to display and used for the ValueText Content, it should be set in 
        /// the editObject() method.
        /// </summary>
        public string ValuePropertyName
        {
            get { return (string)GetValue(ValuePropertyNameProperty); }
            set { SetValue(ValuePropertyNameProperty, value); }
        }
        #endregion

        #region CurrentObjectLabel dependency property

        /// <summary>
        /// Identifies the CurrentObjectLabel dependency property.
        /// </summary>
        public static readonly DependencyProperty CurrentObjectLabelProperty = DependencyProperty.Register("CurrentObjectLabel", typeof(string), typeof(IFWKeyboard), new FrameworkPropertyMetadata(""));

        /// <summary>
        /// CurrentObjectLabel is a dependancy property.  This is a cache property.  We don't want to go find the
        /// object value each time so we store it in this value.  This value is bound and shown in the ObjectLabelText TextBlock.
        /// </summary>
        public string CurrentObjectLabel
        {
            get { return (string)GetValue(CurrentObjectLabelProperty); }
            set { SetValue(CurrentObjectLabelProperty, value); }
        }
        #endregion

        #region CurrentObjectValue dependency property

        /// <summary>
        /// Identifies the CurrentObjectValue dependency property.
        /// </summary>
        public static readonly DependencyProperty CurrentObjectValueProperty = DependencyProperty.Register("CurrentObjectValue", typeof(string), typeof(IFWKeyboard), new FrameworkPropertyMetadata("", OnCurrentObjectValueChanged));

        /// <summary>
        /// CurrentObjectValue is a dependancy property.  This is a cache property.  We don't want to go find the
        /// object value each time so we store it in this value.  This value is bound and shown in the ValueText TextBlock.
        /// </summary>
        public string CurrentObjectValue
        {
            get { return (string)GetValue(CurrentObjectValueProperty); }
            set { SetValue(CurrentObjectValueProperty, value); }
        }

        private static void OnCurrentObjectValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWKeyboard ctrl = (IFWKeyboard)d;
            string oldCurrentObjectValue = (string)e.OldValue;
            string newCurrentObjectValue = ctrl.CurrentObjectValue;
            ctrl.OnCurrentObjectValueChanged(oldCurrentObjectValue, newCurrentObjectValue);
        }

        /// <summary>
        /// This updates the commands by invalidating what was there before
        /// </summary>
        /// <param name="oldCurrentObjectValue"></param>
        /// <param name="newCurrentObjectValue"></param>
        protected virtual void OnCurrentObjectValueChanged(string oldCurrentObjectValue, string newCurrentObjectValue)
        {
            // re-evaluate can execute to update command binding
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion

        #region ValueMaxLength dependency property

        /// <summary>
        /// ValueMaxLength is a dependancy property.  Each value has a maximal length which is the number of caracter
        /// it can have (0 if value is 0.  5 if value is 99,99 for example).  This indicates the maximum size
        /// of the value.
        /// </summary>
        public int ValueMaxLength
        {
            get
            {
                return (int)GetValue(ValueMaxLengthProperty);
            }
            set
            {
                SetValue(ValueMaxLengthProperty, value);
            }
        }

        /// <summary>
        /// Identifies the ValueMaxLength dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueMaxLengthProperty = DependencyProperty.Register("ValueMaxLength", typeof(int), typeof(IFWKeyboard), new FrameworkPropertyMetadata(int.MaxValue));
        #endregion

        #region IsValueClearedOnNewChar dependency property

        /// <summary>
        /// Identifies the IsValueClearedOnNewChar dependency property.
        /// </summary>
        public static readonly DependencyProperty IsValueClearedOnNewCharProperty = DependencyProperty.Register("IsValueClearedOnNewChar", typeof(bool), typeof(IFWKeyboard), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// IsValueClearedOnNewChar is a dependancy property.  Determines if the value should be cleared
        /// or just add a new character to the end of it.  For example, clicking '8' shows, "0" initially (if IsValueClearedOnNewChar is false)
        /// but only shows "8" if it's set to true.
        /// </summary>
        public bool IsValueClearedOnNewChar
        {
            get { return (bool)GetValue(IsValueClearedOnNewCharProperty); }
            set { SetValue(IsValueClearedOnNewCharProperty, value); }
        }
        #endregion

        #region KeyboardType dependency property

        /// <summary>
        /// Identifies the KeyboardType dependency property.
        /// </summary>
        public static readonly DependencyProperty KeyboardTypeProperty = DependencyProperty.Register("KeyboardType", typeof(IFWKeyboardType), typeof(IFWKeyboard), new FrameworkPropertyMetadata(IFWKeyboardType.AlphaNumeric, OnKeyboardTypeChanged));

        /// <summary>
        /// KeyboardType is a dependancy property for the keyboard.  It determines which keyboard should be used
        /// and shown and which kind of info it should give to the ViewModel.
        /// </summary>
        public IFWKeyboardType KeyboardType
        {
            get { return (IFWKeyboardType)GetValue(KeyboardTypeProperty); }
            set { SetValue(KeyboardTypeProperty, value); }
        }

        private static void OnKeyboardTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWKeyboard ctrl = (IFWKeyboard)d;
            IFWKeyboardType oldKeyboardType = (IFWKeyboardType)e.OldValue;
            IFWKeyboardType newKeyboardType = ctrl.KeyboardType;
            ctrl.OnKeyboardTypeChanged(oldKeyboardType, newKeyboardType);
        }

        /// <summary>
        /// Called when KeyboardType changed.
        /// </summary>
        /// <param name="oldKeyboardType"></param>
        /// <param name="newKeyboardType"></param>
        protected virtual void OnKeyboardTypeChanged(IFWKeyboardType oldKeyboardType, IFWKeyboardType newKeyboardType)
        {
        }
        #endregion

        #region KeyboardLanguage dependency property

        /// <summary>
        /// Identifies the KeyboardLanguage dependency property.
        /// </summary>
        public static readonly DependencyProperty KeyboardLanguageProperty = DependencyProperty.Register("KeyboardLanguage", typeof(IFWKeyboardLanguage), typeof(IFWKeyboard), new FrameworkPropertyMetadata(IFWKeyboardLanguage.USInternational, OnKeyboardLanguageChanged));

        /// <summary>
        /// KeyboardLanguage is a dependancy property for the keyboard.  It determines which keyboard
        /// should be shown depending on the language parameter.
        /// </summary>
        public IFWKeyboardLanguage KeyboardLanguage
        {
            get { return (IFWKeyboardLanguage)GetValue(KeyboardLanguageProperty); }
            set { SetValue(KeyboardLanguageProperty, value); }
        }

        private static void OnKeyboardLanguageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWKeyboard ctrl = (IFWKeyboard)d;
            IFWKeyboardLanguage oldKeyboardLanguage = (IFWKeyboardLanguage)e.OldValue;
            IFWKeyboardLanguage newKeyboardLanguage = ctrl.KeyboardLanguage;
            ctrl.OnKeyboardLanguageChanged(oldKeyboardLanguage, newKeyboardLanguage);
        }

        /// <summary>
        /// Called when KeyboardLanguage changed.  Sets the viewmodel to the corresponding value.
        /// </summary>
        /// <param name="oldKeyboardLanguage"></param>
        /// <param name="newKeyboardLanguage"></param>
        protected virtual void OnKeyboardLanguageChanged(IFWKeyboardLanguage oldKeyboardLanguage, IFWKeyboardLanguage newKeyboardLanguage)
        {
            if (ViewModel != null)
            {
                ViewModel.KeyboardLanguage = newKeyboardLanguage;
            }
        }
        #endregion

        #region UseKeyboardLanguage dependency property

        /// <summary>
        /// Identifies the UseKeyboardLanguage dependency property.
        /// </summary>
        public static readonly DependencyProperty UseKeyboardLanguageProperty = DependencyProperty.Register("UseKeyboardLanguage", typeof(bool), typeof(IFWKeyboard), new FrameworkPropertyMetadata(false, OnUseKeyboardLanguageChanged));

        /// <summary>
        /// Set to true if we want to use a local keyboard language and set to false if we use the language of the host.
        /// </summary>
        public bool UseKeyboardLanguage
        {
            get { return (bool)GetValue(UseKeyboardLanguageProperty); }
            set { SetValue(UseKeyboardLanguageProperty, value); }
        }

        private static void OnUseKeyboardLanguageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWKeyboard ctrl = (IFWKeyboard)d;
            bool oldUseKeyboardLanguage = (bool)e.OldValue;
            bool newUseKeyboardLanguage = ctrl.UseKeyboardLanguage;
            ctrl.OnUseKeyboardLanguageChanged(oldUseKeyboardLanguage, newUseKeyboardLanguage);
        }

        /// <summary>
        /// Called when UseKeyboardLanguage changed.
        /// </summary>
        /// <param name="oldUseKeyboardLanguage"></param>
        /// <param name="newUseKeyboardLanguage"></param>
        protected virtual void OnUseKeyboardLanguageChanged(bool oldUseKeyboardLanguage, bool newUseKeyboardLanguage)
        {
            if (ViewModel != null)
            {
                ViewModel.UseKeyboardLanguage = newUseKeyboardLanguage;
            }
        }
        #endregion

        /// <summary>
        /// Starts true so that the first digit typed into a freshly loaded number replaces it.
        /// </summary>
        private bool m_bNeedResetValueOnNewChar = true;
        /// <summary>
        /// Zero means no panel has been seen yet. The first press then seeds the counter from the
        /// panel's child count.
        /// </summary>
        private int m_nlastZIndexInButtonPanel = 0;

        private enum TypeOfValueToEdit
        {
            Unhandled,
            Integer,
            Float,
            String
        }

        /// <summary>
        /// Stays Unhandled until a non-null value is loaded, so typed characters are ignored before
        /// that.
        /// </summary>
        private TypeOfValueToEdit m_typeOfValueToEdit = TypeOfValueToEdit.Unhandled;

        /// <summary>
        /// Static constructor. default style key
        /// </summary>
        static IFWKeyboard()
        {
            Type typeOfSelf = typeof(IFWKeyboard);
            // Points the default style key to this type so the theme template for IFWKeyboard is
            // applied.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeOfSelf, new FrameworkPropertyMetadata(typeOfSelf));
        }


        /// <summary>
        /// Constructor.  Creates the view model he sets the binding between the view model and the keyboard and
        /// binds the commands and events to the keyboard.
        /// </summary>
        public IFWKeyboard()
        {
            // In the designer no command bindings, view model or key handlers are created, so
            // ViewModel stays null there. The property change handlers check for null for this
            // reason.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                CommandBindings.Add(
                        new CommandBinding(Clear,
                            new ExecutedRoutedEventHandler(ExecuteClear),
                            new CanExecuteRoutedEventHandler(CanExecuteClear)
                    )
                );

                CommandBindings.Add(
                        new CommandBinding(ClearDiacriticBuffer,
                            new ExecutedRoutedEventHandler(ExecuteClearDiacriticBuffer)
                    )
                );
                // The view model is created before any property callback can forward to it. Only
                // later changes are forwarded, so the view model keeps its own defaults until a
                // property is set.
                SetViewModel(new IFWKeyboardViewModel());
                // Bindings that use the inherited DataContext resolve against this view model, not
                // against the edited object.
                DataContext = ViewModel;
                // All button kinds send key up and key down to the same two handlers, which tell
                // them apart by OriginalSource.
                IFWKeyboardInputButton.AddKeyUpHandler(this, OnKeyBoardButtonKeyUp);
                IFWKeyboardInputButton.AddKeyDownHandler(this, OnKeyBoardButtonKeyDown);
                IFWKeyboardSystemButton.AddSystemKeyUpHandler(this, OnKeyBoardButtonKeyUp);
                IFWKeyboardSystemButton.AddSystemKeyDownHandler(this, OnKeyBoardButtonKeyDown);

                IFWKeyboardSystemToggleButton.AddSystemToggleKeyUpHandler(this, OnKeyBoardButtonKeyUp);
                IFWKeyboardSystemToggleButton.AddSystemToggleKeyDownHandler(this, OnKeyBoardButtonKeyDown);
            }
        }


        private void OnKeyBoardButtonKeyUp(object sender, RoutedEventArgs args)
        {
            // if button is a button of the keyboard, handle events depending on current mode
            if (args.OriginalSource is IFWButton)
            {
                IFWButton button = args.OriginalSource as IFWButton;
                // With system input off, a Release-mode button is handled only here on key up.
                // Press-mode buttons are handled in the key down handler, so each key edits the
                // value exactly once.
                if ((!UseSystemInput) && (button.ClickMode == ClickMode.Release))
                {
                    // if the mode is 'ClickMode.Release', the ViewModel listen the KeyUp event. Else the KeyDown event.
                    HandleNonSysKeyDown(args);
                }
            }
            // Modifier notifications are raised whatever the input mode, after any value edit.
            testIfSpecialKeyUp(args.OriginalSource);
        }


        private void OnKeyBoardButtonKeyDown(object sender, RoutedEventArgs args)
        {
            Panel panel;
            if (args.OriginalSource is IFWButton)
            {
                IFWButton button = args.OriginalSource as IFWButton;
                panel = button.Parent as Panel;
                if (panel != null)
                {
                    // need to set z-index of all buttons to make sure we don't have an overlapping setting buttons on top of each other
                    if (m_nlastZIndexInButtonPanel == 0)
                    {
                        m_nlastZIndexInButtonPanel = panel.Children.Count;
                    }
                    // Bringing the pressed key to the front keeps an enlarged or overlapping
                    // pressed visual from being hidden by its neighbours.
                    Panel.SetZIndex(button, m_nlastZIndexInButtonPanel + 1);
                    m_nlastZIndexInButtonPanel++;
                    if (m_nlastZIndexInButtonPanel > Math.Pow(2, 63))
                    {
                        // avoid overflow, set back to normal increasing settings afterwards
                        m_nlastZIndexInButtonPanel = panel.Children.Count;
                        int nIndex = 0;
                        foreach (UIElement element in panel.Children)
                        {
                            Panel.SetZIndex(element, nIndex);
                            nIndex++;
                        }
                    }
                }

                if (!UseSystemInput)
                {
                    // Counterpart of the key up rule: only Press-mode buttons edit the value on
                    // key down. When UseSystemInput is true, neither handler edits the value.
                    if (button.ClickMode == ClickMode.Press)
                    {
                        // if the mode is 'ClickMode.Press', the ViewModel listen the KeyDown event. Else the KeyUp event.
                        HandleNonSysKeyDown(args);
                    }
                }
            }
            else if (args.OriginalSource is IFWToggleButton)
            {
                IFWToggleButton toggleButton = args.OriginalSource as IFWToggleButton;
                panel = toggleButton.Parent as Panel;
                if (panel != null)
                {
                    // need to set z-index of all buttons to make sure we don't have an overlapping setting buttons on top of each other
                    if (m_nlastZIndexInButtonPanel == 0)
                    {
                        m_nlastZIndexInButtonPanel = panel.Children.Count;
                    }
                    // Same z-order raising as for plain buttons, shared with the same counter.
                    Panel.SetZIndex(toggleButton, m_nlastZIndexInButtonPanel + 1);
                    m_nlastZIndexInButtonPanel++;
                    if (m_nlastZIndexInButtonPanel > Math.Pow(2, 63))
                    {
                        // avoid overflow, set back to normal increasing settings afterwards
                        m_nlastZIndexInButtonPanel = panel.Children.Count;
                        int nIndex = 0;
                        foreach (UIElement element in panel.Children)
                        {
                            Panel.SetZIndex(element, nIndex);
                            nIndex++;
                        }
                    }
                }
            }

            // Modifier key down is signalled after the z-order update and any value edit.
            testIfSpecialKeyDown(args.OriginalSource);
        }

        private void testIfSpecialKeyUp(Object p)
        {
            if (p is IFWKeyboardSystemButton)
            {
                IFWKeyboardSystemButton button = p as IFWKeyboardSystemButton;
                Key SpecialKey = button.KeyValue;
                switch (SpecialKey)
                {
                    // Only these five keys count as modifiers here. Other system keys, including
                    // right shift and right ctrl, raise no modifier event.
                    case Key.LeftShift:
                    case Key.LeftCtrl:
                    case Key.LeftAlt:
                    case Key.Capital:
                    case Key.RightAlt:
                        RaiseSpecialSystemKeyUpEvent(this, SpecialKey);
                        break;
                }

            }
        }

        private void testIfSpecialKeyDown(Object p)
        {
            if (p is IFWKeyboardSystemButton)
            {
                IFWKeyboardSystemButton button = p as IFWKeyboardSystemButton;
                Key SpecialKey = button.KeyValue;
                switch (SpecialKey)
                {
                    // Must list the same keys as the key up test, so every modifier down is
                    // matched by a modifier up.
                    case Key.LeftShift:
                    case Key.LeftCtrl:
                    case Key.LeftAlt:
                    case Key.Capital:
                    case Key.RightAlt:
                        RaiseSpecialSystemKeyDownEvent(this, SpecialKey);
                        break;
                }

            }
        }



        /// <summary>
        /// Clear is disabled when the value is empty. A numeric value cleared to "0" still has
        /// length 1, so Clear stays enabled.
        /// </summary>
        private void CanExecuteClear(object sender, CanExecuteRoutedEventArgs e)
        {
            // Validate whether we can clear this value
            e.CanExecute = (this.CurrentObjectValue.Length > 0);
        }

        private void ExecuteClear(object sender, ExecutedRoutedEventArgs e)
        {
            // Execute the clear operation
            if ((m_typeOfValueToEdit == TypeOfValueToEdit.Float) || (m_typeOfValueToEdit == TypeOfValueToEdit.Integer))
            {
                // Numbers clear to "0" and strings to empty. Either way the reset flag makes the
                // next digit replace the value.
                this.CurrentObjectValue = "0";
            }
            else
            {
                this.CurrentObjectValue = "";
            }
            m_bNeedResetValueOnNewChar = true;
        }

        private void ExecuteClearDiacriticBuffer(object sender, ExecutedRoutedEventArgs e)
        { 
            // Execute the clear operation
            this.SetDiacriticBuffer(null);
            // After clearing its own buffer, the command is raised again on the parent so outer
            // elements can clear their state too.
            IFWCommandHelper.RaiseCommand(ClearDiacriticBuffer, null, this, this.Parent as IInputElement);
        }

        /// <summary>
        /// Bind the keyboard to an object.  It will show the label of the object and its associated value and also live upfate
        /// the result of whatever the user has been typing.
        /// </summary>
        /// <param name="obj_">Object to bind the keyboard to (DataContext)</param>
        /// <param name="labelPropName_">name of the label property</param>
        /// <param name="valuePropname_">name of the value property</param>
        public void EditObject(Object obj_, string labelPropName_, string valuePropname_)
        {
            // The target and property names must be set before reading, because both reads below
            // use them.
            this.ObjectToEdit = obj_;
            LabelPropertyName = labelPropName_;
            ValuePropertyName = valuePropname_;

            // When the object is null, both reads return at once, and the cached label, value and
            // value type from the previous edit stay as they were.
            GetObjectLabel();
            InitObjectValue();
        }

        /// <summary>
        /// Set the diacritic buffer value
        /// </summary>
        /// <param name="buffer"></param>
        public void SetDiacriticBuffer(Nullable<Char> buffer)
        {
            if (ViewModel != null)
            {
                ViewModel.DiacriticBuffer = buffer;
            }
        }

        private void GetObjectLabel()
        {
            if (ObjectToEdit == null)
            {
                return;
            }

            PropertyDescriptorCollection attrs = TypeDescriptor.GetProperties(this.ObjectToEdit);

            // An empty name means no label. A missing property or a non-string value also leaves
            // the previous label in place.
            if (this.LabelPropertyName != "")
            {
                PropertyDescriptor prop = attrs.Find(LabelPropertyName, false);
                if (prop != null)
                {
                    object value = prop.GetValue(ObjectToEdit);

                    // store value away
                    if ((value != null) && (value is String))
                    {
                        CurrentObjectLabel = (String)value;
                    }
                }
            }
        }

        /// <summary>
        /// Tells to update the keyboard with the original value of the property when it's shown
        /// </summary>
        private void InitObjectValue()
        {
            if (ObjectToEdit == null)
            {
                return;
            }

            PropertyDescriptorCollection attrs = TypeDescriptor.GetProperties(this.ObjectToEdit);

            // A missing property or a null value leaves the previous value and value type
            // unchanged.
            if (this.ValuePropertyName != "")
            {
                PropertyDescriptor prop = attrs.Find(ValuePropertyName, false);
                if (prop != null)
                {
                    object value = prop.GetValue(ObjectToEdit);

                    // store value away
                    if (value != null)
                    {
                        CurrentObjectValue = value.ToString();

                        // Float is tested before integer, so a value that counts as both is edited
                        // as a float, with separators allowed.
                        if (IFWMathHelper.IsFloat(value))
                        {
                            m_typeOfValueToEdit = TypeOfValueToEdit.Float;
                            m_bNeedResetValueOnNewChar = true;
                        }
                        else if (IFWMathHelper.IsInteger(value))
                        {
                            m_typeOfValueToEdit = TypeOfValueToEdit.Integer;
                            m_bNeedResetValueOnNewChar = true;
                        }
                        else if (value is String)
                        {
                            // Strings do not set the reset flag, so typed characters are appended
                            // to the loaded text.
                            m_typeOfValueToEdit = TypeOfValueToEdit.String;
                        }
                        else
                        {
                            // Any other type makes TryAddChar ignore character keys. Backspace,
                            // space and return still act on the text.
                            m_typeOfValueToEdit = TypeOfValueToEdit.Unhandled;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Routes the key downs from the "not system" keys (numbers, letters) to be sent and handled
        /// by the viewmodel
        /// </summary>
        /// <param name="args">input</param>
        private void HandleNonSysKeyDown(RoutedEventArgs args)
        {
            if (args.OriginalSource is IFWKeyboardInputButton)
            {
                // add the key's character to the value
                IFWKeyboardInputButton button = (IFWKeyboardInputButton)args.OriginalSource;
                this.TryAddChar(button.GetCurrentKeyValue());
            }
            else if (args.OriginalSource is IFWKeyboardSystemButton)
            {
                // clicked a system key: only backspace, space and return edit the value
                IFWKeyboardSystemButton button = (IFWKeyboardSystemButton)args.OriginalSource;
                if (button.KeyValue == Key.Back)
                {
                    // check if we can "backspace" something
                    bool bBackSpace = true;

                    // in case of integers or floats, a backspace on the last character
                    // resets the value to "0" instead of leaving it empty
                    if (this.CurrentObjectValue.Length < 1)
                    {
                        bBackSpace = false;
                    }
                    else if (this.CurrentObjectValue.Length == 1)
                    {
                        // For numbers, deleting the last digit leaves "0" rather than an empty
                        // value, and the reset flag makes the next digit replace that "0". Strings
                        // fall through and become empty.
                        if ((m_typeOfValueToEdit == TypeOfValueToEdit.Float) || (m_typeOfValueToEdit == TypeOfValueToEdit.Integer))
                        {
                            this.CurrentObjectValue = "0";
                            m_bNeedResetValueOnNewChar = true;
                            bBackSpace = false;
                        }
                    }

                    // perform backspace on string (remove the last character)
                    if (bBackSpace)
                    {
                        // Removes the last character, for example "12,5" becomes "12,".
                        int nNewLength = this.CurrentObjectValue.Length;
                        this.CurrentObjectValue = this.CurrentObjectValue.Remove(nNewLength - 1, 1);
                    }
                }
                else if (button.KeyValue == Key.Space)
                {
                    // Space is appended for every value type, without the ValueMaxLength check.
                    this.CurrentObjectValue += " ";
                }
                else if ((button.KeyValue == Key.Return) && (!string.IsNullOrEmpty(ValuePropertyName)))
                {
                    IFWReflection.SetValueOfProperty(ObjectToEdit, ValuePropertyName, this.CurrentObjectValue);
                }
            }
        }

        /// <summary>
        /// Only add a character to the displayed value if the string value seems ok for the
        /// kind of objet we want to edit
        /// </summary>
        /// <param name="strKey_">Cliqued keyboard button caracter</param>
        private void TryAddChar(string strKey_)
        {
            // The length limit is checked before any append, so a value already at ValueMaxLength
            // takes no more characters. The default int.MaxValue means no practical limit. Space
            // and the "0," replacement do not pass through this check.
            if (this.CurrentObjectValue.Length < this.ValueMaxLength)
            {
                switch (m_typeOfValueToEdit)
                {
                    case TypeOfValueToEdit.Integer:
                        TryAddCharToInteger(strKey_);
                        break;

                    case TypeOfValueToEdit.Float:
                        TryAddCharToFloat(strKey_);
                        break;

                    // For strings the key's whole text is appended, not only its first character.
                    case TypeOfValueToEdit.String:
                        // plain string: any character is appended
                        this.CurrentObjectValue += strKey_;
                        break;

                    // Values whose type was not recognised, or that have no value loaded yet, take
                    // no typed input.
                    case TypeOfValueToEdit.Unhandled:
                    default:
                        // do nothing...
                        break;
                }
            }
        }

        /// <summary>
        /// Try add a character to the string value if the string value can still
        /// represent a number
        /// </summary>
        /// <param name="args">key value</param>
        private void TryAddCharToFloat(string args)
        {
            if (!string.IsNullOrEmpty(args))
            {
                // Only the first character of the key's text counts for numeric values. Any
                // further characters are ignored.
                char charKey = args.ToCharArray()[0];

                if ((charKey == ',') || (charKey == '.'))
                {
                    // A decimal key on a value still marked for reset, or on an empty value,
                    // starts a fresh "0," so the value never begins with a bare separator. For
                    // example, after EditObject loads "12.5", pressing '.' gives "0,".
                    if ((IsValueClearedOnNewChar && m_bNeedResetValueOnNewChar) || (this.CurrentObjectValue.Length == 0))
                    {
                        // A comma is written whether ',' or '.' was pressed, so float values typed
                        // here always use a comma separator.
                        this.CurrentObjectValue = "0,";
                        m_bNeedResetValueOnNewChar = false;
                    }
                    else
                    {
                        // Only one separator is allowed. A second ',' or '.' is ignored if either
                        // one is already in the value.
                        if ((this.CurrentObjectValue.IndexOf(',', 0) < 0) && (this.CurrentObjectValue.IndexOf('.', 0) < 0))
                        {
                            this.CurrentObjectValue += ",";
                        }
                    }
                }
                else if ((charKey >= '0') && (charKey <= '9'))
                {
                    // A lone "0" is dropped before a digit is added, so "0" then '7' gives "7" and
                    // not "07". "0," is not affected, so "0," then '5' gives "0,5".
                    if (this.CurrentObjectValue == "0")
                    {
                        this.CurrentObjectValue = "";
                    }

                    // While the reset flag is set, the first digit replaces the whole value, for
                    // example a loaded "12" then '3' gives "3". Init, Clear and a numeric
                    // backspace down to "0" set the flag. It is cleared here so later digits are
                    // appended.
                    if (IsValueClearedOnNewChar && m_bNeedResetValueOnNewChar)
                    {
                        this.CurrentObjectValue = "" + charKey;
                        m_bNeedResetValueOnNewChar = false;
                    }
                    else
                    {
                        this.CurrentObjectValue += charKey;
                    }
                }
            }
        }

        /// <summary>
        /// Try add a character to the string value if the string value can still
        /// represent a number
        /// </summary>
        /// <param name="args">key value</param>
        private void TryAddCharToInteger(string args)
        {
            if (!string.IsNullOrEmpty(args))
            {
                char charKey = args.ToCharArray()[0];

                // Integers accept only '0' to '9'. Signs, separators and letters are dropped
                // silently.
                if ((charKey >= '0') && (charKey <= '9'))
                {
                    if (this.CurrentObjectValue == "0")
                    {
                        this.CurrentObjectValue = "";
                    }

                    // Same replace-on-first-digit rule as for floats. When IsValueClearedOnNewChar
                    // is false, digits are always appended to what is shown.
                    if (IsValueClearedOnNewChar && m_bNeedResetValueOnNewChar)
                    {
                        this.CurrentObjectValue = "" + charKey;
                        m_bNeedResetValueOnNewChar = false;
                    }
                    else
                    {
                        this.CurrentObjectValue += charKey;
                    }
                }
            }
        }
    }
}
