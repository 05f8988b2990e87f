/*
 * Connects a text box and an instruction text from the control template to a text-input view model
 * (TypedInterface) and a domain component (DomainComponent). View model change events are routed
 * to Manage* methods, which copy fonts, wrapping, margins, border radii and the displayed text
 * into the template parts or into read-only dependency properties. Edits in the box go back
 * through UpdateTextToDisplayFromTextChanges to the view model's UpdateTextToDisplay. The view
 * model then raises TextToDisplayChanged, which rewrites the box text and restores the caret
 * stored in m_nLastTextChangeOffset. A touch or mouse release starts edition, and key and string
 * commands from the view model are injected into the box. In design mode, a keyboard change starts
 * edition for a timed flash, and m_isKeyboardFlushing blocks focus handling while the flash runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using SellaNex.Assets.Attributes;
using SellaNex.Assets.Inputs.Contracts;
using SellaNex.Assets.Inputs.InputViews;
using SellaNex.Assets.ViewControls;
using SellaNex.Controls.Common;
using SellaNex.Controls.Common.Events;
using SellaNex.Controls.Common.Helpers;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Assets.Inputs.InputViewControls
{
    /// <summary>
    /// Represents a control that displays a text entry field with one virtual keyboard per focussed element
    /// </summary>
    [TemplatePart(Name = "PART_TextBox", Type = typeof(IFWMultiFocusTextBox))]
    [TemplatePart(Name = "PART_InstructionText", Type = typeof(TextBlock))]
    [IFWViewControlDefinition(InterfaceType = typeof(IFWTextInputViewVM))]
    public class IFWTextInputControl : IFWAbstractAssetViewControl<IFWTextInputViewVM, IIFWTextInputRequestorActivityContract>
    {
        #region Dependency Properties declaration

        /// <summary>
        /// Read-only dependency property with a zero-thickness default. It can only be written
        /// through SetBorderMargin, because setting a read-only property needs its key. Outside
        /// code and the template can read it but cannot set it.
        /// </summary>
        private static readonly DependencyPropertyKey BorderMarginPropertyKey =
            DependencyProperty.RegisterReadOnly("BorderMargin", typeof(Thickness), typeof(IFWTextInputControl), new FrameworkPropertyMetadata(new Thickness()));

        /// <summary>
        /// Public identifier taken from the key. GetValue and template bindings use it, but calling
        /// SetValue with it throws because the property is read-only.
        /// </summary>
        public static readonly DependencyProperty BorderMarginProperty = BorderMarginPropertyKey.DependencyProperty;

        /// <summary>
        /// Holds the view model's BorderRadius. ManageBorderRadius copies it here, with 0.0 as the
        /// default before any view model is attached.
        /// </summary>
        private static readonly DependencyPropertyKey BorderRadiusPropertyKey =
            DependencyProperty.RegisterReadOnly("BorderRadius", typeof(double), typeof(IFWTextInputControl), new FrameworkPropertyMetadata(0.0));

        public static readonly DependencyProperty BorderRadiusProperty = BorderRadiusPropertyKey.DependencyProperty;

        /// <summary>
        /// Edition counterpart of BorderMargin, with a zero-thickness default and writable only
        /// through SetEditionBorderMargin.
        /// </summary>
        private static readonly DependencyPropertyKey EditionBorderMarginPropertyKey =
            DependencyProperty.RegisterReadOnly("EditionBorderMargin", typeof(Thickness), typeof(IFWTextInputControl), new FrameworkPropertyMetadata(new Thickness()));

        public static readonly DependencyProperty EditionBorderMarginProperty = EditionBorderMarginPropertyKey.DependencyProperty;

        /// <summary>
        /// Holds the view model's EditionBorderRadius, copied by ManageEditionBorderRadius, with a
        /// 0.0 default.
        /// </summary>
        private static readonly DependencyPropertyKey EditionBorderRadiusPropertyKey =
            DependencyProperty.RegisterReadOnly("EditionBorderRadius", typeof(double), typeof(IFWTextInputControl), new FrameworkPropertyMetadata(0.0));

        public static readonly DependencyProperty EditionBorderRadiusProperty = EditionBorderRadiusPropertyKey.DependencyProperty;

        #endregion Dependency Properties declaration

        #region Dependency Properties accessors

        public Thickness BorderMargin
        {
            get { return (Thickness)GetValue(BorderMarginProperty); }
        }

        /// <summary>
        /// Writes through the private key, the only way to change the read-only value. Derived
        /// controls can call it; outside code cannot.
        /// </summary>
        protected void SetBorderMargin(Thickness value)
        {
            base.SetValue(BorderMarginPropertyKey, value);
        }

        public double BorderRadius
        {
            get { return (double)GetValue(BorderRadiusProperty); }
        }

        /// <summary>
        /// Called by ManageBorderRadius whenever the view model's BorderRadius changes or a view
        /// model is attached.
        /// </summary>
        protected void SetBorderRadius(double value)
        {
            base.SetValue(BorderRadiusPropertyKey, value);
        }

        public Thickness EditionBorderMargin
        {
            get { return (Thickness)GetValue(EditionBorderMarginProperty); }
        }

        protected void SetEditionBorderMargin(Thickness value)
        {
            base.SetValue(EditionBorderMarginPropertyKey, value);
        }

        public double EditionBorderRadius
        {
            get { return (double)GetValue(EditionBorderRadiusProperty); }
        }

        /// <summary>
        /// Called by ManageEditionBorderRadius when the view model's EditionBorderRadius changes or
        /// a view model is attached.
        /// </summary>
        protected void SetEditionBorderRadius(double value)
        {
            base.SetValue(EditionBorderRadiusPropertyKey, value);
        }

        #endregion Dependency Properties accessors

        #region Attributes

        #region Template controls

        /// <summary>
        /// Filled by GetTemplateParts and cleared by ClearTemplateParts. Each is null when the
        /// template lacks the named part or it has another type, so every use checks for null
        /// first.
        /// </summary>
        protected IFWMultiFocusTextBox m_PARTTextBox;
        protected TextBlock m_PARTInstructionText;

        #endregion Template controls

        /// <summary>
        /// Flash length in milliseconds, turned into the DispatcherTimer interval by
        /// TryFlashKeyboard.
        /// </summary>
        protected const double c_KEYBOARD_FLASH_DURATION = 3000;
        protected DispatcherTimer m_flashTimer;
        /// <summary>
        /// True from TryFlashKeyboard until StopFlashTimer runs. While set, SelectAllTextAndFocus
        /// does nothing and the focus visual is not shown during template initialization.
        /// </summary>
        protected bool m_isKeyboardFlushing;
        /// <summary>
        /// Caret position to restore after the view model rewrites the text; -1 means leave the
        /// caret alone. It is written by OnInputPreviewUp and UpdateTextToDisplayFromTextChanges
        /// and read by ManageTextToDisplay.
        /// </summary>
        protected int m_nLastTextChangeOffset = -1;
        /// <summary>
        /// Raised only around InitializeTemplatePartsFromAssetViewVM. While set, TextChanged events
        /// caused by writing the text into the box are not sent back to the view model.
        /// </summary>
        protected bool m_bIsInitializingTemplateParts = false;

        #endregion Attributes

        #region Constructor

        public IFWTextInputControl()
            : base()
        {
            // Registered with handledEventsToo set to true, so up events already marked handled by
            // the inner text box still reach this control and start edition.
            AddHandler(TouchUpEvent, new RoutedEventHandler(OnInputPreviewUp), true);
            AddHandler(MouseUpEvent, new RoutedEventHandler(OnInputPreviewUp), true);
        }

        #endregion Constructor

        #region Events

        /// <summary>
        /// Stores the current caret before StartEdition, so a text rewrite caused by entering
        /// edition puts the caret back where the user tapped. Marking the event handled stops it
        /// from bubbling further; nothing happens when no view model is attached.
        /// </summary>
        protected void OnInputPreviewUp(object source, RoutedEventArgs e)
        {
            if (TypedInterface != null)
            {
                if (m_PARTTextBox != null)
                {
                    m_nLastTextChangeOffset = m_PARTTextBox.CaretIndex;
                }
                TypedInterface.StartEdition();
                e.Handled = true;
            }
        }

        /// <summary>
        /// When the flash interval elapses, stops and detaches the timer and ends edition on the
        /// current view model.
        /// </summary>
        protected void OnFlashTimerTick(object sender, System.EventArgs e)
        {
            StopFlashTimer(TypedInterface);
        }

        /// <summary>
        /// Return only notifies the view model and does not mark the event handled. Any other
        /// non-system key is turned into a character, and the key is swallowed when the domain
        /// component rejects that character. With no domain component, nothing is filtered.
        /// </summary>
        protected void OnPARTTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && TypedInterface != null)
            {
                TypedInterface.RaiseEnterKeyPressed();
            }
            else if (DomainComponent != null && !IFWKeyboardHelper.IsSystemKey(e.Key))
            {
                char cChar = IFWKeyboardHelper.GetCharFromKey(e.Key);

                if (!DomainComponent.IsCharacterValid(cChar))
                {
                    e.Handled = true;
                }
            }
        }

        protected void OnPARTTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            // Ignores the TextChanged raised while InitializeTemplatePartsFromAssetViewVM writes
            // the view model's own text into the box.
            if (m_bIsInitializingTemplateParts)
            {
                return;
            }

            // Only the first recorded change is used. If Changes is not a ReadOnlyCollection or is
            // empty, the zero path runs, which sets the password-mode caret offset to 0.
            ReadOnlyCollection<TextChange> refChanges = e.Changes as ReadOnlyCollection<TextChange>;
            TextChange refChange = null;
            if (refChanges != null && refChanges.Count > 0)
            {
                refChange = refChanges[0];
            }

            if (refChange != null)
            {
                UpdateTextToDisplayFromTextChanges(refChange.Offset, refChange.AddedLength, refChange.RemovedLength);
            }
            else
            {
                UpdateTextToDisplayFromTextChanges(0, 0, 0);
            }
        }

        /// <summary>
        /// Text injected through InjectString or InjectKey arrives here with its own offset and
        /// lengths and follows the same path as typed text.
        /// </summary>
        protected void OnPARTTextBoxInjectedTextChanged(object sender, IFWInjectedTextChangedRoutedEventArgs e)
        {
            UpdateTextToDisplayFromTextChanges(e.Offset, e.AddedLength, e.RemovedLength);
        }

        /// <summary>
        /// Skipped when there is no view model or text box, or while the view model flags its text
        /// change as internal, so the view model's own writes are not fed back into it.
        /// </summary>
        protected void UpdateTextToDisplayFromTextChanges(int nOffset = 0, int nAddedLength = 0, int nRemovedLength = 0)
        {
            if (TypedInterface == null || m_PARTTextBox == null || TypedInterface.IsInternalChangeTextToDisplay)
            {
                return;
            }

            // In password mode, works out where the caret should go after the view model rebuilds
            // TextToDisplay, then passes the change details along so the view model can apply
            // them.
            if (TypedInterface.IsPasswordModeEnabled)
            {
                // A replacement uses the removed length, not the offset. Adding 3 over 1 removed
                // gives 2, and adding 1 over 3 removed gives 3.
                if (nAddedLength != 0 && nRemovedLength != 0)
                {
                    if (nAddedLength > nRemovedLength)
                    {
                        m_nLastTextChangeOffset = nRemovedLength + 1;
                    }
                    else
                    {
                        m_nLastTextChangeOffset = nRemovedLength;
                    }
                }
                else if (nAddedLength == 0 || nRemovedLength == 0)
                {
                    // A pure insertion places the caret after the offset, and a pure deletion
                    // places it at the offset. Typing one character at offset 4 gives 5; deleting
                    // one character at offset 4 gives 4.
                    if (nAddedLength != 0)
                    {
                        m_nLastTextChangeOffset = nOffset + 1;
                    }
                    else
                    {
                        m_nLastTextChangeOffset = nOffset;
                    }
                }

                // Sends the raw box text together with the change position and lengths. The view
                // model then raises TextToDisplayChanged, and ManageTextToDisplay applies
                // m_nLastTextChangeOffset.
                TypedInterface.UpdateTextToDisplay(m_PARTTextBox.Text, nOffset, nAddedLength, nRemovedLength);
            }
            else
            {
                // Outside password mode the caret is never restored, and the whole text is passed
                // with an empty change description.
                m_nLastTextChangeOffset = -1;
                TypedInterface.UpdateTextToDisplay(m_PARTTextBox.Text, 0, 0, 0);
            }
        }

        /// <summary>
        /// A change in the domain text can make the instruction text appear or disappear.
        /// </summary>
        protected void OnDomainComponentTextChanged(IFWTreeViewModel refSource, IFWTreeEventArgs<string, string> refArgs)
        {
            ManageInstructionTextVisibility();
        }

        /// <summary>
        /// When the view model requests input, the whole text is selected and the box takes focus,
        /// unless a keyboard flash is running.
        /// </summary>
        protected void OnInterfaceInputRequested(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            SelectAllTextAndFocus();
        }

        /// <summary>
        /// Removes the focus look from the box. If a flash is still running, it also stops the
        /// timer, which ends edition as well.
        /// </summary>
        protected void OnInterfaceInputReleased(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            if (m_PARTTextBox != null)
            {
                m_PARTTextBox.UpdateFocusVisualState(false);

                if (m_isKeyboardFlushing)
                {
                    StopFlashTimer(TypedInterface);
                }
            }
        }

        protected void OnInterfaceLineWrapChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            ManageLineWrap();
        }

        protected void OnInterfaceFontChanged(object sender, IFWPropertyChangedEventArgs<IFWTypeface> args)
        {
            ManageFont();
        }

        protected void OnInterfaceFontStyleChanged(object sender, IFWPropertyChangedEventArgs<FontStyle> args)
        {
            ManageFontStyle();
        }

        protected void OnInterfaceFontWeightChanged(object sender, IFWPropertyChangedEventArgs<FontWeight> args)
        {
            ManageFontWeight();
        }

        protected void OnInterfaceInstructionFontChanged(object sender, IFWPropertyChangedEventArgs<IFWTypeface> args)
        {
            ManageInstructionFont();
        }

        protected void OnInterfaceInstructionFontStyleChanged(object sender, IFWPropertyChangedEventArgs<FontStyle> args)
        {
            ManageInstructionFontStyle();
        }

        protected void OnInterfaceInstructionFontWeightChanged(object sender, IFWPropertyChangedEventArgs<FontWeight> args)
        {
            ManageInstructionFontWeight();
        }

        /// <summary>
        /// A string command from the view model is inserted through the box itself, so the change
        /// is reported back through InjectedTextChanged handling like typed text.
        /// </summary>
        protected void OnInterfaceStringInputCommandHandling(object sender, IFWGenericEventArgs<string> e)
        {
            if (m_PARTTextBox != null)
            {
                m_PARTTextBox.InjectString(e.Param);
            }
        }

        /// <summary>
        /// Clearing Text raises TextChanged, so the empty text flows back to the view model through
        /// UpdateTextToDisplayFromTextChanges.
        /// </summary>
        protected void OnInterfaceInputClearCommandHandling(object sender, System.EventArgs e)
        {
            if (m_PARTTextBox != null)
            {
                m_PARTTextBox.Text = string.Empty;
            }
        }

        /// <summary>
        /// Recognises only the names "Back", "Return" and "Space", compared against the Key enum
        /// names. Any other string is ignored.
        /// </summary>
        protected void OnInterfaceKeyInputCommandHandling(object sender, IFWGenericEventArgs<string> e)
        {
            if (m_PARTTextBox != null)
            {
                if (e.Param == Key.Back.ToString())
                {
                    m_PARTTextBox.InjectKey(Key.Back);
                }
                else if (e.Param == Key.Return.ToString())
                {
                    m_PARTTextBox.InjectKey(Key.Return);
                }
                else if (e.Param == Key.Space.ToString())
                {
                    m_PARTTextBox.InjectKey(Key.Space);
                }
            }
        }

        protected void OnInterfaceBorderThicknessChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
        }

        protected void OnInterfaceBorderRadiusChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            ManageBorderRadius();
        }

        protected void OnInterfaceEditionBorderThicknessChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
        }

        protected void OnInterfaceEditionBorderRadiusChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            ManageEditionBorderRadius();
        }

        /// <summary>
        /// A keyboard type change can start the design-mode flash, which opens edition for the
        /// flash duration.
        /// </summary>
        protected void OnInterfaceKeyboardChanged(object sender, IFWPropertyChangedEventArgs<IFWKeyboardType> args)
        {
            TryFlashKeyboard();
        }

        protected void OnTypedInterfaceTextMarginChanged(object sender, IFWPropertyChangedEventArgs<int> args)
        {
            ManageTextMargin();
        }

        /// <summary>
        /// Each new TextToDisplay from the view model rewrites the box text and, where set, the
        /// caret.
        /// </summary>
        protected void OnTypedInterfaceTextToDisplayChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            ManageTextToDisplay();
        }

        protected void OnTypedInterfaceIsInEditionChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            ManageInstructionTextVisibility();
        }

        #endregion Events

        #region Template updating

        /// <summary>
        /// Property updated when VM has changed
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected override void OnTypedInterfaceChanged(IFWTextInputViewVM refOldValue, IFWTextInputViewVM refNewValue)
        {
            // The base call runs first, so TypedInterface already refers to the new view model
            // when the Manage* calls below run.
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                // Event InputRequested
                refOldValue.InputRequested -= new IFWTreeEventHandler(OnInterfaceInputRequested);

                // Event InputReleased
                refOldValue.InputReleased -= new IFWTreeEventHandler(OnInterfaceInputReleased);

                // Event OnStringInputCommandHandling
                refOldValue.StringInputCommandHandling -= OnInterfaceStringInputCommandHandling;

                // Event OnInputClearCommandHandling
                refOldValue.InputClearCommandHandling -= OnInterfaceInputClearCommandHandling;

                // Event OnInterfaceKeyInputCommandHandling
                refOldValue.KeyInputCommandHandling -= OnInterfaceKeyInputCommandHandling;

                // Property LineWrap
                refOldValue.LineWrapChanged -= OnInterfaceLineWrapChanged;

                // Font
                refOldValue.FontChanged -= OnInterfaceFontChanged;

                // Property ResultingFontWeight
                refOldValue.ResultingFontWeightChanged -= OnInterfaceFontWeightChanged;

                // Font
                refOldValue.ResultingFontStyleChanged -= OnInterfaceFontStyleChanged;

                // Property BorderThickness
                refOldValue.BorderThicknessChanged -= OnInterfaceBorderThicknessChanged;

                // Property BorderRadius
                refOldValue.BorderRadiusChanged -= OnInterfaceBorderRadiusChanged;

                // Property EditionBorderThickness
                refOldValue.EditionBorderThicknessChanged -= OnInterfaceEditionBorderThicknessChanged;

                // Property EditionBorderRadius
                refOldValue.EditionBorderRadiusChanged -= OnInterfaceEditionBorderRadiusChanged;

                // Property Keyboard
                refOldValue.KeyboardChanged -= OnInterfaceKeyboardChanged;

                // Property TextMargin
                if (refOldValue != null)
                {
                    refOldValue.TextMarginChanged -= OnTypedInterfaceTextMarginChanged;
                }

                // Property TextToDisplay
                if (refOldValue != null)
                {
                    refOldValue.TextToDisplayChanged -= OnTypedInterfaceTextToDisplayChanged;
                }

                // Property IsInEdition
                if (refOldValue != null)
                {
                    refOldValue.IsInEditionChanged -= OnTypedInterfaceIsInEditionChanged;
                }

                // Property InstructionFont
                refOldValue.InstructionFontChanged -= OnInterfaceInstructionFontChanged;

                // Property ResultingInstructionFontWeight
                refOldValue.ResultingInstructionFontWeightChanged -= OnInterfaceInstructionFontWeightChanged;

                // Property ResultingInstructionFontStyle
                refOldValue.ResultingInstructionFontStyleChanged -= OnInterfaceInstructionFontStyleChanged;

                // Ends any running flash and calls StopEdition on the outgoing view model, so it
                // is not left in edition after being detached.
                StopFlashTimer(refOldValue);
            }

            // Subscribes the new view model to the same set of events removed from the old one,
            // then pushes all of its values into the control.
            if (refNewValue != null)
            {
                // Event InputRequested
                refNewValue.InputRequested += new IFWTreeEventHandler(OnInterfaceInputRequested);

                // Event InputReleased
                refNewValue.InputReleased += new IFWTreeEventHandler(OnInterfaceInputReleased);

                // Event OnStringInputCommandHandling
                refNewValue.StringInputCommandHandling += OnInterfaceStringInputCommandHandling;

                // Event OnInputClearCommandHandling
                refNewValue.InputClearCommandHandling += OnInterfaceInputClearCommandHandling;

                // Event OnInterfaceKeyInputCommandHandling
                refNewValue.KeyInputCommandHandling += OnInterfaceKeyInputCommandHandling;

                // Property LineWrap
                refNewValue.LineWrapChanged += OnInterfaceLineWrapChanged;

                // Font
                refNewValue.FontChanged += OnInterfaceFontChanged;

                // Property ResultingFontWeight
                refNewValue.ResultingFontWeightChanged += OnInterfaceFontWeightChanged;

                // Font
                refNewValue.ResultingFontStyleChanged += OnInterfaceFontStyleChanged;

                // Property BorderThickness
                refNewValue.BorderThicknessChanged += OnInterfaceBorderThicknessChanged;

                // Property BorderRadius
                refNewValue.BorderRadiusChanged += OnInterfaceBorderRadiusChanged;

                // Property EditionBorderThickness
                refNewValue.EditionBorderThicknessChanged += OnInterfaceEditionBorderThicknessChanged;

                // Property EditionBorderRadius
                refNewValue.EditionBorderRadiusChanged += OnInterfaceEditionBorderRadiusChanged;

                // Property Keyboard
                refNewValue.KeyboardChanged += OnInterfaceKeyboardChanged;

                // Property TextMargin
                if (refNewValue != null)
                {
                    refNewValue.TextMarginChanged += OnTypedInterfaceTextMarginChanged;
                }

                // Property TextToDisplay
                if (refNewValue != null)
                {
                    refNewValue.TextToDisplayChanged += OnTypedInterfaceTextToDisplayChanged;
                }

                // Property IsInEdition
                if (refNewValue != null)
                {
                    refNewValue.IsInEditionChanged += OnTypedInterfaceIsInEditionChanged;
                }

                // Property InstructionFont
                refNewValue.InstructionFontChanged += OnInterfaceInstructionFontChanged;

                // Property ResultingInstructionFontWeight
                refNewValue.ResultingInstructionFontWeightChanged += OnInterfaceInstructionFontWeightChanged;

                // Property ResultingInstructionFontStyle
                refNewValue.ResultingInstructionFontStyleChanged += OnInterfaceInstructionFontStyleChanged;

                // Control update
                ManageLineWrap();
                // Unlike InitializeTemplatePartsFromAssetViewVM, this sync does not raise
                // m_bIsInitializingTemplateParts. The TextChanged raised by ManageTextToDisplay
                // can therefore reach UpdateTextToDisplayFromTextChanges, where only
                // IsInternalChangeTextToDisplay can stop it.
                ManageFont();
                ManageFontStyle();
                ManageFontWeight();
                ManageInstructionFont();
                ManageInstructionFontStyle();
                ManageInstructionFontWeight();
                ManageBorderRadius();
                ManageEditionBorderRadius();
                ManageTextMargin();
                ManageTextToDisplay();
                ManageInstructionTextVisibility();

                // Attaching a view model also triggers the design-mode keyboard flash when its
                // conditions hold.
                TryFlashKeyboard();
            }
        }

        /// <summary>
        /// Property updated when Assets has changed
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected override void OnDomainComponentChanged(IIFWTextInputRequestorActivityContract refOldValue, IIFWTextInputRequestorActivityContract refNewValue)
        {
            // The old component's TextChanged is detached before the base call, and the new one is
            // attached after it.
            if (refOldValue != null)
            {
                // Event TextChanged
                refOldValue.TextChanged -= OnDomainComponentTextChanged;
            }

            base.OnDomainComponentChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                // Event TextChanged
                refNewValue.TextChanged += new IFWTreeEventHandler<string, string>(OnDomainComponentTextChanged);
            }
        }

        /// <summary>
        /// Internal unbinding of controls events
        /// Must be overriden
        /// </summary>
        protected override void UnbindFromTemplateParts()
        {
            // Removes exactly the handlers added in BindToTemplateParts, so rebinding after a
            // template change does not stack duplicate subscriptions.
            if (m_PARTTextBox != null)
            {
                // Event 'OnPARTTextBoxKeyDown'
                m_PARTTextBox.KeyDown -= new KeyEventHandler(OnPARTTextBoxKeyDown);

                // Event 'OnPARTTextBoxTextChanged'
                m_PARTTextBox.TextChanged -= new TextChangedEventHandler(OnPARTTextBoxTextChanged);

                // Event 'OnPARTTextBoxInjectedTextChanged'
                m_PARTTextBox.InjectedTextChanged -= OnPARTTextBoxInjectedTextChanged;
            }
        }

        /// <summary>
        /// Clearing internal controls
        /// Must be overriden
        /// </summary>
        protected override void ClearTemplateParts()
        {
            m_PARTTextBox = null;
            m_PARTInstructionText = null;
        }

        /// <summary>
        /// Getting internal controls from template
        /// Must be overriden
        /// </summary>
        protected override void GetTemplateParts()
        {
            // GetTemplateChild followed by as yields null when a part is missing or of another
            // type, and the null checks elsewhere then skip that part.
            m_PARTTextBox = GetTemplateChild("PART_TextBox") as IFWMultiFocusTextBox;
            m_PARTInstructionText = GetTemplateChild("PART_InstructionText") as TextBlock;
        }

        /// <summary>
        /// Internal binding of controls events
        /// Must be overriden
        /// </summary>
        protected override void BindToTemplateParts()
        {
            // Wires the box's key, text and injected-text events. Text and injected changes go to
            // UpdateTextToDisplayFromTextChanges; key presses go to OnPARTTextBoxKeyDown.
            if (m_PARTTextBox != null)
            {
                // Event 'OnPARTTextBoxKeyDown'
                m_PARTTextBox.KeyDown += new KeyEventHandler(OnPARTTextBoxKeyDown);

                // Event 'OnPARTTextBoxTextChanged'
                m_PARTTextBox.TextChanged += new TextChangedEventHandler(OnPARTTextBoxTextChanged);

                // Event 'OnPARTTextBoxInjectedTextChanged'
                m_PARTTextBox.InjectedTextChanged += OnPARTTextBoxInjectedTextChanged;
            }
        }

        /// <summary>
        /// Control update from VM properties
        /// </summary>
        protected override void InitializeTemplatePartsFromAssetViewVM(IFWTextInputViewVM refAssetViewVM)
        {
            // Set before ManageTextToDisplay writes the box text, so OnPARTTextBoxTextChanged
            // returns at once instead of sending that text back to the view model. It is cleared
            // at the end.
            m_bIsInitializingTemplateParts = true;

            ManageLineWrap();
            ManageFont();
            ManageFontStyle();
            ManageFontWeight();
            ManageInstructionFont();
            ManageInstructionFontStyle();
            ManageInstructionFontWeight();
            ManageTextMargin();

            ManageTextToDisplay();
            ManageInstructionTextVisibility();

            if (TypedInterface != null && m_PARTTextBox != null)
            {
                // The focus look is shown only when the view model is in edition and no keyboard
                // flash is running.
                m_PARTTextBox.UpdateFocusVisualState(TypedInterface.IsInEdition && !m_isKeyboardFlushing);
            }

            m_bIsInitializingTemplateParts = false;
        }

        #endregion Template updating

        #region Utility methods

        /// <summary>
        /// Selects from 0 to the full text length before focusing, so the next typed character
        /// replaces the whole content. It does nothing during a flash.
        /// </summary>
        protected void SelectAllTextAndFocus()
        {
            if (m_PARTTextBox != null && !m_isKeyboardFlushing)
            {
                m_PARTTextBox.SelectionStart = 0;
                m_PARTTextBox.SelectionLength = m_PARTTextBox.Text.Length;
                m_PARTTextBox.Focus();

                m_PARTTextBox.UpdateFocusVisualState(true);
            }
        }

        /// <summary>
        /// Update the internal template components from VM property
        /// </summary>
        protected void ManageLineWrap()
        {
            if (TypedInterface == null || m_PARTTextBox == null)
            {
                return;
            }

            // One wrapping mode is applied to both the box and the instruction text, so the
            // placeholder wraps the same way as the entered text.
            TextWrapping oTextWrapping = TypedInterface.LineWrap ? TextWrapping.Wrap : TextWrapping.NoWrap;

            m_PARTTextBox.TextWrapping = oTextWrapping;
            if (m_PARTInstructionText != null)
            {
                m_PARTInstructionText.TextWrapping = oTextWrapping;
            }
        }

        /// <summary>
        /// Update the internal template components from VM property
        /// </summary>
        protected void ManageFont()
        {
            // With no font set on the view model, the box keeps its current family and stretch.
            if (TypedInterface == null || m_PARTTextBox == null || TypedInterface.Font == null)
            {
                return;
            }

            // Only the family and stretch come from the view model's font; weight and style are
            // applied separately from the Resulting* properties.
            m_PARTTextBox.FontFamily = TypedInterface.Font.Font.FontFamily;
            m_PARTTextBox.FontStretch = TypedInterface.Font.Stretch;
        }

        /// <summary>
        /// Update the internal template components from VM property
        /// </summary>
        protected void ManageFontWeight()
        {
            if (TypedInterface == null || m_PARTTextBox == null)
            {
                return;
            }

            m_PARTTextBox.FontWeight = TypedInterface.ResultingFontWeight;
        }

        /// <summary>
        /// Update the internal template components from VM property
        /// </summary>
        protected void ManageFontStyle()
        {
            if (TypedInterface == null || m_PARTTextBox == null)
            {
                return;
            }

            m_PARTTextBox.FontStyle = TypedInterface.ResultingFontStyle;
        }

        /// <summary>
        /// Update the internal template components from VM property
        /// </summary>
        protected void ManageInstructionFont()
        {
            if (TypedInterface == null || m_PARTInstructionText == null)
            {
                return;
            }

            if (TypedInterface == null || m_PARTInstructionText == null || TypedInterface.InstructionFont == null)
            {
                return;
            }

            // The instruction text takes family and stretch from InstructionFont, separately from
            // the box font.
            m_PARTInstructionText.FontFamily = TypedInterface.InstructionFont.Font.FontFamily;
            m_PARTInstructionText.FontStretch = TypedInterface.InstructionFont.Stretch;
        }

        /// <summary>
        /// Update the internal template components from VM property
        /// </summary>
        protected void ManageInstructionFontWeight()
        {
            if (TypedInterface == null || m_PARTInstructionText == null)
            {
                return;
            }

            m_PARTInstructionText.FontWeight = TypedInterface.ResultingInstructionFontWeight;
        }

        /// <summary>
        /// Update the internal template components from VM property
        /// </summary>
        protected void ManageInstructionFontStyle()
        {
            if (TypedInterface == null || m_PARTInstructionText == null)
            {
                return;
            }

            m_PARTInstructionText.FontStyle = TypedInterface.ResultingInstructionFontStyle;
        }

        /// <summary>
        /// Update the internal template components from VM property
        /// </summary>
        protected void ManageBorderRadius()
        {
            // Needs no template part, because it writes the BorderRadius dependency property for
            // the template to read.
            if (TypedInterface == null)
            {
                return;
            }

            SetBorderRadius(TypedInterface.BorderRadius);
        }

        /// <summary>
        /// Update the internal template components from VM property
        /// </summary>
        protected void ManageEditionBorderRadius()
        {
            // Same as ManageBorderRadius, but for the edition border radius.
            if (TypedInterface == null)
            {
                return;
            }

            SetEditionBorderRadius(TypedInterface.EditionBorderRadius);
        }

        /// <summary>
        /// Update the internal template components from VM property
        /// </summary>
        protected void ManageTextMargin()
        {
            if (TypedInterface == null || m_PARTTextBox == null)
            {
                return;
            }

            // The integer margin is used for the left and right sides only. A TextMargin of 8
            // gives Thickness(8, 0, 8, 0), applied to both the box and the instruction text.
            Thickness oTextMargin = new Thickness(TypedInterface.TextMargin, 0, TypedInterface.TextMargin, 0);
            m_PARTTextBox.Margin = oTextMargin;

            if (m_PARTInstructionText != null)
            {
                m_PARTInstructionText.Margin = oTextMargin;
            }
        }

        /// <summary>
        /// Update the internal template components from VM property
        /// </summary>
        protected void ManageTextToDisplay()
        {
            if (TypedInterface == null || m_PARTTextBox == null)
            {
                return;
            }

            // Writing Text raises the box's TextChanged. Outside initialization, that can call
            // UpdateTextToDisplayFromTextChanges unless the view model flags the change as
            // internal.
            m_PARTTextBox.Text = TypedInterface.TextToDisplay;

            // Restores the caret recorded by the last tap or text change. It stays where WPF
            // leaves it when the offset is -1.
            if (m_nLastTextChangeOffset != -1)
            {
                m_PARTTextBox.CaretIndex = m_nLastTextChangeOffset;
            }
        }

        /// <summary>
        /// Runs only when a view model is attached, a runtime service is registered and it reports
        /// design mode. A running flash is stopped first, so at most one timer exists at a time.
        /// Edition is then started and a 3000 ms timer ends it.
        /// </summary>
        protected void TryFlashKeyboard()
        {
            if (TypedInterface != null && ServicesLocator.HasService<IIFWRuntimeService>() && ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode)
            {
                StopFlashTimer(TypedInterface);

                m_isKeyboardFlushing = true;
                TypedInterface.StartEdition();

                m_flashTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(c_KEYBOARD_FLASH_DURATION) };
                m_flashTimer.Tick += OnFlashTimerTick;
                m_flashTimer.Start();
            }
        }

        /// <summary>
        /// Clears the flash flag and disposes the timer only when both exist. It calls StopEdition
        /// on the given view model whenever that view model is non-null, even if no flash was
        /// running.
        /// </summary>
        protected void StopFlashTimer(IFWTextInputViewVM typedInterface)
        {
            if (m_isKeyboardFlushing && m_flashTimer != null)
            {
                m_isKeyboardFlushing = false;
                m_flashTimer.Stop();
                m_flashTimer.Tick -= OnFlashTimerTick;
                m_flashTimer = null;
            }

            if (typedInterface != null)
            {
                typedInterface.StopEdition();
            }
        }

        /// <summary>
        /// Virtual so derived controls can apply other visibility rules. It needs the instruction
        /// part, the domain component and the view model, and treats null domain text as empty. Any
        /// HideInstruction value other than the two handled leaves the visibility unchanged.
        /// </summary>
        protected virtual void ManageInstructionTextVisibility()
        {
            if (m_PARTInstructionText == null || DomainComponent == null || TypedInterface == null)
            {
                return;
            }

            string strText = DomainComponent.Text ?? string.Empty;
            bool bIsInEdition = TypedInterface.IsInEdition;

            switch (TypedInterface.HideInstruction)
            {
                // Visible only without text and with no keyboard opened
                case IFWTextInputHideInstruction.WhenCharacterIsTyped:
                    m_PARTInstructionText.Visibility = !bIsInEdition && strText.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
                    break;

                // Visible only without text
                case IFWTextInputHideInstruction.WhenEnterEditState:
                    m_PARTInstructionText.Visibility = strText.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
                    break;
            }
        }

        #endregion Utility methods
    }
}
