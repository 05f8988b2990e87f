/*
 * Provides a text box for touch and mouse input that places the caret and builds selections from
 * pointer positions, and that accepts text and keys pushed in by code. Touch and left-button mouse
 * events feed one shared set of virtual input handlers: down captures the device and sets the
 * caret, move extends the selection, and up releases capture and raises Released if the pointer is
 * still over the box. A read-only flag tracks a press on an unfocused box and switches the visual
 * state to match. InjectString and InjectKey edit Text directly, hold back the base TextChanged
 * notification while they run, and report each change through InjectedTextChanged.
 */
#region Using directives

using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Surface.Presentation.Input;

using SellaNex.Focus;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.Input;
using SellaNex.Controls.Common.Events;

#endregion

namespace SellaNex.Controls.Common
{
    /// <summary>
    /// The control template can define this extra state; OnIsPressedWhenUnfocusedChanged moves to
    /// it while a pointer holds the box down before it has focus.
    /// </summary>
    [TemplateVisualState(GroupName = "FocusStates", Name = "PressedWhenUnfocused")]
    public class IFWTextBox : TextBox, IInputableElement
    {
        #region Attributes

        /// <summary>
        /// Character index where the current press began; it stays fixed while a drag moves the
        /// other end of the selection.
        /// </summary>
        protected int m_nIndexForSelectionStart;
        /// <summary>
        /// Character index under the pointer at the most recent down or in-bounds move; it forms
        /// the moving end of the selection.
        /// </summary>
        protected int m_nIndexForSelectionEnd;
        /// <summary>
        /// Set after SelectAll runs on focus so that further GotFocus calls do not select
        /// everything again; cleared when focus is lost.
        /// </summary>
        protected bool m_bAlreadyfocused;
        /// <summary>
        /// True only while InjectString runs; OnTextChanged checks it to skip the base TextChanged
        /// notification for injected edits.
        /// </summary>
        protected bool m_bIsInjectingString;
        /// <summary>
        /// True only while InjectKey handles Backspace, for the same purpose as the string flag.
        /// </summary>
        protected bool m_bIsInjectingKey;

        #endregion

        #region Properties

        #region IsPressedWhenUnfocused

        /// <summary>
        /// Registered read-only so code outside this class and its subclasses cannot set it; they
        /// change it only through SetIsPressedWhenUnfocused.
        /// </summary>
        private static readonly DependencyPropertyKey IsPressedWhenUnfocusedPropertyKey =
            DependencyProperty.RegisterReadOnly
            (
                "IsPressedWhenUnfocused",
                typeof(bool),
                typeof(IFWTextBox),
                new FrameworkPropertyMetadata
                    (
                        false,
                        OnIsPressedWhenUnfocusedChanged
                    )
            );

        /// <summary>
        /// Identifies the IsPressedWhenUnfocused dependency property
        /// </summary>
        public static readonly DependencyProperty IsPressedWhenUnfocusedProperty
            = IsPressedWhenUnfocusedPropertyKey.DependencyProperty;

        /// <summary>
        /// Get a value indicating if the TextBox is pressed while
        /// the textbox is not focused.
        /// </summary>
        public bool IsPressedWhenUnfocused
        {
            get { return (bool)GetValue(IsPressedWhenUnfocusedProperty); }
        }

        /// <summary>
        /// Writes through the private key, which is the only way to change the read-only property
        /// and triggers the visual-state change.
        /// </summary>
        protected void SetIsPressedWhenUnfocused(bool value)
        {
            SetValue(IsPressedWhenUnfocusedPropertyKey, value);
        }

        /// <summary>
        /// Static callback that forwards to the instance virtual so derived classes can react by
        /// overriding it.
        /// </summary>
        private static void OnIsPressedWhenUnfocusedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWTextBox ifwTextBox = (IFWTextBox)d;
            bool oldIsPressedWhenUnfocused = (bool)e.OldValue;
            bool newIsPressedWhenUnfocused = ifwTextBox.IsPressedWhenUnfocused;
            ifwTextBox.OnIsPressedWhenUnfocusedChanged(oldIsPressedWhenUnfocused, newIsPressedWhenUnfocused);
        }

