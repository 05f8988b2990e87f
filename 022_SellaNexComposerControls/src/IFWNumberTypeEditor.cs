/*
 * Provides a WPF numeric editor: the user can type a number, drag over a mask, press Up or Down,
 * or turn the mouse wheel, and an arc shows where the value sits between its bounds. MinValue,
 * MaxValue, Value and Accuracy are dependency properties. Their coercion keeps MinValue no greater
 * than MaxValue and Value inside both bounds, and their change callbacks recompute the shared
 * step, display precision and arc mapping. Template parts are looked up in OnApplyTemplate, and
 * their handlers are hooked through flag-guarded initializers that OnLoaded retries and OnUnloaded
 * undoes. Typed text is checked on every change but reaches Value only when the text box loses
 * keyboard focus, while dragging, arrow keys and the wheel set Value directly.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using System.ComponentModel;
using System.Windows.Media;

using Microsoft.Expression.Shapes;

using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.Composer.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Interfaces;
using SellaNex.Presentation.Common.Services;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.Composer.Extensibility.Helpers;

namespace SellaNex.Composer.Controls
{
    /// <summary>
    /// Every one of these parts is fetched with "as" and null-checked before use, so a template may
    /// leave any of them out and the matching feature is just skipped.
    /// </summary>
    [TemplatePart(Name = "PART_ErrorFeedbackOnText", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_BelowMinFeedback", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_AboveMaxFeedback", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_Arc", Type = typeof(Arc))]
    [TemplatePart(Name = "PART_Mask", Type = typeof(FrameworkElement))]
    public class IFWNumberTypeEditor : Control
    {
        #region Private fields

        /// <summary>
        /// Pixels of pointer travel per step while dragging; with 3, a 10-pixel move gives 3 raw
        /// steps before acceleration.
        /// </summary>
        private const double MODIFICATION_THRESHOLD = 3;

        /// <summary>
        /// Pointer position at which the last step was applied; it advances only when a step is
        /// taken, so moves shorter than the threshold add up across MouseMove events.
        /// </summary>
        protected Point m_ptLastPosition = new Point();
        /// <summary>
        /// Where the current drag began, recorded on mouse down.
        /// </summary>
        protected Point m_ptStartPosition = new Point();

        /// <summary>
        /// Template parts resolved in OnApplyTemplate; any of them is null when the template does
        /// not supply it.
        /// </summary>
        protected Arc m_refPART_Arc;
        protected FrameworkElement m_refPART_Mask;
        protected TextBox m_refPART_TextBox;
        protected FrameworkElement m_refPART_ErrorFeedbackOnText;
        protected FrameworkElement m_refPART_BelowMinFeedback;
        protected FrameworkElement m_refPART_AboveMaxFeedback;

        /// <summary>
        /// True from mask press until release or lost capture; OnInputFieldTextChanged checks it so
        /// the text rewritten on each drag step is not validated.
        /// </summary>
        protected bool m_bIsModifyingWithScroll;

        /// <summary>
        /// Slope and offset mapping a value to arc degrees (angle = m_dA * value + m_dB),
        /// recomputed only while both bounds are finite.
        /// </summary>
        protected double m_dA = 1;
        protected double m_dB;

        /// <summary>
        /// Increment applied per drag step, arrow key press and wheel notch; ComputeStep sets it
        /// and it starts at 1.
        /// </summary>
        protected double m_refComputedStep = 1;

        /// <summary>
        /// Decimal digits used to round stepped values; the change handlers cap it at 15.
        /// </summary>
        protected int m_refDesiredPrecision;

        /// <summary>
        /// Set when the text changes while the text box holds keyboard focus; the lost-focus
        /// handler commits the text only when it is true.
        /// </summary>
        protected bool m_bValueChangedSinceGotKeyboardFocus;
        /// <summary>
        /// These two flags stop the same handlers from being attached twice when both
        /// OnApplyTemplate and OnLoaded run the initializers.
        /// </summary>
        protected bool m_bHasMaskBeenInitialized;
        protected bool m_bHasTextBoxBeenInitialized;

        /// <summary>
        /// Window whose PreviewMouseDown is watched while the text box has focus, kept so the
        /// subscription can be removed on focus loss.
        /// </summary>
        protected Window m_refParentWindow;
        #endregion

        #region Dependency properties
        #region MinValue

        public static readonly DependencyProperty MinValueProperty;
        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        private static void OnMinValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWNumberTypeEditor target = (IFWNumberTypeEditor)d;
            double oldMinValue = (double)e.OldValue;
            double newMinValue = target.MinValue;
            target.OnMinValueChanged(oldMinValue, newMinValue);
        }

        /// <summary>
        /// Runs after CoerceMinValue has settled the new bound. The step and the arc slope depend
        /// on both bounds, so they are recomputed first; then Value is coerced again and the
        /// tooltip is redrawn.
        /// </summary>
        protected virtual void OnMinValueChanged(double oldMinValue, double newMinValue)
        {
            //update step & computedStep
            ComputeStep(newMinValue, MaxValue, Accuracy);

            UpdateAffineFunction();
            // Coercing Value again pulls a Value now below the raised bound up to it; otherwise
            // Value would stay out of range until it is next assigned.
            CoerceValue(ValueProperty);
            UpdateMinMaxToolTip();
        }

        /// <summary>
        /// Keeps MinValue from exceeding MaxValue: with MaxValue 10, setting MinValue to 20 stores
        /// 10.
        /// </summary>
        private static object CoerceMinValue(DependencyObject d, object value)
        {
            IFWNumberTypeEditor numBox = (IFWNumberTypeEditor)d;
            double minValue = (double)value;

            if (minValue > numBox.MaxValue)
            {
                minValue = numBox.MaxValue;
            }

            return minValue;
        }
        #endregion

        #region MaxValue

        public static readonly DependencyProperty MaxValueProperty;
        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        private static void OnMaxValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWNumberTypeEditor target = (IFWNumberTypeEditor)d;
            double oldMaxValue = (double)e.OldValue;
            double newMaxValue = target.MaxValue;
            target.OnMaxValueChanged(oldMaxValue, newMaxValue);
        }

        /// <summary>
        /// Same sequence as OnMinValueChanged, for the upper bound.
        /// </summary>
        protected virtual void OnMaxValueChanged(double oldMaxValue, double newMaxValue)
        {
            //update step & computedStep
            ComputeStep(MinValue, newMaxValue, Accuracy);

            UpdateAffineFunction();
            CoerceValue(ValueProperty);
            UpdateMinMaxToolTip();
        }

        /// <summary>
        /// Mirror of CoerceMinValue: a MaxValue below MinValue is raised to MinValue.
        /// </summary>
        private static object CoerceMaxValue(DependencyObject d, object value)
        {
            IFWNumberTypeEditor numBox = (IFWNumberTypeEditor)d;
            double maxValue = (double)value;

            if (maxValue < numBox.MinValue)
            {
                maxValue = numBox.MinValue;
            }

            return maxValue;
        }
        #endregion

        #region Value

        public static readonly DependencyProperty ValueProperty;
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWNumberTypeEditor target = (IFWNumberTypeEditor)d;
            double oldValue = (double)e.OldValue;
            double newValue = target.Value;
            target.OnValueChanged(oldValue, newValue);
        }

        /// <summary>
        /// Refreshes the text and the arc for the new value; nothing here writes back to Value, so
        /// the rounding below only changes what is displayed.
        /// </summary>
        protected virtual void OnValueChanged(double oldValue, double newValue)
        {
            //update desired precision
            m_refDesiredPrecision = Math.Max(IFWMathHelper.GetPrecision(newValue), IFWMathHelper.GetPrecision(Accuracy));
            m_refDesiredPrecision = Math.Min(m_refDesiredPrecision, 15);

            // get rid of round values !
            if (m_refDesiredPrecision > 10)
            {
                // Above 10 digits, rounding two digits earlier is tried, and the rounded number is
                // displayed only if it needs fewer than 8 digits. If GetPrecision counts decimal
                // places, 0.30000000000000004 (capped at 15, rounded to 13) shows as 0.3.
                double tmpValue = Math.Round(newValue, m_refDesiredPrecision - 2);
                if (IFWMathHelper.GetPrecision(tmpValue) < 8)
                {
                    newValue = tmpValue;
                    m_refDesiredPrecision = Math.Max(IFWMathHelper.GetPrecision(tmpValue), IFWMathHelper.GetPrecision(Accuracy));
                    m_refDesiredPrecision = Math.Min(m_refDesiredPrecision, 15);
                }
            }

            //update value in text field
            if (m_refPART_TextBox != null)
            {
                // Setting Text raises TextChanged; during a drag m_bIsModifyingWithScroll keeps
                // that from running validation.
                m_refPART_TextBox.Text = ValueToString(newValue);
            }

            //update arc
            if (m_refPART_Arc != null && MinValue > double.MinValue && MaxValue < double.MaxValue)
            {
                // With MinValue 0 and MaxValue 100 the mapping gives m_dA 3.6 and m_dB 0, so Value
                // 25 draws an arc ending at 90 degrees; an open range leaves the arc as it is.
                m_refPART_Arc.EndAngle = Math.Round(m_dA * newValue + m_dB, 2);
            }
        }

        /// <summary>
        /// Clamps Value into the bounds. NaN fails both comparisons and is returned unchanged, so
        /// the default NaN survives coercion.
        /// </summary>
        private static object CoerceValue(DependencyObject d, object value)
        {
            IFWNumberTypeEditor numBox = (IFWNumberTypeEditor)d;
            double curValue = (double)value;

            if (curValue < numBox.MinValue)
            {
                curValue = numBox.MinValue;
            }
            if (curValue > numBox.MaxValue)
            {
                curValue = numBox.MaxValue;
            }

            return curValue;
        }
        #endregion

        #region Accuracy

        public static readonly DependencyProperty AccuracyProperty;
        public double Accuracy
        {
            get { return (double)GetValue(AccuracyProperty); }
            set { SetValue(AccuracyProperty, value); }
        }

        private static void OnAccuracyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWNumberTypeEditor target = (IFWNumberTypeEditor)d;
            double oldStep = (double)e.OldValue;
            double newStep = target.Accuracy;
            target.OnAccuracyChanged(oldStep, newStep);
        }

        /// <summary>
        /// Updates precision from the current Value and the new accuracy, then the step. Unlike the
        /// bound handlers, it leaves the text, arc and tooltip unchanged until Value changes.
        /// </summary>
        protected virtual void OnAccuracyChanged(double oldAccuracy, double newAccuracy)
        {
            //update desired precision
            m_refDesiredPrecision = Math.Max(IFWMathHelper.GetPrecision(Value), IFWMathHelper.GetPrecision(newAccuracy));
            m_refDesiredPrecision = Math.Min(m_refDesiredPrecision, 15);

            //update step & computedStep
            ComputeStep(MinValue, MaxValue, newAccuracy);
        }

        /// <summary>
        /// Accuracy is passed through as given; no range is enforced here.
        /// </summary>
        private static object CoerceAccuracy(DependencyObject d, object value)
        {
            IFWNumberTypeEditor numBox = (IFWNumberTypeEditor)d;
            return (double)value;
        }
        #endregion

        #region ServicesLocator

        public static readonly DependencyProperty ServicesLocatorProperty;

        /// <summary>
        /// Gets or sets the ServicesLocator property. This dependency property 
        /// indicates the services locator being used.
        /// </summary>
        [Description("Gets or sets the ServicesLocator property. This dependency property indicates the services locator being used.")]
        [Category("IFWNumberTypeEditor Properties")]
        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
            set { SetValue(ServicesLocatorProperty, value); }
        }
        #endregion
        #endregion

        #region Construction/Destruction

        /// <summary>
        /// Registers open bounds (double.MinValue and double.MaxValue), a NaN Value and Accuracy 1.
        /// The arc, step and tooltip code test these bound sentinels to detect an unbounded range.
        /// </summary>
        static IFWNumberTypeEditor()
        {
            #region Register dependency properties
            MinValueProperty = DependencyProperty.Register("MinValue",
                typeof(double),
                typeof(IFWNumberTypeEditor),
                new FrameworkPropertyMetadata(double.MinValue, OnMinValueChanged, CoerceMinValue));

            MaxValueProperty = DependencyProperty.Register("MaxValue",
                typeof(double),
                typeof(IFWNumberTypeEditor),
                new FrameworkPropertyMetadata(double.MaxValue, OnMaxValueChanged, CoerceMaxValue));

            ValueProperty = DependencyProperty.Register("Value",
                typeof(double),
                typeof(IFWNumberTypeEditor),
                new FrameworkPropertyMetadata(double.NaN, OnValueChanged, CoerceValue));

            AccuracyProperty = DependencyProperty.Register("Accuracy",
                typeof(double),
                typeof(IFWNumberTypeEditor),
                new FrameworkPropertyMetadata(1d, OnAccuracyChanged, CoerceAccuracy));

            ServicesLocatorProperty = DependencyProperty.Register("ServicesLocator",
                typeof(IIFWServicesLocator),
                typeof(IFWNumberTypeEditor),
                new FrameworkPropertyMetadata(null));
            #endregion

            // Makes WPF look up the default style keyed by this type, and that style supplies the
            // template parts.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWNumberTypeEditor), new FrameworkPropertyMetadata(typeof(IFWNumberTypeEditor)));
        }

        /// <summary>
        /// Loaded and Unloaded attach and detach the part handlers, so a control removed from the
        /// tree and added back is hooked again.
        /// </summary>
        public IFWNumberTypeEditor()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Outside design mode, resolves the parts and hooks the mask and text box unless an
        /// earlier initialization still holds; the feedback parts start collapsed. In design mode
        /// no part is resolved, so the template shows without interaction.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                m_refPART_Arc = GetTemplateChild("PART_Arc") as Arc;
                if (m_refPART_Arc != null)
                {
                    // Start angle 0 matches the affine mapping, which sends MinValue to 0 and
                    // MaxValue to 360 degrees.
                    m_refPART_Arc.StartAngle = 0;
                    if (MinValue > double.MinValue && MaxValue < double.MaxValue)
                    {
                        // Compute Linear function
                        UpdateAffineFunction();
                        m_refPART_Arc.EndAngle = Math.Round(m_dA * Value + m_dB, 2);
                    }
                }

                m_refPART_Mask = GetTemplateChild("PART_Mask") as FrameworkElement;
                if (!m_bHasMaskBeenInitialized)
                {
                    InitializeMask();
                }

                m_refPART_TextBox = GetTemplateChild("PART_TextBox") as TextBox;
                if (!m_bHasTextBoxBeenInitialized)
                {
                    InitializeTextBox();
                }

                m_refPART_ErrorFeedbackOnText = GetTemplateChild("PART_ErrorFeedbackOnText") as FrameworkElement;
                if (m_refPART_ErrorFeedbackOnText != null)
                {
                    m_refPART_ErrorFeedbackOnText.Visibility = Visibility.Collapsed;
                }

                m_refPART_BelowMinFeedback = GetTemplateChild("PART_BelowMinFeedback") as FrameworkElement;
                if (m_refPART_BelowMinFeedback != null)
                {
                    m_refPART_BelowMinFeedback.Visibility = Visibility.Collapsed;
                }

                m_refPART_AboveMaxFeedback = GetTemplateChild("PART_AboveMaxFeedback") as FrameworkElement;
                if (m_refPART_AboveMaxFeedback != null)
                {
                    m_refPART_AboveMaxFeedback.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// OnUnloaded clears the initializer flags, so this re-attaches the handlers on every load;
        /// if OnApplyTemplate already ran them, the flags turn these calls into no-ops.
        /// </summary>
        protected virtual void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (!m_bHasMaskBeenInitialized)
            {
                InitializeMask();
            }

            if (!m_bHasTextBoxBeenInitialized)
            {
                InitializeTextBox();
            }
        }

        /// <summary>
        /// Hooks the drag, capture and wheel handlers on the mask and sets its tooltip. The flag is
        /// set only when the mask exists, so a later call can still succeed.
        /// </summary>
        protected void InitializeMask()
        {
            if (m_refPART_Mask != null)
            {
                m_refPART_Mask.MouseLeftButtonDown += OnMaskMouseLeftButtonDown;
                m_refPART_Mask.MouseMove += OnMaskMouseMove;
                m_refPART_Mask.MouseLeftButtonUp += OnMaskMouseLeftButtonUp;
                m_refPART_Mask.LostMouseCapture += OnMaskLostMouseCapture;
                m_refPART_Mask.MouseWheel += OnMouseWheel;

                m_refPART_Mask.Cursor = Cursors.SizeWE;

                UpdateMinMaxToolTip();

                m_bHasMaskBeenInitialized = true;
            }
        }

        /// <summary>
        /// Fills the text before hooking TextChanged, so the first text is not validated. A Value
        /// that IsValidNumeric rejects shows as empty text.
        /// </summary>
        protected void InitializeTextBox()
        {
            if (m_refPART_TextBox != null)
            {
                if (IFWMathHelper.IsValidNumeric(Value))
                {
                    m_refPART_TextBox.Text = ValueToString(Value);
                }
                else
                {
                    m_refPART_TextBox.Text = "";
                }

                m_refPART_TextBox.TextChanged += OnInputFieldTextChanged;
                m_refPART_TextBox.GotKeyboardFocus += OnInputFieldGotKeyboardFocus;
                m_refPART_TextBox.LostKeyboardFocus += OnInputFieldLostKeyboardFocus;

                m_refPART_TextBox.MouseDoubleClick += OnInputFieldMouseDoubleClick;
                m_refPART_TextBox.PreviewMouseLeftButtonDown += OnInputFieldPreviewMouseLeftButtonDown;
                m_refPART_TextBox.PreviewKeyDown += OnInputFieldPreviewKeyDown;

                m_refPART_TextBox.MouseWheel += OnMouseWheel;

                m_bHasTextBoxBeenInitialized = true;
            }
        }

        /// <summary>
        /// Detaches the handlers the initializers attached and clears their flags, so the next
        /// Loaded attaches them once again.
        /// </summary>
        protected virtual void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (m_refPART_TextBox != null)
            {
                m_refPART_TextBox.TextChanged -= OnInputFieldTextChanged;
                m_refPART_TextBox.GotKeyboardFocus -= OnInputFieldGotKeyboardFocus;
                m_refPART_TextBox.LostKeyboardFocus -= OnInputFieldLostKeyboardFocus;

                m_refPART_TextBox.MouseDoubleClick -= OnInputFieldMouseDoubleClick;
                m_refPART_TextBox.PreviewMouseLeftButtonDown -= OnInputFieldPreviewMouseLeftButtonDown;
                m_refPART_TextBox.PreviewKeyDown -= OnInputFieldPreviewKeyDown;

                m_refPART_TextBox.MouseWheel -= OnMouseWheel;

                m_bHasTextBoxBeenInitialized = false;
            }

            if (m_refPART_Mask != null)
            {
                m_refPART_Mask.MouseLeftButtonDown -= OnMaskMouseLeftButtonDown;
                m_refPART_Mask.MouseMove -= OnMaskMouseMove;
                m_refPART_Mask.MouseLeftButtonUp -= OnMaskMouseLeftButtonUp;
                m_refPART_Mask.LostMouseCapture -= OnMaskLostMouseCapture;
                m_refPART_Mask.MouseWheel -= OnMouseWheel;

                m_bHasMaskBeenInitialized = false;
            }
        }


        /// <summary>
        /// Forwards focus to the text box, so focusing the control lands in the editable field.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            if (m_refPART_TextBox != null)
            {
                Keyboard.Focus(m_refPART_TextBox);
            }
        }

        /// <summary>
        /// Starts a drag only when no element holds mouse capture. One-record undo mode is enabled
        /// here and disabled on release or lost capture, bracketing the whole drag.
        /// </summary>
        protected virtual void OnMaskMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.Captured == null)
            {
                Mouse.Capture(m_refPART_Mask);

                UndoHelper.EnableOneRecordMode(ServicesLocator, "Start value modification using graphical interactor");

                m_ptStartPosition = e.GetPosition(m_refPART_Mask);
                m_ptLastPosition = m_ptStartPosition;

                // Clearing focus runs the lost-focus handler, which commits any typed text before
                // the drag starts stepping from Value.
                if (m_refPART_TextBox != null && Keyboard.FocusedElement == m_refPART_TextBox)
                {
                    Keyboard.ClearFocus();
                }

                // A Value that is not valid numeric is replaced by 0, so the steps have a number
                // to add to.
                if (!IFWMathHelper.IsValidNumeric(Value))
                {
                    Value = 0;
                }

                m_bIsModifyingWithScroll = true;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Turns pointer travel since the last applied step into whole steps along the dominant
        /// axis: moving right or up raises the value, moving left or down lowers it.
        /// </summary>
        protected void OnMaskMouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.Captured == m_refPART_Mask)
            {
                Point ptCurrentPosition = e.GetPosition(m_refPART_Mask);

                double dX = ptCurrentPosition.X - m_ptLastPosition.X;
                double dY = ptCurrentPosition.Y - m_ptLastPosition.Y;

                int iStep = 0;

                if (Math.Abs(dX) > Math.Abs(dY))
                {
                    if (Math.Abs(dX) >= MODIFICATION_THRESHOLD)
                    {
                        // Truncates toward zero, so 7 pixels give 2 steps. Below the threshold
                        // iStep stays 0 and travel keeps building up; once steps are applied, the
                        // last position jumps to the pointer and the remainder is dropped.
                        iStep = (int)(dX / MODIFICATION_THRESHOLD);
                    }
                }
                else
                {
                    if (Math.Abs(dY) >= MODIFICATION_THRESHOLD)
                    {
                        // Screen Y grows downward, so the sign is flipped to make upward drags
                        // increase the value.
                        iStep = (int)((-dY) / MODIFICATION_THRESHOLD);
                    }
                }

                if (Math.Abs(iStep) >= 1)
                {
                    // Fast moves accelerate: 5 steps become 10, 3 become 6, and 6 become 12, which
                    // then exceeds 10 and becomes 60. One or two steps are used as they are.
                    if (Math.Abs(iStep) > 2)
                    {
                        iStep *= 2;
                    }
                    if (Math.Abs(iStep) > 10)
                    {
                        iStep *= 5;
                    }

                    // Clamped and rounded before assignment. Coercion would clamp too, but
                    // rounding to m_refDesiredPrecision keeps repeated steps from gaining
                    // floating-point tails.
                    double dNewValue = Value + iStep * m_refComputedStep;

                    dNewValue = Math.Max(dNewValue, MinValue);
                    dNewValue = Math.Min(dNewValue, MaxValue);

                    dNewValue = Math.Round(dNewValue, m_refDesiredPrecision);

                    Value = dNewValue;

                    m_ptLastPosition = ptCurrentPosition;
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Ends the drag. The flag is cleared before capture is released, so the LostMouseCapture
        /// raised by Mouse.Capture(null) finds it false and does not disable one-record mode a
        /// second time.
        /// </summary>
        protected virtual void OnMaskMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.Captured == m_refPART_Mask)
            {
                UndoHelper.DisableOneRecordMode(ServicesLocator, null);
                m_bIsModifyingWithScroll = false;
                Mouse.Capture(null);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Covers capture lost without a button release on the mask, closing the undo bracket
        /// opened on mouse down.
        /// </summary>
        protected virtual void OnMaskLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (m_bIsModifyingWithScroll)
            {
                UndoHelper.DisableOneRecordMode(ServicesLocator, null);
                m_bIsModifyingWithScroll = false;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Checks the text as it is typed without touching Value. Blank text shows nothing,
        /// unparsable text shows the text error, and an out-of-range number shows the text error
        /// plus the below-min or above-max part. With MinValue 0, "-5" shows the error and
        /// below-min parts.
        /// </summary>
        protected void OnInputFieldTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!m_bIsModifyingWithScroll && m_refPART_TextBox != null)
            {
                HideErrorFeedbacks();

                double dNewValue = 0;

                // Parsing tries the current culture first and falls back to the invariant culture
                // only if that fails; NumberStyles.Any also admits group separators, currency
                // symbols and exponents.
                if (double.TryParse(m_refPART_TextBox.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out dNewValue) ||
                    double.TryParse(m_refPART_TextBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out dNewValue))
                {
                    if ((dNewValue < MinValue) || (dNewValue > MaxValue))
                    {
                        if (m_refPART_ErrorFeedbackOnText != null)
                        {
                            m_refPART_ErrorFeedbackOnText.Visibility = Visibility.Visible;
                        }
                        if (dNewValue < MinValue && m_refPART_BelowMinFeedback != null)
                        {
                            m_refPART_BelowMinFeedback.Visibility = Visibility.Visible;
                        }
                        if (dNewValue > MaxValue && m_refPART_AboveMaxFeedback != null)
                        {
                            m_refPART_AboveMaxFeedback.Visibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    if (!String.IsNullOrWhiteSpace(m_refPART_TextBox.Text))
                    {
                        if (m_refPART_ErrorFeedbackOnText != null)
                        {
                            m_refPART_ErrorFeedbackOnText.Visibility = Visibility.Visible;
                        }
                    }
                }
            }

            // Recorded for any text change while the text box holds focus, including text
            // rewritten from Value by arrow keys.
            if ((m_refPART_TextBox != null) && (m_refPART_TextBox.IsKeyboardFocused))
            {
                m_bValueChangedSinceGotKeyboardFocus = true;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Watches the parent window for mouse presses, so a click elsewhere can move focus away
        /// and commit. Existing text is selected so typing replaces it.
        /// </summary>
        protected virtual void OnInputFieldGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            m_refParentWindow = IFWVisualHelper.FindAncestor<Window>(this);
            if (m_refParentWindow != null)
            {
                m_refParentWindow.PreviewMouseDown += OnParentWindowPreviewMouseDown;
            }

            //empty => hide error, do nothing else
            if (String.IsNullOrEmpty(m_refPART_TextBox.Text))
            {
                if (m_refPART_ErrorFeedbackOnText != null)
                {
                    m_refPART_ErrorFeedbackOnText.Visibility = Visibility.Collapsed;
                }
            }
            //not empty => select all text
            else
            {
                SelectAllText();
            }

            // Reset on each focus gain, so only edits made during this focus session lead to a
            // commit.
            m_bValueChangedSinceGotKeyboardFocus = false;
        }

        /// <summary>
        /// Commits edited text. A parsed number is assigned to Value, which coercion clamps, and
        /// the text is then rebuilt from the stored Value, so typing 150 with MaxValue 100 leaves
        /// 100 in both. Blank text leaves Value unchanged and shows the text error.
        /// </summary>
        protected virtual void OnInputFieldLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (m_refParentWindow != null)
            {
                m_refParentWindow.PreviewMouseDown -= OnParentWindowPreviewMouseDown;
                m_refParentWindow = null;
            }

            if (m_refPART_TextBox != null)
            {
                if (m_bValueChangedSinceGotKeyboardFocus)
                {
                    double dNewValue = 0;

                    if (double.TryParse(m_refPART_TextBox.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out dNewValue) ||
                        double.TryParse(m_refPART_TextBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out dNewValue))
                    {
                        Value = dNewValue;
                        // Needed because assigning a value equal to the current one raises no
                        // change callback; typing "5.0" over 5, or 150 over a clamped 100, would
                        // otherwise stay on screen.
                        m_refPART_TextBox.Text = ValueToString(Value);
                    }
                    else if (String.IsNullOrWhiteSpace(m_refPART_TextBox.Text) && (m_refPART_ErrorFeedbackOnText != null))
                    {
                        m_refPART_ErrorFeedbackOnText.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Moves keyboard focus out of the text box when a press starts outside this control, which
        /// runs the lost-focus commit; a source that is not a FrameworkElement is treated as
        /// outside. If the text box is gone, the subscription is dropped.
        /// </summary>
        protected void OnParentWindowPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (m_refPART_TextBox != null)
            {
                if (e.OriginalSource is FrameworkElement)
                {
                    FrameworkElement originalSource = (e.OriginalSource as FrameworkElement);
                    if (originalSource != this && !(e.OriginalSource as FrameworkElement).IsDescendantOf(this))
                    {
                        m_refPART_TextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    }
                }
                else
                {
                    m_refPART_TextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
            else
            {
                if (m_refParentWindow != null)
                {
                    m_refParentWindow.PreviewMouseDown -= OnParentWindowPreviewMouseDown;
                    m_refParentWindow = null;
                }
            }
        }

        protected void OnInputFieldMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SelectAllText();
        }

        //selects all in an "excel-like" way => no selection if not having focus
        protected void OnInputFieldPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Walks up from the clicked element to the enclosing TextBox. On the click that gives
            // it focus, the press is marked handled, so no caret is placed and the select-all from
            // GotKeyboardFocus stays.
            DependencyObject depObj = e.OriginalSource as UIElement;
            while (depObj != null && !(depObj is TextBox))
            {
                depObj = VisualTreeHelper.GetParent(depObj);
            }

            if (depObj != null)
            {
                TextBox textBox = (TextBox)depObj;
                if (!textBox.IsKeyboardFocusWithin)
                {
                    textBox.Focus();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Enter moves focus on, which commits the text through the lost-focus handler. Up and Down
        /// change Value by one computed step and rely on coercion for the bounds; the new Value
        /// rewrites the text, replacing any uncommitted typing.
        /// </summary>
        protected void OnInputFieldPreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    {
                        m_refPART_TextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        e.Handled = true;
                        break;
                    }
                case Key.Up:
                    {
                        Value = Math.Round(Value + m_refComputedStep, m_refDesiredPrecision);
                        e.Handled = true;
                        break;
                    }
                case Key.Down:
                    {
                        Value = Math.Round(Value - m_refComputedStep, m_refDesiredPrecision);
                        e.Handled = true;
                        break;
                    }
            }
        }

        /// <summary>
        /// Shared by the mask and the text box: a negative Delta lowers and a positive one raises
        /// Value by one computed step, clamped and rounded like a drag step.
        /// </summary>
        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            double dNewValue = 0;

            if (e.Delta < 0)
            {
                dNewValue = Math.Max(Value - m_refComputedStep, MinValue);
            }
            else if (e.Delta > 0)
            {
                dNewValue = Math.Min(Value + m_refComputedStep, MaxValue);
            }

            dNewValue = Math.Round(dNewValue, m_refDesiredPrecision);
            Value = dNewValue;

            e.Handled = true;
        }

        /// <summary>
        /// Maps MinValue to 0 and MaxValue to 360 degrees: with MinValue -50 and MaxValue 50, m_dA
        /// is 3.6 and m_dB is 180, so Value 0 draws a half arc. Open ranges keep the previous
        /// coefficients.
        /// </summary>
        protected void UpdateAffineFunction()
        {
            if (MinValue > double.MinValue && MaxValue < double.MaxValue)
            {
                // Compute Linear function
                m_dA = (360 - 0) / (MaxValue - MinValue);
                m_dB = 360 - (m_dA * MaxValue);
            }
        }

        /// <summary>
        /// TextChanged calls this before checking the text again, so indicators from earlier text
        /// are cleared first.
        /// </summary>
        protected void HideErrorFeedbacks()
        {
            if (m_refPART_ErrorFeedbackOnText != null)
            {
                m_refPART_ErrorFeedbackOnText.Visibility = Visibility.Collapsed;
            }
            if (m_refPART_BelowMinFeedback != null)
            {
                m_refPART_BelowMinFeedback.Visibility = Visibility.Collapsed;
            }
            if (m_refPART_AboveMaxFeedback != null)
            {
                m_refPART_AboveMaxFeedback.Visibility = Visibility.Collapsed;
            }
        }

        protected void SelectAllText()
        {
            if (m_refPART_TextBox != null)
            {
                m_refPART_TextBox.SelectAll();
            }
        }
        #endregion

        #region Utils
        //not testing XmlConvert.ToString cause we do not need absolute precision (compared to what we need to save in XmlModel)
        protected string ValueToString(double value)
        {
            // Pads with trailing zeros up to the accuracy's decimal places when the value has
            // fewer. If GetPrecision gives 2 for 0.01 and 0 for 2, Accuracy 0.01 formats 2 with
            // "0.00" as "2.00". A value with at least as many digits, or an accuracy with none,
            // uses the culture's default formatting.
            int iPrecisionValue = IFWMathHelper.GetPrecision(value);
            int iPrecisionStep = IFWMathHelper.GetPrecision(Accuracy);

            if (iPrecisionValue >= iPrecisionStep || iPrecisionStep == 0)
            {
                return value.ToString(CultureInfo.CurrentCulture);
            }

            string Format = "0.";
            for (int i = 0; i < iPrecisionStep; i++)
            {
                Format += "0";
            }

            return value.ToString(Format, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Open or invalid bounds, or an accuracy of 1 or more, use the accuracy itself as the
        /// step. Otherwise the step is a 360th of the range, no smaller than the accuracy and
        /// rounded to the accuracy's digits. With range 0 to 10 and accuracy 0.01 (2 digits),
        /// 10/360 ≈ 0.0278 rounds to 0.03, about 333 steps across the range.
        /// </summary>
        protected void ComputeStep(double minValue, double maxValue, double accuracy)
        {
            if (!IFWMathHelper.IsValidNumeric(minValue) || IFWMathHelper.Equal(minValue, double.MinValue))
            {
                m_refComputedStep = accuracy;
                return;
            }
            if (!IFWMathHelper.IsValidNumeric(maxValue) || IFWMathHelper.Equal(maxValue, double.MaxValue))
            {
                m_refComputedStep = accuracy;
                return;
            }

            if (accuracy >= 1)
            {
                m_refComputedStep = accuracy;
            }
            else
            {
                m_refComputedStep = Math.Abs(maxValue - minValue) / 360d;
                m_refComputedStep = Math.Max(m_refComputedStep, accuracy);

                //test how many significant digits computedStep has compared with the practical accuracy
                int iPreciseStepPrecision = IFWMathHelper.GetPrecision(accuracy);
                int iComputedStepPrecision = IFWMathHelper.GetPrecision(m_refComputedStep);
                if (iComputedStepPrecision > iPreciseStepPrecision)
                {
                    m_refComputedStep = Math.Round(m_refComputedStep, iPreciseStepPrecision, MidpointRounding.AwayFromZero);
                }
            }
        }

        /// <summary>
        /// Shows "Min:… - Max:…" on the mask when both bounds are finite, formatted like the text;
        /// IsHitTestVisible false keeps the tooltip from catching the mouse. With open bounds any
        /// existing tooltip stays.
        /// </summary>
        protected virtual void UpdateMinMaxToolTip()
        {
            if (m_refPART_Mask == null)
            {
                return;
            }

            if (MinValue > double.MinValue && MaxValue < double.MaxValue)
            {
                ToolTip tooltip = new ToolTip();
                tooltip.Content = "Min:" + ValueToString(MinValue) + " - Max:" + ValueToString(MaxValue);
                tooltip.IsHitTestVisible = false;

                m_refPART_Mask.ToolTip = tooltip;
            }
        }
        #endregion
    }
}
