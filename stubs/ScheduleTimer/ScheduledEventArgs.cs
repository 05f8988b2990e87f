// Stands in for Schedule.ScheduledEventArgs of the ScheduleTimer library: the scheduled time
// that has come.
using System;

namespace Schedule
{
    public class ScheduledEventArgs : EventArgs
    {
        public ScheduledEventArgs(DateTime eventTime)
        {
            EventTime = eventTime;
        }

        public DateTime EventTime { get; private set; }
    }
}
