// Stands in for Schedule.ScheduledTime and Schedule.EventTimeBase of the ScheduleTimer library:
// a time that recurs on a base period (each day) at an offset into it.
using System;

namespace Schedule
{
    public enum EventTimeBase
    {
        Daily
    }

    public class ScheduledTime
    {
        private readonly EventTimeBase m_refBase;
        private readonly TimeSpan m_refOffset;

        public ScheduledTime(EventTimeBase timeBase, TimeSpan offset)
        {
            m_refBase = timeBase;
            m_refOffset = offset;
        }

        /// <summary>
        /// The first occurrence at or after the given time.
        /// </summary>
        public DateTime NextRunTime(DateTime time)
        {
            DateTime candidate = time.Date + m_refOffset;
            if (candidate < time)
            {
                candidate = candidate.AddDays(1);
            }
            return candidate;
        }
    }
}
