using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Microsoft.Surface.Presentation.Controls;
using Microsoft.Surface.Presentation.Input;

using SellaNex.Controls;
using SellaNex.Controls.Common;
using SellaNex.Controls.Common.Primitives;
using SellaNex.Controls.ItemsCollections;
using SellaNex.Helpers;

namespace SellaNex.Controls.Advanced
{
    /// <summary>
    /// The parts are looked up by these names in OnApplyTemplate; a template without them yields a
    /// control whose popup, toggle or unselect features silently do nothing.
    /// </summary>
    [TemplatePart(Name = "PART_UnselectButton", Type = typeof(IFWButton))]
    [TemplatePart(Name = "PART_ValuesPopup", Type = typeof(Popup))]
    [TemplatePart(Name = "PART_ToggleButton", Type = typeof(IFWToggleButton))]
    public class IFWDropDownListBox : IFWListBox, IDisposable
    {
        #region Members
        /// <summary>
        /// Template parts may be absent from a custom template, so every use of these fields is
        /// guarded against null.
        /// </summary>
        protected Popup m_PARTValuesPopup;
        protected IFWToggleButton m_PARTToggleButton;
        protected IFWButton m_PARTUnselectButton;

        /// <summary>
        /// Kept so the same window's events can be unsubscribed in OnUnloaded; null when the
        /// control is not hosted in a window, in which case outside clicks do not close the popup.
        /// </summary>
        protected Window m_refWindow;
        #endregion

        #region Properties
        /// <summary>
        /// The ListBox's max height
        /// </summary>
        public Double ListBoxMaxHeight
        {
            set { SetValue(ListBoxMaxHeightProperty, value); }
            get { return (Double)GetValue(ListBoxMaxHeightProperty); }
        }

        /// <summary>
        /// Indicates if the dropdown's items list should be closed when an item is selected
        /// </summary>
        public Boolean CloseOnSelection
        {
            set { SetValue(CloseOnSelectionProperty, value); }
            get { return (Boolean)GetValue(CloseOnSelectionProperty); }
        }

        /// <summary>
        /// The values' place : bottom or top
        /// </summary>
        public ValuesPositions ValuesPosition
        {
            set { SetValue(ValuesPositionProperty, value); }
            get { return (ValuesPositions)GetValue(ValuesPositionProperty); }
        }

        /// <summary>
        /// Called when the ValuesPosition property has changed, updates the popup's position
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnValuesPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWDropDownListBox senderInstance = (IFWDropDownListBox)d;
            ValuesPositions oldValue = (ValuesPositions)e.OldValue;
            ValuesPositions newValue = senderInstance.ValuesPosition;

            senderInstance.OnValuesPositionChanged(oldValue, newValue);
        }
        protected virtual void OnValuesPositionChanged(ValuesPositions oldValuesPosition, ValuesPositions newValuesPosition)
        {
            UpdatePopupPosition();
        }

        /// <summary>
        /// Indicates if the owner allows undefined values, typically when using a bindable property
        /// </summary>
        public bool AllowsUndefinedValue
        {
            set { SetValue(AllowsUndefinedValueProperty, value); }
            get { return (bool)GetValue(AllowsUndefinedValueProperty); }
        }

        /// <summary>
        /// Called when the AllowsUndefinedValue property has changed, adds or removes the unselect button
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnAllowsUndefinedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWDropDownListBox senderInstance = (IFWDropDownListBox)d;
            bool oldValue = (bool)e.OldValue;
            bool newValue = senderInstance.AllowsUndefinedValue;

