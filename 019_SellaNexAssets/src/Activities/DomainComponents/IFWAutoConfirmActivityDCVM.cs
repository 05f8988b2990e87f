/*
 * A countdown activity view model that ends in one of three bubbling tree events: Cancelled,
 * Validated, or TimeoutElapsed when the countdown reaches zero. Setting ServicesLocator resolves
 * the timer service. Start then creates a timer with the arguments 1000 and AutoConfirmTimeOut.
 * Each timer tick copies the timer's RemainingTicks into RemainingTime. Stop, Cancel, Validate and
 * the zero tick all release the timer through StopTimer. ServicesLocator must be set with a
 * locator that resolves IIFWTimerService before Start, because StartTimer uses m_timerService
 * directly.
 */
using SellaNex.Assets.Activities.Contracts;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.DomainComponents;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Timers;
using System;

namespace SellaNex.Assets.Activities.DomainComponents
{
    /// <summary>
    /// Registered as the domain component named AutoConfirmActivity. Its default contract is
    /// IIFWAutoConfirmActivity, which this class implements.
    /// </summary>
    [IFWDomainComponentDefinition(Name = "AutoConfirmActivity", DefaultContractType = typeof(IIFWAutoConfirmActivity))]
    public class IFWAutoConfirmActivityDCVM : IFWActivityVM, IIFWAutoConfirmActivity
    {
        #region constants

        /// <summary>
        /// These three static tree events are shared by every instance. Handlers are stored per
        /// instance through AddTreeEventHandler, and each event bubbles from the raising activity.
        /// </summary>
        public static IFWTreeEvent CancelledTreeEvent =
            new IFWTreeEvent("Cancelled", IFWRoutingMode.Bubbling);

        public static IFWTreeEvent ValidatedTreeEvent =
            new IFWTreeEvent("Validated", IFWRoutingMode.Bubbling);

        public static IFWTreeEvent TimeoutElapsedTreeEvent =
            new IFWTreeEvent("TimeoutElapsed", IFWRoutingMode.Bubbling);

        #endregion

        #region variables

        /// <summary>
        /// Number of sec before confirmation is auto-validated.
        /// </summary>
        protected int m_refAutoConfirmTimeOut = 30;

        /// <summary>
        /// Remaining time
        /// </summary>
        protected int m_refRemainingTime = 30;

        /// <summary>
        /// Timer service
        /// </summary>
        private IIFWTimerService m_timerService;

        /// <summary>
        /// Internal timer
        /// </summary>
        private IIFWTimer m_timer;

        #endregion

        #region constructors

        /// <summary>
        /// No timer exists yet, so StopTimer does nothing here and only base.Stop runs.
        /// </summary>
        public IFWAutoConfirmActivityDCVM()
        {
            this.Stop();
        }

        #endregion

        #region properties


        /// <summary>
        /// Services locator setter and getter.
        /// </summary>
        public override SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator ServicesLocator
        {
            get
            {
                return base.ServicesLocator;
            }
            set
            {
                base.ServicesLocator = value;

                // A null locator skips resolution, so the timer service resolved from an earlier
                // locator stays in place.
                if (value != null)
                {
                    this.m_timerService = value.Resolve<IIFWTimerService>();
                }
            }
        }

