// Stands in for Implementation.MediaPlayerFactory of nVLC, which creates players and media on top
// of libVLC. No libVLC is reachable here: the players made here keep the state that is asked of
// them and raise the matching events, but decode and render no frame.
using System;
using System.Collections.Generic;
using System.Drawing;
using Declarations;
using Declarations.Events;
using Declarations.Media;
using Declarations.Players;

namespace Implementation
{
    public class MediaPlayerFactory : IMediaPlayerFactory
    {
        private readonly ILogger m_refLogger;

        /// <summary>
        /// findLibvlc and ignoreConfig are ignored in this stub and nothing is loaded. The nVLC
        /// factory uses them while starting libVLC.
        /// </summary>
        public MediaPlayerFactory(bool findLibvlc, bool ignoreConfig, ILogger logger)
        {
            m_refLogger = logger;
        }

        public T CreatePlayer<T>() where T : IPlayer
        {
            if (!typeof(T).IsAssignableFrom(typeof(VideoPlayer)))
                throw new ArgumentException("Player type not supported: " + typeof(T).Name);
            return (T)(object)new VideoPlayer(m_refLogger);
        }

        public T CreateMedia<T>(string input, params string[] options) where T : IMedia
        {
            BasicMedia media = typeof(T) == typeof(IMediaFromFile) ? new MediaFromFile() : new BasicMedia();
            if (!typeof(T).IsAssignableFrom(media.GetType()))
                throw new ArgumentException("Media type not supported: " + typeof(T).Name);
            media.Input = input;
            media.AddOptions(options);
            return (T)(object)media;
        }

        public void Dispose()
        {
        }
    }

    internal class BasicMedia : IMedia, IMediaEvents
    {
        private readonly List<string> m_lstOptions = new List<string>();
        private MediaState m_eState = MediaState.NothingSpecial;

        public event EventHandler<MediaStateChange> StateChanged;
        public event EventHandler<MediaDurationChange> DurationChanged;
        public event EventHandler<MediaParseChange> ParsedChanged;

        public string Input { get; set; }

        public MediaState State
        {
            get { return m_eState; }
        }

        public IMediaEvents Events
        {
            get { return this; }
        }

        public IList<string> Options
        {
            get { return m_lstOptions; }
        }

        public void AddOptions(params string[] options)
        {
            if (options != null)
                m_lstOptions.AddRange(options);
        }

        /// <summary>
        /// Nothing can be read from the media without libVLC: parsing ends at once and leaves the
        /// duration unknown.
        /// </summary>
        public void Parse(bool async)
        {
            EventHandler<MediaParseChange> handler = ParsedChanged;
            if (handler != null)
                handler(this, new MediaParseChange(true));
        }

        internal void SetState(MediaState eState)
        {
            if (m_eState == eState)
                return;
            m_eState = eState;
            EventHandler<MediaStateChange> handler = StateChanged;
            if (handler != null)
                handler(this, new MediaStateChange(eState));
        }

        public void Dispose()
        {
            StateChanged = null;
            DurationChanged = null;
            ParsedChanged = null;
        }
    }

    internal class MediaFromFile : BasicMedia, IMediaFromFile
    {
        public long Duration
        {
            // Duration stays 0 here, because nothing reads the file. In nVLC it comes from libVLC
            // once the media is parsed.
            get { return 0; }
        }
    }

    internal class VideoPlayer : IVideoPlayer, IMediaPlayerEvents
    {
        private readonly ILogger m_refLogger;
        private readonly MemoryRenderer m_refRenderer = new MemoryRenderer();
        private readonly MemoryRendererEx m_refRendererEx = new MemoryRendererEx();
        private BasicMedia m_refMedia;
        private long m_lTime;
        private float m_fPosition;

        public VideoPlayer(ILogger logger)
        {
            m_refLogger = logger;
            Volume = 100;
            PlaybackRate = 1.0f;
        }

        public event EventHandler MediaEnded;
        public event EventHandler PlayerEncounteredError;
        public event EventHandler<MediaPlayerTimeChanged> TimeChanged;
        public event EventHandler<MediaPlayerPositionChanged> PlayerPositionChanged;
        public event EventHandler PlayerPaused;
        public event EventHandler PlayerPlaying;
        public event EventHandler PlayerStopped;
        public event EventHandler<MediaBuffering> PlayerBuffering;
        public event EventHandler NothingSpecial;
        public event EventHandler<MediaPlayerSnapshotTaken> PlayerSnapshotTaken;

        public IMediaPlayerEvents Events
        {
            get { return this; }
        }

        public IMedia CurrentMedia
        {
            get { return m_refMedia; }
        }

        public IntPtr WindowHandle { get; set; }

        public IMemoryRenderer CustomRenderer
        {
            get { return m_refRenderer; }
        }