        /// <summary>
        /// IsPressedWhenUnfocused property changed handler.
        /// </summary>
        /// <param name="oldIsPressedWhenUnfocused">Old value</param>
        /// <param name="newIsPressedWhenUnfocused">New value</param>
        protected virtual void OnIsPressedWhenUnfocusedChanged(bool oldIsPressedWhenUnfocused, bool newIsPressedWhenUnfocused)
        {
            // A new value of true shows the pressed look; false goes back to Focused or Unfocused
            // depending on where keyboard focus is now.
            if (newIsPressedWhenUnfocused)
            {
                VisualStateManager.GoToState(this, "PressedWhenUnfocused", true);
            }
            else
            {
                VisualStateManager.GoToState(this, IsFocused ? "Focused" : "Unfocused", true);
            }
        }
        #endregion

        #region IsSelectable

        public static readonly DependencyProperty IsSelectableProperty =
            DependencyProperty.Register(
                "IsSelectable",
                typeof(Boolean),
                typeof(IFWTextBox),
                new FrameworkPropertyMetadata(
                    false,
                    OnIsSelectableChanged)
            );

        /// <summary>
        /// Determine if the text box or textbox have texte selectable
        /// </summary>
        public Boolean IsSelectable
        {
            get { return (Boolean)GetValue(IsSelectableProperty); }
            set { SetValue(IsSelectableProperty, value); }
        }