        /// <summary>
        /// AutoConfirmTimeOut gets auto-confirmation time.
        /// </summary>
        public int AutoConfirmTimeOut
        {
            get
            {
                return this.m_refAutoConfirmTimeOut;
            }

            set
            {
                int refOldValue = this.m_refAutoConfirmTimeOut;

                // Assigning the current value does nothing. Otherwise the change runs in order
                // through the override hook, the property notification and the typed event, each
                // given the old and new values. A running timer keeps its original count; only the
                // next StartTimer reads the new timeout.
                if (this.m_refAutoConfirmTimeOut != value)
                {
                    this.m_refAutoConfirmTimeOut = value;

                    // handle the changes
                    this.HandleAutoConfirmTimeOutChanged(refOldValue, this.m_refAutoConfirmTimeOut);
                    this.NotifyPropertyChanged("AutoConfirmTimeOut");
                    this.RaiseAutoConfirmTimeOutChanged(refOldValue, this.m_refAutoConfirmTimeOut);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<int> AutoConfirmTimeOutChanged;

        protected void RaiseAutoConfirmTimeOutChanged(int refOldValue, int refNewValue)
        {
            if (this.AutoConfirmTimeOutChanged != null)
            {
                this.AutoConfirmTimeOutChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Empty hook that runs after the field has changed and before any notification.
        /// </summary>
        protected virtual void HandleAutoConfirmTimeOutChanged(int refOldValue, int refNewValue)
        {
        }

        /// <summary>
        /// Only this class or derived classes can set it. StartTimer resets it to
        /// AutoConfirmTimeOut, for example 30, and each tick then overwrites it with the timer's
        /// RemainingTicks.
        /// </summary>
        public int RemainingTime
        {
            get
            {
                return this.m_refRemainingTime;
            }
            protected set
            {
                int refOldValue = this.m_refRemainingTime;

                if (this.m_refRemainingTime != value)
                {
                    this.m_refRemainingTime = value;

                    // handle the changes
                    this.HandleRemainingTimeChanged(refOldValue, this.m_refRemainingTime);
                    this.NotifyPropertyChanged("RemainingTime");
                    this.RaiseRemainingTimeChanged(refOldValue, this.m_refRemainingTime);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<int> RemaningTimeChanged;

        protected void RaiseRemainingTimeChanged(int refOldValue, int refNewValue)
        {
            if (this.RemaningTimeChanged != null)
            {
                this.RemaningTimeChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleRemainingTimeChanged(int refOldValue, int refNewValue)
        {
        }

        #endregion

        #region events


        /// <summary>
        /// Event raised when Cancel is called.
        /// </summary>
        public event IFWTreeEventHandler Cancelled
        {
            add
            {
                this.AddTreeEventHandler(CancelledTreeEvent, value);
            }
            remove
            {
                this.RemoveTreeEventHandler(CancelledTreeEvent, value);
            }
        }

        /// <summary>
        /// Raise the event
        /// </summary>
        protected void RaiseCancelled()
        {
            this.RaiseEvent(new IFWTreeEventArgs(CancelledTreeEvent, this));
        }

        /// <summary>
        /// Event raised when Validate is called.
        /// </summary>
        public event IFWTreeEventHandler Validated
        {
            add
            {
                this.AddTreeEventHandler(ValidatedTreeEvent, value);
            }
            remove
            {
                this.RemoveTreeEventHandler(ValidatedTreeEvent, value);
            }
        }

        /// <summary>
        /// Raise the event
        /// </summary>
        protected void RaiseValidated()
        {
            this.RaiseEvent(new IFWTreeEventArgs(ValidatedTreeEvent, this));
        }

        /// <summary>
        /// Event raised when the remainingTime property equals 0.
        /// </summary>
        public event IFWTreeEventHandler TimeoutElapsed
        {
            add
            {
                this.AddTreeEventHandler(TimeoutElapsedTreeEvent, value);
            }
            remove
            {
                this.RemoveTreeEventHandler(TimeoutElapsedTreeEvent, value);
            }
        }

        /// <summary>
        /// Raise the event.
        /// </summary>
        protected void RaiseTimeoutElapsed()
        {
            this.RaiseEvent(new IFWTreeEventArgs(TimeoutElapsedTreeEvent, this));
        }

        #endregion

        #region methods

        /// <summary>
        /// The base activity starts first, then the countdown begins from the full timeout.
        /// </summary>
        public override void Start()
        {
            base.Start();

            // start the timer
            this.StartTimer();
        }

        /// <summary>
        /// The timer is released before base.Stop, so OnTimerElapsed, which checks m_timer, ignores
        /// any tick it receives from then on.
        /// </summary>
        public override void Stop()
        {
            // stop the timer
            this.StopTimer();

            base.Stop();
        }

        /// <summary>
        /// Cancelled is raised before the timer stops, so handlers still read the RemainingTime at
        /// the moment of cancelling. Stop calls StopTimer again, which is a no-op because m_timer
        /// is already null.
        /// </summary>
        public void Cancel()
        {
            // raise the event
            this.RaiseCancelled();

            // simply stop the activity
            this.StopTimer();
            this.Stop();
        }

        public void Validate()
        {
            // raise the event
            this.RaiseValidated();

            // simply stop the activity
            this.StopTimer();
            this.Stop();
        }

        /// <summary>
        /// Stopping first releases any earlier timer, so a restart never leaves two timers
        /// subscribed to OnTimerElapsed.
        /// </summary>
        protected void StartTimer()
        {
            // stop the timer first
            this.StopTimer();

            // The reset happens before the timer is created, so RemainingTime listeners see the
            // full value, for example 30, as soon as the countdown starts.
            this.RemainingTime = this.AutoConfirmTimeOut;


            this.m_timer = this.m_timerService.CreateTimer(1000, this.AutoConfirmTimeOut);
            this.m_timer.TimerElapsed += new EventHandler(this.OnTimerElapsed);
            this.m_timer.StartTimer();
        }

        /// <summary>
        /// The newly built delegate compares equal to the one added in StartTimer, which has the
        /// same target and method, so the subscription is removed. Clearing m_timer makes repeated
        /// calls harmless.
        /// </summary>
        protected void StopTimer()
        {
            if (this.m_timer != null)
            {
                this.m_timer.TimerElapsed -= new EventHandler(this.OnTimerElapsed);
                this.m_timer.StopTimer();
                this.m_timer = null;
            }
        }

        /// <summary>
        /// Handle tick of the timer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTimerElapsed(object sender, System.EventArgs e)
        {
            // A null timer means the countdown was already stopped, so a late tick changes
            // nothing.
            if (this.m_timer != null)
            {
                this.RemainingTime = this.m_timer.RemainingTicks;

                // For example, if the timer reports 2, then 1, then 0, RemainingTime follows those
                // values, and only the 0 tick raises TimeoutElapsed and stops the activity.
                if (this.m_timer.RemainingTicks == 0)
                {
                    this.RaiseTimeoutElapsed();
                    // StopTimer runs after the event, so TimeoutElapsed handlers still see the
                    // zero RemainingTime set just above. Stop then finds m_timer null and only
                    // stops the base activity.
                    this.StopTimer();
                    this.Stop();
                }
            }
        }

        #endregion
    }
}
