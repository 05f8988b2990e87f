/*
 * Runs actions once after a delay, keyed by name, using one-shot timers held in a static
 * dictionary under one lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace SellaNex.Helpers
{
    /// <summary>
    /// Delayed actions known by name: adding a task under a name already waiting replaces it, so
    /// a burst of requests runs the action once, after the last delay.
    /// </summary>
    public static class IFWNamedTask
    {
        private static readonly Dictionary<string, Timer> s_dicTasks = new Dictionary<string, Timer>();

        public static void AddNamedTask(string strName, int nDelay, Action refAction)
        {
            lock (s_dicTasks)
            {
                // Disposing any waiting timer for the name means scheduling again restarts the
                // delay.
                CancelNamedTask(strName);
                Timer refTimer = null;
                // The timer is created stopped and started only once it is stored, so its callback
                // always finds its own entry.
                refTimer = new Timer(state =>
                {
                    lock (s_dicTasks)
                    {
                        Timer refCurrent;
                        // A callback from a timer that was replaced or cancelled finds another
                        // timer or none under the name, and returns without running.
                        if (!s_dicTasks.TryGetValue(strName, out refCurrent) || refCurrent != refTimer)
                        {
                            return;
                        }
                        s_dicTasks.Remove(strName);
                        refTimer.Dispose();
                    }
                    // The action runs outside the lock, so it may itself add or cancel named
                    // tasks.
                    refAction();
                }, null, Timeout.Infinite, Timeout.Infinite);
                s_dicTasks[strName] = refTimer;
                // A negative delay becomes 0, and an infinite period makes the timer fire only
                // once.
                refTimer.Change(Math.Max(nDelay, 0), Timeout.Infinite);
            }
        }

        public static void CancelNamedTask(string strName)
        {
            lock (s_dicTasks)
            {
                Timer refTimer;
                if (s_dicTasks.TryGetValue(strName, out refTimer))
                {
                    s_dicTasks.Remove(strName);
                    refTimer.Dispose();
                }
            }
        }
    }
}
