/*
 * Turns key presses from a templated WPF keyboard into input commands for a typed view model. The
 * abstract generic control finds PART_Keyboard when its template is applied. It attaches routed
 * handlers for character keys, system keys and special key down/up events, and forwards each one
 * as a command through TypedInterface. An accent key is held in the DiacriticBuffer dependency
 * property until the next character, which is combined with it. Each change to the buffer is
 * pushed to the keyboard part, and the ClearDiacriticBuffer command empties it. Three concrete
 * controls tie the base to specific view model types; one of them switches the keyboard to a
 * numeric visual state on load.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Inputs.Commands;
using SellaNex.Assets.Inputs.InputViews;
using SellaNex.Assets.ViewControls;
using SellaNex.Controls;
using SellaNex.Controls.Common;
using SellaNex.Helpers;

namespace SellaNex.Assets.Inputs.InputViewControls
{
    [TemplatePart(Name = "PART_Keyboard", Type = typeof(IFWKeyboard))]
    public abstract partial class IFWAbstractKeyboardControl<T> : IFWAbstractViewControl<T>
        where T : IFWAbstractKeyboardViewVM
    {
        #region PART_ properties

        /// <summary>
        /// Set by GetTemplateParts. It stays null when the template has no matching part, and then
        /// no keyboard handlers are attached and buffer changes are not pushed anywhere.
        /// </summary>
        protected IFWKeyboard m_refPARTKeyboard;

        #endregion PART_ properties

        #region DependencyProperties

        #region [public] {get;set} char? DiacriticBuffer

        public char? DiacriticBuffer
        {
            get { return (char?)GetValue(DiacriticBufferProperty); }
            set { SetValue(DiacriticBufferProperty, value); }
        }
        /// <summary>
        /// A default of null means no accent is pending. The change callback passes old and new
        /// values to the instance virtual below.
        /// </summary>
        public static readonly DependencyProperty DiacriticBufferProperty =
            DependencyProperty.Register(
            "DiacriticBuffer",
            typeof(char?),
            typeof(IFWAbstractKeyboardControl<T>),
            new FrameworkPropertyMetadata(null, OnDiacriticBufferChanged));

        private static void OnDiacriticBufferChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAbstractKeyboardControl<T> source = (IFWAbstractKeyboardControl<T>)d;
            char? oldDiacriticBuffer = (char?)e.OldValue;
            char? newDiacriticBuffer = source.DiacriticBuffer;
            source.OnDiacriticBufferChanged(oldDiacriticBuffer, newDiacriticBuffer);
        }

        /// <summary>
        /// Mirrors the buffer into the keyboard part. Changes made before the template is applied
        /// are not forwarded, because the part is still null then.
        /// </summary>
        protected virtual void OnDiacriticBufferChanged(char? oldDiacriticBuffer, char? newDiacriticBuffer)
        {
            if (m_refPARTKeyboard != null)
                m_refPARTKeyboard.SetDiacriticBuffer(newDiacriticBuffer);
        }

        #endregion [public] {get;set} char? DiacriticBuffer

        #endregion DependencyProperties

        #region Ctor

        /// <summary>
        /// Hooks Loaded so derived controls can override OnLoaded. ClearDiacriticBuffer is bound on
        /// this control, so the command routed up from inside the template reaches it and empties
        /// the buffer.
        /// </summary>
        protected IFWAbstractKeyboardControl()
        {
            this.Loaded += OnLoaded;
            this.CommandBindings.Add(new CommandBinding(
                IFWKeyboard.ClearDiacriticBuffer,
                ExecuteClearDiacriticBuffer));
        }

        #endregion Ctor

        #region Event Handlers

        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion Event Handlers

        #region Helpers

        /// <summary>
        /// Moves the ContextChanged subscription from the old view model to the new one.
        /// Unsubscribing first keeps a replaced view model from still calling into this control.
        /// </summary>
        protected override void OnTypedInterfaceChanged(T refOldValue, T refNewValue)
        {
            if (refOldValue != null)
                refOldValue.ContextChanged -= OnTypedInterfaceContextChanged;

            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            if (refNewValue != null)
                refNewValue.ContextChanged += OnTypedInterfaceContextChanged;
        }

        protected virtual void OnTypedInterfaceContextChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<IFWInputRequestContext> args)
        {
        }

        #region VIEW METHODS OVERRIDE

        /// <summary>
        /// Removes the same handlers BindToTemplateParts adds; new delegates over the same instance
        /// methods compare equal to the registered ones. The special key handlers sit on this
        /// control, yet they are removed only when the part exists, matching how they were added.
        /// </summary>
        protected override void UnbindFromTemplateParts()
        {
            if (m_refPARTKeyboard != null)
            {
                m_refPARTKeyboard.RemoveHandler(IFWKeyboardInputButton.SendKeyEvent, new IFWSendKeyRoutedEventHandler(InputButtonSendKey));
                m_refPARTKeyboard.RemoveHandler(IFWKeyboardSystemButton.SendKeyEvent, new RoutedEventHandler(SystemButtonSendKey));
                IFWKeyboard.RemoveSpecialSystemKeyDownHandler(this, new RoutedEventHandler(SpecialSystemKeyDownHandler));
                IFWKeyboard.RemoveSpecialSystemKeyUpHandler(this, new RoutedEventHandler(SpecialSystemKeyUpHandler));
            }
        }

        protected override void ClearTemplateParts()
        {
        }

        protected override void GetTemplateParts()
        {
            // The as cast yields null instead of throwing when the part is missing or has another
            // type.
            m_refPARTKeyboard = GetTemplateChild("PART_Keyboard") as IFWKeyboard;
        }

        /// <summary>
        /// Handlers on the part catch SendKeyEvent as it bubbles from its buttons. The special
        /// system key handlers are attached to this control itself.
        /// </summary>
        protected override void BindToTemplateParts()
        {
            if (m_refPARTKeyboard != null)
            {
                m_refPARTKeyboard.AddHandler(IFWKeyboardInputButton.SendKeyEvent, new IFWSendKeyRoutedEventHandler(InputButtonSendKey));
                m_refPARTKeyboard.AddHandler(IFWKeyboardSystemButton.SendKeyEvent, new RoutedEventHandler(SystemButtonSendKey));
                IFWKeyboard.AddSpecialSystemKeyDownHandler(this, new RoutedEventHandler(SpecialSystemKeyDownHandler));
                IFWKeyboard.AddSpecialSystemKeyUpHandler(this, new RoutedEventHandler(SpecialSystemKeyUpHandler));
            }
        }

        #endregion VIEW METHODS OVERRIDE

        /// <summary>
        /// Returns the accent-combined text, or empty when no accent is pending or the key is
        /// empty. The caller treats empty as a signal to send the key unchanged.
        /// </summary>
        private string ResolveDiacriticTable(string keyStringValue)
        {
            if (DiacriticBuffer == null)
                return String.Empty;

            if (String.IsNullOrEmpty(keyStringValue))
                return String.Empty;

            return IFWStringHelper.CombineDiacriticChar(DiacriticBuffer.Value, keyStringValue);
        }

        #region Keyboard handlers

        /// <summary>
        /// A character key: an accent key is kept in DiacriticBuffer, the next letter is combined
        /// with it; the text goes to the input that requested the keyboard.
        /// </summary>
        private void InputButtonSendKey(object sender, IFWSendKeyRoutedEventArgs e)
        {
            string value = e.InputKeyValue;
            // This early return leaves the event unhandled, so it keeps bubbling.
            if (String.IsNullOrEmpty(value) || TypedInterface == null)
                return;

            // A first accent key is only stored and nothing is sent. An accent pressed while one
            // is already pending takes the else branch and is combined with the first. Example:
            // accent key pressed, the buffer holds it; "e" pressed next, the combined text is sent
            // and the buffer is cleared.
            if (!e.IgnoreDiacritic && IFWStringHelper.IsDiacriticChar(value) && DiacriticBuffer == null)
            {
                DiacriticBuffer = value[0];
            }
            else
            {
                // With IgnoreDiacritic the key is sent as it is, and any pending accent is still
                // discarded.
                string combined = e.IgnoreDiacritic ? String.Empty : ResolveDiacriticTable(value);
                // Falls back to the raw key value when combining produced an empty string.
                TypedInterface.SendInputCommand(new IFWInputInsertStringCommand { Value = String.IsNullOrEmpty(combined) ? value : combined });
                DiacriticBuffer = null;
            }
            e.Handled = true;
        }

        /// <summary>
        /// A system key (Return, Backspace, arrows...) goes to the input by its Key name.
        /// </summary>
        private void SystemButtonSendKey(object sender, RoutedEventArgs e)
        {
            // The command's Key is the name of the button's KeyValue. The event is marked handled
            // even when nothing is sent.
            IFWKeyboardSystemButton refKey = e.OriginalSource as IFWKeyboardSystemButton;
            if (refKey != null && TypedInterface != null)
                TypedInterface.SendInputCommand(new IFWKeyboardInputCommand { Key = refKey.KeyValue.ToString() });
            e.Handled = true;
        }

        private void SpecialSystemKeyDownHandler(object sender, RoutedEventArgs e)
        {
            // Only events carrying a Key parameter are forwarded. These handlers never mark the
            // event handled.
            SellaNex.Events.IFWGenericRoutedEventArgs<Key> args = e as SellaNex.Events.IFWGenericRoutedEventArgs<Key>;
            if (args != null && TypedInterface != null)
                TypedInterface.SendInputCommand(new IFWKeyboardKeyDownInputCommand { Key = args.Param.ToString() });
        }

        private void SpecialSystemKeyUpHandler(object sender, RoutedEventArgs e)
        {
            SellaNex.Events.IFWGenericRoutedEventArgs<Key> args = e as SellaNex.Events.IFWGenericRoutedEventArgs<Key>;
            if (args != null && TypedInterface != null)
                TypedInterface.SendInputCommand(new IFWKeyboardKeyUpInputCommand { Key = args.Param.ToString() });
        }

        #endregion Keyboard handlers

        #region CommandBinding

        private void ExecuteClearDiacriticBuffer(object sender, ExecutedRoutedEventArgs e)
        {
            // Setting null runs the change callback, which also clears the buffer on the keyboard
            // part.
            this.DiacriticBuffer = null;
        }

        #endregion CommandBinding

        #endregion Helpers
    }

    [IFWViewControlDefinition(InterfaceType = typeof(IFWDefaultAlphaNumericKeyboardViewVM))]
    public class IFWDefaultAlphaNumericKeyboardControl : IFWAbstractKeyboardControl<IFWDefaultAlphaNumericKeyboardViewVM>
    {
        #region Event Handlers

        /// <summary>
        /// Checked once per Loaded. If the template or context is not ready yet, the keyboard stays
        /// in its default state. Number data switches it to NumericState without transitions.
        /// </summary>
        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            if ((this.TypedInterface != null) &&
                (this.TypedInterface.Context != null) &&
                (m_refPARTKeyboard != null) &&
                (this.TypedInterface.Context.DataType == IFWInputDataType.Number))
            {
                VisualStateManager.GoToState(m_refPARTKeyboard, "NumericState", false);
            }
        }

        #endregion Event Handlers
    }

    [IFWViewControlDefinition(InterfaceType = typeof(IFWDefaultKeyboardViewVM))]
    public class IFWDefaultKeyboardControl : IFWAbstractKeyboardControl<IFWDefaultKeyboardViewVM>
    {
    }

    [IFWViewControlDefinition(InterfaceType = typeof(IFWDefaultNumericKeyboardViewVM))]
    public class IFWDefaultNumericKeyboardControl : IFWAbstractKeyboardControl<IFWDefaultNumericKeyboardViewVM>
    {
    }
}