        /// <summary>
        /// Forwards to the instance virtual, which does nothing in this class; the value itself is
        /// read in the down and move handlers.
        /// </summary>
        private static void OnIsSelectableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWTextBox ifwTextBox = (IFWTextBox)d;
            bool oldIsSelectable = (bool)e.OldValue;
            bool newIsSelectable = ifwTextBox.IsSelectable;
            ifwTextBox.OnIsSelectableChanged(oldIsSelectable, newIsSelectable);
        }

        /// <summary>
        /// IsSelectable property changed handler.
        /// </summary>
        /// <param name="oldIsSelectable">Old value</param>
        /// <param name="newIsSelectable">New value</param>
        protected virtual void OnIsSelectableChanged(bool oldIsSelectable, bool newIsSelectable)
        {
        }

        #endregion

        #region SelectTextOnFocus

        /// <summary>
        /// When true, the whole text is selected the first time the box gets focus after losing it
        /// (see OnGotFocus).
        /// </summary>
        public static readonly DependencyProperty SelectTextOnFocusProperty =
            DependencyProperty.Register(
                "SelectTextOnFocus",
                typeof(Boolean),
                typeof(IFWTextBox),
                new FrameworkPropertyMetadata(false)
            );

        public Boolean SelectTextOnFocus
        {
            get { return (Boolean)GetValue(SelectTextOnFocusProperty); }
            set { SetValue(SelectTextOnFocusProperty, value); }
        }

        #endregion

        #region IsFocusedOnInputDown

        /// <summary>
        /// Defaults to true, so the box takes focus on pointer down. When false, focus waits until
        /// the pointer is released inside the box (see OnInputDeviceUp).
        /// </summary>
        public static readonly DependencyProperty IsFocusedOnInputDownProperty =
            DependencyProperty.Register(
                "IsFocusedOnInputDown",
                typeof(Boolean),
                typeof(IFWTextBox),
                new FrameworkPropertyMetadata(
                    true,
                    OnIsFocusedOnInputDownChanged)
            );

        public Boolean IsFocusedOnInputDown
        {
            get { return (Boolean)GetValue(IsFocusedOnInputDownProperty); }
            set { SetValue(IsFocusedOnInputDownProperty, value); }
        }

        private static void OnIsFocusedOnInputDownChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWTextBox ifwTextBox = (IFWTextBox)d;
            bool oldIsFocusOnInputDown = (bool)e.OldValue;
            bool newIsFocusOnInputDown = ifwTextBox.IsFocusedOnInputDown;
            ifwTextBox.OnIsFocusedOnInputDownChanged(oldIsFocusOnInputDown, newIsFocusOnInputDown);
        }

        //
        // Summary:
        //     When overridden in a derived class, is invoked whenenever the IFWTextBox.IsFocusedOnInputDown
        //     property is changed.
        protected virtual void OnIsFocusedOnInputDownChanged(bool oldIsFocusedOnInputDown, bool newIsFocusedOnInputDown)
        {
        }

        #endregion

        #endregion

        #region Routed event

        #region Released

        /// <summary>
        /// Released event
        /// </summary>
        public static readonly RoutedEvent ReleasedEvent =
            EventManager.RegisterRoutedEvent(
                "Released",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(IFWTextBox));

        /// <summary>
        /// Bubbles from this box up the tree, so ancestors can handle a release without subscribing
        /// to each box.
        /// </summary>
        public event RoutedEventHandler Released
        {
            add { this.AddHandler(IFWTextBox.ReleasedEvent, value); }
            remove { this.RemoveHandler(IFWTextBox.ReleasedEvent, value); }
        }

        /// <summary>
        /// Returns the args so the caller can check whether a handler marked the event handled.
        /// </summary>
        protected RoutedEventArgs RaiseReleasedEvent()
        {
            return RaiseReleasedEvent(this);
        }

        internal static RoutedEventArgs RaiseReleasedEvent(DependencyObject target)
        {
            // A null target raises nothing and returns null instead of throwing.
            if (target == null)
            {
                return null;
            }

            RoutedEventArgs routedEventArgs = new RoutedEventArgs()
            {
                RoutedEvent = IFWTextBox.ReleasedEvent
            };

            IFWRoutedEventHelper.RaiseEvent(target, routedEventArgs);

            return routedEventArgs;
        }
        #endregion

        #region InjectedTextChanged

        /// <summary>
        /// Carries the offset and the added and removed lengths of each injected edit. These edits
        /// skip the base TextChanged notification, so this event is how listeners learn of them.
        /// </summary>
        public static readonly RoutedEvent InjectedTextChangedEvent =
            EventManager.RegisterRoutedEvent(
                "InjectedTextChanged",
                RoutingStrategy.Bubble,
                typeof(IFWInjectedTextChangedRoutedEventHandler),
                typeof(IFWTextBox));

        public event IFWInjectedTextChangedRoutedEventHandler InjectedTextChanged
        {
            add { this.AddHandler(IFWTextBox.InjectedTextChangedEvent, value); }
            remove { this.RemoveHandler(IFWTextBox.InjectedTextChangedEvent, value); }
        }

        /// <summary>
        /// Wraps the static overload with this box as the source; see InjectString and InjectKey
        /// for the values passed.
        /// </summary>
        protected IFWInjectedTextChangedRoutedEventArgs RaiseInjectedTextChangedEvent(
            int nOffset,
            int nAddedLength,
            int nRemovedLength)
        {
            return RaiseInjectedTextChangedEvent(this, nOffset, nAddedLength, nRemovedLength);
        }

        internal static IFWInjectedTextChangedRoutedEventArgs RaiseInjectedTextChangedEvent(
            DependencyObject target,
            int nOffset,
            int nAddedLength,
            int nRemovedLength)
        {
            if (target == null)
            {
                return null;
            }

            IFWInjectedTextChangedRoutedEventArgs routedEventArgs = new IFWInjectedTextChangedRoutedEventArgs(
                    IFWTextBox.InjectedTextChangedEvent,
                    nOffset,
                    nAddedLength,
                    nRemovedLength);

            IFWRoutedEventHelper.RaiseEvent(target, routedEventArgs);

            return routedEventArgs;
        }
        #endregion
        #endregion

        #region Constructors

        /// <summary>
        /// Overriding the default style key makes WPF look up a theme style keyed by this type
        /// instead of the plain TextBox style.
        /// </summary>
        static IFWTextBox()
        {
            Type ownerType = typeof(IFWTextBox);

            DefaultStyleKeyProperty.OverrideMetadata(ownerType, new FrameworkPropertyMetadata(ownerType));
        }

        #endregion

        #region Methods

        #region Protected methods

        /// <summary>
        /// Virtual so subclasses can change the hit area that decides whether a move updates the
        /// selection and whether a release counts as Released.
        /// </summary>
        protected virtual bool IsInsideBoundingBox(Point ptPositionRelativeToControl)
        {
            return IFWVisualHelper.IsWithinElementBounds(this, ptPositionRelativeToControl);
        }

        /// <summary>
        /// Turns a pointer position into a caret index between characters by checking which half of
        /// the nearest character was hit. Example: if that character spans x=40 to x=50, the
        /// midpoint is 45; a press at x=47 gives the index after it and one at x=43 the index
        /// before it.
        /// </summary>
        protected virtual int GetCharacterIndexOf(InputEventArgs e)
        {
            // With empty text the only valid caret position is 0, so the lookup is skipped.
            if (Text.Length == 0)
            {
                return 0;
            }

            int nIndex;
            try
            {
                Point ptClickPosition = e.Device.GetPosition(this);
                int nClosestIndex = GetCharacterIndexFromPoint(ptClickPosition, true);  // index retourné = celui précédant

                double dLeftCorner = GetRectFromCharacterIndex(nClosestIndex).X;
                // The second call asks for the trailing edge, so the two X values bound the
                // character horizontally.
                double dRightCorner = GetRectFromCharacterIndex(nClosestIndex, true).X;
                double dMean = (dLeftCorner + dRightCorner) / 2;

                if (ptClickPosition.X >= dMean)
                {
                    nIndex = nClosestIndex + 1;
                }
                else
                {
                    nIndex = nClosestIndex;
                }
            }
            catch (Exception)
            {
                // Any failure while looking up the position or the character rectangles puts the
                // caret at the start rather than letting the exception escape the input handler.
                nIndex = 0;
            }
            return nIndex;
        }
        #endregion

        #region Override methods

        /// <summary>
        /// The base runs first so normal key handling still happens. In a box that does not accept
        /// Return, Return then moves focus to the next element in tab order.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.Key == Key.Return && !AcceptsReturn)
            {
                TraversalRequest traversalRequest = new TraversalRequest(FocusNavigationDirection.Next);
                MoveFocus(traversalRequest);
            }
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);

            // Selects all only once per focus session; m_bAlreadyfocused stays set until
            // OnLostFocus clears it.
            if (SelectTextOnFocus && !m_bAlreadyfocused)
            {
                m_bAlreadyfocused = true;
                SelectAll();
            }
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);

            m_bAlreadyfocused = false;
        }

        /// <summary>
        /// During injection the base call is skipped, so TextChanged does not fire for those edits;
        /// InjectedTextChanged reports them instead.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (!m_bIsInjectingString && !m_bIsInjectingKey)
            {
                base.OnTextChanged(e);
            }
        }

        /// <summary>
        /// Each touch override forwards to the matching device-neutral handler, so touch and mouse
        /// follow one code path.
        /// </summary>
        protected override void OnTouchDown(TouchEventArgs e)
        {
            OnInputDeviceDown(e);
        }

        protected override void OnGotTouchCapture(TouchEventArgs e)
        {
            OnGotInputDeviceCapture(e);
        }

        protected override void OnTouchMove(TouchEventArgs e)
        {
            OnInputDeviceMove(e);
        }

        protected override void OnLostTouchCapture(TouchEventArgs e)
        {
            OnLostInputDeviceCapture(e);
        }

        protected override void OnTouchUp(TouchEventArgs e)
        {
            OnInputDeviceUp(e);
        }

        protected override void OnTouchEnter(TouchEventArgs e)
        {
            OnInputDeviceEnter(e);
        }

        protected override void OnTouchLeave(TouchEventArgs e)
        {
            OnInputDeviceLeave(e);
        }

        /// <summary>
        /// Only a left-button press that the extension does not flag as coming from touch is
        /// forwarded, so touch input is not handled a second time through mouse events. Every mouse
        /// down is marked handled, so the base TextBox mouse handling and ancestors' ordinary
        /// handlers never see it.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed &&
                e.ChangedButton == MouseButton.Left &&
                e.MouseEventIsNotATouch())
            {
                OnInputDeviceDown(e);
            }
            e.Handled = true;
        }

        /// <summary>
        /// As with the other mouse overrides, mouse events flagged as touch are ignored here
        /// because the touch overrides already handle them.
        /// </summary>
        protected override void OnGotMouseCapture(MouseEventArgs e)
        {
            if (e.MouseEventIsNotATouch())
            {
                OnGotInputDeviceCapture(e);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Moves count only while the left button is held, which matches a drag that started with a
        /// press.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.MouseEventIsNotATouch())
            {
                OnInputDeviceMove(e);
            }
            e.Handled = true;
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            if (e.MouseEventIsNotATouch())
            {
                OnLostInputDeviceCapture(e);
            }
            e.Handled = true;
        }

        /// <summary>
        /// The left button must be the one that changed and must now be up; other button releases
        /// are ignored but still marked handled.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Released &&
                e.ChangedButton == MouseButton.Left &&
                e.MouseEventIsNotATouch())
            {
                OnInputDeviceUp(e);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Enter and leave are forwarded only during a left-button drag; the shared handlers just
        /// mark them handled.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.MouseEventIsNotATouch())
            {
                OnInputDeviceEnter(e);
            }
            e.Handled = true;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.MouseEventIsNotATouch())
            {
                OnInputDeviceLeave(e);
            }
            e.Handled = true;
        }

        protected virtual void OnInputDeviceEnter(InputEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Ignored while any touch already holds capture, so a second finger cannot move the caret
        /// or restart the selection. Capturing the device makes later moves and the release come
        /// here even when the pointer leaves the box.
        /// </summary>
        protected virtual void OnInputDeviceDown(InputEventArgs e)
        {
            if (!AreAnyTouchesCaptured)
            {
                if (IsFocusedOnInputDown)
                {
                    Focus();
                    IFWFocusContext.SetIsFocusedInContext(this);
                }
                e.Device.Capture(this);

                // With IsSelectable true, both selection ends are reset to this index so a later
                // drag grows a selection from here; in every case the caret is placed here.
                int nClickPos = GetCharacterIndexOf(e);

                if (IsSelectable)
                {
                    m_nIndexForSelectionStart = nClickPos;
                    m_nIndexForSelectionEnd = nClickPos;

                    SelectionStart = nClickPos;
                    SelectionLength = 0;
                }

                CaretIndex = nClickPos;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Only capture taken by the box itself counts. If the box is not yet focused, which
        /// happens when IsFocusedOnInputDown is false, it shows the PressedWhenUnfocused state.
        /// </summary>
        protected virtual void OnGotInputDeviceCapture(InputEventArgs e)
        {
            if (e.OriginalSource == this)
            {
                e.Handled = true;
                if (!IsFocused)
                {
                    SetIsPressedWhenUnfocused(true);
                }
            }
        }

        /// <summary>
        /// Acts only while this box holds the device's capture, so a move without a press here does
        /// nothing.
        /// </summary>
        protected virtual void OnInputDeviceMove(InputEventArgs e)
        {
            if (e.Device.GetCaptured() == this)
            {
                try
                {
                    Point ptRelativePosition = e.Device.GetPosition(this);

                    bool bInsideBoundingBox = IsInsideBoundingBox(ptRelativePosition);
                    // The pressed look follows the pointer: it turns off when the pointer leaves
                    // the box during a drag and back on when it returns, as long as the box is
                    // unfocused.
                    SetIsPressedWhenUnfocused(bInsideBoundingBox && !IsFocused);

                    if (bInsideBoundingBox)
                    {
                        m_nIndexForSelectionEnd = GetCharacterIndexOf(e);

                        if (IsSelectable)
                        {
                            int nMinIndex = Math.Min(m_nIndexForSelectionStart, m_nIndexForSelectionEnd);
                            int nSelectionLength = Math.Abs(m_nIndexForSelectionEnd - m_nIndexForSelectionStart);

                            // A selection starts only once the ends are more than one character
                            // apart. Example: anchor 3, pointer at 5 selects from 3 with length 2;
                            // pointer at 4 gives length 1 and leaves the selection unchanged.
                            if (nSelectionLength > 1)
                            {
                                Select(nMinIndex, nSelectionLength);

                                // A negative coordinate means the pointer is left of or above the
                                // box origin; the view scrolls back by that distance so the
                                // selection can reach hidden text.
                                if (ptRelativePosition.X < 0)
                                {
                                    ScrollToHorizontalOffset(HorizontalOffset + ptRelativePosition.X);
                                }
                                if (ptRelativePosition.Y < 0)
                                {
                                    ScrollToVerticalOffset(VerticalOffset + ptRelativePosition.Y);
                                }
                            }
                        }
                        else
                        {
                            // In a box that is not selectable, dragging just moves the caret under
                            // the pointer.
                            CaretIndex = m_nIndexForSelectionEnd;
                        }
                    }
                }
                catch (Exception)
                {
                }

                e.Handled = true;
            }
        }

        protected virtual void OnLostInputDeviceCapture(InputEventArgs e)
        {
            if (e.OriginalSource == this)
            {
                // The pressed look stays on while any touch is still captured, so lifting one of
                // several fingers does not clear it.
                if (!AreAnyTouchesCaptured)
                {
                    SetIsPressedWhenUnfocused(false);
                }
                e.Handled = true;
            }
        }

        protected virtual void OnInputDeviceUp(InputEventArgs e)
        {
            // Capture is released first, so the release is handled once even if the pointer ended
            // outside the box.
            if (e.Device.GetCaptured() == this)
            {
                e.Device.Capture(null);

                try
                {
                    Point ptRelativePosition = e.Device.GetPosition(this);

                    // A release outside the box counts as a cancelled press: no Released event and
                    // no deferred focus.
                    if (IsInsideBoundingBox(ptRelativePosition))
                    {
                        RaiseReleasedEvent();

                        // This is the deferred half of IsFocusedOnInputDown: when focus was not
                        // taken on down, it is taken here on a release inside the box.
                        if (!IsFocusedOnInputDown)
                        {
                            Focus();
                            IFWFocusContext.SetIsFocusedInContext(this);
                        }
                    }
                }
                catch (Exception)
                {
                }

                e.Handled = true;
            }
        }

        protected virtual void OnInputDeviceLeave(InputEventArgs e)
        {
            e.Handled = true;
        }

        #endregion
        #endregion

        /// <summary>
        /// Inserts code-supplied text at the caret, replacing any selection, and trims the inserted
        /// text to the room MaxLength leaves. Example: text "hello", caret 5, MaxLength 7, str
        /// "abc": room is 7-5=2, so "ab" is inserted, giving "helloab" with the caret at 7. Each
        /// step raises InjectedTextChanged: one event for the removed selection, if any, then one
        /// for the insertion.
        /// </summary>
        public void InjectString(string str)
        {
            m_bIsInjectingString = true;

            string strNewText = Text;

            if (SelectionLength > 0)
            {
                strNewText = strNewText.Remove(SelectionStart, SelectionLength);
                RaiseInjectedTextChangedEvent(SelectionStart, 0, SelectionLength);
            }

            int nCaretIndex = CaretIndex;
            string strInsertString = str;

            // A MaxLength of 0 means no limit, so the string is inserted whole.
            if (MaxLength > 0)
            {
                int nMaxAddedStringLength = Math.Min(str.Length, MaxLength - strNewText.Length);
                if (nMaxAddedStringLength >= 0)
                {
                    strInsertString = str.Substring(0, nMaxAddedStringLength);
                }
            }

            // Text is assigned once, after the removal and the insertion are both done on a local
            // copy.
            Text = strNewText.Insert(nCaretIndex, strInsertString);
            CaretIndex = nCaretIndex + strInsertString.Length;
            SelectionStart = CaretIndex;

            // The insertion is reported at the caret index read before the text was replaced.
            RaiseInjectedTextChangedEvent(nCaretIndex, strInsertString.Length, 0);

            m_bIsInjectingString = false;
        }

        /// <summary>
        /// Handles Backspace, Return and Space pushed in by code. Any other key is ignored.
        /// </summary>
        public void InjectKey(Key key)
        {
            if (key == Key.Back)
            {
                m_bIsInjectingKey = true;

                string strNewText = Text;
                int nCaretIndex = CaretIndex;

                // Acts when there is a character before the caret or a selection to delete. With
                // the caret at 0 and no selection it changes nothing.
                if ((nCaretIndex > 0) || (SelectionLength > 0))
                {
                    // The caret moves back one place and is clamped at 0; with a selection it is
                    // placed at the start of the removed range instead.
                    --nCaretIndex;
                    if (nCaretIndex < 0)
                    {
                        nCaretIndex = 0;
                    }

                    int nRemoveStart = nCaretIndex;
                    int nRemoveLength = 1;

                    // A selection takes priority over the single character before the caret.
                    // Example: "abcd" with the caret at 2 and no selection removes "b", giving
                    // "acd" with the caret at 1; with the selection starting at 1 and length 2 it
                    // removes "bc", giving "ad" with the caret at 1.
                    if (SelectionLength > 0)
                    {
                        nRemoveStart = SelectionStart;
                        nRemoveLength = SelectionLength;
                    }

                    strNewText = strNewText.Remove(nRemoveStart, nRemoveLength);

                    Text = strNewText;

                    CaretIndex = nRemoveStart;

                    RaiseInjectedTextChangedEvent(nRemoveStart, 0, nRemoveLength);
                }

                m_bIsInjectingKey = false;
            }
            else if (key == Key.Return)
            {
                // A newline is inserted only when wrapping is enabled; with NoWrap, Return is
                // ignored here.
                if (TextWrapping != TextWrapping.NoWrap)
                {
                    InjectString("\n");
                }
            }
            else if (key == Key.Space)
            {
                InjectString(" ");
            }
        }

        /// <summary>
        /// Public virtual hook for focus-context code to report whether this box is the focused one
        /// in its context; the base class does nothing.
        /// </summary>
        public virtual void UpdateFocusVisualState(bool isFocusedInContext)
        {

        }
    }
}
