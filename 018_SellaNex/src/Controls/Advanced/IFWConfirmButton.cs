/*
 * Two-step confirmation control. Pressing the template's request button moves it to the Activated
 * visual state. Clicking the confirm button then returns it to Idle and raises this control's own
 * RequestPressedChanged and Click events. Command, CommandParameter and CommandTarget are copied
 * to the confirm button, so the bound command is attached to that inner button rather than to this
 * control. While AutoIdle is true, releasing one button while the other is not pressed starts a
 * one-shot timer that posts Idle back to the dispatcher, and pressing either button stops it. The
 * template parts are only looked up in OnApplyTemplate, so the handlers and forwarded values exist
 * only after the template is applied.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Timers;

using SellaNex.Controls.Common;
using SellaNex.Events;

namespace SellaNex.Controls.Advanced
{
    /// <summary>
    /// The template is expected to supply both visual states; the two parts are looked up by these
    /// names in OnApplyTemplate, and a missing part leaves its field null.
    /// </summary>
    [TemplateVisualState(Name = "Idle", GroupName = "CommonStateGroup")]
    [TemplateVisualState(Name = "Activated", GroupName = "CommonStateGroup")]
    [TemplatePart(Name = "PART_RequestButton", Type = typeof(IFWButton))]
    [TemplatePart(Name = "PART_ConfirmButton", Type = typeof(IFWButton))]
    public class IFWConfirmButton : Control
    {
        /// <summary>
        /// Set from the template in OnApplyTemplate; null before that or when the template has no
        /// such part.
        /// </summary>
        protected IFWButton m_btnRequestButton;
        protected IFWButton m_btnConfirmButton;

        /// <summary>
        /// One-shot timer (AutoReset is false) that returns the control to Idle after
        /// AutoIdleTimeout milliseconds; it raises Elapsed on a thread-pool thread, not on the UI
        /// thread.
        /// </summary>
        protected System.Timers.Timer m_timAutoIdleTimer;

        /// <summary>
        /// Toggled by request-button clicks: the first click after Idle sets it and the second
        /// calls Idle; Idle clears it, so a timeout or a confirm click restarts the sequence.
        /// </summary>
        protected bool m_bIdleOnNextClick;

        #region [Property] AutoIdle
        /// <summary>
        /// Defaults to true, so the auto-return timer is used unless this is turned off.
        /// </summary>
        public static readonly DependencyProperty AutoIdleProperty =
            DependencyProperty.Register("AutoIdle",
                                        typeof(bool),
                                        typeof(IFWConfirmButton),
                                        new FrameworkPropertyMetadata(true, OnAutoIdleChanged));

        public bool AutoIdle
        {
            get { return (bool)GetValue(AutoIdleProperty); }
            set { SetValue(AutoIdleProperty, value); }
        }

        private static void OnAutoIdleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWConfirmButton)d).OnAutoIdleChanged(e);
        }

        /// <summary>
        /// Turning AutoIdle off stops a pending countdown so the control stays Activated; turning
        /// it on starts nothing until a button is next released or ActivateCommand runs.
        /// </summary>
        protected virtual void OnAutoIdleChanged(DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
                m_timAutoIdleTimer.Stop();
        }
        #endregion

        #region [Property] AutoIdleTimeout
        /// <summary>
        /// Milliseconds, default 1000; the value is copied to Timer.Interval, which rejects zero or
        /// negative values with an exception.
        /// </summary>
        public static readonly DependencyProperty AutoIdleTimeoutProperty =
            DependencyProperty.Register("AutoIdleTimeout",
                                        typeof(double),
                                        typeof(IFWConfirmButton),
                                        new FrameworkPropertyMetadata(1000.0, OnAutoIdleTimeoutChanged));

        public double AutoIdleTimeout
        {
            get { return (double)GetValue(AutoIdleTimeoutProperty); }
            set { SetValue(AutoIdleTimeoutProperty, value); }
        }

        private static void OnAutoIdleTimeoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWConfirmButton)d).OnAutoIdleTimeoutChanged(e);
        }

        /// <summary>
        /// The constructor builds the timer with the value current at that moment, and later
        /// changes reach it here; the null check covers a change arriving before the timer exists.
        /// </summary>
        protected virtual void OnAutoIdleTimeoutChanged(DependencyPropertyChangedEventArgs e)
        {
            if(m_timAutoIdleTimer != null)
                m_timAutoIdleTimer.Interval = (double)e.NewValue;
        }
        #endregion

        #region [Property] Command
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command",
                                        typeof(ICommand),
                                        typeof(IFWConfirmButton),
                                        new FrameworkPropertyMetadata(null, OnCommandChanged));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWConfirmButton)d).OnCommandChanged(e);
        }

        /// <summary>
        /// A command set before the template is applied is not lost, because OnApplyTemplate copies
        /// the current value to the confirm button.
        /// </summary>
        protected virtual void OnCommandChanged(DependencyPropertyChangedEventArgs e)
        {
            ICommand command = (ICommand)e.NewValue;
            if (m_btnConfirmButton != null)
                m_btnConfirmButton.Command = command;
        }
        #endregion

        #region [Property] CommandTarget
        public static readonly DependencyProperty CommandTargetProperty =
            DependencyProperty.Register("CommandTarget",
                                        typeof(IInputElement),
                                        typeof(IFWConfirmButton),
                                        new FrameworkPropertyMetadata(null, OnCommandTargetChanged));

        public IInputElement CommandTarget
        {
            get { return (IInputElement)GetValue(CommandTargetProperty); }
            set { SetValue(CommandTargetProperty, value); }
        }

        private static void OnCommandTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWConfirmButton)d).OnCommandTargetChanged(e);
        }

        /// <summary>
        /// As with Command, the value reaches the confirm button only once it exists, and otherwise
        /// through OnApplyTemplate.
        /// </summary>
        protected virtual void OnCommandTargetChanged(DependencyPropertyChangedEventArgs e)
        {
            IInputElement commandTarget = (IInputElement)e.NewValue;
            if (m_btnConfirmButton != null)
                m_btnConfirmButton.CommandTarget = commandTarget;
        }
        #endregion

        #region [Property] CommandParameter
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter",
                                        typeof(Object),
                                        typeof(IFWConfirmButton),
                                        new FrameworkPropertyMetadata(null, OnCommandParameterChanged));

        public Object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        private static void OnCommandParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWConfirmButton)d).OnCommandParameterChanged(e);
        }

        protected virtual void OnCommandParameterChanged(DependencyPropertyChangedEventArgs e)
        {
            if (m_btnConfirmButton != null)
                m_btnConfirmButton.CommandParameter = e.NewValue;
        }
        #endregion

        #region Commands

        /// <summary>
        /// Routed commands that callers or child elements can send to switch the state; they are
        /// handled by the bindings added in the constructor.
        /// </summary>
        public static RoutedUICommand IdleCommand = new RoutedUICommand("Idle a confirm button", "IdleCommand", typeof(IFWConfirmButton));
        public static RoutedUICommand ActivateCommand = new RoutedUICommand("Activate the button", "ActivateCommand", typeof(IFWConfirmButton));
        /// <summary>
        /// Also stops the countdown, so no pending timeout fires after an explicit Idle.
        /// </summary>
        void IdleCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.Idle();
            if (AutoIdle)
            {
                m_timAutoIdleTimer.Stop();
            }
        }

        /// <summary>
        /// Activating through the command starts the countdown at once when AutoIdle is on. With
        /// the default 1000 ms, the control returns to Idle one second later unless a button press
        /// stops the timer first.
        /// </summary>
        void ActivateCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.Activate();
            if (AutoIdle)
            {
                m_timAutoIdleTimer.Start();
            }
        }
        #endregion

        #region [Events] Click

        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWConfirmButton));


        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        /// <summary>
        /// Returns the event args so the caller can inspect them, for example Handled, after the
        /// handlers have run.
        /// </summary>
        protected RoutedEventArgs RaiseClickEvent()
        {
            return RaiseClickEvent(this);
        }

        /// <summary>
        /// Returns null and raises nothing when the target is null.
        /// </summary>
        internal static RoutedEventArgs RaiseClickEvent(DependencyObject target)
        {
            if (target == null)
                return null;

            RoutedEventArgs eventArgs = new RoutedEventArgs() { RoutedEvent = IFWConfirmButton.ClickEvent };
            IFWRoutedEventHelper.RaiseEvent(target, eventArgs);
            return eventArgs;
        }

        #endregion

        #region [Events] RequestPressedChanged

        /// <summary>
        /// Handlers receive the request button's old and new pressed values; the control also
        /// raises this event with (true, false) after a confirm click.
        /// </summary>
        public static readonly RoutedEvent RequestPressedChangedEvent =
           EventManager.RegisterRoutedEvent("RequestPressedChanged", RoutingStrategy.Bubble, typeof(IFWGenericRoutedEventHandler<bool, bool>), typeof(IFWConfirmButton));




        public event IFWGenericRoutedEventHandler<bool, bool> RequestPressedChanged
        {
            add { AddHandler(RequestPressedChangedEvent, value); }
            remove { RemoveHandler(RequestPressedChangedEvent, value); }
        }

        protected IFWGenericRoutedEventArgs<bool, bool> RaiseRequestPressedChangedEvent(bool bOldValue, bool bNewValue)
        {
            return RaiseRequestPressedChangedEvent(this, bOldValue, bNewValue);
        }

        /// <summary>
        /// Follows the same null-target rule as RaiseClickEvent.
        /// </summary>
        internal static IFWGenericRoutedEventArgs<bool, bool> RaiseRequestPressedChangedEvent(DependencyObject target, bool bOldValue, bool bNewValue)
        {
            if (target == null)
                return null;

            IFWGenericRoutedEventArgs<bool, bool> eventArgs = new IFWGenericRoutedEventArgs<bool, bool>(bOldValue, bNewValue) { RoutedEvent = IFWConfirmButton.RequestPressedChangedEvent };
            IFWRoutedEventHelper.RaiseEvent(target, eventArgs);
            return eventArgs;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Points the default style lookup at this type so its theme template is used.
        /// </summary>
        static IFWConfirmButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWConfirmButton), new FrameworkPropertyMetadata(typeof(IFWConfirmButton)));
        }

        public IFWConfirmButton()
        {
            CommandBindings.Add(new CommandBinding(IdleCommand, IdleCommandExecuted));
            CommandBindings.Add(new CommandBinding(ActivateCommand, ActivateCommandExecuted));

            // At this point AutoIdleTimeout holds its default of 1000 ms; later changes reach the
            // timer through OnAutoIdleTimeoutChanged.
            m_timAutoIdleTimer = new System.Timers.Timer(this.AutoIdleTimeout);
            m_timAutoIdleTimer.Elapsed += OnIdleTimeoutElapsed;
            m_timAutoIdleTimer.AutoReset = false;

            this.Loaded += OnLoaded;
        }
        #endregion

        // Go to Idle state
        public void Idle()
        {
            VisualStateManager.GoToState(this, "Idle", true);
            // Clearing the flag here makes the next request click after any return to Idle count
            // as a first click.
            m_bIdleOnNextClick = false;
        }

        // Go to Activated state
        public void Activate()
        {
            // Leaves the timer alone; callers start or stop it.
            VisualStateManager.GoToState(this, "Activated", true);
        }

        #region Timer stuff because we can't directly access UI from another thread
        /// <summary>
        /// Gives the method group Idle a concrete delegate type so it can be passed to
        /// Dispatcher.BeginInvoke, which takes a Delegate.
        /// </summary>
        private delegate void AutoIdleTimerDelegate();

        /// <summary>
        /// BeginInvoke queues Idle and returns without waiting, so the timer thread does not block
        /// on the UI thread.
        /// </summary>
        private void OnIdleTimeoutElapsed(object sender, ElapsedEventArgs e)
        {
            // This inocation execute Idle function in the UI thread
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (AutoIdleTimerDelegate)Idle);
        }
        #endregion

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Enters Idle without transition animation so the control starts in that state when it
            // first appears.
            VisualStateManager.GoToState(this, "Idle", false);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each element is cast to IFWButton, so an element of another type under these names
            // throws InvalidCastException.
            m_btnRequestButton = (IFWButton)GetTemplateChild("PART_RequestButton");
            m_btnConfirmButton = (IFWButton)GetTemplateChild("PART_ConfirmButton");

            // RequestButton
            if (m_btnRequestButton != null)
            {
                m_btnRequestButton.IsPressedChanged += OnRequestButtonIsPressedChanged;
                m_btnRequestButton.Click += OnRequestButtonClicked;
            }

            // ConfirmButton
            if (m_btnConfirmButton != null)
            {
                // Copies values that were set before the template existed; after this, the
                // property change callbacks keep the confirm button in step.
                m_btnConfirmButton.Command = Command;
                m_btnConfirmButton.CommandParameter = CommandParameter;
                m_btnConfirmButton.CommandTarget = CommandTarget;

                m_btnConfirmButton.Click += OnConfirmButtonClicked;
                m_btnConfirmButton.IsPressedChanged += OnConfirmButtonIsPressedChanged;
            }
        }

        /// <summary>
        /// Pressing confirm (SecondParam true) halts the countdown so the control cannot go Idle
        /// mid-confirmation; on release the countdown resumes unless the request button is still
        /// held.
        /// </summary>
        protected virtual void OnConfirmButtonIsPressedChanged(object sender, IFWGenericRoutedEventArgs<bool, bool> e)
        {
            if (AutoIdle)
            {
                if (e.SecondParam)
                    m_timAutoIdleTimer.Stop();
                else
                    if (!m_btnRequestButton.IsPressed) // No ask to activate this button
                        m_timAutoIdleTimer.Start();
            }
        }

        protected virtual void OnRequestButtonIsPressedChanged(object sender, IFWGenericRoutedEventArgs<bool, bool> e)
        {
            // The press change is re-raised from this control before it drives the state.
            this.RaiseRequestPressedChangedEvent(e.FirstParam, e.SecondParam);

            // Example: a press activates the control and stops the timer. A release with the
            // confirm button not pressed and AutoIdle on starts the timer, and Idle follows after
            // AutoIdleTimeout.
            if (e.SecondParam)
            {
                this.Activate();

                if (AutoIdle)
                    m_timAutoIdleTimer.Stop();
 
            } else {
                if (AutoIdle)
                    if (!m_btnConfirmButton.IsPressed) // No mouse over on the confirm button
                        m_timAutoIdleTimer.Start();
            }
        }

        protected virtual void OnRequestButtonClicked(object sender, RoutedEventArgs e)
        {
            // Example from Idle: the first click sets the flag while the control stays Activated
            // from the press; a second click calls Idle.
            if (m_bIdleOnNextClick)
            {
                Idle();

                m_bIdleOnNextClick = false;
            }
            else
            {
                m_bIdleOnNextClick = true;
            }
        }

        protected virtual void OnConfirmButtonClicked(object sender, RoutedEventArgs e)
        {
            // Goes Idle before raising events so handlers see the Idle state; listeners are told
            // the request ended with (true, false), then Click is raised.
            this.Idle();

            // on raise l'événement RequestPressedChanged
            this.RaiseRequestPressedChangedEvent(true, false);
            // on raise l'événement Click
            this.RaiseClickEvent();
        }
    }
}
