/*
 * A slide-to-confirm button. The user drags a thumb along a track in the configured Direction.
 * Releasing it at or past ValidationThreshold of the travel raises Validated, Click and the bound
 * Command, and then the thumb animates back to its start. Mouse events on the template's thumb and
 * the multitouch Translate command both feed OnInputDeviceDown, OnInputDeviceMove and
 * OnInputDeviceUp, which share the position fields and one TranslateTransform. UpdateSizes must
 * have run with both template parts present before a drag, since it sets the axis, sign
 * coefficient and travel length the drag math relies on. Pressed and validation-feedback states
 * are exposed as read-only properties that switch visual states.
 */
#region Using directives

using SellaNex.Input;
using SellaNex.Commands;
using SellaNex.Events;
using SellaNex.MGRE.Gestures;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

#endregion

namespace SellaNex.Controls.Common
{
    #region TemplateParts and VisualStates

    // The template should supply a track and a thumb element. The visual states listed here are
    // the ones the IsPressed and IsValidationFeedbackVisible change callbacks switch to.
    [TemplateVisualState(GroupName = "ThumbStates", Name = "Released")]
    [TemplatePart(Name = "PART_Track", Type = typeof(FrameworkElement))]
    [TemplateVisualState(GroupName = "ThumbStates", Name = "Pressed")]
    [TemplatePart(Name = "PART_Thumb", Type = typeof(FrameworkElement))]
    [TemplateVisualState(GroupName = "ValidationFeedbackStates", Name = "ValidationFeedbackOn")]
    [TemplateVisualState(GroupName = "ValidationFeedbackStates", Name = "ValidationFeedbackOff")]

    #endregion
    public class IFWSliderButton : IFWButton, IDisposable
    {
        #region Constructors

        static IFWSliderButton()
        {
            Type ownerType = typeof(IFWSliderButton);
            // Overriding the default style key makes WPF look up the theme style keyed by
            // IFWSliderButton instead of the one inherited from IFWButton.
            DefaultStyleKeyProperty.OverrideMetadata(ownerType, new FrameworkPropertyMetadata(ownerType));
        }

        public IFWSliderButton()
        {
            // One transform instance is created per control and kept for its lifetime.
            // InitializePARTs assigns it to each new thumb, and all drag and animation code writes
            // to it.
            m_thumbTranslation = new TranslateTransform();
            // Translate gesture commands routed to this control go through the same down, move and
            // up logic as the mouse handlers.
            CommandBinding translateBinding = new CommandBinding(MultitouchGestureCommands.Translate, ExecuteTranslateSliderCommand);
            CommandBindings.Add(translateBinding);
            // Sizes are recomputed on load and on every resize because ActualWidth and
            // ActualHeight stay zero until layout has run.
            this.Loaded += OnLoaded;
            this.SizeChanged += OnSizeChanged;
        }

