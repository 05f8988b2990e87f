using SellaNex.Helpers;
using Newtonsoft.Json;
using System;

namespace SellaNex.WebBrowser.CefSharp.Handlers
{
    /// <summary>
    /// Class handling element linked to Webview 
    /// Used for communication between JS and C#
    /// </summary>
    public class YoutubeJSHandler
    {
        #region Actions

        /// <summary>
        /// Constructor
        /// </summary>
        public YoutubeJSHandler(CefSharpEngine engine, IFWYoutubeControl youtubeControl)
        {
            _engine = engine;
            _youtubeControl = youtubeControl;
        }

        /// <summary>
        /// Player interface event timeline moved
        /// </summary>
        public void TimelineMoved()
        {
            // These methods are called from JavaScript off the UI thread. Each event is therefore
            // moved to the UI thread before it touches the control.
            _youtubeControl.InvokeOnUIThread(() =>
            {
                _youtubeControl.RaiseTimelineMovedEvent();
            });
        }

        /// <summary>
        /// Player interface event reached time (triggered during play)
        /// </summary>
        public void ReachedTime(double time)
        {
            _youtubeControl.InvokeOnUIThread(() =>
            {
                // Mark Thread so that we don't send the time back to JS
                _youtubeControl.m_bSettingTimeFromYoutube = true;
                // The time arrives in milliseconds, so 1500 becomes 1.5 seconds. Setting and
                // clearing the flag inside one UI-thread call keeps it set only for this
                // assignment.
                _youtubeControl.Time = TimeSpan.FromMilliseconds(time);
                _youtubeControl.m_bSettingTimeFromYoutube = false;
            });
        }

        /// <summary>
        /// Player interface event volume changed
        /// </summary>
        public void VolumeChanged(double newVolume)
        {
            _youtubeControl.InvokeOnUIThread(() =>
            {
                // The value is passed through as received, with no range check or scaling here.
                _youtubeControl.Volume = newVolume;
            });
        }

        /// <summary>
        /// Player interface event rewound
        /// </summary>
        public void Rewound()
        {
            _youtubeControl.InvokeOnUIThread(() =>
            {
                _youtubeControl.RaiseRewoundEvent();
            });
        }

        /// <summary>
        /// Player interface event playing
        /// </summary>
        public void Playing()
        {
            _youtubeControl.InvokeOnUIThread(() =>
            {
                _youtubeControl.RaisePlayingEvent();
            });
        }

        /// <summary>
        /// Player interface event ended
        /// </summary>
        public void Ended()
        {
            _youtubeControl.InvokeOnUIThread(() =>
            {
                _youtubeControl.RaiseEnded();
            });
        }

        /// <summary>
        /// Player interface event looped
        /// </summary>
        public void Looped()
        {
        }

        /// <summary>
        /// Player interface event paused
        /// </summary>
        public void Paused()
        {
            _youtubeControl.InvokeOnUIThread(() =>
            {
                _youtubeControl.RaisePausedEvent();
            });
        }
        #endregion

        #region Private variables

        private CefSharpEngine _engine;
        IFWYoutubeControl _youtubeControl;

    }
    #endregion
}
