/*
 * Renders one frame of a local video file to an image by running the ffmpeg executable. Render
 * first resolves the executable path, which is cached in static fields; if none is found, it
 * reports a failure result at once and returns null. Otherwise it asks IFWMediaHelper for the
 * video's duration; the callback clamps the seek position, builds the command line and starts
 * ffmpeg at below-normal priority. OnProcessExited turns the process outcome into a result,
 * delivers it to the caller's callback and disposes the args. Both steps share the args through
 * one instance field, and a composite token lets the caller cancel either step.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Threading;
using SellaNex.Base.Deferring;
using SellaNex.IO;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Helpers.Video
{
    public class IFWFFmpegBitmapVideoRender : IIFWBitmapVideoRender
    {
        private const string FFmpegBinary = "ffmpeg.exe";
        private const string FFmpegBinaryx64 = "ffmpeg_x64.exe";
        /// <summary>
        /// The arguments are overwrite, input, one frame, seek time, image2 output, and optional
        /// extra arguments.
        /// </summary>
        private const string ProcessArgumentsStringFromat = "-y -i \"{0}\" -vframes 1 -ss {1} -f image2 \"{2}\" {3}";
        /// <summary>
        /// A path cache shared by all instances; once it is set, later calls return it without
        /// touching the disk.
        /// </summary>
        private static string s_strFFmpegBinaryPath;
        /// <summary>
        /// Remembers a failed search so later calls return null at once; the search is not repeated
        /// for the life of the process.
        /// </summary>
        private static bool s_bFFmpegNotFound = false;

        #region fields
        /// <summary>
        /// For the moment, we keep only one argument at the time, but it will certainly change in future..
        /// we block for now when we call the renderer on a waiting BackgroundTask
        /// </summary>
        private IFWAsyncVideoBitmapRenderArgs m_refRenderArgs;
        #endregion

        #region IIFWBitmapVideoRender Implementation
        public IIFWCancellationToken Render(IFWAsyncVideoBitmapRenderArgs renderArgs)
        {
            // Kept in a field because OnProcessExited receives only the process result and must
            // reach the args from here.
            m_refRenderArgs = renderArgs;

            string binaryPath = GetFFmpegBinaryPath();
            // If FFmpeg can't be located, just return an error
            if (string.IsNullOrWhiteSpace(binaryPath))
            {
                // The callback runs before Render returns, and the return value is null rather
                // than a token, so callers must accept a null token.
                var notifierCallback = m_refRenderArgs.Callback;
                var result = new IFWAsyncVideoBitmapRenderResult(m_refRenderArgs.VideoSource, m_refRenderArgs.ImageDestination, false, new InvalidOperationException("Can't find executable for video to bitmap rendering."));
                if (notifierCallback != null)
                {
                    if (m_refRenderArgs.InvokeCallbackOnDispatcher)
                    {
                        this.InvokeOnUIThread(() => notifierCallback(result), DispatcherPriority.Loaded);
                    }
                    else
                    {
                        notifierCallback(result);
                    }
                }
                m_refRenderArgs.Dispose();
                m_refRenderArgs = null;
                return null;
            }

            // Returned at once; its process token is filled in only inside the info callback, so a
            // cancel before then stops only the lookup.
            var cancelToken = new IFWFFmpegBitmapRenderCancellationToken();

            cancelToken.GetInfosCancellationToken = IFWMediaHelper.GetVideoInfos(renderArgs.VideoSource, infos =>
            {
                // Get video length
                TimeSpan arguTimeSpan = renderArgs.Position;
                try
                {
                    // The position is clamped to one second before the end: a 30 s video with
                    // Position 45 s gives 29 s. A zero duration, null infos or any exception
                    // leaves the requested position unchanged.
                    if (infos != null)
                    {
                        TimeSpan videoDuration = infos.Duration;
                        if (videoDuration != TimeSpan.Zero && arguTimeSpan > videoDuration.Subtract(TimeSpan.FromSeconds(1)))
                        {
                            arguTimeSpan = videoDuration.Subtract(TimeSpan.FromSeconds(1));
                        }
                    }
                }
                catch (Exception) { }

                string utilisedArguments = string.Empty;
                // TimeSpan formats as hh:mm:ss, for example 00:00:29, which ffmpeg accepts for
                // -ss; the trailing extra-arguments slot is filled with an empty string.
                string processArguments = string.Format(IFWFFmpegBitmapVideoRender.ProcessArgumentsStringFromat,
                    renderArgs.VideoSource.LocalPath,
                    arguTimeSpan,
                    renderArgs.ImageDestination.LocalPath,
                    utilisedArguments);

                // OnProcessExited is the exit handler; the remaining hooks are left null.
                IIFWCancellationToken processCancelToken = IFWProcessHelper.StartProcess(binaryPath,
                    processArguments, this.OnProcessExited, null, null, ProcessPriorityClass.BelowNormal);

                // Set only once the info lookup has called back, which is the earliest point at
                // which Cancel can reach the process.
                cancelToken.FFmpegProcessCancellationToken = processCancelToken;
            }, false);

            return cancelToken;
        }

        /// <summary>
        /// Stricter than the MediaPlayer renderer: ffmpeg is given LocalPath, so only absolute file
        /// URIs that point to an existing file pass.
        /// </summary>
        public bool CheckSource(Uri source, out string error)
        {
            if (!source.IsAbsoluteUri)
            {
                error = "Video relative URI not supported";
                return false;
            }
            if (!source.IsFile)
            {
                error = "Only local file video are supported";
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
        #endregion

        #region Process Handling
        /// <summary>
        /// Failed means ffmpeg could not start, and Exited means it ran; success is judged by the
        /// output file, not the exit code. Any other status throws before the callback runs.
        /// </summary>
        private void OnProcessExited(IFWProcessTaskResult result)
        {
            IFWAsyncVideoBitmapRenderResult currentResult = null;
            switch (result.Status)
            {
                case IFWProcessStatus.Failed:
                    IFWLoggerHelper.WriteErrorEntry(null, "Cannot start ffmpeg process", IFWLogPriority.High);
                    // No image URI is reported, because nothing was written.
                    currentResult = new IFWAsyncVideoBitmapRenderResult(m_refRenderArgs.VideoSource, null, false,
                        new Exception("Cannot start ffmpeg process."));
                    break;

                case IFWProcessStatus.Exited:
                    bool bSucceed = false;
                    Exception error = null;
                    // An existing image counts only if it was written within the last minute:
                    // written 10 s ago gives success, while 5 minutes ago gives Succeed false with
                    // a null error.
                    if (File.Exists(m_refRenderArgs.ImageDestination.LocalPath))
                    {
                        DateTime creationTime = File.GetLastWriteTime(m_refRenderArgs.ImageDestination.LocalPath);

                        // 1 minute
                        if (creationTime > DateTime.Now.AddMinutes(-1))
                        {
                            bSucceed = true;
                        }
                        else
                        {
                            bSucceed = false;
                        }
                    }
                    else
                    {
                        // The error text joins ffmpeg's stdout and stderr output and may be empty
                        // when both are blank.
                        string message = "";
                        if (!string.IsNullOrWhiteSpace(result.OutputData))
                        {
                            message += result.OutputData + "\n";
                        }

                        if (!string.IsNullOrWhiteSpace(result.ErrorData))
                        {
                            message += result.ErrorData;
                        }
                        error = new Exception(message);
                    }
                    currentResult = new IFWAsyncVideoBitmapRenderResult(m_refRenderArgs.VideoSource, m_refRenderArgs.ImageDestination, bSucceed,
                        error);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Delivered the same way as the missing-executable path in Render: through
            // InvokeOnUIThread at Loaded priority, or directly on the thread that raised the exit.
            var notifierCallback = m_refRenderArgs.Callback;
            if (notifierCallback != null)
            {
                if (m_refRenderArgs.InvokeCallbackOnDispatcher)
                {
                    this.InvokeOnUIThread(() => notifierCallback(currentResult), DispatcherPriority.Loaded);
                }
                else
                {
                    notifierCallback(currentResult);
                }
            }

            // Cleared after delivery so that the next Render starts with fresh args.
            m_refRenderArgs.Dispose();
            m_refRenderArgs = null;
        }
        #endregion

        #region Helpers Methods
        /// <summary>
        /// Search order: the current working directory first, whose hit is converted to an absolute
        /// path, then the directory of the executing assembly; the outcome is cached either way.
        /// </summary>
        public static string GetFFmpegBinaryPath()
        {
            if (!string.IsNullOrWhiteSpace(s_strFFmpegBinaryPath))
                return s_strFFmpegBinaryPath;

            if (s_bFFmpegNotFound)
                return null;

            string binaryToUse = FFmpegBinary;
            // A bare file name here resolves against the current working directory.
            if (File.Exists(binaryToUse))
            {
                s_strFFmpegBinaryPath = IFWFileHelper.GetAbsolutePath(binaryToUse);
            }
            else
            {
                // look for the binary next to the executing assembly
                string strCurrentDir = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName + "\\";
                string binPath = strCurrentDir + binaryToUse;

                IFWLoggerHelper.WriteDebugEntry(null, "Search '" + binaryToUse + "' in entry path: " + binPath, IFWLogPriority.Low);
                if (File.Exists(binPath))
                    s_strFFmpegBinaryPath = binPath;
            }

            // Logged only once, because s_bFFmpegNotFound makes later calls return early.
            if (string.IsNullOrEmpty(s_strFFmpegBinaryPath))
            {
                string message = "IFWFFmpegBitmapVideoRender.Render: can't find '" + binaryToUse + "' to render video.";
                IFWLoggerHelper.WriteErrorEntry(null, message, IFWLogPriority.Low);
                s_bFFmpegNotFound = true;
            }

            return s_strFFmpegBinaryPath;
        }
        #endregion
    }
}