        /// <summary>
        /// Called when [loaded].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateSizes();
        }
        /// <summary>
        /// Called when [size changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.SizeChangedEventArgs"/> instance containing the event data.</param>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateSizes();
        }
        /// <summary>
        /// Called when [thumb mouse down].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void OnThumbMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A drag starts here only for a left-button press that
            // IFWInputHelpers.MouseEventIsNotATouch accepts. Other presses are still marked
            // handled below.
            if (e.LeftButton == MouseButtonState.Pressed &&
                e.ChangedButton == MouseButton.Left &&
                IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                try
                {
                    // The position is taken relative to the whole control rather than the thumb,
                    // so it does not shift as the thumb itself is translated.
                    Point position = e.MouseDevice.GetPosition(this);
                    OnInputDeviceDown(position.X, position.Y);
                    // Capturing the mouse on the thumb keeps move and up events arriving at the
                    // thumb after the pointer leaves it. The move and up handlers require this
                    // capture.
                    e.MouseDevice.Capture(m_PARTThumb);
                }
                catch (Exception)
                {
                }
            }

            // The event is marked handled whether or not a drag began. Any exception thrown while
            // reading the position or capturing is caught and dropped.
            e.Handled = true;
        }
        /// <summary>
        /// Called when [thumb mouse move].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void OnThumbMouseMove(object sender, MouseEventArgs e)
        {
            // Moves count only while this thumb holds capture and the left button is still down,
            // so merely hovering over the thumb does nothing.
            if (e.MouseDevice.Captured == m_PARTThumb
                && e.LeftButton == MouseButtonState.Pressed
                && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                try
                {
                    Point position = e.MouseDevice.GetPosition(this);
                    OnInputDeviceMove(position.X, position.Y);
                }
                catch (Exception)
                {
                }
            }
            e.Handled = true;
        }
        /// <summary>
        /// Called when [thumb mouse up].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void OnPARTThumbMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A release is processed only for the left button of a drag that holds capture on the
            // thumb.
            if (e.MouseDevice.Captured == m_PARTThumb && e.ChangedButton == MouseButton.Left && e.LeftButton == MouseButtonState.Released && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                try
                {
                    Point position = e.MouseDevice.GetPosition(this);
                    OnInputDeviceUp(position.X, position.Y);
                    // Releasing capture stops mouse events from being routed to the thumb once the
                    // release has been handled.
                    Mouse.Capture(null);
                }
                catch (Exception)
                {
                }
            }
            e.Handled = true;
        }
        /// <summary>
        /// Called when [return animation completed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnReturnAnimationCompleted(object sender, EventArgs e)
        {
            // Stopping the finished animation pins its final offset of 0 as a local value,
            // detaches this handler and re-enables hit testing on the thumb.
            StopThumbAnimation();
        }

        #endregion // Constructors

        #region Direction

        /// <summary>
        /// Direction defaults to Right. The four values handled in UpdateSizes choose the axis and
        /// whether travel runs toward increasing or decreasing coordinates.
        /// </summary>
        public static readonly DependencyProperty DirectionProperty =
                DependencyProperty.Register("Direction", typeof(IFWSliderButtonDirections), typeof(IFWSliderButton), new FrameworkPropertyMetadata(IFWSliderButtonDirections.Right, OnDirectionChanged));

        public IFWSliderButtonDirections Direction
        {
            get { return (IFWSliderButtonDirections)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

        /// <summary>
        /// The static callback forwards to the virtual instance method so subclasses can react. The
        /// new value is read back from the property rather than from e.NewValue.
        /// </summary>
        private static void OnDirectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWSliderButton slider = (IFWSliderButton)d;

            IFWSliderButtonDirections oldDirection = (IFWSliderButtonDirections)e.OldValue;
            IFWSliderButtonDirections newDirection = slider.Direction;

            slider.OnDirectionChanged(oldDirection, newDirection);
        }

        /// <summary>
        /// A direction change only recomputes axis, sign and travel length through UpdateSizes.
        /// </summary>
        protected virtual void OnDirectionChanged(IFWSliderButtonDirections oldDirection, IFWSliderButtonDirections newDirection)
        {
            UpdateSizes();
        }
        #endregion // Direction

        #region ValidationThreshold

        /// <summary>
        /// The fraction of the travel length, default 0.9, that the thumb must reach for a release
        /// to count. For a 240-unit travel, 216 units or more qualifies.
        /// </summary>
        public static readonly DependencyProperty ValidationThresholdProperty =
                DependencyProperty.Register("ValidationThreshold", typeof(double), typeof(IFWSliderButton), new FrameworkPropertyMetadata(0.9));

        public Double ValidationThreshold
        {
            get { return (Double)GetValue(ValidationThresholdProperty); }
            set { SetValue(ValidationThresholdProperty, value); }
        }
        #endregion // ValidationThreshold

        #region ReturnSpeed

        /// <summary>
        /// The speed in layout units per second used by AnimateThumbBack. At the default 1000, a
        /// thumb released 216 units out returns in 216 milliseconds.
        /// </summary>
        public static readonly DependencyProperty ReturnSpeedProperty =
                DependencyProperty.Register("ReturnSpeed", typeof(double), typeof(IFWSliderButton), new FrameworkPropertyMetadata(1000d));

        public Double ReturnSpeed
        {
            get { return (Double)GetValue(ReturnSpeedProperty); }
            set { SetValue(ReturnSpeedProperty, value); }
        }

        #endregion // ReturnSpeed

        #region IsPressed

        /// <summary>
        /// The key is private, so only this class and subclasses, through SetIsPressed, can change
        /// the value, while consumers can still read and bind it.
        /// </summary>
        private static readonly DependencyPropertyKey IsPressedPropertyKey =
                DependencyProperty.RegisterReadOnly("IsPressed", typeof(bool), typeof(IFWSliderButton), new FrameworkPropertyMetadata(false, OnIsPressedChanged));

        public static readonly DependencyProperty IsPressedProperty =
                IsPressedPropertyKey.DependencyProperty;

        public bool IsPressed
        {
            get { return (bool)GetValue(IsPressedProperty); }
        }

        protected void SetIsPressed(bool value)
        {
            SetValue(IsPressedPropertyKey, value);
        }

        private static void OnIsPressedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWSliderButton slider = (IFWSliderButton)d;

            bool oldIsPressed = (bool)e.OldValue;
            bool newIsPressed = slider.IsPressed;

            slider.OnIsPressedChanged(oldIsPressed, newIsPressed);
        }

        /// <summary>
        /// Pressed is entered on the device-down path and Released on device-up, with visual
        /// transitions enabled.
        /// </summary>
        protected virtual void OnIsPressedChanged(bool oldIsPressed, bool newIsPressed)
        {

            if (newIsPressed)
            {
                VisualStateManager.GoToState(this, "Pressed", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "Released", true);
            }
        }
        #endregion // IsPressed

        #region IsValidationFeedbackVisible

        /// <summary>
        /// Read-only like IsPressed. It is true while the thumb sits at or beyond
        /// ValidationThreshold during a drag, and it decides whether the release validates.
        /// </summary>
        private static readonly DependencyPropertyKey IsValidationFeedbackVisiblePropertyKey =
               DependencyProperty.RegisterReadOnly("IsValidationFeedbackVisible", typeof(bool), typeof(IFWSliderButton), new FrameworkPropertyMetadata(false, OnIsValidationFeedbackVisibleChanged));

        public static readonly DependencyProperty IsValidationFeedbackVisibleProperty =
                IsValidationFeedbackVisiblePropertyKey.DependencyProperty;

        public bool IsValidationFeedbackVisible
        {
            get { return (bool)GetValue(IsValidationFeedbackVisibleProperty); }
        }

        protected void SetIsValidationFeedbackVisible(bool value)
        {
            SetValue(IsValidationFeedbackVisiblePropertyKey, value);
        }

        private static void OnIsValidationFeedbackVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWSliderButton slider = (IFWSliderButton)d;

            bool oldIsValidationFeedbackVisible = (bool)e.OldValue;
            bool newIsValidationFeedbackVisible = slider.IsValidationFeedbackVisible;

            slider.OnIsValidationFeedbackVisibleChanged(oldIsValidationFeedbackVisible, newIsValidationFeedbackVisible);
        }

        /// <summary>
        /// Follows the same pattern as OnIsPressedChanged, switching between the
        /// ValidationFeedbackOn and ValidationFeedbackOff states.
        /// </summary>
        protected virtual void OnIsValidationFeedbackVisibleChanged(bool oldIsValidationFeedbackVisible, bool newIsValidationFeedbackVisible)
        {

            if (newIsValidationFeedbackVisible)
            {
                VisualStateManager.GoToState(this, "ValidationFeedbackOn", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "ValidationFeedbackOff", true);
            }
        }

        #endregion // IsValidationFeedbackVisible

        #region Validated Event

        /// <summary>
        /// The event bubbles, so a container can handle Validated from any slider inside it.
        /// </summary>
        public static readonly RoutedEvent ValidatedEvent =
            EventManager.RegisterRoutedEvent("Validated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWSliderButton));


        public event RoutedEventHandler Validated
        {
            add { AddHandler(ValidatedEvent, value); }
            remove { RemoveHandler(ValidatedEvent, value); }
        }

        #region Private Methods

        /// <summary>
        /// A null target returns null and raises nothing. Otherwise the args are returned after
        /// raising, so callers can inspect them once handlers have run.
        /// </summary>
        internal static RoutedEventArgs RaiseValidatedEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = ValidatedEvent;
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return (args);
        }

        protected RoutedEventArgs RaiseValidatedEvent()
        {
            return (RaiseValidatedEvent(this));
        }
        #endregion

        #endregion // Validated Event

        #region Fields

        /// <summary>
        /// These are the template parts found by name in GetTemplatePARTs. Either may be null if
        /// the template lacks it, and the code checks for null before touching them.
        /// </summary>
        protected FrameworkElement m_PARTTrack;
        protected FrameworkElement m_PARTThumb;
        protected TranslateTransform m_thumbTranslation;
        /// <summary>
        /// This field is non-null only while a return animation is running. StopThumbAnimation uses
        /// it to tell whether there is anything to stop.
        /// </summary>
        protected DoubleAnimation m_thumbReturnAnimation;
        /// <summary>
        /// Axis, travel length and sign coefficient are written only by UpdateSizes.
        /// </summary>
        protected Boolean m_isHorizontal;
        protected Double m_trackSize;
        /// <summary>
        /// The virtual position is the raw pointer-derived offset along the travel and can fall
        /// outside the track. The real position is that value clamped to 0 through m_trackSize, and
        /// it is what the transform shows.
        /// </summary>
        protected Double m_thumbRealPosition;
        protected Double m_thumbVirtualPosition;
        /// <summary>
        /// This is the pointer coordinate, already multiplied by the sign, minus the thumb's offset
        /// at press time, so later moves are measured from the grab point.
        /// </summary>
        protected Double m_manipulationStartPosition;
        /// <summary>
        /// The coefficient is +1 when travel runs toward larger coordinates (Right, Down) and -1
        /// toward smaller ones (Left, Up). Multiplying coordinates by it lets every direction use
        /// the same increasing-offset math.
        /// </summary>
        protected Double m_coordinatesCoeff = 1.0;

        #endregion // Fields

        #region Override functions (Base IFWButton Inheritance)

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Handlers are removed from the previous template's parts before the fields are
            // overwritten. Otherwise the old elements would keep calling into this control.
            UnbindFromTemplatePARTs();

            GetTemplatePARTs();

            BindToTemplatePARTs();


            // Initialization runs after binding, so the new thumb gets the shared transform and
            // alignment before sizes are measured.
            InitializePARTs();
        }

        /// <summary>
        /// Called when [touch enter].
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.TouchEventArgs"/> instance containing the event data.</param>
        protected override void OnTouchEnter(TouchEventArgs e)
        {

        }

        /// <summary>
        /// Called when [touch down].
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.TouchEventArgs"/> instance containing the event data.</param>
        protected override void OnTouchDown(TouchEventArgs e)
        {

        }

        /// <summary>
        /// Called when [touch up].
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.TouchEventArgs"/> instance containing the event data.</param>
        protected override void OnTouchUp(TouchEventArgs e)
        {

        }

        /// <summary>
        /// Called when [touch move].
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.TouchEventArgs"/> instance containing the event data.</param>
        protected override void OnTouchMove(TouchEventArgs e)
        {

        }

        /// <summary>
        /// Called when [touch leave].
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.TouchEventArgs"/> instance containing the event data.</param>
        protected override void OnTouchLeave(TouchEventArgs e)
        {

        }

        /// <summary>
        /// Called when [got touch capture].
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.TouchEventArgs"/> instance containing the event data.</param>
        protected override void OnGotTouchCapture(TouchEventArgs e)
        {

        }

        /// <summary>
        /// Called when [lost touch capture].
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.TouchEventArgs"/> instance containing the event data.</param>
        protected override void OnLostTouchCapture(TouchEventArgs e)
        {

        }

        /// <summary>
        /// Called when [mouse enter].
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {

        }

        /// <summary>
        /// Called when [got mouse capture].
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        protected override void OnGotMouseCapture(MouseEventArgs e)
        {

        }

        /// <summary>
        /// Called when [lost mouse capture].
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {

        }

        /// <summary>
        /// Called when [mouse down].
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Called when [mouse move].
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {

        }

        /// <summary>
        /// Called when [mouse up].
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Called when [mouse leave].
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {

        }



        #endregion // Override functions (Button and Base IFWButton Inheritance)

        #region Commands

        /// <summary>
        /// These are the values of MultitouchGestureEventArgs.EventType this control reacts to;
        /// other values are ignored.
        /// </summary>
        private const int GestureStarted = 1;
        private const int GestureEnded = 2;
        private const int GestureUpdated = 4;

        private void ExecuteTranslateSliderCommand(object sender, ExecutedRoutedEventArgs e)
        {
            MultitouchGestureEventArgs args = e.Parameter as MultitouchGestureEventArgs;
            // A parameter of another type, or a gesture with any other name, is ignored.
            if (args != null && args.GestureName == "Translate")
            {
                if (args.EventType == GestureStarted)
                {
                    OnInputDeviceDown(args.Coordinates2D.fX, args.Coordinates2D.fY);
                }
                else if (args.EventType == GestureUpdated)
                {
                    OnInputDeviceMove(args.Coordinates2D.fX, args.Coordinates2D.fY);
                }
                else if (args.EventType == GestureEnded)
                {
                    OnInputDeviceUp(args.Coordinates2D.fX, args.Coordinates2D.fY);
                }
            }
        }

        #endregion Commands

        #region Privates methods

        /// <summary>
        /// Starts a drag by freezing any running return animation where it is and then storing the
        /// grab offset. For Right, a thumb stopped at X=100 and pressed at x=130 gives a start of
        /// 30, so a later move to x=150 puts the thumb at 120.
        /// </summary>
        protected void OnInputDeviceDown(Double x, Double y)
        {
            SetIsPressed(true);

            // Stopping first leaves m_thumbTranslation holding the on-screen offset, which the
            // next line reads.
            StopThumbAnimation();
            m_manipulationStartPosition = m_isHorizontal ? m_coordinatesCoeff * x - m_thumbTranslation.X : m_coordinatesCoeff * y - m_thumbTranslation.Y;
        }

        /// <summary>
        /// Called when an input device moves.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        protected void OnInputDeviceMove(Double x, Double y)
        {
            if (m_isHorizontal)
            {
                m_thumbVirtualPosition = m_coordinatesCoeff * x - m_manipulationStartPosition;
            }
            else
            {
                m_thumbVirtualPosition = m_coordinatesCoeff * y - m_manipulationStartPosition;
            }
            // For Right with a 300-wide track and a 60-wide thumb, travel is 240. A press at x=50
            // on a resting thumb gives start 50, and moving to x=266 gives 216. For Left, a press
            // at x=250 gives start -250, and moving to x=100 gives -100 + 250 = 150.
            m_thumbRealPosition = Math.Min(Math.Max(m_thumbVirtualPosition, 0), m_trackSize);

            UpdateTransform();


            // Feedback is re-evaluated on every move, so dragging back below the threshold turns
            // it off again. In the example, 216 / 240 = 0.9 meets the default.
            if (m_thumbRealPosition / m_trackSize >= ValidationThreshold)
            {
                SetIsValidationFeedbackVisible(true);
            }
            else
            {
                SetIsValidationFeedbackVisible(false);
            }
        }

        /// <summary>
        /// Called when an input device is released.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        protected void OnInputDeviceUp(Double x, Double y)
        {
            // The check reads the flag left by the last move before it is cleared below, so the
            // release coordinates themselves are not tested.
            if (IsValidationFeedbackVisible)
            {
                // The order is Validated first, then a Button.Click routed event raised from this
                // control, then the bound Command with its parameter and target.
                RaiseValidatedEvent();
                RoutedEventArgs argsClick = new RoutedEventArgs();
                argsClick.RoutedEvent = Button.ClickEvent;
                IFWRoutedEventHelper.RaiseEvent(this, argsClick);
                IFWCommandHelper.RaiseCommand(Command, CommandParameter, this, CommandTarget);
            }

            // Whether or not it validated, the control returns to released, turns feedback off and
            // sends the thumb home.
            SetIsPressed(false);
            SetIsValidationFeedbackVisible(false);
            AnimateThumbBack();
        }

        /// <summary>
        /// Detaches the same four handlers that BindToTemplatePARTs attaches, so the two methods
        /// must be kept in step.
        /// </summary>
        protected virtual void UnbindFromTemplatePARTs()
        {
            if (m_PARTThumb != null)
            {
                m_PARTThumb.SizeChanged -= OnSizeChanged;
                m_PARTThumb.MouseDown -= OnThumbMouseDown;
                m_PARTThumb.MouseMove -= OnThumbMouseMove;
                m_PARTThumb.MouseUp -= OnPARTThumbMouseUp;
            }

            if (m_PARTTrack != null)
            {
                m_PARTTrack.SizeChanged -= OnSizeChanged;
            }
        }

        protected virtual void GetTemplatePARTs()
        {
            // The as cast leaves a field null when the named part is missing or is not a
            // FrameworkElement.
            m_PARTTrack = GetTemplateChild("PART_Track") as FrameworkElement;
            m_PARTThumb = GetTemplateChild("PART_Thumb") as FrameworkElement;
        }

        protected virtual void BindToTemplatePARTs()
        {
            if (m_PARTThumb != null)
            {
                // Thumb and track size changes also feed UpdateSizes, because the travel length
                // depends on both.
                m_PARTThumb.SizeChanged += OnSizeChanged;
                m_PARTThumb.MouseDown += OnThumbMouseDown;
                m_PARTThumb.MouseMove += OnThumbMouseMove;
                m_PARTThumb.MouseUp += OnPARTThumbMouseUp;
            }

            if (m_PARTTrack != null)
            {
                m_PARTTrack.SizeChanged += OnSizeChanged;
            }
        }

        protected virtual void InitializePARTs()
        {
            if (m_PARTThumb != null)
            {
                // The thumb renders the shared transform, so an offset written before a template
                // change carries over to the new thumb.
                this.m_PARTThumb.RenderTransform = m_thumbTranslation;

                if (m_PARTThumb != null)
                {
                    // The thumb is aligned to the edge opposite its direction of travel, so an
                    // offset of zero is the starting end; for example, Right aligns it left.
                    if (Direction == IFWSliderButtonDirections.Left)
                    {
                        m_PARTThumb.HorizontalAlignment = HorizontalAlignment.Right;
                    }
                    else if (Direction == IFWSliderButtonDirections.Right)
                    {
                        m_PARTThumb.HorizontalAlignment = HorizontalAlignment.Left;
                    }
                    else if (Direction == IFWSliderButtonDirections.Up)
                    {
                        m_PARTThumb.VerticalAlignment = VerticalAlignment.Bottom;
                    }
                    else if (Direction == IFWSliderButtonDirections.Down)
                    {
                        m_PARTThumb.VerticalAlignment = VerticalAlignment.Top;
                    }
                }
            }
            UpdateSizes();
        }

        protected void UpdateSizes()
        {
            // Without both parts, the previous axis, sign and travel length are kept. Before the
            // first successful call they are vertical, +1 and 0.
            if (m_PARTThumb != null && m_PARTTrack != null)
            {
                switch (this.Direction)
                {
                    case IFWSliderButtonDirections.Left:
                        m_isHorizontal = true;
                        m_coordinatesCoeff = -1d;
                        // Travel is the track length minus the thumb length along the axis, which
                        // is how far the thumb can move: 300 - 60 = 240.
                        m_trackSize = m_PARTTrack.ActualWidth - m_PARTThumb.ActualWidth;
                        break;
                    case IFWSliderButtonDirections.Right:
                        m_isHorizontal = true;
                        m_coordinatesCoeff = 1d;
                        m_trackSize = m_PARTTrack.ActualWidth - m_PARTThumb.ActualWidth;
                        break;
                    case IFWSliderButtonDirections.Up:
                        m_isHorizontal = false;
                        m_coordinatesCoeff = -1d;
                        m_trackSize = m_PARTTrack.ActualHeight - m_PARTThumb.ActualHeight;
                        break;
                    case IFWSliderButtonDirections.Down:
                        m_isHorizontal = false;
                        m_coordinatesCoeff = 1d;
                        m_trackSize = m_PARTTrack.ActualHeight - m_PARTThumb.ActualHeight;
                        break;
                }
            }

        }

        /// <summary>
        /// Converts the clamped offset back to screen direction; with coefficient -1, an offset of
        /// 150 becomes X = -150, moving the thumb left. The other axis is set to 0.
        /// </summary>
        protected void UpdateTransform()
        {
            if (m_isHorizontal)
            {
                m_thumbTranslation.X = m_thumbRealPosition*m_coordinatesCoeff;
                m_thumbTranslation.Y = 0d;
            }
            else
            {
                m_thumbTranslation.X = 0d;
                m_thumbTranslation.Y = m_thumbRealPosition*m_coordinatesCoeff;
            }
        }

        protected void AnimateThumbBack()
        {
            StopThumbAnimation();

            // The duration in seconds grows with distance, which keeps the return speed constant;
            // 216 / 1000 gives 0.216 s.
            Double duration = m_thumbRealPosition / ReturnSpeed;

            // A thumb already at 0, or a negative ReturnSpeed, snaps straight home with no
            // animation.
            if (duration <= 0)
            {
                if (m_isHorizontal)
                {
                    m_thumbTranslation.X = 0;
                }
                else
                {
                    m_thumbTranslation.Y = 0;
                }
            }
            else
            {
                // No From value is set, so the animation starts from the property's current value.
                m_thumbReturnAnimation = new DoubleAnimation();
                m_thumbReturnAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(duration * 1000));
                m_thumbReturnAnimation.To = 0;
                // Completion goes to StopThumbAnimation, which clears this field and restores hit
                // testing.
                m_thumbReturnAnimation.Completed += OnReturnAnimationCompleted;

                if (m_PARTThumb != null)
                {
                    // While the thumb returns it is excluded from hit testing, so mouse presses on
                    // it are not received until the animation ends or is stopped.
                    m_PARTThumb.IsHitTestVisible = false;
                }

                if (m_isHorizontal)
                {
                    m_thumbTranslation.BeginAnimation(TranslateTransform.XProperty, m_thumbReturnAnimation);
                }
                else
                {
                    m_thumbTranslation.BeginAnimation(TranslateTransform.YProperty, m_thumbReturnAnimation);
                }
            }
        }

        protected void StopThumbAnimation()
        {
            // Does nothing when no return animation is active.
            if (m_thumbReturnAnimation != null)
            {
                // The animated values are read first because removing an animation with a null
                // timeline makes the property show its base value again. Writing them back keeps
                // the thumb where it was on screen.
                Double x = m_thumbTranslation.X;
                Double y = m_thumbTranslation.Y;

                m_thumbTranslation.BeginAnimation(TranslateTransform.XProperty, null);
                m_thumbTranslation.BeginAnimation(TranslateTransform.YProperty, null);

                m_thumbTranslation.X = x;
                m_thumbTranslation.Y = y;

                m_thumbReturnAnimation.Completed -= OnReturnAnimationCompleted;
                m_thumbReturnAnimation = null;

                if (m_PARTThumb != null)
                {
                    m_PARTThumb.IsHitTestVisible = true;
                }
            }
        }

        #endregion


        #region IDisposable

        public virtual void Dispose()
        {
            // Teardown runs DisposeGeneric first, then stops any running return animation, then
            // detaches the thumb and track handlers.
            this.DisposeGeneric();

            StopThumbAnimation();
            UnbindFromTemplatePARTs();
        }

        #endregion //IDisposable

    }
}