            senderInstance.OnAllowsUndefinedValueChanged(oldValue, newValue);
        }
        protected virtual void OnAllowsUndefinedValueChanged(bool oldAllowsUndefinedValue, bool newAllowsUndefinedValue)
        {
            UpdateUndefinedValueVisibility();
        }

        /// <summary>
        /// The text to use to present the undefined value
        /// </summary>
        public string UndefinedValueText
        {
            set { SetValue(UndefinedValueTextProperty, value); }
            get { return (string)GetValue(UndefinedValueTextProperty); }
        }

        /// <summary>
        /// Called when the UndefinedValueText property has changed, updates the unselect button's Content
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnUndefinedValueTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWDropDownListBox senderInstance = (IFWDropDownListBox)d;
            string oldValue = (string)e.OldValue;
            string newValue = senderInstance.UndefinedValueText;

            senderInstance.OnUndefinedValueTextChanged(oldValue, newValue);
        }
        protected virtual void OnUndefinedValueTextChanged(string oldUndefinedValueText, string newUndefinedValueText)
        {
            UpdateUndefinedValueText();
        }

        /// <summary>
        /// The Instruction displayed above the dropdown's items list
        /// </summary>
        public string Instructions
        {
            set { SetValue(InstructionsProperty, value); }
            get { return (string)GetValue(InstructionsProperty); }
        }
        #endregion

        #region Dependency properties
        /// <summary>
        /// Default maximum height of the items list is 100 device-independent units.
        /// </summary>
        public static readonly DependencyProperty ListBoxMaxHeightProperty = DependencyProperty.Register("ListBoxMaxHeight", typeof(Double), typeof(IFWDropDownListBox), new FrameworkPropertyMetadata((Double)100));
        public static readonly DependencyProperty CloseOnSelectionProperty = DependencyProperty.Register("CloseOnSelection", typeof(Boolean), typeof(IFWDropDownListBox), new FrameworkPropertyMetadata(true));
        /// <summary>
        /// Bottom by default; any value other than Top gives Bottom placement.
        /// </summary>
        public static readonly DependencyProperty ValuesPositionProperty = DependencyProperty.Register("ValuesPosition", typeof(ValuesPositions), typeof(IFWDropDownListBox), new FrameworkPropertyMetadata(ValuesPositions.Bottom, new PropertyChangedCallback(OnValuesPositionChanged)));
        public static readonly DependencyProperty AllowsUndefinedValueProperty = DependencyProperty.Register("AllowsUndefinedValue", typeof(bool), typeof(IFWDropDownListBox), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnAllowsUndefinedValueChanged)));
        /// <summary>
        /// Default text shown on the unselect button.
        /// </summary>
        public static readonly DependencyProperty UndefinedValueTextProperty = DependencyProperty.Register("UndefinedValueText", typeof(string), typeof(IFWDropDownListBox), new FrameworkPropertyMetadata("- None -", new PropertyChangedCallback(OnUndefinedValueTextChanged)));
        public static readonly DependencyProperty InstructionsProperty = DependencyProperty.Register("Instructions", typeof(string), typeof(IFWDropDownListBox), new FrameworkPropertyMetadata(""));
        #endregion

        #region Constructors
        static IFWDropDownListBox()
        {
            // Lets the control pick up its default style, and so the template with the PART_
            // parts, from theme resources keyed by this type.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWDropDownListBox), new FrameworkPropertyMetadata(typeof(IFWDropDownListBox)));
        }

        public IFWDropDownListBox()
        {
            Loaded += new RoutedEventHandler(OnLoaded);
            Unloaded += new RoutedEventHandler(OnUnloaded);
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(OnIsVisibleChanged);
        }
        #endregion

        #region Template
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Detaches handlers from the previous template's parts before the fields are
            // overwritten; without it a re-templated control would keep old buttons wired to this
            // instance.
            UnbindFromTemplateParts();

            m_PARTValuesPopup = GetTemplateChild("PART_ValuesPopup") as Popup;
            m_PARTToggleButton = GetTemplateChild("PART_ToggleButton") as IFWToggleButton;
            m_PARTUnselectButton = GetTemplateChild("PART_UnselectButton") as IFWButton;

            // Must run after the fields are reassigned so the handlers attach to the new
            // template's parts.
            BindToTemplateParts();

            // Update the popups's placement
            UpdatePopupPosition();

            // Update Unselect button's visibility
            UpdateUndefinedValueVisibility();

            // Updat Unselect button's content
            UpdateUndefinedValueText();
        }
        #endregion

        #region Overrides
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            // The popup closes on every selection change, including UnselectAll from the unselect
            // button and changes made from code.
            if (m_PARTValuesPopup != null && CloseOnSelection)
                ClosePopup();
        }
        #endregion

        #region Events handling
        /// <summary>
        /// Updates the visibility of the undefined value's button
        /// Set the ValuesPopup's width to the width of the control
        /// Subscribe to the hosting window's  PreviewMouseDown & PreviewTouchDown events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdatePopupPosition();

            UpdateUndefinedValueVisibility();
            UpdateUndefinedValueText();
            // Width is only copied when the control has been measured; at zero the popup keeps its
            // own width. It is set once on load and does not follow later resizes.
            if (m_PARTValuesPopup != null && this.ActualWidth > 0)
            {
                m_PARTValuesPopup.Width = ActualWidth;
            }

            // Subscribing to the window's preview events lets a press anywhere in the window be
            // seen before any child handles it, which is what closing on an outside touch or click
            // relies on.
            m_refWindow = IFWVisualHelper.GetWindow(this);
            if (m_refWindow != null)
            {
                // Loaded can fire more than once when the control is re-parented; each time adds a
                // subscription, balanced by the matching removal in OnUnloaded.
                m_refWindow.PreviewMouseDown += new MouseButtonEventHandler(OnWindowPreviewMouseDown);
                m_refWindow.PreviewTouchDown += new EventHandler<TouchEventArgs>(OnWindowPreviewTouchDown);
            }
        }

        /// <summary>
        /// Unsubscribe from the window's PreviewMouseDown & PreviewTouchDown events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (m_refWindow != null)
            {
                // Removing a newly created delegate works because delegate equality compares
                // target and method, so it matches the one added in OnLoaded.
                m_refWindow.PreviewMouseDown -= new MouseButtonEventHandler(OnWindowPreviewMouseDown);
                m_refWindow.PreviewTouchDown -= new EventHandler<TouchEventArgs>(OnWindowPreviewTouchDown);
            }
        }

        /// <summary>
        /// Closes the ValuesPopup if the control is not visible
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Closes the popup when the control becomes hidden, so it does not stay open over
            // other content.
            if (!IsVisible)
                ClosePopup();
        }
        #endregion

        #region Template events handling
        private void OnClick_PARTToggleButton(object sender, RoutedEventArgs e)
        {
            // Toggles the popup directly; the toggle button's own checked state is only reset by
            // ClosePopup.
            if (m_PARTValuesPopup != null)
            {
                if (m_PARTValuesPopup.IsOpen)
                    m_PARTValuesPopup.IsOpen = false;
                else
                    m_PARTValuesPopup.IsOpen = true;
            }
        }
        private void OnClick_PARTUnselectButton(object sender, RoutedEventArgs e)
        {
            UnselectAll();
        }
        #endregion

        #region Event handlers
        protected void OnWindowPreviewTouchDown(object sender, TouchEventArgs e)
        {
            OnWindowPreviewInputDown(e);
        }
        protected void OnWindowPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            OnWindowPreviewInputDown(e);
        }

        /// <summary>
        /// Closes the popup when an input down event has been done outside of the control and outside of the popup
        /// </summary>
        /// <param name="e"></param>
        protected void OnWindowPreviewInputDown(InputEventArgs e)
        {
            // Check if we have a popup & a popup child, and if they are opened
            if (m_PARTValuesPopup != null && m_PARTValuesPopup.Child != null && m_PARTValuesPopup.IsOpen)
            {
                // Get the hit point
                Point HitPoint = e.Device.GetCenterPosition(this);

                // Check if the hit point is outside of the control
                if (!IFWVisualHelper.IsWithinElementBounds(this, HitPoint))
                {
                    // Calculate the control's actual width & height, depending on the popup's placement mode
                    double ActualWidth = this.ActualWidth;
                    // Holds the popup child's height, not the control's; the control's own height
                    // is added back when the rect is built. It stays 0 when the child is not a
                    // FrameworkElement, so the rect then covers the control alone.
                    double ActualHeight = 0;

                    // The popup lives in its own window, so its area is rebuilt in the control's
                    // coordinates from its child's size rather than hit-tested directly.
                    FrameworkElement PopupChildAsElement = m_PARTValuesPopup.Child as FrameworkElement;
                    if (PopupChildAsElement != null)
                        ActualHeight += PopupChildAsElement.ActualHeight;

                    // Calculate the effective bounding rect
                    Rect CalculatedBoundingRect = new Rect(0, 0, ActualWidth, this.ActualHeight + ActualHeight);

                    if (PopupChildAsElement != null)
                    {
                        // A negative Y means the popup child sits above the toggle button (Top
                        // placement), so the bounding rect is shifted up by the popup height to
                        // cover the area above the control instead of below it. Example: control
                        // 40 high, popup 200 high, shown on top: the rect spans Y from -200 to 40.
                        if(PopupChildAsElement.TranslatePoint(new Point(0, 0), m_PARTToggleButton).Y < 0)
                            CalculatedBoundingRect.Y = -ActualHeight;
                    }

                    // Check if the hit point is outside of it
                    if (!CalculatedBoundingRect.Contains(HitPoint))
                    {
                        // Close the popup
                        ClosePopup();
                    }
                }
            }
        }
        #endregion

        #region Other methods
        /// <summary>
        /// Called before the application of the template or when needed, unbinds from template parts events
        /// </summary>
        protected void UnbindFromTemplateParts()
        {
            if (m_PARTToggleButton != null)
                m_PARTToggleButton.Click -= new RoutedEventHandler(OnClick_PARTToggleButton);

            if (m_PARTUnselectButton != null)
                m_PARTUnselectButton.Click -= new RoutedEventHandler(OnClick_PARTUnselectButton);
        }

        /// <summary>
        /// Called once the template has been applied, binds the control to template parts events
        /// </summary>
        protected void BindToTemplateParts()
        {
            if (m_PARTToggleButton != null)
                m_PARTToggleButton.Click += new RoutedEventHandler(OnClick_PARTToggleButton);

            if (m_PARTUnselectButton != null)
                m_PARTUnselectButton.Click += new RoutedEventHandler(OnClick_PARTUnselectButton);
        }

        /// <summary>
        /// Updates the ValuesPopup's placement mode depending on the ValuesPosition property
        /// </summary>
        protected void UpdatePopupPosition()
        {
            if (m_PARTValuesPopup != null)
            {
                if (ValuesPosition == ValuesPositions.Top)
                    m_PARTValuesPopup.Placement = PlacementMode.Top;
                else
                    m_PARTValuesPopup.Placement = PlacementMode.Bottom;
            }
        }

        /// <summary>
        /// Updates the visibility of the undefined value button
        /// </summary>
        protected void UpdateUndefinedValueVisibility()
        {
            if (m_PARTUnselectButton != null)
            {
                if (AllowsUndefinedValue)
                    m_PARTUnselectButton.Visibility = Visibility.Visible;
                else
                    m_PARTUnselectButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Updates the content of the undefined value button
        /// </summary>
        protected void UpdateUndefinedValueText()
        {
            if (m_PARTUnselectButton != null)
            {
                m_PARTUnselectButton.Content = UndefinedValueText;
            }
        }

        /// <summary>
        /// Closes the dropdown's popup
        /// </summary>
        public void ClosePopup()
        {
            // Does nothing unless both parts exist; with a popup but no toggle button the popup is
            // not closed here.
            if (m_PARTValuesPopup != null && m_PARTToggleButton != null)
            {
                m_PARTValuesPopup.IsOpen = false;
                m_PARTToggleButton.IsChecked = false;
            }
        }

        /// <summary>
        /// Unsubscribes from the control's events, should be called when the control is removed
        /// </summary>
        public void Dispose()
        {
            // Only detaches the control's own events; window subscriptions are removed in
            // OnUnloaded, not here.
            Loaded -= new RoutedEventHandler(OnLoaded);
            Unloaded -= new RoutedEventHandler(OnUnloaded);

            IsVisibleChanged -= new DependencyPropertyChangedEventHandler(OnIsVisibleChanged);
        }
        #endregion
    }
}
