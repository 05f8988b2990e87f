// Stands in for Schedule.ScheduleTimer of the ScheduleTimer library: raises Elapsed at each
// occurrence of the scheduled times added to it, from Start until Stop or Dispose.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Schedule
{
    public delegate void ScheduledEventHandler(object sender, ScheduledEventArgs e);

    public class ScheduleTimer : IDisposable
    {
        private readonly List<ScheduledTime> m_lstTimes = new List<ScheduledTime>();
        private readonly object m_refLock = new object();
        private Timer m_refTimer;
        private DateTime m_refNextTime;

        public event ScheduledEventHandler Elapsed;

        public void AddEvent(ScheduledTime time)
        {
            lock (m_refLock)
            {
                m_lstTimes.Add(time);
                if (m_refTimer != null)
                {
                    ScheduleNext(DateTime.Now);
                }
            }
        }

        public void Start()
        {
            lock (m_refLock)
            {
                if (m_refTimer == null)
                {
                    m_refTimer = new Timer(OnTimer);
                }
                ScheduleNext(DateTime.Now);
            }
        }

        public void Stop()
        {
            lock (m_refLock)
            {
                if (m_refTimer != null)
                {
                    m_refTimer.Dispose();
                    m_refTimer = null;
                }
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void ScheduleNext(DateTime now)
        {
            if (m_lstTimes.Count == 0)
            {
                return;
            }

            DateTime next = DateTime.MaxValue;
            foreach (ScheduledTime time in m_lstTimes)
            {
                DateTime candidate = time.NextRunTime(now);
                if (candidate < next)
                {
                    next = candidate;
                }
            }

            m_refNextTime = next;
            long dueMilliseconds = Math.Max(0, (long)(next - now).TotalMilliseconds);
            m_refTimer.Change(dueMilliseconds, Timeout.Infinite);
        }

        private void OnTimer(object state)
        {
            DateTime eventTime;
            lock (m_refLock)
            {
                if (m_refTimer == null)
                {
                    return;
                }
                eventTime = m_refNextTime;
                // Schedule from just after this occurrence, so it does not fire twice.
                ScheduleNext(eventTime.AddMilliseconds(1));
            }

            ScheduledEventHandler handler = Elapsed;
            if (handler != null)
            {
                handler(this, new ScheduledEventArgs(eventTime));
            }
        }
    }
}
