/*
 * Runs an action on the WPF dispatcher after a delay, either repeatedly (SetInterval) or once
 * (SetTimeout).
 */
using System;
using System.Windows.Threading;

namespace SellaNex.Composer.Utilities
{
    public static class TimerHelper
    {
        public static void SetInterval(Action method, int delayInMiliSeconds)
        {
            // The delay fills the TimeSpan's milliseconds slot, so 1500 gives 1.5 seconds.
            SetInterval(method, new TimeSpan(0, 0, 0, 0, delayInMiliSeconds));
        }

        public static void SetInterval(Action method, TimeSpan interval)
        {
            // The new timer uses the calling thread's dispatcher, so ticks run on that thread. No
            // handle is returned, so the caller cannot stop the interval.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += (source, e) => { method(); };
            timer.Interval = interval;
            timer.Start();
        }

        public static void SetTimeout(Action method, int delayInMiliSeconds)
        {
            SetTimeout(method, new TimeSpan(0, 0, 0, 0, delayInMiliSeconds));
        }

        public static void SetTimeout(Action method, TimeSpan interval)
        {
            var timer = new DispatcherTimer();
            timer.Tick += (source, e) =>
            {
                method();
                // Stopping inside the first tick makes the action run only once.
                timer.Stop();
            };
            timer.Interval = interval;
            timer.Start();
        }
    }
}
