/*
 * Implements a templated WPF colour picker that looks up its named template parts in
 * OnApplyTemplate and hooks their events. Colour edits arrive as "Color" notifications from the
 * colour map's SelectedColor, and each distinct colour is copied into NewColor, whose change
 * callback raises the bubbling NewColorChanged routed event. InitialColor is the reset target:
 * changing it, loading the control, applying a template that has a colour map, or clicking the
 * current-colour button copies it into SelectedColor. CurrentState picks a visual state in the
 * ColorStates group and is also written to a static member of ComboColorPicker, so that value is
 * shared beyond this one instance.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

using SellaNex.Composer.Controls.Utilities;
using System.Windows.Media;

namespace SellaNex.Composer.Controls
{
    /// <summary>
    /// The two visual state names must match the ColorPickerStates member names, because state
    /// switches pass the enum's ToString() straight to VisualStateManager.
    /// </summary>
    [TemplatePart(Name = "PART_ColorMap", Type = typeof(ColorMap))]
    [TemplatePart(Name = "PART_ColorBar", Type = typeof(ColorBar))]
    [TemplatePart(Name = "PART_TextBoxWithHexaValue", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_ButtonCurrentColor", Type = typeof(Button))]
    [TemplateVisualState(Name = "RedGreenBlue", GroupName = "ColorStates")]
    [TemplateVisualState(Name = "HueSaturationValue", GroupName = "ColorStates")]
    public class ColorPicker : Control
    {
        #region UI elements

        /// <summary>
        /// Each part stays null when the template has no element of that name, so every use below
        /// either checks for null or runs only from a handler attached after such a check.
        /// </summary>
        private ColorMap m_refPART_ColorMap;
        private ColorBar m_refPART_ColorBar;
        private TextBox m_refPART_TextBoxWithHexaValue;
        private Button m_refPART_ButtonCurrentColor;

        #endregion

        #region Dependency properties and CLR properties

        /// <summary>
        /// Defaults to RedGreenBlue; the change callback only fires when the value actually
        /// differs.
        /// </summary>
        public static readonly DependencyProperty CurrentStateProperty =
            DependencyProperty.Register("CurrentState", typeof(ColorPickerStates), typeof(ColorPicker), new FrameworkPropertyMetadata(ColorPickerStates.RedGreenBlue, OnCurrentStateChanged));

        public ColorPickerStates CurrentState
        {
            get { return (ColorPickerStates)GetValue(CurrentStateProperty); }
            set { SetValue(CurrentStateProperty, value); }
        }

        private static void OnCurrentStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker refColorPicker = (ColorPicker)d;
            ColorPickerStates refOldValue = (ColorPickerStates)e.OldValue;
            ColorPickerStates refNewValue = refColorPicker.CurrentState;

            refColorPicker.OnCurrentStateChanged(refOldValue, refNewValue);
        }

        /// <summary>
        /// The shared ComboColorPicker.GlobalColorPickerState is written before the state switch,
        /// so whichever picker changes state last decides that value; this switch is animated,
        /// unlike the one in OnLoaded.
        /// </summary>
        protected virtual void OnCurrentStateChanged(ColorPickerStates oldCurrentState, ColorPickerStates newCurrentState)
        {
            ComboColorPicker.GlobalColorPickerState = newCurrentState;
            
            VisualStateManager.GoToState(this, newCurrentState.ToString(), true);
        }

        /// <summary>
        /// Defaults to transparent black (all channels 0); every later change, not only the first,
        /// runs ResetToInitialColor and overwrites the current SelectedColor.
        /// </summary>
        public static readonly DependencyProperty InitialColorProperty =
            DependencyProperty.Register("InitialColor", typeof(System.Windows.Media.Color), typeof(ColorPicker), new UIPropertyMetadata(System.Windows.Media.Color.FromArgb(0, 0, 0, 0), OnInitialColorChanged));

        public System.Windows.Media.Color InitialColor
        {
            get { return (System.Windows.Media.Color)GetValue(InitialColorProperty); }
            set { SetValue(InitialColorProperty, value); }
        }

        private static void OnInitialColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker colorPicker = o as ColorPicker;
            if (colorPicker != null)
                colorPicker.OnInitialColorChanged((System.Windows.Media.Color)e.OldValue, (System.Windows.Media.Color)e.NewValue);
        }

        protected virtual void OnInitialColorChanged(System.Windows.Media.Color oldValue, System.Windows.Media.Color newValue)
        {
            ResetToInitialColor();
        }

        /// <summary>
        /// The default NotifiedColor is created once in the metadata, so the constructor gives
        /// each picker its own instance instead of sharing that one.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(NotifiedColor), typeof(ColorPicker), new UIPropertyMetadata(new NotifiedColor()));

        public NotifiedColor SelectedColor
        {
            get { return (NotifiedColor)GetValue(SelectedColorProperty); }
            private set { SetValue(SelectedColorProperty, value); }
        }

        /// <summary>
        /// Defaults to opaque white; because WPF skips the callback for an equal value, assigning
        /// the same colour twice raises NewColorChanged only once.
        /// </summary>
        public static readonly DependencyProperty NewColorProperty =
            DependencyProperty.Register("NewColor", typeof(System.Windows.Media.Color), typeof(ColorPicker), new FrameworkPropertyMetadata(System.Windows.Media.Color.FromArgb(255, 255, 255, 255), OnNewColorChanged));

        public System.Windows.Media.Color NewColor
        {
            get { return (System.Windows.Media.Color)GetValue(NewColorProperty); }
            set { SetValue(NewColorProperty, value); }
        }

        private static void OnNewColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker refColorPicker = (ColorPicker)d;
            System.Windows.Media.Color refOldNewColor = (System.Windows.Media.Color)e.OldValue;
            System.Windows.Media.Color refNewNewColor = refColorPicker.NewColor;

            refColorPicker.OnNewColorChanged(refOldNewColor, refNewNewColor);
        }

        protected virtual void OnNewColorChanged(System.Windows.Media.Color oldNewColor, System.Windows.Media.Color newNewColor)
        {
            #region Raiser l'évènement de changement de la nouvelle couleur NewColorChanged

            this.RaiseNewColorChangedEvent();

            #endregion
        }

        /// <summary>
        /// Plain flag with no callback; CloseColorOptions is the only code here that sets it, and
        /// it only clears it.
        /// </summary>
        public static readonly DependencyProperty IsOpenedColorOptionsProperty =
            DependencyProperty.Register("IsOpenedColorOptions", typeof(bool), typeof(ColorPicker), new FrameworkPropertyMetadata(false));

        public bool IsOpenedColorOptions
        {
            get { return (bool)GetValue(IsOpenedColorOptionsProperty); }
            set { SetValue(IsOpenedColorOptionsProperty, value); }
        }

        #endregion

        #region Evènements

        /// <summary>
        /// Identifies the NewColorChanged routed event.
        /// </summary>
        public static readonly RoutedEvent NewColorChangedEvent = EventManager.RegisterRoutedEvent(
            "NewColorChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColorPicker));
        /// <summary>
        /// Occurs when the NewColor property is changed.
        /// </summary>
        public event RoutedEventHandler NewColorChanged
        {
            add { this.AddHandler(ColorPicker.NewColorChangedEvent, value); }
            remove { this.RemoveHandler(ColorPicker.NewColorChangedEvent, value); }
        }

        /// <summary>
        /// Raises the NewColorChanged event.
        /// </summary>
        protected RoutedEventArgs RaiseNewColorChangedEvent()
        {
            return RaiseNewColorChangedEvent(this);
        }

        /// <summary>
        /// Raises the NewColorChanged event.
        /// </summary>
        internal static RoutedEventArgs RaiseNewColorChangedEvent(DependencyObject target)
        {
            // A null target raises nothing and yields null; otherwise the raised args are returned
            // so a caller can inspect them afterwards.
            if (target == null) { return null; }

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = NewColorChangedEvent;

            SellaNex.Events.IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }
        #endregion

        #region Constructeurs

        /// <summary>
        /// Keys the default style to this type, so the theme style for ColorPicker supplies the
        /// template holding the parts above.
        /// </summary>
        static ColorPicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(typeof(ColorPicker)));
        }

        public ColorPicker()
        {
            // Assigned before the design-mode return, so even in the designer the picker never
            // edits the single NotifiedColor held in the property metadata.
            SelectedColor = new NotifiedColor();
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            // Not subscribed in the designer, so no reset or visual state is applied on load
            // there.
            Loaded += this.OnLoaded;
        }

        #endregion

        #region Samples

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // In the designer no parts are captured or hooked, so every part field stays null.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            m_refPART_ColorMap = (ColorMap)GetTemplateChild("PART_ColorMap");

            if (m_refPART_ColorMap != null)
            {
                m_refPART_ColorMap.SelectedColor.PropertyChanged += this.OnPropertyChanged_SelectedColorOfColorMap;
                // The reset here only happens when a colour map part exists.
                ResetToInitialColor();
            }

            m_refPART_ColorBar = (ColorBar)GetTemplateChild("PART_ColorBar");

            m_refPART_TextBoxWithHexaValue = (TextBox)GetTemplateChild("PART_TextBoxWithHexaValue");
            if (m_refPART_TextBoxWithHexaValue != null)
            {
                m_refPART_TextBoxWithHexaValue.PreviewKeyDown += this.OnPreviewKeyDown_TextBoxWithHexaValue;
                m_refPART_TextBoxWithHexaValue.GotKeyboardFocus += this.OnGotKeyboardFocus_TextBoxWithHexaValue;
                m_refPART_TextBoxWithHexaValue.PreviewMouseLeftButtonDown += this.OnPreviewMouseLeftButtonDown_TextBoxWithHexaValue;
            }

            m_refPART_ButtonCurrentColor = (Button)GetTemplateChild("PART_ButtonCurrentColor");
            if (m_refPART_ButtonCurrentColor != null)
                m_refPART_ButtonCurrentColor.Click += this.OnClick_ButtonCurrentColor;
        }

        /// <summary>
        /// WPF can raise Loaded again when the control re-enters the visual tree, so re-attaching
        /// the picker resets the selection to InitialColor. The state is applied with no
        /// transition, so the first display is not animated.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ResetToInitialColor();
            VisualStateManager.GoToState(this, CurrentState.ToString(), false);
        }

        private void OnPreviewKeyDown_TextBoxWithHexaValue(object sender, KeyEventArgs e)
        {
            // Enter moves focus on to the next element, and marking the key handled keeps the
            // TextBox from processing it.
            if (e.Key == Key.Return)
            {
                m_refPART_TextBoxWithHexaValue.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Remède à cause de http://msdn.microsoft.com/en-us/library/aa970778.aspx#textbox_Behavior
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPreviewMouseLeftButtonDown_TextBoxWithHexaValue(object sender, MouseButtonEventArgs e)
        {
            // Walks up visual parents from the clicked element to the nearest TextBox; dep is null
            // when the source is not a UIElement or has no TextBox ancestor.
            DependencyObject dep = e.OriginalSource as UIElement;
            while ((dep != null) && !(dep is TextBox))
            {
                dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
            }
            if (dep != null)
            {
                TextBox text = (TextBox)dep;
                // Only the click that brings focus is swallowed: focusing runs SelectAll through
                // the GotKeyboardFocus handler, and handling the press stops it from placing the
                // caret and clearing that selection. Later clicks work normally.
                if (!text.IsKeyboardFocusWithin)
                {
                    text.Focus();
                    e.Handled = true;
                }
            }
        }

        private void OnGotKeyboardFocus_TextBoxWithHexaValue(object sender, KeyboardFocusChangedEventArgs e)
        {
            SelectAllText();
        }

        private void OnClick_ButtonCurrentColor(object sender, RoutedEventArgs e)
        {
            ResetToInitialColor();
        }

        /// <summary>
        /// Holds the last colour forwarded from the map; it starts as transparent black, so a first
        /// colour with alpha 0 is made opaque.
        /// </summary>
        System.Windows.Media.Color m_refPreviousColor = System.Windows.Media.Color.FromArgb(0, 0, 0, 0);
        private void OnPropertyChanged_SelectedColorOfColorMap(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only "Color" notifications are acted on, and every other property name is ignored.
            if ((m_refPART_ColorMap != null) && (e.PropertyName == "Color"))
            {
                System.Windows.Media.Color currentColor = m_refPART_ColorMap.SelectedColor.Color;

                // A repeated colour is skipped, so NewColor is not rewritten.
                if (m_refPreviousColor != currentColor)
                {
                    #region Pour les couleurs transparentes (Alpha=0), forcer l'alpha à 255

                    // Example: the previous colour is #00000000 and the map reports #00FF0000, so
                    // alpha becomes 255, and #FFFF0000 is written back to the map and forwarded.
                    // If the previous alpha is non-zero, an alpha of 0 passes through unchanged.
                    if (m_refPreviousColor.A == 0 && currentColor.A == 0)
                    {
                        currentColor.A = 255;
                        m_refPART_ColorMap.SelectedColor.Color = currentColor;
                    }

                    #endregion

                    m_refPreviousColor = currentColor;

                    NewColor = currentColor;
                }
            }
        }

        #region Méthodes protégées

        protected void SelectAllText()
        {
            if (m_refPART_TextBoxWithHexaValue != null)
                m_refPART_TextBoxWithHexaValue.SelectAll();
        }

        /// <summary>
        /// Mutates the existing NotifiedColor instead of replacing it, so listeners on its
        /// PropertyChanged are notified of A, R, G, B and Color.
        /// </summary>
        protected void ResetToInitialColor()
        {
            SelectedColor.Color = InitialColor;
        }

        #endregion

        public void CloseColorOptions()
        {
            this.IsOpenedColorOptions = false;
        }

        #endregion
    }
}
