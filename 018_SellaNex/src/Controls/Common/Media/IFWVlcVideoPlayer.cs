/*
 * Hosts a VLC video player inside a WPF control, exposing source, position, volume, speed and
 * looping as dependency properties and turning player callbacks into state changes and bubbling
 * routed events. Setting Source builds and parses a media object, but the player itself is created
 * only by Play, through InitializeVlCPlayer, which also builds the renderer child that
 * MeasureOverride and ArrangeOverride lay out. Player callbacks arrive off the UI thread and are
 * marshalled back with InvokeOnUIThread, while blocking player calls run on Task.Factory tasks
 * against a player reference captured beforehand. Flags such as m_bIgnoreStateChanges,
 * m_bInternalPositionChange and m_bMediaHasEnded are shared by these paths to stop feedback loops
 * during seeks, restarts and end-of-media handling. StopAndDispose tears a player down in the
 * background and clears the fields, so the next Play starts with a fresh player on the same media.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Declarations;
using Declarations.Events;
using Declarations.Media;
using Declarations.Players;
using Implementation;
using SellaNex.Common;
using SellaNex.Controls.Common.Media.Events;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.Helpers.MediaInfos;
using SellaNex.IO;
using SellaNex.Maths;
using SellaNex.ServicesLocator.Interfaces.Logger;
using Taygeta.Controls;
using Taygeta.Core;
using PixelFormat = Taygeta.Core.PixelFormat;
using Size = System.Windows.Size;

namespace SellaNex.Controls.Common.Media
{
    [TemplatePart(Name = "PART_VideoRenderer", Type = typeof(VideoImageSource))]
    public class IFWVlcVideoPlayer : System.Windows.Controls.Control, IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        #region Constants

        /// <summary>
        /// Milliseconds before the end at which a looping media is restarted early;
        /// SetNaturalDuration turns it into a fraction of the media, e.g. 1 - 250 / 10000 ms gives
        /// 0.975.
        /// </summary>
        private const float AlmostEndThreshold = 250;

        #endregion

        #region Member

        /// <summary>
        /// The one visual child shown by the control; built by InitializeVideoRenderer and removed
        /// on unload, on dispose or when a rebuilt renderer replaces it.
        /// </summary>
        protected IVideoImageRenderer m_refVideoRenderer;
        /// <summary>
        /// True while m_refVideoPlayer holds a player built by InitializeVlCPlayer; StopAndDispose
        /// clears it, so the next Play creates a new player instead of returning early.
        /// </summary>
        protected bool m_bVlcInitialized;
        /// <summary>
        /// True once a renderer is bound to the current player; cleared on unload and by
        /// StopAndDispose, and InitializeVideoRenderer skips rebuilding while it is set unless
        /// forced.
        /// </summary>
        protected bool m_bRendererInitialized;
        protected IVideoPlayer m_refVideoPlayer;
        /// <summary>
        /// Media for the current Source; it outlives players, because StopAndDispose releases only
        /// the player and OpenMedia reopens this media on the next one.
        /// </summary>
        protected IMedia m_refCurrentMedia;
        protected bool m_bHasBeenDisposed;
        /// <summary>
        /// Set around Position writes that mirror the player's time or reset to zero, so
        /// OnPositionChanged raises its event without seeking the player back to the value it just
        /// reported.
        /// </summary>
        protected bool m_bInternalPositionChange;
        /// <summary>
        /// While set, CoerceCurrentState keeps the present state and OnPlayerTimeChanged drops time
        /// updates; StopAndPlay and GoToStartUpPosition set it around their internal stop, play and
        /// pause calls.
        /// </summary>
        protected bool m_bIgnoreStateChanges;
        /// <summary>
        /// Remembers that playback was wanted while the control was hidden with PauseWhenHidden
        /// set, so that becoming visible calls Play again.
        /// </summary>
        protected bool m_bWasPlayingWhenHidden;
        /// <summary>
        /// Set when Play is called before the control is loaded, so OnLoaded plays then; Pause,
        /// Stop and Rewind clear it.
        /// </summary>
        protected bool m_bShouldPlayAtLoad;
        /// <summary>
        /// Set by OnMediaEnded before the state moves to Stopped, so OnCurrentStateChanged skips
        /// its own startup seek and Play knows to stop an ended player first; Play and Rewind clear
        /// it.
        /// </summary>
        protected bool m_bMediaHasEnded;
        protected IFWVideoBehaviorWhenEnded m_refBehaviorWhenEnded;
        protected bool m_bStartupFrameRendered;
        /// <summary>
        /// Size and duration gathered by MediaInfosRetriever for network sources when only the
        /// fallback renderer exists; CreateFallbackRenderer reads it and each source change resets
        /// it.
        /// </summary>
        protected IFWVideoInfos m_refRetievedInfos;
        /// <summary>
        /// Starts true so the first position callback of a player pushes the current Volume;
        /// OnVolumeChanged sets it again so the new value is sent on the next callback.
        /// </summary>
        protected bool m_bUpdateVolumeRequired = true;
        /// <summary>
        /// Time to seek to once playback starts; ChangeSource fills it and OnPlayerPlaying uses it
        /// once and clears it.
        /// </summary>
        protected TimeSpan? m_refStartPlayPosition = null;

        /// <summary>
        /// One factory shared by every instance of the control and by MediaInfosRetriever.
        /// </summary>
        protected static IMediaPlayerFactory s_refFactory = null;

        protected static IMediaPlayerFactory Factory
        {
            get
            {
                // Created on first use, with no lock, and with the player's logging handed to a
                // VlcLogger.
                if (s_refFactory == null)
                    s_refFactory = new MediaPlayerFactory(false, false, new VlcLogger());

                return s_refFactory;
            }
        }

        #endregion

        #region Dependency Property - Source property

        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source",
                                        typeof(Uri),
                                        typeof(IFWVlcVideoPlayer),
                                        new FrameworkPropertyMetadata(null, OnSourceChanged));

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVlcVideoPlayer video = (IFWVlcVideoPlayer)d;

            Uri oldSource = (Uri)e.OldValue;
            Uri newSource = (Uri)e.NewValue;

            video.OnSourceChanged(oldSource, newSource);
        }

        protected virtual void OnSourceChanged(Uri oldSource, Uri newSource)
        {
            // Teardown happens only when there was a previous source with media; the player is
            // released before its media is disposed, so no running player is left holding the old
            // media.
            if (oldSource != null && m_refCurrentMedia != null)
            {
                // A media that ended on its last image leaves the state Closed with the player
                // still alive, so that player is released too.
                if (CurrentState != IFWMediaState.Stopped || m_refVideoPlayer != null)
                {
                    this.StopAndDispose();
                }

                this.DisposeMedia(m_refCurrentMedia);
                m_refCurrentMedia = null;
            }

            // Cached infos and sizes belong to the old media; clearing them makes NaturalDuration
            // and NaturalVideoSize recompute for the new one. This also runs when newSource is
            // null, which leaves the control with no media.
            m_refRetievedInfos = null;
            m_refNaturalDuration = null;
            m_refNaturalVideoSize = null;
            m_bStartupFrameRendered = false;

            if (newSource != null)
            {
                // Relative URIs and file URIs are resolved to an absolute path and opened as file
                // media, the only kind from which NaturalDuration can read a duration; any other
                // absolute URI is passed to the factory by its original string.
                if (!newSource.IsAbsoluteUri || newSource.IsFile)
                {
                    string filePath = IFWFileHelper.GetRealAbsolutePath(newSource);

                    m_refCurrentMedia = Factory.CreateMedia<IMediaFromFile>(filePath);
                }
                else
                {
                    m_refCurrentMedia = Factory.CreateMedia<IMedia>(newSource.OriginalString);

                    //in VLC fallback renderer case, we need to get natural video size before starting playing from network
                    if (!IsDirectXRendererAvailable)
                        new MediaInfosRetriever(newSource, InfoRetrievedCallback);
                }

                // These three subscriptions are undone in DisposeMedia; parse and duration results
                // come back through OnMediaParsedChanged and OnMediaDurationChanged, which refresh
                // duration and size.
                m_refCurrentMedia.Events.StateChanged += this.OnMediaStateChanged;
                m_refCurrentMedia.Events.DurationChanged += this.OnMediaDurationChanged;
                m_refCurrentMedia.Events.ParsedChanged += this.OnMediaParsedChanged;

                m_refCurrentMedia.Parse(true);
            }

            // Notified right away so bindings see the cleared values, zero duration and a 0x0
            // size, until parsing reports real ones.
            this.NotifyPropertyChanged("NaturalDuration");
            this.NotifyPropertyChanged("NaturalVideoSize");
            this.InvalidateMeasure();
        }

        /// <summary>
        /// Called from a task started by MediaInfosRetriever.OnNewFrame, not on the UI thread; the
        /// stored infos are read later by CreateFallbackRenderer.
        /// </summary>
        private void InfoRetrievedCallback(IFWVideoInfos infos)
        {
            this.m_refRetievedInfos = infos;
        }
        #endregion

        #region Dependency Property - CurrentState property - Defines the current state of the media.

        public IFWMediaState CurrentState
        {
            get
            {
                return (IFWMediaState)GetValue(CurrentStateProperty);
            }
        }

        /// <summary>
        /// The only writer of the read-only CurrentState; each value passes through
        /// CoerceCurrentState before any change callback runs.
        /// </summary>
        protected void SetCurrentState(IFWMediaState value)
        {
            SetValue(CurrentStatePropertyKey, value);
        }

        /// <summary>
        /// Read-only registration: the default is Stopped, changes go through OnCurrentStateChanged
        /// and every value is coerced by CoerceCurrentState.
        /// </summary>
        private static readonly DependencyPropertyKey CurrentStatePropertyKey =
            DependencyProperty.RegisterReadOnly("CurrentState",
                                                typeof(IFWMediaState),
                                                typeof(IFWVlcVideoPlayer),
                                                new FrameworkPropertyMetadata(IFWMediaState.Stopped, OnCurrentStateChanged, CoerceCurrentState));

        public static readonly DependencyProperty CurrentStateProperty = CurrentStatePropertyKey.DependencyProperty;
        private static void OnCurrentStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVlcVideoPlayer video = (IFWVlcVideoPlayer)d;

            IFWMediaState oldCurrentState = (IFWMediaState)e.OldValue;
            IFWMediaState newCurrentState = (IFWMediaState)e.NewValue;

            video.OnCurrentStateChanged(oldCurrentState, newCurrentState);
        }

        protected virtual void OnCurrentStateChanged(IFWMediaState oldCurrentState, IFWMediaState newCurrentState)
        {
            // Entering Stopped resets Position without a seek, then, unless the stop came from the
            // media ending, seeks the player to StartUpPosition to show a still frame. Stop itself
            // never calls the player's Stop; the player is stopped and released at the end of
            // GoToStartUpPosition.
            if (newCurrentState == IFWMediaState.Stopped)
            {
                this.m_bInternalPositionChange = true;
                Position = TimeSpan.Zero;
                this.m_bInternalPositionChange = false;

                if (!this.m_bMediaHasEnded)
                    GoToStartUpPosition();
            }

            // The general CurrentStateChanged event is raised before the per-state Paused, Playing
            // or Stopped event; other states such as Failed raise only the general one.
            this.RaiseCurrentStateChangedEvent(oldCurrentState, newCurrentState);

            switch (newCurrentState)
            {
                case IFWMediaState.Paused:
                    this.RaisePausedEvent();
                    break;

                case IFWMediaState.Playing:
                    // The cached size is dropped on Playing because only a running player reports
                    // the real frame size through GetVideoSize; the next measure reads it again.
                    m_refNaturalVideoSize = null;
                    this.NotifyPropertyChanged("NaturalVideoSize");
                    this.InvalidateMeasure();
                    this.RaisePlayingEvent();
                    break;

                case IFWMediaState.Stopped:
                    this.RaiseStoppedEvent();
                    break;
            }
        }

        private static object CoerceCurrentState(DependencyObject d, object value)
        {
            IFWVlcVideoPlayer video = (IFWVlcVideoPlayer)d;
            IFWMediaState newCurrentState = (IFWMediaState)value;

            // A requested state arriving while the flag is set is replaced by the current one, so
            // the property does not change and no change callback or event fires.
            if (video.m_bIgnoreStateChanges)
                newCurrentState = video.CurrentState;

            return newCurrentState;
        }

        #endregion

        #region Dependency Property - Position property - Indicates the position of media

        public TimeSpan Position
        {
            get { return (TimeSpan)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register("Position",
                                        typeof(TimeSpan),
                                        typeof(IFWVlcVideoPlayer),
                                        new FrameworkPropertyMetadata(TimeSpan.Zero, OnPositionChanged, CoercePosition));

        private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVlcVideoPlayer video = (IFWVlcVideoPlayer)d;

            TimeSpan oldPosition = (TimeSpan)e.OldValue;
            TimeSpan newPosition = (TimeSpan)e.NewValue;

            video.OnPositionChanged(oldPosition, newPosition);
        }

        protected virtual void OnPositionChanged(TimeSpan oldPosition, TimeSpan newPosition)
        {
            // Only outside changes, such as bindings or user seeks, reach the player; the seek
            // runs on a task with the captured player, e.g. 00:01:30 becomes Time = 90000, and is
            // dropped when there is no player.
            if (!this.m_bInternalPositionChange)
            {
                var localPlayer = m_refVideoPlayer;
                long newTime = (long)newPosition.TotalMilliseconds;

                Task.Factory.StartNew(() =>
                {
                    if (localPlayer != null)
                        localPlayer.Time = newTime;
                });
            }

            // Raised for internal updates too, so listeners follow playback progress as well as
            // user seeks.
            this.RaisePositionChangedEvent(oldPosition, newPosition);
        }

        private static object CoercePosition(DependencyObject d, object value)
        {
            IFWVlcVideoPlayer video = (IFWVlcVideoPlayer)d;
            TimeSpan position = (TimeSpan)value;

            // While Stopped, both user seeks and player time updates end up as zero, so a stopped
            // control always reports the start.
            if (video.CurrentState == IFWMediaState.Stopped)
                position = TimeSpan.Zero;

            return position;
        }

        #endregion

        #region Dependency Property - Volume property - Indicates the volume of media

        public double Volume
        {
            get { return (double)GetValue(VolumeProperty); }
            set { SetValue(VolumeProperty, value); }
        }

        public static readonly DependencyProperty VolumeProperty =
            DependencyProperty.Register("Volume",
                                        typeof(double),
                                        typeof(IFWVlcVideoPlayer),
                                        new FrameworkPropertyMetadata(1.0, OnVolumeChanged, CoerceVolume));

        private static void OnVolumeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVlcVideoPlayer video = (IFWVlcVideoPlayer)d;

            double oldVolume = (double)e.OldValue;
            double newVolume = (double)e.NewValue;

            video.OnVolumeChanged(oldVolume, newVolume);
        }

        protected virtual void OnVolumeChanged(double oldVolume, double newVolume)
        {
            // Nothing is sent to the player here; the flag makes the next OnPlayerPositionChanged
            // push the value, which also covers a player that does not exist yet.
            m_bUpdateVolumeRequired = true;
        }

        private static object CoerceVolume(DependencyObject d, object value)
        {
            double newVolume = (double)value;

            // Keeps the volume in 0 to 2, with any value IFWMathHelper.IsValidNumeric rejects
            // becoming 1; e.g. 3.5 becomes 2.0 and -1 becomes 0. The player later receives it
            // times 100, so 2.0 is sent as 200.
            if (!IFWMathHelper.IsValidNumeric(newVolume))
                newVolume = 1;

            newVolume = Math.Max(newVolume, 0.0);
            newVolume = Math.Min(newVolume, 2.0);

            return newVolume;
        }

        #endregion

        #region Dependency Property - SpeedRatio property

        public double SpeedRatio
        {
            get { return (double)GetValue(SpeedRatioProperty); }
            set { SetValue(SpeedRatioProperty, value); }
        }

        public static readonly DependencyProperty SpeedRatioProperty =
            DependencyProperty.Register("SpeedRatio",
                                        typeof(double),
                                        typeof(IFWVlcVideoPlayer),
                                        new FrameworkPropertyMetadata(1.0, OnSpeedRatioChanged, CoerceSpeedRatio));

        private static void OnSpeedRatioChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVlcVideoPlayer video = (IFWVlcVideoPlayer)d;

            double oldSpeedRatio = (double)e.OldValue;
            double newSpeedRatio = (double)e.NewValue;

            video.OnSpeedRatioChanged(oldSpeedRatio, newSpeedRatio);
        }

        protected virtual void OnSpeedRatioChanged(double oldSpeedRatio, double newSpeedRatio)
        {
            // Applied at once when a player exists; without one the new ratio is only stored in
            // the property.
            if (m_refVideoPlayer != null)
                m_refVideoPlayer.PlaybackRate = (float)newSpeedRatio;
        }

        private static object CoerceSpeedRatio(DependencyObject d, object value)
        {
            double newSpeedRatio = (double)value;

            // Keeps the ratio in 0.25 to 16, with any value IFWMathHelper.IsValidNumeric rejects
            // becoming 1; e.g. 0.1 becomes 0.25 and 20 becomes 16.
            if (!IFWMathHelper.IsValidNumeric(newSpeedRatio))
                newSpeedRatio = 1;

            newSpeedRatio = Math.Max(newSpeedRatio, 0.25);
            newSpeedRatio = Math.Min(newSpeedRatio, 16.0);

            return newSpeedRatio;
        }

        #endregion

        #region Dependency Property - Loop property - Indicates whether the media will restart when it ended

        public bool Loop
        {
            get { return (bool)GetValue(LoopProperty); }
            set { SetValue(LoopProperty, value); }
        }

        public static readonly DependencyProperty LoopProperty =
            DependencyProperty.Register("Loop",
                                        typeof(bool),
                                        typeof(IFWVlcVideoPlayer),
                                        new FrameworkPropertyMetadata(false, OnLoopChanged));

        private static void OnLoopChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVlcVideoPlayer video = (IFWVlcVideoPlayer)d;

            bool oldLoop = (bool)e.OldValue;
            bool newLoop = (bool)e.NewValue;

            video.OnLoopChanged(oldLoop, newLoop);
        }

        /// <summary>
        /// Loop is read when needed, in OnPlayerPositionChanged and OnMediaEnded, so this hook has
        /// nothing to do.
        /// </summary>
        protected virtual void OnLoopChanged(bool oldLoop, bool newLoop)
        {
        }

        #endregion

        #region Dependency Property - PlayAfterRewind

        public bool PlayAfterRewind
        {
            get { return (bool)GetValue(PlayAfterRewindProperty); }
            set { SetValue(PlayAfterRewindProperty, value); }
        }

        /// <summary>
        /// Read by Rewind: when true the player is moved back to the start and played; when false
        /// Rewind stops instead.
        /// </summary>
        public static readonly DependencyProperty PlayAfterRewindProperty =
            DependencyProperty.Register("PlayAfterRewind",
                                        typeof(bool),
                                        typeof(IFWVlcVideoPlayer),
                                        new FrameworkPropertyMetadata(false));

        #endregion

        #region Dependency Property - PlayAtLoad

        public bool PlayAtLoad
        {
            get { return (bool)GetValue(PlayAtLoadProperty); }
            set { SetValue(PlayAtLoadProperty, value); }
        }

        /// <summary>
        /// Read by OnLoaded, which plays on load, or defers the play when the control is hidden and
        /// PauseWhenHidden is set.
        /// </summary>
        public static readonly DependencyProperty PlayAtLoadProperty =
            DependencyProperty.Register("PlayAtLoad",
                                        typeof(bool),
                                        typeof(IFWVlcVideoPlayer),
                                        new FrameworkPropertyMetadata(false, OnPlayAtLoadChanged));

        private static void OnPlayAtLoadChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var player = (IFWVlcVideoPlayer)d;

            bool oldPlayAtLoad = (bool)e.OldValue;
            bool newPlayAtLoad = (bool)e.NewValue;

            player.OnPlayAtLoadChanged(oldPlayAtLoad, newPlayAtLoad);
        }

        protected virtual void OnPlayAtLoadChanged(bool oldPlayAtLoad, bool newPlayAtLoad)
        {
        }
        #endregion

        #region Dependency Property - PauseWhenHidden

        public bool PauseWhenHidden
        {
            get { return (bool)GetValue(PauseWhenHiddenProperty); }
            set { SetValue(PauseWhenHiddenProperty, value); }
        }

        /// <summary>
        /// Read by Play, OnLoaded and OnIsVisibleChanged; when true, hiding the control pauses a
        /// playing media and showing it again resumes it.
        /// </summary>
        public static readonly DependencyProperty PauseWhenHiddenProperty =
            DependencyProperty.Register("PauseWhenHidden",
                                        typeof(bool),
                                        typeof(IFWVlcVideoPlayer),
                                        new FrameworkPropertyMetadata(false));
        #endregion

        #region Dependency Property - BehaviorWhenEnded
        /// <summary>
        /// Gets or sets what we want to do when media has ended.
        /// Stay : go back to the startup position
        /// RestartMedia : restart from the beginning during next Play
        /// </summary>
        public IFWVideoBehaviorWhenEnded BehaviorWhenEnded
        {
            get { return (IFWVideoBehaviorWhenEnded)GetValue(BehaviorWhenEndedProperty); }
            set { SetValue(BehaviorWhenEndedProperty, value); }
        }

        /// <summary>
        /// The default ShowStartupImage makes OnMediaEnded seek back to StartUpPosition;
        /// ShowLastImage leaves the ended player alone, and the next Play stops it before playing
        /// so playback restarts.
        /// </summary>
        public static readonly DependencyProperty BehaviorWhenEndedProperty =
            DependencyProperty.Register("BehaviorWhenEnded",
                                        typeof(IFWVideoBehaviorWhenEnded),
                                        typeof(IFWVlcVideoPlayer),
                                        new FrameworkPropertyMetadata(IFWVideoBehaviorWhenEnded.ShowStartupImage, OnBehaviorWhenEndedChanged));

        private static void OnBehaviorWhenEndedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var player = (IFWVlcVideoPlayer)d;

            var oldBehaviorWhenEnded = (IFWVideoBehaviorWhenEnded)e.OldValue;
            var newBehaviorWhenEnded = (IFWVideoBehaviorWhenEnded)e.NewValue;

            player.OnBehaviorWhenEndedChanged(oldBehaviorWhenEnded, newBehaviorWhenEnded);
        }

        protected virtual void OnBehaviorWhenEndedChanged(IFWVideoBehaviorWhenEnded oldBehaviorWhenEnded, IFWVideoBehaviorWhenEnded newBehaviorWhenEnded)
        {
            // Only mirrors the value in a field; OnMediaEnded and Play read the dependency
            // property itself.
            m_refBehaviorWhenEnded = newBehaviorWhenEnded;
        }
        #endregion

        #region Dependency Property - StartUpPosition

        /// <summary>
        /// Gets or sets the position of the new media just after opening it. 
        /// This will help us to display a frame on screen without launching any playing.
        /// </summary>
        public TimeSpan StartUpPosition
        {
            get { return (TimeSpan)GetValue(StartUpPositionProperty); }
            set { SetValue(StartUpPositionProperty, value); }
        }

        /// <summary>
        /// Default of five seconds; GoToStartUpPosition seeks here after a stop or an end of media
        /// to show a still frame.
        /// </summary>
        public static readonly DependencyProperty StartUpPositionProperty =
            DependencyProperty.Register("StartUpPosition",
                                        typeof(TimeSpan),
                                        typeof(IFWVlcVideoPlayer),
                                        new FrameworkPropertyMetadata(TimeSpan.FromSeconds(5), OnStartUpPositionChanged));

        private static void OnStartUpPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var player = (IFWVlcVideoPlayer)d;

            var oldStartUpPosition = (TimeSpan)e.OldValue;
            var newStartUpPosition = (TimeSpan)e.NewValue;

            player.OnStartUpPositionChanged(oldStartUpPosition, newStartUpPosition);
        }

        protected virtual void OnStartUpPositionChanged(TimeSpan oldStartUpPosition, TimeSpan newStartUpPosition)
        {
        }
        #endregion

        #region Dependency Property - NaturalDuration

        public Duration NaturalDuration
        {
            get
            {
                // Computed lazily and cached; only file media supply a duration here, while other
                // media wait for OnMediaDurationChanged to call SetNaturalDuration.
                if (m_refNaturalDuration == null && m_refCurrentMedia != null)
                {
                    try
                    {
                        // === Can't use IMedia because (for an unknwon reason) it provides always 0 even if duration is known ===
                        var media = m_refCurrentMedia as IMediaFromFile;

                        if (media != null && media.Duration > 0)
                            SetNaturalDuration(media.Duration);
                    }
                    catch (Exception ex)
                    {
                        IFWLoggerHelper.WriteErrorEntry(null, "VLC Player : Can't get size of video '" + Source + "'.", ex, IFWLogPriority.High);
                    }
                }

                // An unknown duration is reported as a zero Duration rather than Automatic.
                return m_refNaturalDuration ?? TimeSpan.Zero;
            }
        }
        protected Duration? m_refNaturalDuration = null;
        /// <summary>
        /// Fraction of the media, in the player's 0 to 1 position scale, past which looping
        /// restarts early; it stays 1.0 until a duration is known, so no early restart happens
        /// before that.
        /// </summary>
        protected float m_refAlmostMediaEndedPosition = 1.0f;

        #endregion

        #region Dependency Property - NaturalVideoSize

        public Size NaturalVideoSize
        {
            get
            {
                // Needs a live player, so the size stays 0x0 before the first Play; the cache is
                // cleared on Playing, on parse and duration changes and on source change.
                if (m_refNaturalVideoSize == null && m_refVideoPlayer != null && m_refCurrentMedia != null)
                {
                    try
                    {
                        // The size of video track 0 from the player is the first answer; the
                        // GetVideoInfos callback below may replace it with a display size.
                        System.Drawing.Size size = m_refVideoPlayer.GetVideoSize(0);
                        m_refNaturalVideoSize = new Size(size.Width, size.Height);

                        IFWMediaHelper.GetVideoInfos(Source, (videoInfos) =>
                        {
                            // === Dimension rendering can be different from Natural Size : if SAR attribute is set to "4:3" we should get 320x240 but VLC give 240x240 
                            // because of D9 drawing optimization ===
                            if (videoInfos != null && !videoInfos.DisplaySize.IsEmpty)
                            {
                                m_refNaturalVideoSize = videoInfos.DisplaySize;
                            }
                            else
                            {
                                if (IsDirectXRendererAvailable && m_refVideoPlayer != null && m_refVideoPlayer.CustomRendererEx != null && m_refVideoPlayer.CustomRendererEx.SAR.Ratio > 0)
                                {
                                    m_refNaturalVideoSize = new Size(size.Width * m_refVideoPlayer.CustomRendererEx.SAR.Numerator, size.Height * m_refVideoPlayer.CustomRendererEx.SAR.Denumerator);
                                }
                            }

                            //we don't want redraw if not necessary
                            this.InvokeOnUIThread(() =>
                            {
                                // The callback may run off the UI thread, so layout is invalidated
                                // through the dispatcher and only when the current measure is
                                // still valid.
                                if (IsMeasureValid)
                                    this.InvalidateMeasure();
                            }, DispatcherPriority.Normal);
                        }, false);
                    }
                    catch (Exception ex)
                    {
                        IFWLoggerHelper.WriteErrorEntry(null, "VLC Player : Can't get size of video '" + Source + "'.", ex, IFWLogPriority.High);
                    }
                }

                // An unknown size is returned as 0x0, which MeasureOverride treats as no video.
                return m_refNaturalVideoSize ?? new Size(0, 0);
            }
        }

        protected Size? m_refNaturalVideoSize = null;

        #endregion

        #region RewoundEvent
        /// <summary>
        /// Each routed event below bubbles and has a protected raiser for this control plus an
        /// internal static raiser for any target; the static one returns null for a null target and
        /// otherwise returns the raised args so callers can inspect them.
        /// </summary>
        public static readonly RoutedEvent RewoundEvent = EventManager.RegisterRoutedEvent("Rewound", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWVlcVideoPlayer));

        public event RoutedEventHandler Rewound
        {
            add { AddHandler(RewoundEvent, value); }
            remove { RemoveHandler(RewoundEvent, value); }
        }

        protected RoutedEventArgs RaiseRewoundEvent()
        {
            return RaiseRewoundEvent(this);
        }

        internal static RoutedEventArgs RaiseRewoundEvent(DependencyObject target)
        {
            if (target == null)
                return null;

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = RewoundEvent;

            IFWRoutedEventHelper.RaiseEvent(target, args);

            return args;
        }
        #endregion

        #region CurrentStateChangedEvent
        public static readonly RoutedEvent CurrentStateChangedEvent = EventManager.RegisterRoutedEvent("CurrentStateChanged", RoutingStrategy.Bubble, typeof(IFWMediaStateChangedRoutedEventHandler), typeof(IFWVlcVideoPlayer));

        public event IFWMediaStateChangedRoutedEventHandler CurrentStateChanged
        {
            add { AddHandler(CurrentStateChangedEvent, value); }
            remove { RemoveHandler(CurrentStateChangedEvent, value); }
        }

        /// <summary>
        /// Attaches a handler for CurrentStateChanged to any element, which receives it as the
        /// event bubbles up from a player.
        /// </summary>
        public static void AddStateChangedHandler(DependencyObject element, IFWMediaStateChangedRoutedEventHandler handler)
        {
            IFWRoutedEventHelper.AddHandler(element, CurrentStateChangedEvent, handler);
        }

        public static void RemoveStateChangedHandler(DependencyObject element, IFWMediaStateChangedRoutedEventHandler handler)
        {
            IFWRoutedEventHelper.RemoveHandler(element, CurrentStateChangedEvent, handler);
        }

        protected IFWMediaStateChangedRoutedEventArgs RaiseCurrentStateChangedEvent(IFWMediaState eOldCurrentState, IFWMediaState eNewCurrentState)
        {
            return RaiseCurrentStateChangedEvent(this, eOldCurrentState, eNewCurrentState);
        }

        internal static IFWMediaStateChangedRoutedEventArgs RaiseCurrentStateChangedEvent(DependencyObject target, IFWMediaState eOldCurrentState, IFWMediaState eNewCurrentState)
        {
            if (target == null)
                return null;

            IFWMediaStateChangedRoutedEventArgs args = new IFWMediaStateChangedRoutedEventArgs(eOldCurrentState, eNewCurrentState);
            args.RoutedEvent = CurrentStateChangedEvent;

            IFWRoutedEventHelper.RaiseEvent(target, args);

            return args;
        }
        #endregion

        #region PositionChangedEvent

        public static readonly RoutedEvent PositionChangedEvent = EventManager.RegisterRoutedEvent("PositionChanged", RoutingStrategy.Bubble, typeof(IFWGenericRoutedEventHandler<TimeSpan, TimeSpan>), typeof(IFWVlcVideoPlayer));

        public event IFWGenericRoutedEventHandler<TimeSpan, TimeSpan> PositionChanged
        {
            add { AddHandler(PositionChangedEvent, value); }
            remove { RemoveHandler(PositionChangedEvent, value); }
        }

        /// <summary>
        /// Shares its name with the state helpers but attaches to PositionChangedEvent; the
        /// overload is chosen by the handler type.
        /// </summary>
        public static void AddStateChangedHandler(DependencyObject element, IFWGenericRoutedEventHandler<TimeSpan, TimeSpan> handler)
        {
            IFWRoutedEventHelper.AddHandler(element, PositionChangedEvent, handler);
        }

        public static void RemoveStateChangedHandler(DependencyObject element, IFWGenericRoutedEventHandler<TimeSpan, TimeSpan> handler)
        {
            IFWRoutedEventHelper.RemoveHandler(element, PositionChangedEvent, handler);
        }

        protected IFWGenericRoutedEventArgs<TimeSpan, TimeSpan> RaisePositionChangedEvent(TimeSpan refOldValue, TimeSpan refNewValue)
        {
            return RaisePositionChangedEvent(this, refOldValue, refNewValue);
        }

        internal static IFWGenericRoutedEventArgs<TimeSpan, TimeSpan> RaisePositionChangedEvent(DependencyObject target, TimeSpan refOldValue, TimeSpan refNewValue)
        {
            if (target == null)
                return null;

            IFWGenericRoutedEventArgs<TimeSpan, TimeSpan> args = new IFWGenericRoutedEventArgs<TimeSpan, TimeSpan>(refOldValue, refNewValue) { RoutedEvent = PositionChangedEvent };

            IFWRoutedEventHelper.RaiseEvent(target, args);

            return args;
        }
        #endregion

        #region MediaEndedEvent
        public static readonly RoutedEvent MediaEndedEvent = EventManager.RegisterRoutedEvent("MediaEnded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWVlcVideoPlayer));

        public event RoutedEventHandler MediaEnded
        {
            add { AddHandler(MediaEndedEvent, value); }
            remove { RemoveHandler(MediaEndedEvent, value); }
        }

        protected RoutedEventArgs RaiseMediaEndedEvent()
        {
            return RaiseMediaEndedEvent(this);
        }

        internal static RoutedEventArgs RaiseMediaEndedEvent(DependencyObject target)
        {
            if (target == null)
                return null;

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = MediaEndedEvent;

            IFWRoutedEventHelper.RaiseEvent(target, args);

            return args;
        }
        #endregion

        #region DurationChangedEvent
        public static readonly RoutedEvent DurationChangedEvent = EventManager.RegisterRoutedEvent("DurationChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWVlcVideoPlayer));

        public event RoutedEventHandler DurationChanged
        {
            add { AddHandler(DurationChangedEvent, value); }
            remove { RemoveHandler(DurationChangedEvent, value); }
        }

        protected RoutedEventArgs RaiseDurationChangedEvent()
        {
            return RaiseDurationChangedEvent(this);
        }

        internal static RoutedEventArgs RaiseDurationChangedEvent(DependencyObject target)
        {
            if (target == null)
                return null;

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = DurationChangedEvent;

            IFWRoutedEventHelper.RaiseEvent(target, args);

            return args;
        }
        #endregion

        #region MediaBufferingEvent
        public static readonly RoutedEvent MediaBufferingEvent = EventManager.RegisterRoutedEvent("MediaBuffering", RoutingStrategy.Bubble, typeof(IFWGenericRoutedEventHandler<Int32>), typeof(IFWVlcVideoPlayer));

        public event IFWGenericRoutedEventHandler<int> MediaBuffering
        {
            add { AddHandler(MediaBufferingEvent, value); }
            remove { RemoveHandler(MediaBufferingEvent, value); }
        }

        /// <summary>
        /// Last buffering percent reported by the player; starting at 100 lets the waits in
        /// GoToStartUpPosition end before any buffering report arrives.
        /// </summary>
        protected int m_nBufferingPercent = 100;

        protected IFWGenericRoutedEventArgs<int> RaiseMediaBufferingEvent(int cachePercent)
        {
            return RaiseMediaBufferingEvent(this, cachePercent);
        }

        internal static IFWGenericRoutedEventArgs<int> RaiseMediaBufferingEvent(DependencyObject target, int cachePercent)
        {
            if (target == null)
                return null;

            IFWGenericRoutedEventArgs<int> args = new IFWGenericRoutedEventArgs<int>(cachePercent) { RoutedEvent = MediaBufferingEvent };

            IFWRoutedEventHelper.RaiseEvent(target, args);

            return args;
        }

        #endregion

        #region LoopedEvents
        public static readonly RoutedEvent LoopedEvent = EventManager.RegisterRoutedEvent("Looped", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWVlcVideoPlayer));

        public event RoutedEventHandler Looped
        {
            add { AddHandler(LoopedEvent, value); }
            remove { RemoveHandler(LoopedEvent, value); }
        }

        protected RoutedEventArgs RaiseLoopedEvent()
        {
            return RaiseLoopedEvent(this);
        }

        internal static RoutedEventArgs RaiseLoopedEvent(DependencyObject target)
        {
            if (target == null)
                return null;

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = LoopedEvent;

            IFWRoutedEventHelper.RaiseEvent(target, args);

            return args;
        }
        #endregion

        #region PlayingEvent
        public static readonly RoutedEvent PlayingEvent = EventManager.RegisterRoutedEvent("Playing", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWVlcVideoPlayer));

        public event RoutedEventHandler Playing
        {
            add { AddHandler(PlayingEvent, value); }
            remove { RemoveHandler(PlayingEvent, value); }
        }

        protected RoutedEventArgs RaisePlayingEvent()
        {
            return RaisePlayingEvent(this);
        }

        internal static RoutedEventArgs RaisePlayingEvent(DependencyObject target)
        {
            if (target == null)
                return null;

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = PlayingEvent;

            IFWRoutedEventHelper.RaiseEvent(target, args);

            return args;
        }
        #endregion

        #region PausedEvent
        public static readonly RoutedEvent PausedEvent = EventManager.RegisterRoutedEvent("Paused", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWVlcVideoPlayer));

        public event RoutedEventHandler Paused
        {
            add { AddHandler(PausedEvent, value); }
            remove { RemoveHandler(PausedEvent, value); }
        }

        protected RoutedEventArgs RaisePausedEvent()
        {
            return RaisePausedEvent(this);
        }

        internal static RoutedEventArgs RaisePausedEvent(DependencyObject target)
        {
            if (target == null)
                return null;

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = PausedEvent;

            IFWRoutedEventHelper.RaiseEvent(target, args);

            return args;
        }
        #endregion

        #region StoppedEvent
        public static readonly RoutedEvent StoppedEvent = EventManager.RegisterRoutedEvent("Stopped", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWVlcVideoPlayer));

        public event RoutedEventHandler Stopped
        {
            add { AddHandler(StoppedEvent, value); }
            remove { RemoveHandler(StoppedEvent, value); }
        }

        protected RoutedEventArgs RaiseStoppedEvent()
        {
            return RaiseStoppedEvent(this);
        }

        internal static RoutedEventArgs RaiseStoppedEvent(DependencyObject target)
        {
            if (target == null)
                return null;

            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = StoppedEvent;

            IFWRoutedEventHelper.RaiseEvent(target, args);

            return args;
        }
        #endregion

        #region Constructors

        public IFWVlcVideoPlayer()
        {
            #region CommandBindings

            // Standard media commands are routed to Play, Pause, Stop and Rewind, and
            // CanExecuteCommands keeps all of them enabled.
            this.CommandBindings.Add(new CommandBinding(MediaCommands.Play, this.ExecutePlay, this.CanExecuteCommands));
            this.CommandBindings.Add(new CommandBinding(MediaCommands.Pause, this.ExecutePause, this.CanExecuteCommands));
            this.CommandBindings.Add(new CommandBinding(MediaCommands.Stop, this.ExecuteStop, this.CanExecuteCommands));
            this.CommandBindings.Add(new CommandBinding(MediaCommands.Rewind, this.ExecuteRewind, this.CanExecuteCommands));

            #endregion

            #region Events

            // Load and unload build and release the renderer, and visibility changes drive
            // PauseWhenHidden.
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
            this.IsVisibleChanged += OnIsVisibleChanged;

            #endregion
        }

        ~IFWVlcVideoPlayer()
        {
            // Dispose checks m_bHasBeenDisposed, so running it here after an explicit Dispose does
            // nothing more.
            this.Dispose();
        }

        #endregion

        #region Render

        protected override Size MeasureOverride(Size refConstraintSize)
        {
            // Starts from the constraint and is replaced by a fitted size only when a video size
            // is known.
            Size availableSize = new Size(refConstraintSize.Width, refConstraintSize.Height);

            double width = 0;
            double height = 0;

            // The natural size is read only when a player exists, since NaturalVideoSize needs
            // one; otherwise width and height stay 0.
            if (m_refCurrentMedia != null && m_refVideoPlayer != null)
            {
                Size videoSize = NaturalVideoSize;
                width = videoSize.Width;
                height = videoSize.Height;
            }

            if (IFWMathHelper.IsPositiveNumeric(width) && IFWMathHelper.IsPositiveNumeric(height))
            {
                // The helper's result is used as per-axis scale factors on the natural size; e.g.
                // with 0.5 on both axes a 640x480 video measures 320x240.
                Size displaySize = IFWVisualHelper.ComputeUniformRatio(new Size(width, height), availableSize);

                availableSize = new Size(width * displaySize.Width, height * displaySize.Height);
            }

            // A dimension IFWMathHelper.IsValidNumeric rejects falls back to the natural value,
            // which is 0 when no video size is known.
            if (!IFWMathHelper.IsValidNumeric(availableSize.Height))
                availableSize.Height = height;

            if (!IFWMathHelper.IsValidNumeric(availableSize.Width))
                availableSize.Width = width;

            if (this.VisualChildrenCount > 0)
            {
                // The renderer is the only visual child, so index 0 is always it.
                UIElement video = this.GetVisualChild(0) as UIElement;

                if (video != null)
                    video.Measure(availableSize);
            }

            return availableSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (this.VisualChildrenCount > 0)
            {
                UIElement video = this.GetVisualChild(0) as UIElement;

                if (video != null)
                    video.Arrange(new Rect(0, 0, arrangeBounds.Width, arrangeBounds.Height));
            }

            return arrangeBounds;
        }

        protected override int VisualChildrenCount
        {
            get
            {
                // At most one child exists: the renderer, when one is attached.
                if (this.m_refVideoRenderer != null)
                    return 1;

                return 0;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            // The index is ignored, since there is never more than one child.
            return m_refVideoRenderer as Visual;
        }

        #endregion

        #region Event Management
        private void CanExecuteCommands(object sender, CanExecuteRoutedEventArgs e)
        {
            // Commands are always enabled; Play, Pause, Stop and Rewind cope on their own with a
            // missing player.
            e.CanExecute = true;
        }

        private void ExecutePlay(object sender, ExecutedRoutedEventArgs e)
        {
            this.Play();
        }

        private void ExecutePause(object sender, ExecutedRoutedEventArgs e)
        {
            this.Pause();
        }

        private void ExecuteStop(object sender, ExecutedRoutedEventArgs e)
        {
            this.Stop();
        }

        private void ExecuteRewind(object sender, ExecutedRoutedEventArgs e)
        {
            this.Rewind();
        }

        /// <summary>
        /// Rebuilds the renderer released at unload for a player that is still running. Plays at
        /// load when PlayAtLoad is set or an earlier Play was deferred. If the control is hidden and
        /// PauseWhenHidden is set, the request is kept for when it becomes visible.
        /// </summary>
        protected virtual void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Builds the renderer only when a player already exists, e.g. after an unload and
            // reload; a first load before any Play builds nothing here.
            this.InitializeVideoRenderer();

            if (this.PlayAtLoad || m_bShouldPlayAtLoad)
            {
                // A hidden control with PauseWhenHidden set keeps the request in
                // m_bWasPlayingWhenHidden so OnIsVisibleChanged plays it later.
                if (!this.PauseWhenHidden || this.IsVisible)
                    this.Play();
                else
                    m_bWasPlayingWhenHidden = true;
            }
        }

        /// <summary>
        /// The renderer is released when the control is unloaded and built again on the next load.
        /// The player keeps running until it is stopped or the control is disposed.
        /// </summary>
        protected virtual void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Captured before the field is cleared, because the removal is queued at Background
            // priority and runs later.
            var renderer = this.m_refVideoRenderer;
            this.RemoveVideoRenderer(renderer);
            this.m_refVideoRenderer = null;
            this.m_bRendererInitialized = false;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Resumes only when playback was wanted while hidden, as recorded by the branch
                // below, by Play or by OnLoaded.
                if (this.PauseWhenHidden && m_bWasPlayingWhenHidden)
                    Play();
            }
            else
                if (this.PauseWhenHidden)
                {
                    // Records whether it was playing, so showing the control again resumes only
                    // media that was paused by hiding.
                    if (this.CurrentState == IFWMediaState.Playing)
                    {
                        this.m_bWasPlayingWhenHidden = true;
                        this.Pause();
                    }
                    else
                        this.m_bWasPlayingWhenHidden = false;
                }
        }
        #endregion

        #region Control method

        public virtual void Play()
        {
            // Marshalled at Send priority so it can be called from any thread, including the tasks
            // started by Rewind.
            this.InvokeOnUIThread(() =>
            {
                // The hidden check comes before the loaded check, so a hidden unloaded control
                // records a resume on visibility rather than a play at load.
                if (this.PauseWhenHidden && !this.IsVisible)
                {
                    this.m_bWasPlayingWhenHidden = true;
                    return;
                }

                if (!this.IsLoaded)
                {
                    this.m_bShouldPlayAtLoad = true;
                    return;
                }

                // Creates the player, renderer and open media on the first call; later calls
                // return at once while a player exists.
                InitializeVlCPlayer();

                // With ShowLastImage an ended player still sits at its end, so it must be stopped
                // before Play restarts it; with ShowStartupImage GoToStartUpPosition has already
                // released the player and a new one was just created.
                bool stopBeforePlay = m_bMediaHasEnded && BehaviorWhenEnded == IFWVideoBehaviorWhenEnded.ShowLastImage;
                m_bMediaHasEnded = false;

                var localPlayer = m_refVideoPlayer;

                // Player calls run on a task with the captured player, so the UI thread is not
                // blocked and a later StopAndDispose clearing the field does not affect this call.
                Task.Factory.StartNew(() =>
                {
                    if (localPlayer != null)
                    {
                        if (stopBeforePlay)
                            // Can't use Rewind to restart because we also want to restart audio && just stopping video player
                            localPlayer.Stop();

                        localPlayer.Play();
                    }
                });
            }, DispatcherPriority.Send);            
        }

        public virtual void Pause()
        {
            // Cancels a play deferred until load; the Paused state arrives later through
            // OnPlayerPaused.
            m_bShouldPlayAtLoad = false;

            var localPlayer = m_refVideoPlayer;

            Task.Factory.StartNew(() =>
            {
                if (localPlayer != null)
                    localPlayer.Pause();
            });
        }

        public virtual void Stop()
        {
            this.m_bShouldPlayAtLoad = false;
            // Only moves the state; OnCurrentStateChanged then resets Position and runs
            // GoToStartUpPosition, which pauses on the startup frame and releases the player.
            this.SetCurrentState(IFWMediaState.Stopped);
        }

        public virtual void Rewind()
        {
            this.m_bShouldPlayAtLoad = false;
            this.m_bMediaHasEnded = false;

            if (this.PlayAfterRewind)
            {
                var localPlayer = m_refVideoPlayer;

                Task.Factory.StartNew(() =>
                {
                    // Player position is a 0 to 1 fraction, so 0 is the start; Play is called from
                    // this task and marshals itself back to the UI thread.
                    if (localPlayer != null)
                        localPlayer.Position = 0;

                    Play();
                });
            }
            else
                Stop();

            // Raised at once, before the background seek and play have run.
            RaiseRewoundEvent();
        }
        #endregion

        #region Public method

        public void ChangeSource(Uri source, bool keepPositionAndPlaying)
        {
            this.m_refStartPlayPosition = null;

            // Must be read before Source is set, because OnSourceChanged tears the current player
            // down.
            var wasPlayingBeforeLoad = this.CurrentState == IFWMediaState.Playing;

            if (wasPlayingBeforeLoad)
            {
                if (keepPositionAndPlaying)
                    this.m_refStartPlayPosition = this.Position;
            }

            // The property change runs OnSourceChanged before this returns, disposing the old
            // player and media and building the new media.
            this.Source = source;
            
            if (wasPlayingBeforeLoad && keepPositionAndPlaying)
            {
                // Play creates a new player and OnPlayerPlaying then seeks to the saved position,
                // e.g. a media playing at 42 s continues the new source from 42 s.
                this.Play();
            }
            else
            {
                // Prevent player to append automatically when it's loading new video
                this.Stop();
            }            
        }
        #endregion

        #region VLC Player Management
        #region VLC Player handled events

        protected virtual void OnPlayerTimeChanged(object sender, MediaPlayerTimeChanged args)
        {
            // Time updates during internal stop, play and pause sequences are dropped so they do
            // not move Position.
            if (this.m_bIgnoreStateChanges)
                return;

            TimeSpan newPosition = TimeSpan.FromMilliseconds(args.NewTime);

            // Applied on the UI thread at Input priority, with the flag set so OnPositionChanged
            // does not send the value back to the player.
            this.InvokeOnUIThread(() =>
            {
                this.m_bInternalPositionChange = true;
                this.Position = newPosition;
                this.m_bInternalPositionChange = false;
            }, DispatcherPriority.Input);
        }

        private void OnPlayerPositionChanged(object sender, MediaPlayerPositionChanged args)
        {
            // The volume is pushed from here because position callbacks only come from a running
            // player; e.g. Volume 0.75 is sent as 75.
            if (m_bUpdateVolumeRequired)
            {
                var localPlayer = m_refVideoPlayer;

                this.InvokeOnUIThread(() =>
                {
                    var newVolume = Volume;

                    Task.Factory.StartNew(() =>
                    {
                        if (localPlayer != null)
                            localPlayer.Volume = (int)(newVolume * 100);
                    });

                    // Cleared on the UI thread once the push is queued, so later callbacks skip
                    // this block until Volume changes again.
                    m_bUpdateVolumeRequired = false;
                }, DispatcherPriority.Send);
            }

            // NewPosition is a fraction; e.g. a 10 s media has a threshold of 0.975, so a callback
            // at 0.98 restarts it when Loop is on. A threshold of 0 or less, from media of 250 ms
            // or shorter, turns this off.
            if (args.NewPosition > m_refAlmostMediaEndedPosition && m_refAlmostMediaEndedPosition > 0)
            {
                var localPlayer = m_refVideoPlayer;

                this.InvokeOnUIThread(() =>
                {
                    if (this.CurrentState == IFWMediaState.Playing && this.Loop && localPlayer != null)
                    {
                        // Jumping to 0 here restarts the media before the player reaches its end;
                        // if the end is reached anyway, OnMediaEnded restarts it through
                        // StopAndPlay.
                        localPlayer.Position = 0;

                        this.RaiseLoopedEvent();
                    }
                }, DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// The player is released before the state is set, so Failed is reached with no player, and
        /// the next Play creates a new one on the same media.
        /// </summary>
        protected virtual void OnPlayerEncounteredError(object sender, EventArgs args)
        {
            // Important to Stop to unlock memory buffer !
            this.StopAndDispose();

            // SourceProperty needs UI Thread to re-render image
            this.InvokeOnUIThread(() => this.SetCurrentState(IFWMediaState.Failed), DispatcherPriority.Normal);
        }

        private void OnPlayerStopped(object sender, EventArgs eventArgs)
        {
            // Player state callbacks arrive off the UI thread, so the state is set through the
            // dispatcher.
            this.InvokeOnUIThread(() => this.SetCurrentState(IFWMediaState.Stopped), DispatcherPriority.Normal);
        }

        private void OnPlayerPlaying(object sender, EventArgs eventArgs)
        {
            // The state is set through the UI thread, while the pending start position is sent
            // from here straight to the player on a task.
            this.InvokeOnUIThread(() => this.SetCurrentState(IFWMediaState.Playing), DispatcherPriority.Normal);

            if (m_refStartPlayPosition.HasValue)
            {
                var localPlayer = m_refVideoPlayer;
                long localTime = (long)m_refStartPlayPosition.Value.TotalMilliseconds;

                Task.Factory.StartNew(() =>
                {
                    if (localPlayer != null)
                        localPlayer.Time = localTime;
                });

                // Cleared right away, so the saved position is used only for the first Playing
                // after ChangeSource.
                this.m_refStartPlayPosition = null;
            }
        }

        private void OnPlayerPaused(object sender, EventArgs eventArgs)
        {
            this.InvokeOnUIThread(() => this.SetCurrentState(IFWMediaState.Paused), DispatcherPriority.Normal);
        }

        private void OnNothingSpecial(object sender, EventArgs eventArgs)
        {
            // Only to avoid 'An event handler was registered on an event, but not handled.'
        }

        private void OnPlayerBuffering(object sender, MediaBuffering args)
        {
            // The reported cache percent is truncated to an int, stored for GoToStartUpPosition
            // and then raised on the UI thread.
            int newCachedPercent = (int)args.CachePercent;
            this.m_nBufferingPercent = newCachedPercent;
            this.InvokeOnUIThread(() => this.RaiseMediaBufferingEvent(newCachedPercent), DispatcherPriority.Send);
        }

        protected virtual void OnMediaEnded(object sender, EventArgs args)
        {
            // Set on the player's thread before the UI work, so the Stopped transition below sees
            // it and OnCurrentStateChanged skips its own startup seek.
            this.m_bMediaHasEnded = true;

            this.InvokeOnUIThread(() =>
            {
                // Looping restarts on a task with StopAndPlay and leaves the state as it was;
                // otherwise the state moves to Stopped.
                if (this.Loop)
                    Task.Factory.StartNew(this.StopAndPlay);
                else
                {
                    this.SetCurrentState(IFWMediaState.Stopped);

                    switch (BehaviorWhenEnded)
                    {
                        case IFWVideoBehaviorWhenEnded.ShowStartupImage:
                            // Shows the startup frame again; the player is paused there and then
                            // released by GoToStartUpPosition.
                            GoToStartUpPosition();
                            break;
                        case IFWVideoBehaviorWhenEnded.ShowLastImage:
                            // Will be restart automatically durring next Play
                            break;
                    }
                }

                // MediaEnded is raised whether or not the media loops.
                this.RaiseMediaEndedEvent();

            }, DispatcherPriority.Send);
        }

        protected virtual void OnMediaParsedChanged(object sender, MediaParseChange mediaParseChange)
        {
            this.InvokeOnUIThread(() =>
            {
                // Parsing may have changed duration and size, so both caches are cleared and
                // recomputed by their getters when listeners read them.
                m_refNaturalDuration = null;
                m_refNaturalVideoSize = null;

                //Get all available info because media is now parsed
                NotifyPropertyChanged("NaturalDuration");
                this.RaiseDurationChangedEvent();

                NotifyPropertyChanged("NaturalVideoSize");
                this.InvalidateMeasure();
            }, DispatcherPriority.Send);
        }

        protected virtual void OnMediaDurationChanged(object sender, MediaDurationChange mediaDurationChange)
        {
            // Read before marshalling so the UI thread works on a plain value rather than the
            // callback args.
            var newDuration = mediaDurationChange.NewDuration;

            this.InvokeOnUIThread(() =>
            {
                m_refNaturalDuration = null;
                m_refNaturalVideoSize = null;

                // Also recomputes m_refAlmostMediaEndedPosition; a non-positive duration leaves
                // both values cleared or unchanged.
                SetNaturalDuration(newDuration);

                //Get all available info because media is now parsed
                this.NotifyPropertyChanged("NaturalDuration");
                this.RaiseDurationChangedEvent();

                this.NotifyPropertyChanged("NaturalVideoSize");
                this.InvalidateMeasure();
            }, DispatcherPriority.Normal);
        }
        protected virtual void OnMediaStateChanged(object sender, MediaStateChange mediaStateChange)
        {
        }

        #endregion

        protected virtual void OnRendererException(Exception exception)
        {
            // Three outcomes: a missing library file is logged with an install hint and still
            // fails the player; VideoRendererOutOfMemory is neither logged here nor stops the
            // player; any other exception is logged as unhandled and fails the player.
            bool displayText = false;
            bool stopPlayer = true;

            // === For memory renderer only ===
            if (exception is FileNotFoundException && ((FileNotFoundException)exception).FileName == "Taygeta.Core.dll")
            {
                IFWLoggerHelper.WriteErrorEntry(null, "VLC library can't be loaded correctly. Install DirectX and/or Visual C++ Reditributable 2012.",
                                                IFWLogPriority.High);
                displayText = true;
            }

            if (exception is VideoRendererOutOfMemory)
            {
                displayText = true;
                stopPlayer = false;
            }

            if (!displayText)
                IFWLoggerHelper.WriteErrorEntry(null, "Unhandled exception from VLC memory renderer.", exception, IFWLogPriority.High);

            if (stopPlayer)
            {
                IFWLoggerHelper.WriteErrorEntry(null, "VideoPlayer switched to failed state because of the following exception.", exception,
                                                IFWLogPriority.High);
                // The player is released first, then the Failed state is set on the UI thread, as
                // renderer errors may be raised on another thread.
                this.StopAndDispose();
                this.InvokeOnUIThread(() => this.SetCurrentState(IFWMediaState.Failed), DispatcherPriority.Normal);
            }
        }

        protected virtual void InitializeVlCPlayer()
        {
            //We need to lock because we need to ensure that player has correctly been initialized
            // before any other thread (after lock release)
            lock (this)
            {
                // After Dispose no new player is ever created, so Play on a disposed control does
                // nothing.
                if (m_bHasBeenDisposed)
                    return;

                //Don't recreate
                if (m_bVlcInitialized)
                    return;

                // Each handler added below is removed again in StopAndDispose; the two lists must
                // stay in step.
                this.m_refVideoPlayer = Factory.CreatePlayer<IVideoPlayer>();

                #region Event Handling

                this.m_refVideoPlayer.Events.MediaEnded += this.OnMediaEnded;
                this.m_refVideoPlayer.Events.PlayerEncounteredError += this.OnPlayerEncounteredError;
                this.m_refVideoPlayer.Events.TimeChanged += this.OnPlayerTimeChanged;
                this.m_refVideoPlayer.Events.PlayerPositionChanged += this.OnPlayerPositionChanged;
                this.m_refVideoPlayer.Events.PlayerPaused += this.OnPlayerPaused;
                this.m_refVideoPlayer.Events.PlayerPlaying += this.OnPlayerPlaying;
                this.m_refVideoPlayer.Events.PlayerStopped += this.OnPlayerStopped;
                this.m_refVideoPlayer.Events.PlayerBuffering += this.OnPlayerBuffering;
                this.m_refVideoPlayer.Events.NothingSpecial += this.OnNothingSpecial;
                this.m_refVideoPlayer.Events.PlayerSnapshotTaken += this.OnPlayerSnapshotTaken;

                #endregion

                // Monitor locks are reentrant, so the nested lock InitializeVideoRenderer takes on
                // the same object does not block here.
                m_bVlcInitialized = true;

                this.InitializeVideoRenderer();

                // Opens the current media on the new player; with no Source set nothing is opened
                // and Play has nothing to show.
                this.OpenMedia();
            }

            // Not in lock because can't due locking issues since uses UiThread (this.InvokeOnUIThread)
            this.NotifyPropertyChanged("NaturalVideoSize");
            this.InvalidateMeasure();
        }

        protected virtual void OnPlayerSnapshotTaken(object sender, MediaPlayerSnapshotTaken mediaPlayerSnapshotTaken)
        {
        }

        public virtual void InitializeVideoRenderer(bool force = false)
        {
            //We need to lock because we need to ensure that renderer has correctly been initialized
            // before any other thread (after lock release)
            lock (this)
            {
                // A disposed control, a missing player or an unloaded control leaves the renderer
                // as it is; the existing renderer is kept unless force is passed.
                if (m_bHasBeenDisposed)
                    return;
                //No player available
                if (this.m_refVideoPlayer == null)
                    return;

                //Don't recreate
                if (!force)
                    if (m_bRendererInitialized)
                        return;

                //Control not attached to visual tree, no renderer
                if (!IsLoaded)
                    return;

                // An old renderer is left here by StopAndDispose, frozen and uninitialized, or by
                // a forced rebuild; it is removed only after the new one is attached.
                IVideoImageRenderer oldRenderer = this.m_refVideoRenderer;

                // The DirectX check runs once per process and is cached, so every player picks the
                // same renderer type.
                if (IsDirectXRendererAvailable)
                {
                    //D3D9 - FLOAT LIMITATION : If GPU is not PS 3.0 exception will be thrown
                    this.m_refVideoRenderer = new VideoImageSource { Stretch = Stretch.Fill };
                }
                else
                {
                    // The fallback renderer needs the media size up front and may block while it
                    // is looked up.
                    this.m_refVideoRenderer = CreateFallbackRenderer();
                }

                // Added as both visual and logical child so it is drawn through GetVisualChild and
                // appears in the logical tree.
                this.AddVisualChild(this.m_refVideoRenderer as Visual);
                this.AddLogicalChild(this.m_refVideoRenderer);

                // Renderer errors are routed to OnRendererException, which may fail and release
                // the player.
                this.m_refVideoRenderer.Initialize(this.m_refVideoPlayer, this.OnRendererException);
                this.m_bRendererInitialized = true;

                if (oldRenderer != null)
                    RemoveVideoRenderer(oldRenderer);
            }
        }

        protected virtual IVideoImageRenderer CreateFallbackRenderer()
        {
            // With no Source, the fallback renderer is returned without any media size.
            var fallbackRenderer = new IFWVlcFallbackRenderer();
            
            if (this.Source != null)
            {
                Size mediaSize = Size.Empty;

                IFWVideoInfos videoInfos = null;
                bool infosRetrieved = false;

                // this will retrieve the size faster but not always depending on the player engine : Directshow for example will not notify the size and 
                // it will be retrieved a little later based on captured information at playback started
                IFWMediaHelper.GetVideoInfos(Source, infos => { videoInfos = infos; infosRetrieved = true; }, false);

                // Blocks the calling thread, polling every 100 ms, until GetVideoInfos has called
                // back, possibly with null; this runs inside the lock held by
                // InitializeVideoRenderer.
                while (!infosRetrieved)
                    Thread.Sleep(100);

                // The real frame size is used, not the display size, since the fallback renderer
                // draws raw frames.
                if (videoInfos != null)
                    mediaSize = videoInfos.RealSize;

                // if player have not the size - we try to get it from the fallback renderer
                // we have the result of MediaInfosRetriever that was triggered only in this case - so that's not a overhead
                if (mediaSize.IsEmpty && m_refRetievedInfos != null)
                    mediaSize = m_refRetievedInfos.RealSize;

                // Size.Empty is passed when neither source supplied a size.
                fallbackRenderer.SetMediaOriginalSize(mediaSize);
            }

            return fallbackRenderer;
        }

        protected void RemoveVideoRenderer(IVideoImageRenderer renderer)
        {
            // Queued at Background priority, after pending layout and render work; the null check
            // inside lets callers pass a field that may be null.
            this.InvokeOnUIThread(() =>
            {
                if (renderer == null)
                    return;

                var visual = renderer as Visual;

                if (visual != null)
                    this.RemoveVisualChild(visual);

                this.RemoveLogicalChild(renderer);

                try
                {
                    // A failing Dispose is logged and not rethrown, so removal continues for the
                    // caller.
                    renderer.Dispose();
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "Error while disposing video renderer.", ex, IFWLogPriority.High);
                }
            }, DispatcherPriority.Background);
        }

        protected virtual void OpenMedia()
        {
            if (this.m_refCurrentMedia == null)
                return;

            if (this.m_refVideoPlayer == null)
                return;

            // Reopening the media already on this player is skipped.
            if (this.m_refVideoPlayer.CurrentMedia == this.m_refCurrentMedia)
                return;

            this.m_refVideoPlayer.Open(this.m_refCurrentMedia);
        }

        protected void StopAndPlay()
        {
            if (this.m_refVideoPlayer != null)
            {
                // Stop and Play run with the flag set, so state and time updates raised by this
                // restart do not move CurrentState or Position.
                this.m_bIgnoreStateChanges = true;
                this.m_refVideoPlayer.Stop();
                this.m_refVideoPlayer.Play();
                this.m_bIgnoreStateChanges = false;
                // Looped is raised on the UI thread after the restart calls have returned.
                this.InvokeOnUIThread(() => this.RaiseLoopedEvent(), DispatcherPriority.Normal);
            }
        }

        protected virtual void StopAndDispose()
        {
            // The renderer is frozen and uninitialized on the calling thread before the player
            // stops; the renderer object stays attached until it is replaced, unloaded or
            // disposed.
            if (this.m_refVideoRenderer != null)
            {
                this.m_refVideoRenderer.Freeze();
                this.m_refVideoRenderer.Uninitialize();
            }

            // Captured so the background teardown works on this player even after the field below
            // is cleared.
            var localPlayer = m_refVideoPlayer;

            var stopTask = Task.Factory.StartNew(() =>
            {
                //No player available
                if (localPlayer != null)
                {
                    #region Unregister Events

                    try
                    {
                        localPlayer.Events.MediaEnded -= this.OnMediaEnded;
                        localPlayer.Events.PlayerEncounteredError -= this.OnPlayerEncounteredError;
                        localPlayer.Events.TimeChanged -= this.OnPlayerTimeChanged;
                        localPlayer.Events.PlayerPositionChanged -= this.OnPlayerPositionChanged;
                        localPlayer.Events.PlayerPaused -= this.OnPlayerPaused;
                        localPlayer.Events.PlayerPlaying -= this.OnPlayerPlaying;
                        localPlayer.Events.PlayerStopped -= this.OnPlayerStopped;
                        localPlayer.Events.PlayerBuffering -= this.OnPlayerBuffering;
                        localPlayer.Events.NothingSpecial -= this.OnNothingSpecial;
                        localPlayer.Events.PlayerSnapshotTaken -= this.OnPlayerSnapshotTaken;

                        // Stopped only after the handlers are removed, so its Stopped or ended
                        // callbacks no longer reach this control.
                        localPlayer.Stop();
                    }
                    catch (Exception ex)
                    {
                        IFWLoggerHelper.WriteErrorEntry(null, "Error while stopping VLC video player.", ex, IFWLogPriority.High);
                    }

                    try
                    {
                        localPlayer.Dispose();
                    }
                    catch (Exception ex)
                    {
                        IFWLoggerHelper.WriteErrorEntry(null, "Error while disposing VLC video player.", ex, IFWLogPriority.High);
                    }

                    // A full collection is forced after the player is disposed.
                    GC.Collect(); //force player to unlock renderer !

                    #endregion
                }
            });

            // This hook runs after the teardown task ends, on a thread-pool thread, and does
            // nothing in this class.
            stopTask.ContinueWith(task => FinalizeStopAndDispose());

            // Fields are cleared at once without waiting for the task, so a new Play can build a
            // fresh player while the old one is still stopping.
            this.m_bVlcInitialized = false;
            this.m_bRendererInitialized = false;
            this.m_refVideoPlayer = null;
        }

        protected virtual void FinalizeStopAndDispose()
        {
        }

        protected virtual void GoToStartUpPosition()
        {
            // === We need to call Play - Pause to avoid Position isn't change when new media is set ===
            this.InvokeOnUIThread(() =>
            {
                // StartUpPosition is read on the UI thread because it is a dependency property;
                // e.g. five seconds becomes 5000.
                long startupTime = (long)this.StartUpPosition.TotalMilliseconds;

                Task.Factory.StartNew(() =>
                {
                    // Read inside the task, so the player and media current when the task runs are
                    // used.
                    var localPlayer = m_refVideoPlayer;
                    var localMedia = m_refCurrentMedia;

                    if (localPlayer != null && localMedia != null)
                    {
                        m_bIgnoreStateChanges = true;

                        // We can't use old state to restore correct one because we need to stop / play (so it changes due to internal operations)                        
                        localPlayer.Mute = true;

                        // A media in the Ended state is stopped first, so the following Play
                        // starts it again.
                        if (localMedia.State == Declarations.MediaState.Ended)
                            localPlayer.Stop();

                        localPlayer.Play();
                        localPlayer.Time = startupTime;
                        // Usefull when player was paused - to avoid background color when Position change
                        localPlayer.Mute = true;

                        // Environment.TickCount is in milliseconds; this loop waits up to about
                        // 1500 ms, in 50 ms steps, for Playing with buffering at 100 percent.
                        int iStartTime = Environment.TickCount;

                        do
                        {
                            Thread.Sleep(50);

                            if (localMedia.State == Declarations.MediaState.Playing && m_nBufferingPercent >= 100)
                                break;
                        } while (iStartTime + 1500 > Environment.TickCount);

                        // Pausing once the seek has had time to show a frame leaves the startup
                        // frame on the renderer.
                        localPlayer.Pause();

                        // Second wait of up to about 3000 ms, in 200 ms steps, for the Paused
                        // state with full buffering.
                        iStartTime = Environment.TickCount;

                        do
                        {
                            Thread.Sleep(200);

                            if (localMedia.State == Declarations.MediaState.Paused && m_nBufferingPercent >= 100)
                                break;
                        } while (iStartTime + 3000 > Environment.TickCount);

                        // Sound and state tracking come back only after both waits, so the seek is
                        // silent and leaves CurrentState untouched.
                        localPlayer.Mute = false;

                        m_bIgnoreStateChanges = false;

                        // The player is then released through StopAndDispose, so the next Play
                        // builds a new one.
                        StopAndDispose();
                    }
                });
            }, DispatcherPriority.Normal);
        }

        protected virtual void DisposeMedia(IMedia media)
        {
            // Undoes the three subscriptions made in OnSourceChanged; callers check the media for
            // null before calling.
            media.Events.StateChanged -= this.OnMediaStateChanged;
            media.Events.DurationChanged -= this.OnMediaDurationChanged;
            media.Events.ParsedChanged -= this.OnMediaParsedChanged;

            media.Dispose();
        }

        #endregion

        private void SetNaturalDuration(long milliseconds)
        {
            // Zero or negative durations are ignored, keeping whatever value was set before.
            if (milliseconds > 0)
            {
                // === TimeSpan.FromMilliseconds uses double ===
                long result = milliseconds;

                // Values at or beyond TimeSpan.MaxValue in milliseconds are skipped, since
                // FromMilliseconds would overflow on them.
                if (result < TimeSpan.MaxValue.TotalMilliseconds)
                {
                    // E.g. 10000 ms gives a threshold of 0.975 and 200 ms gives -0.25, which turns
                    // early looping off.
                    this.m_refNaturalDuration = TimeSpan.FromMilliseconds(milliseconds);

                    // The goal of the following is to determine when media has 250 ms before the end
                    this.m_refAlmostMediaEndedPosition = 1.0f - AlmostEndThreshold / milliseconds;
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (!this.m_bHasBeenDisposed)
            {
                // The flag is set first so InitializeVlCPlayer and InitializeVideoRenderer refuse
                // to rebuild anything during or after disposal.
                m_bHasBeenDisposed = true;

                this.StopAndDispose();

                if (m_refCurrentMedia != null)
                    DisposeMedia(m_refCurrentMedia);
                m_refCurrentMedia = null;

                // Captured before the field is cleared, because removal runs later on the
                // dispatcher.
                var renderer = this.m_refVideoRenderer;
                this.RemoveVideoRenderer(renderer);
                this.m_refVideoRenderer = null;
            }
        }
        #endregion

        #region INotify members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string info)
        {
            // Copied to a local so a handler removed between the check and the call is still
            // invoked.
            var handler = this.PropertyChanged;

            if (handler != null)
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(info));
        }

        #endregion

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static bool IsDirectXRendererAvailable
        {
            get
            {
                // Nullable cache: null means not yet tested; the probe runs once per process and
                // any exception marks the renderer unavailable after logging.
                if (_isDirectXRendererAvailable == null)
                {
                    try
                    {
                        _isDirectXRendererAvailable = CheckDirectXRendererAvailability();
                    }
                    catch (Exception ex)
                    {
                        IFWLoggerHelper.WriteErrorEntry(null, "DirectX renderer can't be loaded correctly. Install DirectX and/or Visual C++ Reditributable 2012.", ex, IFWLogPriority.High);
                        _isDirectXRendererAvailable = false;
                    }
                }

                return _isDirectXRendererAvailable == true;
            }
        }

        private static bool? _isDirectXRendererAvailable;

        private static bool CheckDirectXRendererAvailability()
        {
            // Probes by creating a renderer with a zero window handle and a 5x5 video surface; an
            // exception thrown here is caught by IsDirectXRendererAvailable.
            var d3D9Renderer = new D3D9Renderer(IntPtr.Zero);
            if (d3D9Renderer != null)
            {
                d3D9Renderer.CreateVideoSurface(5, 5, PixelFormat.NotSupported);
                return true;
            }
            return false;
        }

        #region Internal Utility Class : used to get media infos in fallback renderer mode (can't be replaced until it's supported by player engine API)

        /// <summary>
        /// Plays a network source on its own player with a custom frame callback just long enough
        /// to learn its frame size and duration, hands them to the callback once and then tears
        /// itself down.
        /// </summary>
        internal class MediaInfosRetriever : IDisposable
        {
            private bool _hasRaiseEvent;
            private IVideoPlayer _player;
            private IMedia _media;
            private Action<IFWVideoInfos> _callback;
            /// <summary>
            /// Minus one marks each value as not yet known; OnNewFrame waits until all three are
            /// set.
            /// </summary>
            private long _duration = -1;
            private int _videoWidth = -1;
            private int _videoHeight = -1;

            public MediaInfosRetriever(Uri source, Action<IFWVideoInfos> infoRetrievedCallback)
            {
                this._callback = infoRetrievedCallback;

                // With a null callback no media or player is created and the instance does
                // nothing.
                if (_callback != null)
                {
                    _media = IFWVlcVideoPlayer.Factory.CreateMedia<IMedia>(source.OriginalString);
                    _media.Events.DurationChanged += this.OnDurationChanged;

                    _player = IFWVlcVideoPlayer.Factory.CreatePlayer<IVideoPlayer>();
                    _player.Events.PlayerEncounteredError += this.OnPlayerEncounteredError;
                    // The format callback records the frame size and the frame callback checks
                    // whether all values are known.
                    _player.CustomRendererEx.SetFormatSetupCallback(this.OnFormatSetup);
                    _player.CustomRendererEx.SetCallback(this.OnNewFrame);

                    _player.Open(_media);
                    _player.Play();
                }
            }

            /// <summary>
            /// On a player error everything is torn down and the callback is never called.
            /// </summary>
            private void OnPlayerEncounteredError(object sender, EventArgs eventArgs)
            {
                this.Dispose();
            }

            private void OnDurationChanged(object sender, MediaDurationChange args)
            {
                _duration = args.NewDuration;
            }

            private void OnNewFrame(PlanarFrame frame)
            {
                if (_hasRaiseEvent)
                    return;

                // Frames before duration and size are both known are ignored; a duration of 0
                // counts as known.
                if (_duration != -1 && _videoWidth != -1 && _videoHeight != -1)
                {
                    _hasRaiseEvent = true;

                    var localCallback = _callback;

                    Task.Factory.StartNew(() =>
                    {
                        // A duration outside the valid range is reported as zero, and the frame
                        // size is given as RealSize.
                        if (localCallback != null)
                            localCallback(new IFWVideoInfos { Duration = _duration > 0 && _duration < TimeSpan.MaxValue.TotalMilliseconds ? TimeSpan.FromMilliseconds(_duration) : TimeSpan.Zero, RealSize = new Size(_videoWidth, _videoHeight) });

                        // Torn down right after the callback, from the same task.
                        Dispose();
                    });
                }
            }

            private BitmapFormat OnFormatSetup(BitmapFormat bitmapFormat)
            {
                _videoHeight = bitmapFormat.Height;
                _videoWidth = bitmapFormat.Width;

                // The format is returned unchanged, so the player keeps decoding at its own size
                // and layout.
                return bitmapFormat;
            }

            public void Dispose()
            {
                // Player and media are captured, then the fields are cleared, so a second Dispose
                // finds nothing to release.
                var localPlayer = _player;
                var localMedia = _media;

                Task.Factory.StartNew(() => {

                    if (localPlayer != null)
                    {
                        localPlayer.Events.PlayerEncounteredError -= this.OnPlayerEncounteredError;
                        localPlayer.Stop();
                        localPlayer.Dispose();
                        // A full collection follows disposal of the player, as in StopAndDispose.
                        GC.Collect();
                    }

                    if (localMedia != null)
                    {
                        localMedia.Events.DurationChanged -= this.OnDurationChanged;
                        localMedia.Dispose();
                    }

                });

                _callback = null;
                _player = null;
                _media = null;
            }
        }
        #endregion
    }
}