        public IMemoryRendererEx CustomRendererEx
        {
            get { return m_refRendererEx; }
        }

        public long Time
        {
            get { return m_lTime; }
            // Time changes only when it is set here or reset by Open and Stop. Nothing advances it
            // during play, and MediaEnded is never raised, unlike an nVLC player, whose time
            // follows libVLC's playback.
            set
            {
                m_lTime = Math.Max(0, value);
                Raise(TimeChanged, new MediaPlayerTimeChanged(m_lTime));
            }
        }

        public float Position
        {
            get { return m_fPosition; }
            set
            {
                m_fPosition = Math.Max(0.0f, Math.Min(1.0f, value));
                Raise(PlayerPositionChanged, new MediaPlayerPositionChanged(m_fPosition));
            }
        }

        public long Length
        {
            get
            {
                // Length comes from the media's Duration, which is 0 in this stub. It therefore
                // stays 0 even for a file, where nVLC reports the length that libVLC finds.
                MediaFromFile media = m_refMedia as MediaFromFile;
                return media != null ? media.Duration : 0;
            }
        }

        public int Volume { get; set; }

        public bool Mute { get; set; }

        public float PlaybackRate { get; set; }

        public bool IsPlaying
        {
            get { return m_refMedia != null && m_refMedia.State == MediaState.Playing; }
        }

        public void Open(IMedia media)
        {
            m_refMedia = media as BasicMedia;
            m_lTime = 0;
            m_fPosition = 0.0f;
        }

        public void Play()
        {
            if (m_refMedia == null)
            {
                Log("No media opened.");
                Raise(PlayerEncounteredError);
                return;
            }
            m_refMedia.SetState(MediaState.Playing);
            Raise(PlayerPlaying);
        }

        public void Pause()
        {
            if (m_refMedia == null || m_refMedia.State != MediaState.Playing)
                return;
            m_refMedia.SetState(MediaState.Paused);
            Raise(PlayerPaused);
        }

        public void Stop()
        {
            if (m_refMedia == null)
                return;
            m_refMedia.SetState(MediaState.Stopped);
            m_lTime = 0;
            m_fPosition = 0.0f;
            Raise(PlayerStopped);
        }

        /// <summary>
        /// No frame is decoded here, so the size of the video is not known.
        /// </summary>
        public Size GetVideoSize(uint streamIndex)
        {
            return Size.Empty;
        }

        /// <summary>
        /// No frame is decoded here, so there is nothing to save: the player reports an error.
        /// </summary>
        public void TakeSnapShot(uint streamIndex, string path)
        {
            Log("No decoded frame to save to " + path + ".");
            Raise(PlayerEncounteredError);
        }

        public void Dispose()
        {
            m_refRenderer.SetCallback(null);
            m_refRendererEx.SetCallback(null);
            m_refMedia = null;
        }

        private void Log(string strMessage)
        {
            if (m_refLogger != null)
                m_refLogger.Error(strMessage);
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void Raise<TArgs>(EventHandler<TArgs> handler, TArgs args) where TArgs : EventArgs
        {
            if (handler != null)
                handler(this, args);
        }
    }

    /// <summary>
    /// Keeps the callbacks and format that the application sets; no frame ever reaches them here.
    /// </summary>
    internal class MemoryRenderer : IMemoryRenderer
    {
        private NewFrameEventHandler m_refCallback;
        private BitmapFormat m_refFormat;
        private Action<Exception> m_refExceptionHandler;

        public void SetCallback(NewFrameEventHandler callback)
        {
            m_refCallback = callback;
        }

        public void SetFormat(BitmapFormat format)
        {
            m_refFormat = format;
        }

        public void SetExceptionHandler(Action<Exception> handler)
        {
            m_refExceptionHandler = handler;
        }

        public Bitmap CurrentFrame
        {
            get { return null; }
        }

        public int ActualFrameRate
        {
            get { return 0; }
        }
    }

    internal class MemoryRendererEx : IMemoryRendererEx
    {
        private Func<BitmapFormat, BitmapFormat> m_refSetupCallback;
        private NewFrameDataEventHandler m_refCallback;
        private Action<Exception> m_refExceptionHandler;

        public void SetFormatSetupCallback(Func<BitmapFormat, BitmapFormat> setupCallback)
        {
            m_refSetupCallback = setupCallback;
        }

        public void SetCallback(NewFrameDataEventHandler callback)
        {
            m_refCallback = callback;
        }

        public void SetExceptionHandler(Action<Exception> handler)
        {
            m_refExceptionHandler = handler;
        }

        public AspectRatio SAR
        {
            get { return new AspectRatio(1, 1); }
        }

        public int ActualFrameRate
        {
            get { return 0; }
        }
    }
}
