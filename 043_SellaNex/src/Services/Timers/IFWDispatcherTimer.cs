/*
 * Counts down a fixed number of ticks on a WPF DispatcherTimer and reports each tick through
 * TimerElapsed. Interval, NumberOfTicks and RemainingTicks are observable: each change runs a
 * virtual hook, then property-change notification, then a typed old/new event. StartTimer builds a
 * fresh timer from the current settings, OnTimerElapsed updates the countdown, and StopTimer tears
 * the timer down once the count is reached.
 */
using System;
using System.Windows.Threading;
using SellaNex.ServicesLocator.Interfaces.Timers;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Services.Timers
{
    public class IFWDispatcherTimer : IFWViewModel, IIFWTimer
    {
        #region Attributes
        protected DispatcherTimer m_refTimer;
        /// <summary>
        /// Milliseconds between ticks, converted with TimeSpan.FromMilliseconds in StartTimer.
        /// </summary>
        protected double m_dInterval = 1000;
        protected int m_nNumberOfTicks = 1;
        /// <summary>
        /// Ticks seen since the last StartTimer; RemainingTicks is derived from it on each tick.
        /// </summary>
        protected int m_nTimerCount;
        protected int m_nRemainingTicks;
        #endregion Attributes

        #region Properties
        public double Interval
        {
            get { return m_dInterval; }
            set
            {
                double dOldValue = m_dInterval;
                // Compared with IFWMathHelper.Equal instead of ==, so nothing is raised when the
                // helper treats the values as equal. A new value does not reach a running timer
                // until StartTimer is called again.
                if (!SellaNex.Maths.IFWMathHelper.Equal(dOldValue, value))
                {
                    m_dInterval = value;
                    HandleIntervalChanged(dOldValue, m_dInterval);
                    NotifyPropertyChanged("Interval");
                    RaiseIntervalChanged(dOldValue, m_dInterval);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<double> IntervalChanged;
        protected void RaiseIntervalChanged(double refOldValue, double refNewValue)
        {
            if (IntervalChanged != null)
            {
                IntervalChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        protected virtual void HandleIntervalChanged(double refOldValue, double refNewValue)
        {
        }

        public int NumberOfTicks
        {
            get { return m_nNumberOfTicks; }
            set
            {
                int nOldValue = m_nNumberOfTicks;
                // Unlike Interval, a change here affects a running countdown, because
                // OnTimerElapsed reads NumberOfTicks on every tick.
                if (nOldValue != value)
                {
                    m_nNumberOfTicks = value;
                    HandleNumberOfTicksChanged(nOldValue, m_nNumberOfTicks);
                    NotifyPropertyChanged("NumberOfTicks");
                    RaiseNumberOfTicksChanged(nOldValue, m_nNumberOfTicks);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<int> NumberOfTicksChanged;
        protected void RaiseNumberOfTicksChanged(int refOldValue, int refNewValue)
        {
            if (NumberOfTicksChanged != null)
            {
                NumberOfTicksChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }
        protected virtual void HandleNumberOfTicksChanged(double refOldValue, double refNewValue)
        {
        }

        public int RemainingTicks
        {
            get { return m_nRemainingTicks; }
            // Only the timer itself sets this: NumberOfTicks at start, the count left after each
            // tick, and 0 on stop.
            protected set 
            {
                int nOldValue = m_nRemainingTicks;
                if (nOldValue != value)
                {
                    m_nRemainingTicks = value;
                    HandleRemainingTicksChanged(nOldValue, m_nRemainingTicks);
                    NotifyPropertyChanged("RemainingTicks");
                    RaiseRemainingTicksChanged(nOldValue, m_nRemainingTicks);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<int> RemainingTicksChanged;
        protected void RaiseRemainingTicksChanged(int refOldValue, int refNewValue)
        {
            if (RemainingTicksChanged != null)
            {
                RemainingTicksChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }
        protected virtual void HandleRemainingTicksChanged(double refOldValue, double refNewValue)
        {
        }

        public event EventHandler TimerElapsed;
        protected void RaiseTimerElapsed(EventArgs e)
        {
            if (TimerElapsed != null)
            {
                TimerElapsed(this, e);
            }
        }

        #endregion Properties

        public IFWDispatcherTimer()
        {

        }


        public void StartTimer()
        {
            // Stopping first means calling StartTimer while running restarts the countdown from
            // zero on a new DispatcherTimer instead of attaching a second Tick handler.
            StopTimer();
            m_nTimerCount = 0;
            // DispatcherTimer binds to the dispatcher of the calling thread, so ticks are raised
            // on the thread that called StartTimer.
            m_refTimer = new DispatcherTimer();
            m_refTimer.Interval = TimeSpan.FromMilliseconds(Interval);
            m_refTimer.Tick += OnTimerElapsed;
            RemainingTicks = NumberOfTicks;
            m_refTimer.Start();
        }

        public void StopTimer()
        {
            // Does nothing, and leaves RemainingTicks unchanged, when no timer is running.
            if (m_refTimer != null)
            {
                m_refTimer.Tick -= OnTimerElapsed;
                m_refTimer.Stop();
                m_refTimer = null;
                RemainingTicks = 0;
            }
        }

        private void OnTimerElapsed(object sender, EventArgs e)
        {
            // Example with NumberOfTicks 3: RemainingTicks goes 2, 1, 0 and the third tick stops
            // the timer. With NumberOfTicks 0 the first tick sets -1, and StopTimer then resets it
            // to 0.
            m_nTimerCount++;
            RemainingTicks = NumberOfTicks - m_nTimerCount;
            if (m_nTimerCount >= NumberOfTicks)
            {
                StopTimer();
            }
            // Raised after the stop check, so handlers of the last tick see the timer stopped and
            // may call StartTimer again.
            RaiseTimerElapsed(e);
        }

        #region IFWDisposable

        public override void Dispose()
        {
            // Stops first so the Tick handler is detached before the base view model is disposed.
            StopTimer();
            base.Dispose();
        }
        #endregion IFWDisposable
    }
}
