/*
 * Holds a timeline's visible window as a start instant and a duration, and raises change
 * notifications for both. Each property setter follows the same order: a virtual validation hook
 * that by default rejects an unchanged value, the assignment, a virtual handler hook, a general
 * property-changed notification, and then a typed event carrying the old and new values. The
 * whole-day TimeFrameDuration is a view over RealTimeFrameDuration, so setting either one writes
 * the same field. CenterOnDate and GetCenterDate convert between the window's start and its
 * midpoint. ToString and Parse produce and read the "start;days" text that the type converter
 * uses.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Events;

namespace SellaNex.Assets.Collections.CollectionViews
{
    /// <summary>
    /// This attribute makes TypeDescriptor-based conversion of this type go through the
    /// "start;days" string form.
    /// </summary>
    [TypeConverter(typeof(IFWTimelineViewportTypeConverter))]
    public class IFWTimelineViewport
        : IFWViewModel, IIFWViewport
    {
        /// <exclude />
        protected DateTime m_refTimeFrameStart = DateTime.Now.Subtract(TimeSpan.FromDays(45));
        /// <exclude />
        protected TimeSpan m_refRealTimeFrameDuration = TimeSpan.FromDays(45);

        #region TimeFrameStart property
        [IFWViewModelInterfaceProperty]
        [DisplayName("Initial start date")]
        [Browsable(true)]
        public DateTime TimeFrameStart
        {
            get { return m_refTimeFrameStart; }
            set
            {
                DateTime refOldValue = m_refTimeFrameStart;

                // The default validation returns false for an unchanged value, so assigning the
                // same start again raises nothing.
                if (!ValidateTimeFrameStartChange(refOldValue, value))
                    return;

                m_refTimeFrameStart = value;

                // The hook runs after the new value is stored and before either notification, so
                // an override can adjust other state before listeners hear of the change.
                HandleTimeFrameStartChanged(refOldValue, m_refTimeFrameStart);

                NotifyPropertyChanged("TimeFrameStart");

                RaiseTimeFrameStartChanged(refOldValue, m_refTimeFrameStart);
            }
        }
        #endregion

        #region TimeFrameStartChanged event
        private IFWPropertyChangedEventHandler<DateTime> m_refTimeFrameStartChanged;
        public event IFWPropertyChangedEventHandler<DateTime> TimeFrameStartChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<DateTime>
                    refListeners = m_refTimeFrameStartChanged,
                    refComparand;

                // The subscribe is lock-free. It builds the combined list from a snapshot and
                // publishes it only if the field still holds that snapshot. If another thread
                // changed the field in the meantime, CompareExchange returns the newer list and
                // the loop retries with it.
                do
                {
                    refComparand = refListeners;

                    IFWPropertyChangedEventHandler<DateTime>
                        refNewListeners = (IFWPropertyChangedEventHandler<DateTime>)
                            Delegate.Combine(refComparand, value);

                    refListeners = System.Threading.Interlocked.CompareExchange(
                           ref m_refTimeFrameStartChanged,
                           refNewListeners,
                           refComparand);
                } while (refListeners != refComparand);
            }

            remove
            {
                IFWPropertyChangedEventHandler<DateTime>
                    refListeners = m_refTimeFrameStartChanged,
                    refComparand;

                // This uses the same retry loop as add, but with Delegate.Remove; removing a
                // handler that is not subscribed leaves the list as it was.
                do
                {
                    refComparand = refListeners;

                    IFWPropertyChangedEventHandler<DateTime>
                        refNewListeners = (IFWPropertyChangedEventHandler<DateTime>)
                            Delegate.Remove(refComparand, value);

                    refListeners = System.Threading.Interlocked.CompareExchange(
                           ref m_refTimeFrameStartChanged,
                           refNewListeners,
                           refComparand);
                } while (refListeners != refComparand);
            }
        }

        /// <exclude />
        protected void RaiseTimeFrameStartChanged(DateTime refOldValue, DateTime refNewValue)
        {
            // Listeners get both the old and the new value, so they need not cache the previous
            // start themselves.
            if (m_refTimeFrameStartChanged != null)
                m_refTimeFrameStartChanged(
                    this,
                    new IFWPropertyChangedEventArgs<DateTime>(
                        refOldValue,
                        refNewValue));
        }
        #endregion

        #region HandleTimeFrameStartChanged method
        /// <exclude />
        protected virtual void HandleTimeFrameStartChanged(DateTime refOldValue, DateTime refNewValue)
        {

        }
        #endregion

        #region ValidateTimeFrameStartChange method
        /// <exclude />
        protected virtual bool ValidateTimeFrameStartChange(DateTime refOldValue, DateTime refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        #endregion

        #region TimeFrameDuration property
        [IFWViewModelInterfaceProperty]
        [DisplayName("Initial timespan (days)")]
        [Browsable(true)]
        public int TimeFrameDuration
        {
            get
            {
                // Days truncates to whole days: a 10.5-day span reads as 10, and a 36-hour span
                // reads as 1.
                return this.RealTimeFrameDuration.Days;
            }
            set
            {
                int refOldValue = RealTimeFrameDuration.Days;

                // The comparison is in whole days, so setting 10 while the span is 10.5 days does
                // nothing and keeps the half day.
                if (refOldValue == value)
                    return;

                // This goes through the RealTimeFrameDuration setter, so its hook, notification
                // and typed event fire before the ones below. That setter's handler calls back
                // into this setter, which returns at once because Days already equals value.
                // TimeSpan.FromDays throws OverflowException beyond TimeSpan's range, and negative
                // values are not rejected.
                RealTimeFrameDuration = TimeSpan.FromDays(value);

                NotifyPropertyChanged("TimeFrameDuration");

                // This event reports whole days, while RealTimeFrameDurationChanged carries the
                // full TimeSpans.
                RaiseTimeFrameDurationChanged(refOldValue, value);
            }
        }
        #endregion
        #region TimeFrameDurationChanged event
        private IFWPropertyChangedEventHandler<int> m_refTimeFrameDurationChanged;
        public event IFWPropertyChangedEventHandler<int> TimeFrameDurationChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<int>
                    refListeners = m_refTimeFrameDurationChanged,
                    refComparand;

                // This is the same lock-free compare-and-retry subscribe as for
                // TimeFrameStartChanged.
                do
                {
                    refComparand = refListeners;

                    IFWPropertyChangedEventHandler<int>
                        refNewListeners = (IFWPropertyChangedEventHandler<int>)
                            Delegate.Combine(refComparand, value);

                    refListeners = System.Threading.Interlocked.CompareExchange(
                           ref m_refTimeFrameDurationChanged,
                           refNewListeners,
                           refComparand);
                } while (refListeners != refComparand);
            }

            remove
            {
                IFWPropertyChangedEventHandler<int>
                    refListeners = m_refTimeFrameDurationChanged,
                    refComparand;

                // This is the same retry loop, using Delegate.Remove.
                do
                {
                    refComparand = refListeners;

                    IFWPropertyChangedEventHandler<int>
                        refNewListeners = (IFWPropertyChangedEventHandler<int>)
                            Delegate.Remove(refComparand, value);

                    refListeners = System.Threading.Interlocked.CompareExchange(
                           ref m_refTimeFrameDurationChanged,
                           refNewListeners,
                           refComparand);
                } while (refListeners != refComparand);
            }
        }

        /// <exclude />
        protected void RaiseTimeFrameDurationChanged(int refOldValue, int refNewValue)
        {
            if (m_refTimeFrameDurationChanged != null)
                m_refTimeFrameDurationChanged(
                    this,
                    new IFWPropertyChangedEventArgs<int>(
                        refOldValue,
                        refNewValue));
        }
        #endregion
        #region HandleTimeFrameDurationChanged method
        /// <exclude />
        protected virtual void HandleTimeFrameDurationChanged(int refOldValue, int refNewValue)
        {

        }
        #endregion
        #region ValidateTimeFrameDurationChange method
        /// <exclude />
        protected virtual bool ValidateTimeFrameDurationChange(TimeSpan refOldValue, TimeSpan refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        #endregion

        #region RealTimeFrameDuration property
        [IFWViewModelInterfaceProperty]
        [Browsable(false)]
        public TimeSpan RealTimeFrameDuration
        {
            get { return m_refRealTimeFrameDuration; }
            set
            {
                TimeSpan refOldValue = m_refRealTimeFrameDuration;

                // The default validation compares exact TimeSpans, so 10 days and 10 days plus one
                // tick count as a change.
                if (!ValidateRealTimeFrameDurationChange(refOldValue, value))
                    return;

                m_refRealTimeFrameDuration = value;

                // The handler runs after the field is assigned, so any read of
                // RealTimeFrameDuration inside it sees the new span.
                HandleRealTimeFrameDurationChanged(refOldValue, m_refRealTimeFrameDuration);

                NotifyPropertyChanged("RealTimeFrameDuration");

                RaiseRealTimeFrameDurationChanged(refOldValue, m_refRealTimeFrameDuration);
            }
        }
        #endregion
        #region RealTimeFrameDurationChanged event
        private IFWPropertyChangedEventHandler<TimeSpan> m_refRealTimeFrameDurationChanged;
        public event IFWPropertyChangedEventHandler<TimeSpan> RealTimeFrameDurationChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<TimeSpan>
                    refListeners = m_refRealTimeFrameDurationChanged,
                    refComparand;

                // This is the same lock-free compare-and-retry subscribe as for the other events.
                do
                {
                    refComparand = refListeners;

                    IFWPropertyChangedEventHandler<TimeSpan>
                        refNewListeners = (IFWPropertyChangedEventHandler<TimeSpan>)
                            Delegate.Combine(refComparand, value);

                	refListeners = System.Threading.Interlocked.CompareExchange(
                           ref m_refRealTimeFrameDurationChanged, 
                           refNewListeners, 
                           refComparand);
                } while (refListeners != refComparand);
            }
            
            remove
            {
                IFWPropertyChangedEventHandler<TimeSpan> 
                    refListeners = m_refRealTimeFrameDurationChanged,
                    refComparand;

                do
                {
                    refComparand = refListeners;

                    IFWPropertyChangedEventHandler<TimeSpan>
                        refNewListeners = (IFWPropertyChangedEventHandler<TimeSpan>)
                            Delegate.Remove(refComparand, value);

                    refListeners = System.Threading.Interlocked.CompareExchange(
                           ref m_refRealTimeFrameDurationChanged,
                           refNewListeners,
                           refComparand);
                } while (refListeners != refComparand);
            }
        }

        /// <exclude />
        protected void RaiseRealTimeFrameDurationChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
            // Because the full TimeSpans are carried, sub-day changes show up here even when the
            // whole-day count stays the same.
            if (m_refRealTimeFrameDurationChanged != null)
                m_refRealTimeFrameDurationChanged(
                    this,
                    new IFWPropertyChangedEventArgs<TimeSpan>(
                        refOldValue,
                        refNewValue));
        }
        #endregion
        #region ValidateRealTimeFrameDurationChange method
        /// <exclude />
        protected virtual bool ValidateRealTimeFrameDurationChange(TimeSpan refOldValue, TimeSpan refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        #endregion
        #region HandleRealTimeFrameDurationChanged method
        /// <exclude />
        protected virtual void HandleRealTimeFrameDurationChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
            TimeFrameDuration = refNewValue.Days;
        }
        #endregion

        public event EventHandler ViewportChanged;
        protected void RaiseViewportChanged()
        {
            // Listeners receive null as the event arguments, not EventArgs.Empty.
            if (ViewportChanged != null)
                ViewportChanged(this, null);
        }

        public event EventHandler<IFWGenericEventArgs<DateTime>> CenterOnDateRequested;
        protected void RaiseCenterOnDateRequested(DateTime refArgument)
        {
            if (CenterOnDateRequested != null)
                CenterOnDateRequested(this, new IFWGenericEventArgs<DateTime>(refArgument));
        }

        public void CenterOnDate(DateTime date)
        {
            // When anything subscribes to CenterOnDateRequested, the request is handed to it and
            // this viewport is not moved. The start is shifted here only when there are no
            // subscribers.
            if (this.CenterOnDateRequested != null)
                RaiseCenterOnDateRequested(date);
            else
            {
                // The start goes half the exact span before the date; with the default 45 days
                // that is 22 days 12 hours earlier. Unary minus applies before the division, so an
                // odd tick count rounds toward zero, the same as in GetCenterDate.
                TimeFrameStart = date.AddTicks(-RealTimeFrameDuration.Ticks / 2);
            }
        }

        public void SetTimeSpan(int days)
        {
            // A different day count replaces the whole span, including any fractional part, while
            // the same count leaves the span untouched.
            TimeFrameDuration = days;
        }

        public DateTime GetCenterDate()
        {
            // This returns the midpoint of the window and undoes the shift in CenterOnDate. With
            // the default 45-day span it lies 22 days 12 hours after the start.
            return TimeFrameStart.AddTicks(RealTimeFrameDuration.Ticks / 2);
        }

        public override string ToString()
        {
            // The text is the start converted to UTC in the "u" pattern (yyyy-MM-dd HH:mm:ssZ), a
            // semicolon, and the whole-day count. ToUniversalTime treats a start of unspecified
            // Kind as local time. Fractional seconds and fractional days are dropped, so a round
            // trip through Parse can give a shorter span.
            return TimeFrameStart.ToUniversalTime().ToString("u", CultureInfo.InvariantCulture) +
                ";" + TimeFrameDuration;
        }

        public static IFWTimelineViewport Parse(string value)
        {
            // A null value throws from Split before any check runs.
            string[] segments = value.Split(';');
            if (segments.Length != 2)
            {
                // A wrong segment count gives null rather than an exception. Malformed date or
                // number text, by contrast, makes DateTime.Parse or Int32.Parse throw
                // FormatException.
                return null;
            }
            // For text from ToString, which ends in Z, AdjustToUniversal yields the same instant
            // with Kind Utc. A parsed start is therefore UTC, while a default instance starts in
            // local time.
            DateTime refStart = DateTime.Parse(segments[0], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
            int duration = Int32.Parse(segments[1], CultureInfo.InvariantCulture);


            // The initializer sets the start first and then the days, each through its setter.
            // When the parsed day count is 45, the duration setter returns early and the default
            // span stays.
            return new IFWTimelineViewport()
            {
                TimeFrameStart = refStart,
                TimeFrameDuration = duration
            };
        }
    }
}
