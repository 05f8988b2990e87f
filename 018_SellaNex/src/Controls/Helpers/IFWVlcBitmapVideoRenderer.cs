/*
 * Captures one still image from a video at a given position with a media player and writes it to a
 * file. Render starts a background task that runs the work on a separate STA thread with its own
 * dispatcher loop, polls that thread every half second and gives up after about thirty seconds. On
 * that thread the player opens the media and starts playing. When playback starts, the player
 * jumps two seconds before the target, and time-change events request the snapshot once it is
 * close. The snapshot event, an early end of media, or playback running five seconds past the
 * target shuts the dispatcher down to end the thread. The result is kept in a field set by the
 * snapshot handler or by a caught exception. Dispose detaches the handlers and releases the player
 * and media on background tasks.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Declarations;
using Declarations.Events;
using Declarations.Media;
using Declarations.Players;
using SellaNex.Helpers;
using SellaNex.Base.Deferring;
using SellaNex.Helpers.Video;
using SellaNex.IO;
using Implementation;

namespace SellaNex.Controls.Helpers
{
    public class IFWVlcBitmapVideoRenderer : IIFWBitmapVideoRender, IDisposable
    {
        private IFWAsyncVideoBitmapRenderArgs _arguments;
        private IFWBackgroundTaskMonitor _taskMonitor;

        private IVideoPlayer _videoPlayer;
        private IMedia _media;

        private AutoResetEvent _waitHandle;
        private long _snapshotPosition;
        private bool _snapshotTimeReached;

        private IFWAsyncVideoBitmapRenderResult m_refCurrentResult;
        private Thread _mainThread;
        protected static IMediaPlayerFactory s_refFactory = null;

        /// <summary>
        /// Created on first access and shared by every renderer instance.
        /// </summary>
        protected static IMediaPlayerFactory Factory
        {
            get
            {
                if (s_refFactory == null)
                {
                    s_refFactory = new MediaPlayerFactory(false, false, null);
                }
                return s_refFactory;
            }
        }

        private static readonly ConcurrentDictionary<string, Semaphore> Semaphores = new ConcurrentDictionary<string, Semaphore>();

        /// <summary>
        /// The stored arguments are read later by the background work and the player handlers. The
        /// returned token belongs to a task whose work is InvokeInternalRenderOnThread and whose
        /// result goes to OnRenderFinished.
        /// </summary>
        public IIFWCancellationToken Render(IFWAsyncVideoBitmapRenderArgs renderArgs)
        {
            _arguments = renderArgs;

            return IFWTaskManager.StartNewBackgroundTask(renderArgs.ImageDestination.LocalPath, InvokeInternalRenderOnThread, OnRenderFinished);
        }

        /// <summary>
        /// Rejects relative URIs and absolute file URIs whose file is missing; any other absolute
        /// URI passes without a check.
        /// </summary>
        public bool CheckSource(Uri source, out string error)
        {
            if (!source.IsAbsoluteUri)
            {
                error = "Video relative URI not supported";
                return false;
            }
            if (source.IsFile)
            {
                if (!File.Exists(source.LocalPath))
                {
                    error = String.Format("File {0} does not exist", source.LocalPath);
                    return false; 
                }   
            }  
            
            error = null;
            return true;
        }

        /// <summary>
        /// The callback runs only when a result exists, so a render that ended without a snapshot
        /// or exception reports nothing. With InvokeCallbackOnDispatcher it is posted to the UI
        /// thread at Loaded priority. Otherwise it runs on the thread that reports the task's end.
        /// </summary>
        private void OnRenderFinished(IFWBackgroundTaskResult<IFWAsyncVideoBitmapRenderResult> result)
        {

            var renderResult = result.Result;
            if (renderResult != null)
            {
                var notifierCallback = _arguments.Callback;
                if (notifierCallback != null)
                {
                    if (_arguments.InvokeCallbackOnDispatcher)
                    {
                        this.InvokeOnUIThread(() => notifierCallback(renderResult), DispatcherPriority.Loaded);
                        return;
                    }
                    notifierCallback(renderResult);
                }
            }
        }

        /// <summary>
        /// Runs on the STA thread, where Dispatcher.Run blocks until a player handler shuts this
        /// thread's dispatcher down. Any exception, including one from the monitor checks, becomes
        /// a failed result that holds it.
        /// </summary>
        private void InternalRender(object arg)
        {
            var monitor = arg as IFWBackgroundTaskMonitor;

            _taskMonitor = monitor;

            try
            {
                _waitHandle = new AutoResetEvent(false);
                // Kept in milliseconds, the unit it is compared with in the player's time values.
                _snapshotPosition = (long)_arguments.Position.TotalMilliseconds;

                monitor.ThrowIfCancellationRequested();
                InitializeVideoPlayer();
                OpenMedia(_arguments.VideoSource);

                monitor.ThrowIfCancellationRequested();

                // Play is called from a pool task, so this thread goes on into Dispatcher.Run.
                Task.Factory.StartNew(() =>
                    {
                        IFWLoggerHelper.WriteDebugEntry(null, "Starts play task");

                        if (_videoPlayer == null)
                            return;

                        _videoPlayer.Play();

                        IFWLoggerHelper.WriteDebugEntry(null, "Exit play task");
                    });

                monitor.ThrowIfCancellationRequested();

                Dispatcher.Run();
            }
            catch (Exception exn)
            {
                m_refCurrentResult = new IFWAsyncVideoBitmapRenderResult(_arguments.VideoSource, null, false, exn );
            }
        }

        /// <summary>
        /// Starts InternalRender on a foreground STA thread and polls it every 500 ms, checking for
        /// cancellation each time. After 62 waits (31 seconds) the thread is aborted, and a failed
        /// result with no exception is returned.
        /// </summary>
        private IFWAsyncVideoBitmapRenderResult InvokeInternalRenderOnThread(IFWBackgroundTaskMonitor monitor)
        {
            _mainThread = new Thread(InternalRender)
            {
                IsBackground = false
            };
            _mainThread.SetApartmentState(ApartmentState.STA);
            try
            {
                _mainThread.Start(monitor);
            
                int i = 0;
                while (_mainThread.IsAlive)
                {
                    monitor.ThrowIfCancellationRequested();
                    Thread.Sleep(500);

                    if (i++ > 60)
                    {
                        _mainThread.Abort();
                        IFWLoggerHelper.WriteErrorEntry(null, "VlcBitmapRender timeout while renderering " + _arguments.VideoSource);
                        return new IFWAsyncVideoBitmapRenderResult(_arguments.VideoSource, null, false, null);
                    }
                }
            }
            finally
            {
                // Whether the thread ended, timed out or a cancellation was thrown, a
                // still-running dispatcher is told to shut down. The player and media are then
                // released at the end of each render.
                Dispatcher mainDispatcher = Dispatcher.FromThread(_mainThread);
                if (_mainThread.IsAlive && mainDispatcher != null)
                    mainDispatcher.BeginInvokeShutdown(DispatcherPriority.Send);
                Dispose();
            }
            // Null when the thread ended without a snapshot or exception, for instance when the
            // media ended before the target.
            return m_refCurrentResult;
        }

        /// <summary>
        /// Handlers are attached before the media is opened. The custom renderer passes the format
        /// through unchanged and ignores frames.
        /// </summary>
        private void InitializeVideoPlayer()
        {
            _videoPlayer = Factory.CreatePlayer<IVideoPlayer>();

            _videoPlayer.Events.PlayerPlaying += OnPlayerPlaying;
            _videoPlayer.Events.MediaEnded += OnMediaEnded;
            _videoPlayer.Events.TimeChanged += OnPlayerTimeChanged;
            _videoPlayer.Events.PlayerSnapshotTaken += OnPlayerSnapshotTaken;
            _videoPlayer.Events.PlayerEncounteredError += OnPlayerEncounteredError;
            _videoPlayer.CustomRendererEx.SetFormatSetupCallback(OnFormatSetup);
            _videoPlayer.CustomRendererEx.SetCallback(OnNewFrame);

            IFWLoggerHelper.WriteDebugEntry(null, "Init player");

        }

        private void OnPlayerEncounteredError(object sender, EventArgs eventArgs)
        {
            IFWLoggerHelper.WriteDebugEntry(null, "Error occured");
        }

        private void OnPlayerPlaying(object sender, EventArgs eventArgs)
        {
            IFWLoggerHelper.WriteDebugEntry(null, "Playing");
            var videoPlayer = _videoPlayer;

            // Seeks two seconds before the snapshot position, floored at zero, so time events lead
            // up to the target. Example: a 10000 ms position seeks to 8000; a 1500 ms position
            // seeks to 0.
            Task.Factory.StartNew(() =>
            {
                if (videoPlayer == null)
                    return;

                long newPosition = Math.Max(_snapshotPosition - 2000, 0);

                videoPlayer.Time = newPosition;
                IFWLoggerHelper.WriteDebugEntry(null, "Time has been set");
            });
        }

        private void OpenMedia(Uri source)
        {
            // Absolute non-file URIs are opened from their original string. File and relative URIs
            // are first resolved by IFWFileHelper.GetRealAbsolutePath.
            if (source.IsAbsoluteUri && !source.IsFile)
            {
                _media = Factory.CreateMedia<IMedia>(source.OriginalString);
            }
            else
            {
                string absFile = IFWFileHelper.GetRealAbsolutePath(source);

                _media = Factory.CreateMedia<IMediaFromFile>(absFile);


                IFWLoggerHelper.WriteDebugEntry(null, String.Format("Open '{0}'", absFile));
            }

            _videoPlayer.Open(_media);
            _media.Parse(true);

            IFWLoggerHelper.WriteDebugEntry(null, "Open media");
        }

        private void OnNewFrame(PlanarFrame frame)
        {

        }

        private BitmapFormat OnFormatSetup(BitmapFormat bitmapFormat)
        {
            return bitmapFormat;
        }

        private void OnPlayerSnapshotTaken(object sender, MediaPlayerSnapshotTaken e)
        {
            IFWLoggerHelper.WriteDebugEntry(null, "Snapshot taken");

            // Records success pointing at the destination image, then ends the dispatcher loop so
            // InternalRender returns and the polling loop sees the thread finish.
            m_refCurrentResult = new IFWAsyncVideoBitmapRenderResult(_arguments.VideoSource, _arguments.ImageDestination, true, null);
            
            Dispatcher.FromThread(_mainThread).BeginInvokeShutdown(DispatcherPriority.Send);
        }

        private void OnPlayerTimeChanged(object sender, MediaPlayerTimeChanged e)
        {
            // The snapshot is requested once, on the first time event later than 100 ms before the
            // target; with a 10000 ms target, an event at 9950 triggers it. After that, an event
            // beyond 15000 ms shuts the dispatcher down, ending the render without a result if no
            // snapshot arrived.
            if (!_snapshotTimeReached && e.NewTime > _snapshotPosition - 100)
            {
                _snapshotTimeReached = true;
                
                IFWLoggerHelper.WriteDebugEntry(null, "Request snapshot");

                _videoPlayer.TakeSnapShot(0, _arguments.ImageDestination.LocalPath);
            }
            else if (e.NewTime > _snapshotPosition + 5000)
            {
                Dispatcher.FromThread(_mainThread).BeginInvokeShutdown(DispatcherPriority.Send);
            }
        }

        private void OnMediaEnded(object sender, EventArgs e)
        {
            // Reaching the end before the target means no snapshot can come, so the loop ends with
            // a null result.
            if(! _snapshotTimeReached)
                Dispatcher.FromThread(_mainThread).BeginInvokeShutdown(DispatcherPriority.Send);
        }

        public void Dispose()
        {
            IFWLoggerHelper.WriteDebugEntry(null, "Dispose");

            // Works on copies of the fields, which are nulled right away. Handlers are detached on
            // one pool task, and the player and media are disposed in its continuation, followed
            // by a forced garbage collection.
            IVideoPlayer videoPlayer = _videoPlayer;
            IMedia media = _media;
            Task releaseTask = Task.Factory.StartNew(() =>
            {
                videoPlayer.Events.MediaEnded -= OnMediaEnded;
                videoPlayer.Events.TimeChanged -= OnPlayerTimeChanged;
                videoPlayer.Events.PlayerSnapshotTaken -= OnPlayerSnapshotTaken;
                videoPlayer.Events.PlayerPlaying -= OnPlayerPlaying;
                videoPlayer.Events.PlayerEncounteredError -= OnPlayerEncounteredError;
            });

            releaseTask.ContinueWith(param0 =>
            {
                videoPlayer.Dispose();
                media.Dispose();
                GC.Collect();
            });

            _videoPlayer = null;
            _media = null;
        }
    }
}
