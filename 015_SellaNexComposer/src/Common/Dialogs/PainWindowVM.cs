/*
 * View model for a dialog that shows a message page, a buy action and a continue action that a
 * countdown can hold back. The State setter runs validation, the overridable HandleStateChanged
 * hook, the property notification and then the StateChanged event, and only when the new state
 * differs from the old. StartCountdown lowers TimerDuration once per second. Each change rewrites
 * the continue button's caption. The continue command becomes executable only when the duration
 * reaches 0, which also stops the timer.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Threading;

using SellaNex.Common;
using SellaNex.Composer.Common.States;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Composer.Common.Dialogs
{
    public class PainWindowVM
        : WindowContent
    {
        /// <summary>
        /// Created by StartCountdown and cleared once the countdown reaches 0.
        /// </summary>
        private DispatcherTimer m_refdispatcherTimer;

        protected PainWindowState m_refState;
        public PainWindowState State
        {
            get { return m_refState; }
            set
            {
                PainWindowState refOldValue = m_refState;
                if (ValidateStateChange(refOldValue, value))
                {
                    m_refState = value;
                    HandleStateChanged(refOldValue, m_refState);
                    NotifyPropertyChanged("State");
                    RaiseStateChanged(refOldValue, m_refState);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<PainWindowState> StateChanged;

        protected void RaiseStateChanged(PainWindowState refOldValue, PainWindowState refNewValue)
        {
            if (this.StateChanged != null)
            {
                StateChanged(this, new IFWPropertyChangedEventArgs<PainWindowState>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Rejecting equal values means setting the same state again raises neither the
        /// notification nor StateChanged.
        /// </summary>
        protected virtual bool ValidateStateChange(PainWindowState refOldValue, PainWindowState refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }

        protected virtual void HandleStateChanged(PainWindowState refOldValue, PainWindowState refNewValue)
        {
        }


        protected Uri m_refPainWindowMessageUrl;
        public Uri PainWindowMessageUrl
        {
            get { return m_refPainWindowMessageUrl; }
            set
            {
                m_refPainWindowMessageUrl = value;
                NotifyPropertyChanged("PainWindowMessageUrl");
            }
        }

        protected string m_refBuyUrl;
        public string BuyUrl
        {
            get { return m_refBuyUrl; }
            set
            {
                m_refBuyUrl = value;
                NotifyPropertyChanged("BuyUrl");
            }
        }

        protected int m_refTimerDuration;
        /// <summary>
        /// Seconds left before Continue is allowed; every set, even to the same value, rewrites the
        /// caption and notifies.
        /// </summary>
        public int TimerDuration
        {
            get { return m_refTimerDuration; }
            set
            {
                int refOldValue = m_refTimerDuration;
                m_refTimerDuration = value;
                HandleTimerDurationChanged(refOldValue, m_refTimerDuration);
                NotifyPropertyChanged("TimerDuration");
            }
        }

        protected string m_refContinueButtonText = "Continue";
        public string ContinueButtonText
        {
            get { return m_refContinueButtonText; }
            set
            {
                m_refContinueButtonText = value;
                NotifyPropertyChanged("ContinueButtonText");
            }
        }

        protected IFWDelegateCommand m_cmdBuyCommand;
        public virtual IFWDelegateCommand BuyCommand
        {
            get { return m_cmdBuyCommand; }
        }

        protected IFWDelegateCommand m_cmdContinueCommand;
        public virtual IFWDelegateCommand ContinueCommand
        {
            get { return m_cmdContinueCommand; }
        }

        public PainWindowVM(PainWindowState state)
        {
            // Goes through the State setter, so if the argument equals the field's default value
            // the validation rejects it and no state events fire.
            this.State = state;

            m_cmdBuyCommand = new IFWDelegateCommand(ExecuteBuyCommand, CanExecuteBuyCommand);
            m_cmdContinueCommand = new IFWDelegateCommand(ExecuteContinueCommand, CanExecuteContinueCommand);
        }

        protected void ExecuteBuyCommand(Object objArguments)
        {
            try
            {
                // An explicit BuyUrl takes priority; otherwise the pricing page under the
                // configured server URL is opened.
                if (!String.IsNullOrEmpty(BuyUrl))
                {
                    Process.Start(BuyUrl);
                }
                else
                {
                    string refMCUrl = IFWApplicationConfiguration.GetConfig().TelveFenServerConfiguration.McUrl;
                    Process.Start(refMCUrl + "/Pricing.aspx");
                }
            }
            catch (Exception ex)
            {
                // Launch failures are only logged; the command does not rethrow.
                IFWLoggerHelper.WriteErrorEntry(null, ex.Message, IFWLogPriority.High);
            }
        }

        protected void ExecuteContinueCommand(Object objArguments)
        {
            // Continue raises the base class cancel event with no argument.
            RaiseCancelEvent(null);
        }

        protected virtual bool CanExecuteBuyCommand(object objArguments)
        {
            return true;
        }

        protected virtual bool CanExecuteContinueCommand(object objArguments)
        {
            // Keeps Continue disabled while the countdown is running.
            return (TimerDuration == 0);
        }

        public void StartCountdown()
        {
            m_refdispatcherTimer = new DispatcherTimer();
            m_refdispatcherTimer.Tick += new EventHandler(OnDispatcherTimerTick);
            // One-second ticks, so TimerDuration counts seconds.
            m_refdispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            m_refdispatcherTimer.Start();
        }

        private void OnDispatcherTimerTick(object sender, EventArgs e)
        {
            // Starting from 3, the ticks give 2, then 1; then (1 - 1) is not above 0, so the value
            // is set to 0 and the timer stops after three ticks. A start of 0 ends on the first
            // tick.
            if ((this.TimerDuration - 1) > 0)
            {
                this.TimerDuration -= 1;
            }
            else
            {
                this.TimerDuration = 0;

                // WPF re-evaluates CanExecute only when asked, so this prompts the Continue button
                // to become enabled now that the duration is 0.
                CommandManager.InvalidateRequerySuggested();

                m_refdispatcherTimer.Stop();
                m_refdispatcherTimer = null;
            }
        }

        protected void HandleTimerDurationChanged(int refOldValue, int refNewValue)
        {
            // Reads TimerDuration, which already equals refNewValue because the field is assigned
            // before this call; a value of 3 gives "Continue (3)". Negative values leave the
            // caption unchanged.
            if (refNewValue > 0)
            {
                this.ContinueButtonText = "Continue (" + this.TimerDuration.ToString() + ")";
            }
            else if (refNewValue == 0)
            {
                this.ContinueButtonText = "Continue";
            }
        }
    }
}
