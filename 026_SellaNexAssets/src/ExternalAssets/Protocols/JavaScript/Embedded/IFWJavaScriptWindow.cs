/*
 * Gives scripts browser-style timers: each setTimeout or setInterval starts a
 * System.Threading.Timer, stores it under a new id, and returns that id so clearTimeout or
 * clearInterval can stop it. Callbacks run on timer threads and enter the script only while
 * holding the lock on the context, and not at all once it is disposed. Initialize must be run once
 * so the global shortcut functions exist; Dispose stops every timer that is still stored.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Noesis.Javascript;

namespace SellaNex.Assets.ExternalAssets.Protocols.JavaScript.Embedded
{
    /// <summary>
    /// The "window" global of the scripts: timers that call a script function once after a delay
    /// (setTimeout) or repeatedly (setInterval), under the lock of the context.
    /// </summary>
    public class IFWJavaScriptWindow : IDisposable
    {
        /// <summary>
        /// Global script functions that forward to the window object; Initialize runs them.
        /// </summary>
        private const string TIMER_SHORTCUTS =
            @"function setTimeout(func,delay) { return window.setTimeout(func,delay); };" +
            @"function clearTimeout(timeoutId) { window.clearTimeout(timeoutId); };" +
            @"function setInterval(func,delay) { return window.setInterval(func,delay); };" +
            @"function clearInterval(intervalId) { window.clearInterval(intervalId); };";

        private readonly IFWJavaScriptContext m_refContext;
        /// <summary>
        /// Maps ids to timers; it also holds the timers, which keeps them from being collected
        /// while pending.
        /// </summary>
        private readonly Dictionary<int, Timer> m_dicTimers = new Dictionary<int, Timer>();
        /// <summary>
        /// Ids start at 1, so the 0 returned for a non-function callback never names a timer and
        /// clearing 0 does nothing.
        /// </summary>
        private int m_nLastTimerId;

        public IFWJavaScriptWindow(IFWJavaScriptContext context)
        {
            m_refContext = context;
        }

        /// <summary>
        /// Makes the timer functions callable without the "window." prefix.
        /// </summary>
        public void Initialize()
        {
            m_refContext.Run(TIMER_SHORTCUTS);
        }

        public int setTimeout(object func, int delay)
        {
            return StartTimer(func as JavascriptFunction, delay, false);
        }

        public void clearTimeout(int timeoutId)
        {
            StopTimer(timeoutId);
        }

        public int setInterval(object func, int delay)
        {
            return StartTimer(func as JavascriptFunction, delay, true);
        }

        public void clearInterval(int intervalId)
        {
            StopTimer(intervalId);
        }

        private int StartTimer(JavascriptFunction callback, int delay, bool repeat)
        {
            if (callback == null)
            {
                // A value that is not a script function starts no timer.
                return 0;
            }
            lock (m_dicTimers)
            {
                int id = ++m_nLastTimerId;
                // Negative delays start at once. An interval repeats at least every millisecond,
                // so setInterval(f, 0) fires every 1 ms; a timeout has an infinite period. A
                // timeout removes itself before calling the script, so clearing it inside the
                // callback does nothing.
                var timer = new Timer(state =>
                {
                    if (!repeat)
                    {
                        StopTimer(id);
                    }
                    if (!m_refContext.HasBeenDisposed)
                    {
                        lock (m_refContext)
                        {
                            callback.Call();
                        }
                    }
                }, null, Math.Max(delay, 0), repeat ? Math.Max(delay, 1) : Timeout.Infinite);
                m_dicTimers[id] = timer;
                return id;
            }
        }

        private void StopTimer(int id)
        {
            lock (m_dicTimers)
            {
                Timer timer;
                if (m_dicTimers.TryGetValue(id, out timer))
                {
                    // Disposing the timer stops further callbacks before its id is removed.
                    timer.Dispose();
                    m_dicTimers.Remove(id);
                }
            }
        }

        /// <summary>
        /// Stops every stored timer; a callback already running may still finish.
        /// </summary>
        public void Dispose()
        {
            lock (m_dicTimers)
            {
                foreach (Timer timer in m_dicTimers.Values)
                {
                    timer.Dispose();
                }
                m_dicTimers.Clear();
            }
        }
    }
}
