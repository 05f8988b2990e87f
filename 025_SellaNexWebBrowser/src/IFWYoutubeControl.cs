/*
 * Hosts a YouTube player page in the web view and keeps a JavaScript object on it, document.ytp,
 * in step with this control's dependency properties. Once the page finishes loading,
 * OnIsLoadingChanged builds document.ytp from the current property values. After that, each
 * property change callback injects a matching call, and each of these calls does nothing while
 * document.ytp is absent. A YoutubeJSHandler is injected into the page before it loads and is
 * given this control, so the page can talk back. The Raise* methods fire the control's events.
 * Visibility changes pause and resume playback through m_bWasPlayingWhenHidden.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using SellaNex.WebBrowser.CefSharp.Handlers;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Events;
using SellaNex.Helpers;
using Newtonsoft.Json;

namespace SellaNex.WebBrowser
{
    public class IFWYoutubeControl : IFWWebControl
    {
        #region Attributes

        /// <summary>
        /// While true, changes to Time are not sent to the page, so a time that comes from the
        /// player is not pushed back to it as a seek.
        /// </summary>
        public bool m_bSettingTimeFromYoutube = false;

        #endregion // Attributes

        #region Ended Event

        public event System.EventHandler Ended;

        /// <summary>
        /// A plain CLR event, unlike the routed ones below. Raising it does not change State.
        /// </summary>
        public void RaiseEnded()
        {
            if (Ended != null)
            {
                Ended(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Playing Event

        public event RoutedEventHandler Playing
        {
            add { this.AddHandler(PlayingEvent, value); }
            remove { this.RemoveHandler(PlayingEvent, value); }
        }

        public RoutedEventArgs RaisePlayingEvent()
        {
            return RaisePlayingEvent(this);
        }

        /// <summary>
        /// The target must be an IFWYoutubeControl, because the cast below would throw otherwise.
        /// State is updated only after handlers run, so handlers still see the previous State.
        /// </summary>
        internal static RoutedEventArgs RaisePlayingEvent(DependencyObject target)
        {
            if (null == target) return null;

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = IFWYoutubeControl.PlayingEvent;

            IFWRoutedEventHelper.RaiseEvent(target, args);
            var youtubeControl = ((IFWYoutubeControl)target);
            youtubeControl.State = YoutubePlayerState.Playing;

            return args;
        }

        #endregion

        #region Paused Event

        public event RoutedEventHandler Paused
        {
            add { this.AddHandler(PausedEvent, value); }
            remove { this.RemoveHandler(PausedEvent, value); }
        }

        public RoutedEventArgs RaisePausedEvent()
        {
            return RaisePausedEvent(this);
        }

        internal static RoutedEventArgs RaisePausedEvent(DependencyObject target)
        {
            if (null == target) return null;

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = IFWYoutubeControl.PausedEvent;

            IFWRoutedEventHelper.RaiseEvent(target, args);
            var youtubeControl = ((IFWYoutubeControl)target);
            youtubeControl.State = YoutubePlayerState.Paused;

            return args;
        }

        #endregion

        #region Rewound Event

        public event RoutedEventHandler Rewound
        {
            add { this.AddHandler(RewoundEvent, value); }
            remove { this.RemoveHandler(RewoundEvent, value); }
        }

        public RoutedEventArgs RaiseRewoundEvent()
        {
            return RaiseRewoundEvent(this);
        }

        /// <summary>
        /// Unlike Playing and Paused, raising Rewound leaves State unchanged.
        /// </summary>
        internal static RoutedEventArgs RaiseRewoundEvent(DependencyObject target)
        {
            if (null == target) return null;

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = IFWYoutubeControl.RewoundEvent;

            IFWRoutedEventHelper.RaiseEvent(target, args);

            return args;
        }

        #endregion

        #region TimelineMoved Event

        public event RoutedEventHandler TimelineMoved
        {
            add { this.AddHandler(TimelineMovedEvent, value); }
            remove { this.RemoveHandler(TimelineMovedEvent, value); }
        }

        public RoutedEventArgs RaiseTimelineMovedEvent()
        {
            return RaiseTimelineMovedEvent(this);
        }

        /// <summary>
        /// Raising this neither reads nor changes Time.
        /// </summary>
        internal static RoutedEventArgs RaiseTimelineMovedEvent(DependencyObject target)
        {
            if (null == target) return null;

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = IFWYoutubeControl.TimelineMovedEvent;

            IFWRoutedEventHelper.RaiseEvent(target, args);

            return args;
        }

        #endregion


        #region Dependency properties

        /// <summary>
        /// Set by PlayVideo, PauseVideo, StopVideo, the Playing/Paused raise methods and the load
        /// handler. It reflects commands and events, not a query of the page.
        /// </summary>
        public YoutubePlayerState State
        {
            get { return (YoutubePlayerState)GetValue(StateProperty); }
            protected set { SetValue(StateProperty, value); }
        }

        public TimeSpan Time
        {
            get { return (TimeSpan)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }
        private static void OnTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var youtubeControl = ((IFWYoutubeControl)d);
            var oldValue = (TimeSpan)e.OldValue;
            var newValue = youtubeControl.Time;

            youtubeControl.OnTimeChanged(oldValue, newValue);
        }
        /// <summary>
        /// Skipped while the flag is set. Otherwise it seeks the page, for example setting Time to
        /// 1:30 sends setTimeline(90000).
        /// </summary>
        protected virtual void OnTimeChanged(TimeSpan oldTime, TimeSpan newTime)
        {
            if (m_bSettingTimeFromYoutube) return;
            SetTimeline(newTime);
        }

        public bool IsLoop
        {
            get { return (bool)GetValue(IsLoopProperty); }
            set { SetValue(IsLoopProperty, value); }
        }
        private static void OnIsLoopChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var youtubeControl = ((IFWYoutubeControl)d);
            var oldValue = (bool)e.OldValue;
            var newValue = youtubeControl.IsLoop;

            youtubeControl.OnIsLoopChanged(oldValue, newValue);
        }
        /// <summary>
        /// The injection is guarded by "document.ytp != null", so a change made before the page
        /// loads is lost here. The value still reaches the page through the options built in
        /// OnIsLoadingChanged.
        /// </summary>
        protected virtual void OnIsLoopChanged(bool oldIsLoop, bool newIsLoop)
        {
            if (newIsLoop)
                InjectJavascript("if(document.ytp != null) document.ytp.turnLoopModeOn();");
            else
                InjectJavascript("if(document.ytp != null) document.ytp.turnLoopModeOff();");
        }

        public bool IsPlayAtLoad
        {
            get { return (bool)GetValue(IsPlayAtLoadProperty); }
            set { SetValue(IsPlayAtLoadProperty, value); }
        }
        private static void OnIsPlayAtLoadChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var youtubeControl = ((IFWYoutubeControl)d);
            var oldValue = (bool)e.OldValue;
            var newValue = youtubeControl.IsPlayAtLoad;

            youtubeControl.OnIsPlayAtLoadChanged(oldValue, newValue);
        }
        protected virtual void OnIsPlayAtLoadChanged(bool oldIsPlayAtLoad, bool newIsPlayAtLoad)
        {
            // JsonConvert writes the bool as the JavaScript literal true or false.
            InjectJavascript("if(document.ytp != null) document.ytp.autoplay = " + JsonConvert.SerializeObject(newIsPlayAtLoad) + ";");
        }

        public double Volume
        {
            get { return (double)GetValue(VolumeProperty); }
            set { SetValue(VolumeProperty, value); }
        }
        private static void OnVolumeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var youtubeControl = ((IFWYoutubeControl)d);
            var oldValue = (double)e.OldValue;
            var newValue = youtubeControl.Volume;

            youtubeControl.OnVolumeChanged(oldValue, newValue);
        }
        /// <summary>
        /// Forwards to SetVolume, which serializes the double as a JSON number (1.0 becomes 1.0).
        /// </summary>
        protected virtual void OnVolumeChanged(double oldVolume, double newVolume)
        {
            this.SetVolume(newVolume);
        }
        private static object CoerceVolume(DependencyObject d, object value)
        {
            var youtubeControl = ((IFWYoutubeControl)d);
            return (double)value;
        }

        public double Speed
        {
            get { return (double)GetValue(SpeedProperty); }
            set { SetValue(SpeedProperty, value); }
        }
        private static void OnSpeedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var youtubeControl = ((IFWYoutubeControl)d);
            var oldValue = (double)e.OldValue;
            var newValue = youtubeControl.Speed;

            youtubeControl.OnSpeedChanged(oldValue, newValue);
        }
        protected virtual void OnSpeedChanged(double oldSpeed, double newSpeed)
        {
            // The speed is sent as a JSON number, for example changeSpeed(1.5).
            InjectJavascript("if(document.ytp != null) document.ytp.changeSpeed(" + JsonConvert.SerializeObject(newSpeed) + ");");
        }
        private static object CoerceSpeed(DependencyObject d, object value)
        {
            var youtubeControl = ((IFWYoutubeControl)d);
            return (double)value;
        }

        public bool PauseWhenHidden
        {
            get { return (bool)GetValue(PauseWhenHiddenProperty); }
            set { SetValue(PauseWhenHiddenProperty, value); }
        }
        private static void OnPauseWhenHiddenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var youtubeControl = ((IFWYoutubeControl)d);
            var oldValue = (bool)e.OldValue;
            var newValue = youtubeControl.PauseWhenHidden;

            youtubeControl.OnPauseWhenHiddenChanged(oldValue, newValue);
        }
        protected virtual void OnPauseWhenHiddenChanged(bool oldPauseWhenHidden, bool newPauseWhenHidden)
        {
            InjectJavascript("if(document.ytp != null) document.ytp.pauseWhenHidden = " + JsonConvert.SerializeObject(newPauseWhenHidden) + ";");
        }

        public bool AutoplayOnRewind
        {
            get { return (bool)GetValue(AutoplayOnRewindProperty); }
            set { SetValue(AutoplayOnRewindProperty, value); }
        }
        private static void OnAutoplayOnRewindChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var youtubeControl = ((IFWYoutubeControl)d);
            var oldValue = (bool)e.OldValue;
            var newValue = youtubeControl.AutoplayOnRewind;

            youtubeControl.OnAutoplayOnRewindChanged(oldValue, newValue);
        }
        /// <summary>
        /// No script is sent here. AutoplayOnRewind reaches the page only through the options
        /// object built when loading finishes.
        /// </summary>
        protected virtual void OnAutoplayOnRewindChanged(bool oldAutoplayOnRewind, bool newAutoplayOnRewind)
        {

        }

        public string YoutubeURLOrID
        {
            get { return (string)GetValue(YoutubeURLOrIDProperty); }
            set { SetValue(YoutubeURLOrIDProperty, value); }
        }
        private static void OnYoutubeURLOrIDChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var youtubeControl = ((IFWYoutubeControl)d);
            var oldValue = (string)e.OldValue;
            var newValue = youtubeControl.YoutubeURLOrID;

            youtubeControl.OnYoutubeURLOrIDChanged(oldValue, newValue);
        }
        protected virtual void OnYoutubeURLOrIDChanged(string oldYoutubeURLOrID, string newYoutubeURLOrID)
        {
            // Serializing the string escapes any quotes and backslashes, so it lands in the script
            // as a string literal; a null value becomes null.
            InjectJavascript("if(document.ytp != null) document.ytp.changeContent(" + JsonConvert.SerializeObject(newYoutubeURLOrID) + ");");
        }

        #endregion

        #region IsUIVisible property
        /// <summary>
        /// Defaults to true, but the constructor overwrites it with the control's IsVisible at
        /// creation time.
        /// </summary>
        private static readonly DependencyProperty IsUIVisibleProperty = DependencyProperty.Register("IsUIVisible", typeof(bool), typeof(IFWYoutubeControl), new FrameworkPropertyMetadata(true, OnIsUIVisibleChanged));
        public bool IsUIVisible
        {
            get { return (bool)GetValue(IsUIVisibleProperty); }
            set { SetValue(IsUIVisibleProperty, value); }
        }
        private static void OnIsUIVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var youtubeControl = ((IFWYoutubeControl)d);
            var oldValue = (bool)e.OldValue;
            var newValue = youtubeControl.IsUIVisible;

            youtubeControl.OnIsUIVisibleChanged(oldValue, newValue);
        }
        #endregion


        /// <summary>
        /// IsUIVisible is taken from IsVisible here, and the load handler reads it to decide
        /// whether to autoplay.
        /// </summary>
        public IFWYoutubeControl()
        {
            InteractWithContent = true;
            AllowScroll = false;
            IsUIVisible = this.IsVisible;
        }


        /// <summary>
        /// Always loads the same fixed player page; the video is chosen later through
        /// YoutubeURLOrID.
        /// </summary>
        public void LoadYoutube()
        {
            m_refIFWWebView.LoadUrl(new Uri("telvefen://youtube/youtube.html"));
        }


        public void PlayVideo()
        {
            InjectJavascript("if(document.ytp != null) document.ytp.play();");

            State = YoutubePlayerState.Playing;
        }

        public void PauseVideo()
        {
            InjectJavascript("if(document.ytp != null) document.ytp.pause();");
            State = YoutubePlayerState.Paused;
        }

        public void StopVideo()
        {
            InjectJavascript("if(document.ytp != null) document.ytp.stop();");
            State = YoutubePlayerState.Stopped;
        }

        /// <summary>
        /// Only sends the command. State is not changed and the Rewound event is not raised here.
        /// </summary>
        public void RewindVideo()
        {
            InjectJavascript("if(document.ytp != null) document.ytp.rewind();");
        }

        public void SetVolume(double volume)
        {
            InjectJavascript("if(document.ytp != null) document.ytp.setVolume(" + JsonConvert.SerializeObject(volume) + ");");
        }

        public void SetTimeline(TimeSpan time)
        {
            // TotalMilliseconds is a double, so sub-millisecond parts are kept; 2.5 seconds is
            // sent as 2500.0.
            InjectJavascript("if(document.ytp != null) document.ytp.setTimeline(" + JsonConvert.SerializeObject(time.TotalMilliseconds) + ");");
        }

        /// <summary>
        /// The url argument is ignored, and any navigation reloads the player page.
        /// </summary>
        public override void Navigate(Uri url)
        {
            LoadYoutube();
        }

        protected override void InitializeWebEngineOverride()
        {
            // The handler object must be injected before the page loads so that the page's script
            // can reach it.
            m_refIFWWebView.InjectObject("youtubeJSHandler", new YoutubeJSHandler((CefSharpEngine)m_refIFWWebView, this));

            // A 640x360 (16:9) starting render size, used until the first SizeChanged recomputes
            // it.
            m_refIFWWebView.RenderWidth = 640;
            m_refIFWWebView.RenderHeight = 360;

            m_refIFWWebView.SizeChanged += this.OnWebViewSizeChanged;

            base.InitializeWebEngineOverride();
        }

        private void OnWebViewSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Fits the largest 16:9 box inside the view. For 1000x500, the scale is min(62.5,
            // 55.56) = 55.56, which gives 888.9x500.
            double newScale = Math.Min(m_refIFWWebView.ActualWidth / 16, m_refIFWWebView.ActualHeight / 9);
            m_refIFWWebView.RenderWidth = newScale * 16;
            m_refIFWWebView.RenderHeight = newScale * 9;
        }

        /// <summary>
        /// Acts only when loading ends (newValue false). document.ytp is created from current
        /// values here, so changes made before this point are picked up.
        /// </summary>
        protected override void OnIsLoadingChanged(bool newValue)
        {
            if (!newValue)
            {
                // When no video was set, a fixed default video address is used, and its change
                // callback also runs.
                if (YoutubeURLOrID == null)
                    YoutubeURLOrID = "https://www.youtube.com/watch?v=woL_u1uMgcU";

                // The page only autoplays when the control is visible. Otherwise, starting is left
                // to the visibility logic.
                bool realAutoplay = this.IsPlayAtLoad && this.IsUIVisible;
                // Example: IsPlayAtLoad true and IsUIVisible false gives autoplay false here, and
                // the branch below marks the video as playing-when-hidden instead.
                var ytpVarStr = "{ autoplay: " + JsonConvert.SerializeObject(realAutoplay)
                                 + ", playLoop: " + JsonConvert.SerializeObject(IsLoop)
                                 + ", volume: " + JsonConvert.SerializeObject(Volume)
                                 + ", speed: " + JsonConvert.SerializeObject(Speed)
                                 + ", pauseWhenHidden: " + JsonConvert.SerializeObject(this.PauseWhenHidden)
                                 + ", autoplayOnRewind: " + JsonConvert.SerializeObject(this.AutoplayOnRewind)
                                 + ", youtubeURLOrID: " + JsonConvert.SerializeObject(this.YoutubeURLOrID) + "}";
                // Each load replaces any earlier document.ytp with a new one.
                InjectJavascript("document.ytp = new YoutubeAsset(" + ytpVarStr + ");");

                if (IsPlayAtLoad)
                {
                    // A hidden control is only marked here, so OnIsUIVisibleChanged can start
                    // playback once it becomes visible, provided PauseWhenHidden is true.
                    if (!this.IsUIVisible)
                        this.m_bWasPlayingWhenHidden = true;
                    else
                        State = YoutubePlayerState.Playing;
                }
            }
        }

        /// <summary>
        /// Set when the control is hidden while Playing, or when it loads hidden with IsPlayAtLoad
        /// on. Cleared when it is hidden while not Playing.
        /// </summary>
        protected bool m_bWasPlayingWhenHidden;
        protected virtual void OnIsUIVisibleChanged(bool oldIsUIVisible, bool newIsUIVisible)
        {
            // On show, playback resumes only if PauseWhenHidden is on and the flag is set, and the
            // flag is left unchanged.
            if (newIsUIVisible)
            {
                if (this.PauseWhenHidden && this.m_bWasPlayingWhenHidden)
                {
                    PlayVideo();
                }
                return;
            }

            // With PauseWhenHidden off, hiding does nothing and the flag keeps its last value.
            if (PauseWhenHidden)
            {
                if (this.State == YoutubePlayerState.Playing)
                {
                    this.m_bWasPlayingWhenHidden = true;
                    this.PauseVideo();
                    return;
                }

                this.m_bWasPlayingWhenHidden = false;
            }
        }

        /// <summary>
        /// All four routed events bubble, so parents can handle them.
        /// </summary>
        public static readonly RoutedEvent PlayingEvent =
            EventManager.RegisterRoutedEvent("Playing", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWYoutubeControl));
        public static readonly RoutedEvent PausedEvent =
            EventManager.RegisterRoutedEvent("Paused", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWYoutubeControl));
        public static readonly RoutedEvent RewoundEvent =
            EventManager.RegisterRoutedEvent("Rewound", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWYoutubeControl));
        public static readonly RoutedEvent TimelineMovedEvent =
            EventManager.RegisterRoutedEvent("TimelineMoved", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWYoutubeControl));


        /// <summary>
        /// Defaults: State is Stopped, Time is zero, IsPlayAtLoad is false (unlike the Flash
        /// control), Volume and Speed are 1.0, and YoutubeURLOrID is null until the load handler
        /// fills it in.
        /// </summary>
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(YoutubePlayerState), typeof(IFWYoutubeControl), new UIPropertyMetadata(YoutubePlayerState.Stopped));
        public static readonly DependencyProperty TimeProperty = DependencyProperty.Register("Time", typeof(TimeSpan), typeof(IFWYoutubeControl), new FrameworkPropertyMetadata(TimeSpan.Zero, OnTimeChanged));
        public static readonly DependencyProperty IsLoopProperty = DependencyProperty.Register("IsLoop", typeof(bool), typeof(IFWYoutubeControl), new FrameworkPropertyMetadata(false, OnIsLoopChanged));
        public static readonly DependencyProperty IsPlayAtLoadProperty = DependencyProperty.Register("IsPlayAtLoad", typeof(bool), typeof(IFWYoutubeControl), new FrameworkPropertyMetadata(false, OnIsPlayAtLoadChanged));
        public static readonly DependencyProperty VolumeProperty = DependencyProperty.Register("Volume", typeof(double), typeof(IFWYoutubeControl), new FrameworkPropertyMetadata(1.0, OnVolumeChanged, CoerceVolume));
        public static readonly DependencyProperty SpeedProperty = DependencyProperty.Register("Speed", typeof(double), typeof(IFWYoutubeControl), new FrameworkPropertyMetadata(1.0, OnSpeedChanged, CoerceSpeed));
        public static readonly DependencyProperty PauseWhenHiddenProperty = DependencyProperty.Register("PauseWhenHidden", typeof(bool), typeof(IFWYoutubeControl), new FrameworkPropertyMetadata(false, OnPauseWhenHiddenChanged));
        public static readonly DependencyProperty AutoplayOnRewindProperty = DependencyProperty.Register("AutoplayOnRewind", typeof(bool), typeof(IFWYoutubeControl), new FrameworkPropertyMetadata(false, OnAutoplayOnRewindChanged));
        public static readonly DependencyProperty YoutubeURLOrIDProperty = DependencyProperty.Register("YoutubeURLOrID", typeof(string), typeof(IFWYoutubeControl), new FrameworkPropertyMetadata(null, OnYoutubeURLOrIDChanged));
    }
}
