/*
 * Renders one video frame to a PNG with a WPF MediaPlayer on a dedicated STA thread. Render queues
 * a background task whose worker starts that thread and polls it every 500 ms for cancellation.
 * The thread opens the media and runs its own dispatcher loop until OnMediaOpened or Retry shuts
 * that loop down. OnMediaOpened seeks, waits for buffering, draws the frame and stores a success
 * result. Failures and a 30-second watchdog go through Retry, which reopens the media until
 * s_nTRIES_MAX_COUNT attempts are used. The args, result and try count live in instance fields
 * that all these steps share, so an instance holds the state of a single render.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SellaNex.Base.Deferring;
using SellaNex.IO;

namespace SellaNex.Helpers.Video
{
    public class IFWDefaultBitmapVideoRenderer : IIFWBitmapVideoRender
    {
        // 3 tries at the first render could be sufficient after that we consider that video is not bufferable
        public static int s_nTRIES_MAX_COUNT = 3;
        // At :05 sec, some videos were displayed  completly black
        public static double s_nINTERVAL_IN_SECONDS = 5;
        /// <summary>
        /// For the moment, we keep only one argument at the time, but it will certainly change in future..
        /// we block for now when we call the renderer on a waiting BackgroundTask
        /// </summary>
        private IFWAsyncVideoBitmapRenderArgs m_refRenderArgs = null;
        /// <summary>
        /// Read by InvokeInternalRenderOnThread after the STA thread ends; it is set by
        /// OnMediaOpened, by InternalRender when the thumbnail is current, or by Retry's final
        /// failure.
        /// </summary>
        private IFWAsyncVideoBitmapRenderResult m_refCurrentResult = null;
        private DispatcherTimer m_refDispatcherTimer = null;
        // at first attempt
        private int m_nCreateThumbTriesCount = 0;

        /// <summary>
        /// Method for rendering 
        /// </summary>
        /// <param name="renderArgs"></param>
        public IIFWCancellationToken Render(IFWAsyncVideoBitmapRenderArgs renderArgs)
        {
            // Stored before the task starts because the worker hands this field, not the
            // parameter, to the STA thread.
            m_refRenderArgs = renderArgs;
            // InvokeInternalRenderOnThread does the work, and OnTaskFinished receives its result.
            IIFWCancellationToken cancellationToken = IFWTaskManager.StartNewBackgroundTask(
                renderArgs.ImageDestination.LocalPath,
                this.InvokeInternalRenderOnThread,
                this.OnTaskFinished,
                null);

            return cancellationToken;
        }

        /// <summary>
        /// Rejects relative URIs and local files that do not exist; absolute non-file URIs pass
        /// without further checks.
        /// </summary>
        public bool CheckSource(Uri source, out string error)
        {
            if (!source.IsAbsoluteUri)
            {
                error = "Video relative URI not supported";
                return false;
            }
            if (source.IsFile && !File.Exists(source.LocalPath))
            {
                error = "File " + source.LocalPath + " does not exist";
                return false;
            }
            error = null;
            return true;
        }

        #region InternalRender
        /// <summary>
        /// Runs on the STA thread's dispatcher once the media opens. It captures the frame
        /// synchronously, then ends the dispatcher loop so that Dispatcher.Run in InternalRender
        /// returns.
        /// </summary>
        private void OnMediaOpened(object sender, EventArgs e)
        {
            MediaPlayer refMediaPlayer = sender as MediaPlayer;
            if (refMediaPlayer != null)
            {
                TimeSpan time = m_refRenderArgs.Position;
                if (refMediaPlayer.NaturalDuration.HasTimeSpan)
                {
                    double totalSeconds = refMediaPlayer.NaturalDuration.TimeSpan.TotalSeconds;
                    // A position at or past the end is replaced by the middle: for a 10 s video
                    // and Position 12 s, time becomes 5 s. Media with no known duration keep the
                    // requested position.
                    if (m_refRenderArgs.Position.TotalSeconds >= totalSeconds)
                    {
                        time = TimeSpan.FromSeconds(totalSeconds * 0.5);
                    }
                }

                // Pausing before the seek keeps the player on the target frame; with
                // ScrubbingEnabled, a seek while paused updates the displayed frame.
                refMediaPlayer.Pause();
                refMediaPlayer.Position = time;
                WaitEndBuffering(refMediaPlayer);
                // An extra second after buffering gives the seeked frame time to be decoded before
                // it is drawn.
                System.Threading.Thread.Sleep(1000);
                int width = refMediaPlayer.NaturalVideoWidth;
                int height = refMediaPlayer.NaturalVideoHeight;

                DrawingVisual drawingVisual = new DrawingVisual();
                // The bitmap matches the video's natural pixel size at 96 DPI, so one
                // device-independent unit is one pixel and the drawn rectangle fills it exactly.
                RenderTargetBitmap bmp = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
                using (DrawingContext dc = drawingVisual.RenderOpen())
                {
                    dc.DrawVideo(refMediaPlayer, new Rect(0, 0, width, height));
                }
                bmp.Render(drawingVisual);
                // The player can be closed here because bmp already holds the rendered pixels.
                refMediaPlayer.Close();

                PngBitmapEncoder refPngEncoder = new PngBitmapEncoder();
                refPngEncoder.Frames.Add(BitmapFrame.Create(bmp));
                // FileMode.Create overwrites any existing thumbnail at the destination.
                FileStream refFileStream = new FileStream(m_refRenderArgs.ImageDestination.LocalPath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                refPngEncoder.Save(refFileStream);
                refFileStream.Close();
                refFileStream.Dispose();
                refPngEncoder.Frames.Clear();

                m_refCurrentResult = new IFWAsyncVideoBitmapRenderResult(m_refRenderArgs.VideoSource, m_refRenderArgs.ImageDestination, true, null);
            }

            // Shuts down the current (STA) thread's dispatcher so the thread can end; this also
            // runs when the sender is not a MediaPlayer, and then no result is stored.
            Dispatcher.CurrentDispatcher.InvokeShutdown();
        }

        /// <summary>
        /// Counts as a failed attempt; Retry decides whether to reopen the media or give up.
        /// </summary>
        private void OnMediaFailed(object sender, ExceptionEventArgs e)
        {
            Retry();
        }

        /// <summary>
        /// Re-checks every second, for at most 30 seconds like the opening watchdog. A stream that
        /// never finishes buffering has its frame taken when that time is up.
        /// </summary>
        private static void WaitEndBuffering(MediaPlayer refMediaPlayer)
        {
            // The sleep runs at least once even if buffering has already finished, so every call
            // costs at least one second.
            int nSeconds = 0;

            // We wait until the buffering is finished:
            do
            {
                System.Threading.Thread.Sleep(1000);
            }
            while ((refMediaPlayer.IsBuffering || refMediaPlayer.DownloadProgress < 1) && ++nSeconds < 30);
        }

        private void OnDispatcherTimerTick(object sender, EventArgs e)
        {
            this.m_refDispatcherTimer.Stop();
            this.m_refDispatcherTimer = null;
            Retry();
        }

        #endregion

        #region Helpers methods
        /// <summary>
        /// Runs on the STA thread and is re-entered by Retry. If the thumbnail is still current, it
        /// records success without opening the media. Otherwise it opens the video and blocks in
        /// Dispatcher.Run until a handler shuts the dispatcher down.
        /// </summary>
        public void InternalRender(object args)
        {
            IFWAsyncVideoBitmapRenderArgs arguments = args as IFWAsyncVideoBitmapRenderArgs;
            // Check if the thumbail image exists
            bool bNewThumbnailImageNeeded = IFWFileHelper.IsThumbnailObsolete(arguments.VideoSource.OriginalString, arguments.ImageDestination.LocalPath);

            if(bNewThumbnailImageNeeded )
            {
                MediaPlayer refMediaPlayer = null;
                try
                {
                    // Volume 0 keeps the render silent; ScrubbingEnabled lets the paused seek in
                    // OnMediaOpened show the target frame.
                    refMediaPlayer = new MediaPlayer { Volume = 0, ScrubbingEnabled = true };
                    refMediaPlayer.MediaOpened += OnMediaOpened;
                    refMediaPlayer.MediaFailed += OnMediaFailed;
                    refMediaPlayer.Open(arguments.VideoSource);

                    // Watchdog: every 30 seconds, if the player is not buffering, it closes the
                    // player, stops itself and retries; while the player buffers it keeps waiting.
                    DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
                    timer.Tick += delegate
                    {
                        if (!refMediaPlayer.IsBuffering)
                        {
                            refMediaPlayer.Close();
                            timer.Stop();
                            this.Retry();
                        }
                    };
                    timer.Start();
                    // Blocks this thread, processing media events and timer ticks, until some
                    // handler calls InvokeShutdown.
                    Dispatcher.Run();

                    // Unhooked after the loop so this attempt's player no longer calls back into
                    // the renderer.
                    refMediaPlayer.MediaOpened -= OnMediaOpened;
                    refMediaPlayer.MediaFailed -= OnMediaFailed;
                }
                catch (Exception)
                {
                    // An exception while setting up or running the player counts as a failed
                    // attempt.
                    this.Retry();
                }
            }
            else
            {
                // A current thumbnail counts as success without rendering anything.
                this.m_refCurrentResult = new IFWAsyncVideoBitmapRenderResult(arguments.VideoSource, arguments.ImageDestination, true, null);
            }
        }

        /// <summary>
        /// Delivers a non-null result to the callback, on the UI thread at Loaded priority when
        /// requested. The args are disposed and cleared either way, even when there is no result.
        /// </summary>
        private void OnTaskFinished(IFWBackgroundTaskResult<IFWAsyncVideoBitmapRenderResult> result)
        {
            IFWAsyncVideoBitmapRenderResult refRenderResult = result.Result;
            if (refRenderResult != null)
            {
                var notifierCallback = m_refRenderArgs.Callback;
                if (notifierCallback != null)
                {
                    if (m_refRenderArgs.InvokeCallbackOnDispatcher)
                    {
                        this.InvokeOnUIThread(() => notifierCallback(refRenderResult), DispatcherPriority.Loaded);
                    }
                    else
                    {
                        notifierCallback(refRenderResult);
                    }
                }
            }

            m_refRenderArgs.Dispose();
            m_refRenderArgs = null;
        }

        /// <summary>
        /// MediaPlayer and the dispatcher loop need an STA thread, so rendering runs on a new one;
        /// IsBackground false keeps the process alive until that thread ends.
        /// </summary>
        private IFWAsyncVideoBitmapRenderResult InvokeInternalRenderOnThread(IFWBackgroundTaskMonitor monitor)
        {
            Thread thread = new Thread(this.InternalRender)
            {
                IsBackground = false,
            };

            thread.SetApartmentState(ApartmentState.STA);
            // Passes the args that Render stored in the field.
            thread.Start(m_refRenderArgs);

            while (thread.IsAlive)
            {
                // Each 500 ms poll checks for cancellation before the STA thread has finished.
                monitor.ThrowIfCancellationRequested();
                Thread.Sleep(500);
            }

            // Read only after the thread has ended, so it holds what the last attempt stored, or
            // null if no attempt stored anything.
            return m_refCurrentResult;
        }

        /// <summary>
        /// With s_nTRIES_MAX_COUNT at 3, the first and second failures restart InternalRender, and
        /// the third stores a failure result and ends the loop. The restart runs inside the failing
        /// handler, so its Dispatcher.Run nests inside the current one.
        /// </summary>
        private void Retry()
        {
            m_nCreateThumbTriesCount++;

            // keep a reference on render args for our future attempts..
            IFWAsyncVideoBitmapRenderArgs refRenderArgs = m_refRenderArgs;

            if (m_nCreateThumbTriesCount < s_nTRIES_MAX_COUNT)
            {
                // Start again
                this.InternalRender(refRenderArgs);
                return;
            }
            else
            {
                // No exception is attached, so callers see only Succeed set to false.
                m_refCurrentResult = new IFWAsyncVideoBitmapRenderResult(refRenderArgs.VideoSource, refRenderArgs.ImageDestination, false, null);
            }

            // Reached only on the final attempt; earlier attempts return so that a nested loop's
            // own handler shuts the dispatcher down.
            Dispatcher.CurrentDispatcher.InvokeShutdown();
        }
        #endregion
    }
}
