using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;

using SellaNex.Base.Deferring;
using SellaNex.Helpers.MediaInfos;
using SellaNex.Helpers.Video;
using SellaNex.IO;
using SellaNex.Maths;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using Microsoft.WindowsAPICodePack.Shell;

namespace SellaNex.Helpers
{
    /// <summary>
    /// This class is a helper for the different media (image, video, document) management in TelveFen environment.
    /// </summary>
    public static class IFWMediaHelper
    {
        #region Private values

        /// <summary>
        /// Name of the process for a xps rasterisation
        /// </summary>
        const string XpsToBitmapProcess = "XpsToBitmap.exe";
        /// <summary>
        /// Name of the process for a pdf rasterisation
        /// </summary>
        const string PdfToBitmapProcess = "PdfToBitmap.exe";
        /// <summary>
        /// Key for PdfTron
        /// </summary>
        private const string PDFTRON_KEY = "PDFTRON_LICENSE_KEY_PLACEHOLDER";
        /// <summary>
        /// Suffix for naming xps rasterized.
        /// </summary>
        public const string PAGE_SUFFIX = "_Page";

        /// <summary>
        /// Path of the process for a xps rasterisation
        /// </summary>
        private static string XpsToBitmapProcessPath = null;
        /// <summary>
        /// List contains media info of videos.
        /// </summary>
        private static readonly ConcurrentDictionary<string, IFWVideoInfos> VideosInfos = new ConcurrentDictionary<string, IFWVideoInfos>();
        /// <summary>
        /// List contains media info of images.
        /// </summary>
        private static readonly ConcurrentDictionary<string, IFWImageInfos> ImagesInfos = new ConcurrentDictionary<string, IFWImageInfos>();

        /// <summary>
        /// Regex used to match the duration substring in the result of diagnostic run.
        /// </summary>
        static readonly Regex VideoDurationRegex = new Regex(@"Duration:\s*(?<timespan>\d{2,}:\d{2,}:\d{2,}(\.\d+)?)",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Regex used to match the resolution substring in the result of diagnostic run.
        /// </summary>
        static readonly Regex VideoSizeRegex = new Regex(@"Stream.*,\s(?<width>\d+)x(?<height>\d+)\s?\W",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Regex used to match the aspect ratios in the result of diagnostic run.
        /// </summary>
        static readonly Regex VideoAspectRatiosRegex = new Regex(@"\WSAR\s(?<sar>\d+:\d+)\sDAR\s(?<dar>\d+:\d+)\W",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Path where video poster frames are generated
        /// </summary>
        private static string s_strVideoThumbsDirectoryPath = null;
        
        /// <summary>
        /// Path of the process for a pdf rasterisation
        /// </summary>
        private static string PdfToBitmapProcessPath = null;

        /// <summary>
        /// List contains media info of documents.
        /// </summary>
        private static readonly ConcurrentDictionary<string, IFWDocumentInfos> s_refDocumentsInfos = new ConcurrentDictionary<string, IFWDocumentInfos>();

        #endregion Private values

        /// <summary>
        /// PDFNet must be initialized once before any PDFDoc is created. If it fails, the error is
        /// only logged, and the later PDF calls then fail inside their own handlers or tasks.
        /// </summary>
        static IFWMediaHelper()
        {
            try
            {
                pdftron.PDFNet.Initialize(PDFTRON_KEY);
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(null, "Error initializing PdfTron", ex);
            }
        }
        
        #region XPS HELPERS

        /// <summary>
        /// Returns IFWDocumentInfos for xps document
        /// </summary>
        public static IFWDocumentInfos GetXpsDocumentInfos(Uri documentUri)
        {
            try
            {
                IFWDocumentInfos refDocInfos = null;
            
                string strDocId = GetDocumentId(documentUri);
                // The cache has no expiry. Since the key includes the file size, a same-size edit
                // to a document keeps returning the old page count and size.
                if (s_refDocumentsInfos.TryGetValue(strDocId, out refDocInfos))
                {
                    return refDocInfos;
                }

                var doc = new XpsDocument(documentUri.OriginalString, System.IO.FileAccess.Read);
                var fixedDocSequence = doc.GetFixedDocumentSequence();

                // Only the first page is measured, so documents with pages of mixed size report
                // the first page's size.
                int pagesCount = fixedDocSequence.DocumentPaginator.PageCount;
                DocumentPage firstPage = fixedDocSequence.DocumentPaginator.GetPage(0);

                refDocInfos = new IFWDocumentInfos
                {
                    PagesCount = pagesCount,
                    Size = new Size(firstPage.Size.Width, firstPage.Size.Height)
                };
                doc.Close();

                s_refDocumentsInfos[strDocId] = refDocInfos;

                return refDocInfos;
            }
            catch (Exception ex)
            {
                // Any failure, including a document with no pages, ends up here and gives null.
                // Failed results are not cached, so they are retried on every call.
                IFWLoggerHelper.WriteErrorEntry(null, "Error getting pdf file infos for '" + documentUri + "'.", ex, IFWLogPriority.Medium);
            }
            return null;
        }

        /// <summary>
        /// Returns IFWDocumentInfos for xps document asynchronously
        /// </summary>
        public static void GetXpsDocumentInfosAsync(Uri documentUri, Action<IFWDocumentInfos> resultCallback)
        {
            // The continuation runs on a pool thread, so the callback is not on the UI thread. It
            // is called with null when reading failed.
            var task = Task.Factory.StartNew(() => 
                {
                    return GetXpsDocumentInfos(documentUri);
                }
            );

            Task.Factory.ContinueWhenAll(new Task<IFWDocumentInfos>[] { task }, (tasks) =>
            {
                // ContinueWhenAll always passes the single task, so Result is already available
                // and does not block.
                if (tasks == null || tasks.Length == 0)
                    return;

                if (resultCallback != null)
                    resultCallback(tasks[0].Result);
            });
        }

        /// <summary>
        /// Get a bitmap from an xps file.
        /// This method is asynchronous, callback delegate will be invoked at the end of the process.
        /// </summary>
        /// <param name="documentUri">Path to the xps file.</param>
        /// <param name="pageNumber">Page to be rendered.</param>
        /// <param name="outputFolder">Path where the documents will be generated.</param>
        /// <param name="callbackDelegate">The callback of the delegate invoked after the process.</param>
        /// <param name="invokeCallbackOnDispatcher">Indicates if callback must be invoked on Dispatcher or not.</param>
        public static void GetImageFromXps(Uri documentUri,
            int pageNumber,
            string outputFolder,
            Action<IFWAsyncDocumentPageRenderResult> callbackDelegate,
            bool invokeCallbackOnDispatcher = true)
        {
            var documentName = Path.GetFileNameWithoutExtension(documentUri.OriginalString);
            var thumbPath = IFWFileHelper.GetThumbFilePath(outputFolder, documentName, PAGE_SUFFIX + pageNumber + "_96", documentUri.OriginalString, ".png");

            // Is the thumbnail the latest version
            if (IFWFileHelper.IsThumbnailObsolete(documentUri.OriginalString, thumbPath))
            {
                var task = Task.Factory
                    .StartNew(() =>
                        {
                            var doc = new XpsDocument(documentUri.OriginalString, System.IO.FileAccess.Read);
                            var fixedDocSequence = doc.GetFixedDocumentSequence();
                            if (fixedDocSequence != null)
                            {
                                var page = fixedDocSequence.DocumentPaginator.GetPage(pageNumber - 1);

                                // Because XpsDocument add whites pixels when rendering, we can't use renderTargetBitmap.ComputeUniformRatio because it will create a black border.
                                int pixelWidth = (int)page.Size.Width;
                                int pixelHeight = (int)page.Size.Height;

                                // We enforce a better thumbnail quality
                                var defaultThumbSize = new Size(600, 600);
                                // The target size is a constant 600x600, so this infinity check
                                // always passes. The page is scaled to fit inside 600x600 while
                                // keeping its aspect ratio.
                                if ((double.IsNegativeInfinity(defaultThumbSize.Width) == false)
                                    && (double.IsPositiveInfinity(defaultThumbSize.Width) == false)
                                    && (double.IsNegativeInfinity(defaultThumbSize.Height) == false)
                                    && (double.IsPositiveInfinity(defaultThumbSize.Height) == false))
                                {
                                    var uniformRatio = IFWVisualHelper.ComputeUniformRatio(new Size(pixelWidth, pixelHeight), defaultThumbSize);
                                    pixelWidth = (int)(pixelWidth * uniformRatio.Width);
                                    pixelHeight = (int)(pixelHeight * uniformRatio.Height);
                                }

                                // We enforce a better thumbnail quality
                                double dpiScaleX = pixelWidth / (double)page.Size.Width;
                                double dpiScaleY = pixelHeight / (double)page.Size.Height;

                                var renderTargetBitmap = new RenderTargetBitmap(pixelWidth,
                                    pixelHeight,
                                    96 * dpiScaleX,
                                    96 * dpiScaleY,
                                    PixelFormats.Default);

                                renderTargetBitmap.Render(page.Visual);

                                // Flush buffers
                                new FrameworkElement().UpdateLayout();

                                BitmapEncoder encoder = new PngBitmapEncoder();
                                encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
                                var tempFile = Path.GetTempFileName();

                                var stream = new FileStream(tempFile, FileMode.Create, FileAccess.Write);
                                encoder.Save(stream);
                                stream.Close();
                                stream.Dispose();
                                encoder.Frames.Clear();

                                // Is the thumbnail still obsolete
                                var existsAndLaterThanDocument = IFWFileHelper.IsThumbnailObsolete(documentUri.OriginalString, thumbPath);
                                if (existsAndLaterThanDocument)
                                {
                                    File.Copy(tempFile, thumbPath, true);
                                }
                            }

                            doc.Close();
                        },
                        CancellationToken.None,
                        TaskCreationOptions.None,
                        TaskScheduler.FromCurrentSynchronizationContext());

                Task.Factory.ContinueWhenAll(new Task[] { task }, (tasks) =>
                        {
                            if (tasks == null)
                                return;

                            var lastTask = tasks[0];

                            // A faulted task still counts as completed, so success also requires
                            // that there is no exception. The exception is passed on in the
                            // result.
                            var success = lastTask.IsCompleted && lastTask.Exception == null;
                            var result = new IFWAsyncDocumentPageRenderResult(documentUri, new Uri(thumbPath), success, lastTask.Exception);
                            if (invokeCallbackOnDispatcher)
                            {
                                // When no WPF application or dispatcher exists, the callback is
                                // never invoked in dispatcher mode.
                                if (Application.Current != null && Application.Current.Dispatcher != null)
                                {
                                    // Invoke callback on dispatcher with a low priority to not lock media files
                                    Application.Current.Dispatcher.BeginInvoke((Action)(() => callbackDelegate(result)), System.Windows.Threading.DispatcherPriority.Loaded);
                                }
                            }
                            else
                            {
                                callbackDelegate(result);
                            }
                        });
            }
            else
            {
                // Thumbnail is already created
                IFWAsyncDocumentPageRenderResult result = new IFWAsyncDocumentPageRenderResult(documentUri, new Uri(thumbPath), true, null);

                if (invokeCallbackOnDispatcher)
                {
                    if ((Application.Current != null) && (Application.Current.Dispatcher != null))
                    {
                        // Invoke callback on dispatcher with a low priority to not lock media files
                        Application.Current.Dispatcher.BeginInvoke((Action)(() => callbackDelegate(result)), System.Windows.Threading.DispatcherPriority.Loaded);
                    }
                }
                else
                {
                    callbackDelegate(result);
                }
            }
        }
        
        /// <summary>
        /// Execute rasterization for documents asynchronously
        /// </summary>
        public static IFWProcessCancellationToken RasterizeXpsAsync(Uri documentUri, int dpi, string outputPath, Action<IFWRasterizeDocumentResult> callbackDelegate, bool invokeCallbackOnDispatcher = true)
        {
            // This can return null when reading the document fails, and then the failure is
            // reported through the callback and nothing is started.
            IFWDocumentInfos documentInfos = GetXpsDocumentInfos(documentUri);
            if (documentInfos == null)
                return NotifyRasterizeFailed(documentUri, callbackDelegate, invokeCallbackOnDispatcher);
            var documentName = Path.GetFileNameWithoutExtension(documentUri.OriginalString);

            var needGeneration = false;

            // Pages are numbered from 1 here, to match the "_Page<n>_<dpi>" names that the
            // external tool writes.
            for (int i = 1; i <= documentInfos.PagesCount; ++i)
            {
                var path = IFWFileHelper.GetThumbFilePath(outputPath, documentName, (PAGE_SUFFIX + i + "_" + dpi), documentUri.OriginalString, ".png");
                // Is thumbnail obsolete, then one page need rasterization
                if (IFWFileHelper.IsThumbnailObsolete(documentUri.OriginalString, path))
                {
                    needGeneration = true;
                    break;
                }
            }

            // If no thumbnail is invalid, then raise complete immediately
            if (!needGeneration)
            {
                if (callbackDelegate != null)
                {
                    // Existing thumbnails are found with the "_<dpi>" filter, so the result lists
                    // only the files made at this DPI. The exit code of 0 and the Idle status mean
                    // no process was run.
                    var existingFilePaths = IFWFileHelper.GetExistingThumbFiles(outputPath, documentName, "_" + dpi, documentUri.OriginalString, ".png");
                    var result = new IFWRasterizeDocumentResult(documentUri, existingFilePaths, 0, IFWProcessStatus.Idle, null, null);

                    if (invokeCallbackOnDispatcher)
                    {
                        if (Application.Current != null && Application.Current.Dispatcher != null)
                        {
                            // Invoke callback with a low priority on dispatcher to not lock media file
                            Application.Current.Dispatcher.BeginInvoke((Action)(() => callbackDelegate(result)), System.Windows.Threading.DispatcherPriority.Loaded, null);
                        }
                    }
                    else
                        callbackDelegate(result);
                }

                // A null token means there is nothing to cancel: either the work was already up to
                // date or the callback was invoked directly.
                return null;
            }

            // The tool path is looked up once, next to the entry assembly, and then cached. A
            // lookup that fails is not cached, so it is retried on the next call.
            if (string.IsNullOrWhiteSpace(XpsToBitmapProcessPath))
            {
                var testPath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), XpsToBitmapProcess);
                if (!File.Exists(testPath))
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "Can't find XpsToBitmap process : '" + testPath + "'.");
                    return null;
                }

                XpsToBitmapProcessPath = testPath;
            }

            // The current process id is passed so that the child tool can be tied to this process.
            // The document and output paths are quoted, but the page suffix and DPI are not, so
            // they must contain no spaces.
            var processArgument = "-xps \"" + documentUri.OriginalString
                + "\" -thumbpath \"" + outputPath
                + "\" -pagesuffix " + PAGE_SUFFIX
                + " -parentid " + Process.GetCurrentProcess().Id
                + " -dpi " + dpi;

            Action<IFWProcessTaskResult> DoneAction = null;

            if (callbackDelegate != null)
            {
                DoneAction = (processResult) =>
                {
                    var existingFilePaths = IFWFileHelper.GetExistingThumbFiles(outputPath, documentName, "_" + dpi, documentUri.OriginalString, ".png");
                    var result = new IFWRasterizeDocumentResult(documentUri, existingFilePaths, processResult.ExitCode, processResult.Status, processResult.ErrorData, processResult.OutputData);

                    if (invokeCallbackOnDispatcher)
                    {
                        if (Application.Current != null && Application.Current.Dispatcher != null)
                        {
                            // Invoke callback with a low priority on dispatcher to not lock media file
                            Application.Current.Dispatcher.BeginInvoke((Action)(() => callbackDelegate(result)), System.Windows.Threading.DispatcherPriority.Loaded, null);
                        }
                    }
                    else
                        callbackDelegate(result);
                };
            }

            // BelowNormal priority keeps the rasterization from competing with presentation
            // playback.
            return IFWProcessHelper.StartProcess(XpsToBitmapProcessPath, processArgument, DoneAction, null, null, ProcessPriorityClass.BelowNormal);
        }

        /// <summary>
        /// Reports a document that could not be read as a Failed result, the way a failed process
        /// is reported. There is nothing to cancel, so the token is null.
        /// </summary>
        private static IFWProcessCancellationToken NotifyRasterizeFailed(Uri documentUri, Action<IFWRasterizeDocumentResult> callbackDelegate, bool invokeCallbackOnDispatcher)
        {
            if (callbackDelegate != null)
            {
                var result = new IFWRasterizeDocumentResult(documentUri, null, 0, IFWProcessStatus.Failed, null, null);
                if (invokeCallbackOnDispatcher)
                {
                    if (Application.Current != null && Application.Current.Dispatcher != null)
                    {
                        Application.Current.Dispatcher.BeginInvoke((Action)(() => callbackDelegate(result)), System.Windows.Threading.DispatcherPriority.Loaded, null);
                    }
                }
                else
                    callbackDelegate(result);
            }
            return null;
        }
        #endregion XPS HELPERS

        #region IMAGE HELPERS
        /// <summary>
        /// Returns the image size from its path.
        /// </summary>
        /// <param name="refUri">The uri of the image.</param>
        public static Size GetImageSizeFromUri(Uri refUri)
        {
            IFWImageInfos refImageInfos = GetImageInfos(refUri);
            if (refImageInfos == null)
                return Size.Empty;

            return refImageInfos.Size;
        }

        /// <summary>
        /// Return the image orientation from its path.
        /// </summary>
        /// <param name="refUri">The uri of the image.</param>
        public static PhotoOrientation GetImageOrientationFromUri(Uri refUri)
        {
            IFWImageInfos refImageInfos = GetImageInfos(refUri);
            if (refImageInfos == null)
                return PhotoOrientation.PHOTO_ORIENTATION_NOT_DEFINED;

            return refImageInfos.Orientation;
        }

        /// <summary>
        /// Returns the media info of an image.
        /// </summary>
        /// <param name="refUri">The uri of the image.</param>
        public static IFWImageInfos GetImageInfos(Uri refUri)
        {
            if (refUri == null || string.IsNullOrEmpty(refUri.OriginalString))
                return null;

            // Attempting to get size for a media embeded on a website: we can't get size in this case if it's absolute
            if (refUri.IsAbsoluteUri &&
                refUri.IsFile == false)
            {
                return null;
            }

            string path = IFWFileHelper.GetRealAbsolutePath(refUri);

            if (File.Exists(path) == false)
                return null;

            // Do we already have it in memory?
            IFWImageInfos refImageInfos;
            // The cache key is the resolved path. Entries are never removed, so later edits to an
            // image are not seen in this process.
            if (ImagesInfos.TryGetValue(path, out refImageInfos))
                return refImageInfos;

            // The defaults are kept when the shell provides no dimensions or orientation. Such a
            // result is still cached, so the lookup is not repeated.
            refImageInfos = new IFWImageInfos { Size = Size.Empty, Orientation = PhotoOrientation.PHOTO_ORIENTATION_NOT_DEFINED };

            string filePath = Path.GetFullPath(path);
            var shellFile = ShellObject.FromParsingName(filePath);

            if (shellFile != null && shellFile.Properties != null)
            {
                {
                    var width = shellFile.Properties.GetProperty("System.Image.HorizontalSize");
                    // Width and height are only taken together. If either value is missing, Size
                    // stays Empty.
                    var valueWidth = width.ValueAsObject as uint?;
                    if (valueWidth != null)
                    {
                        var height = shellFile.Properties.GetProperty("System.Image.VerticalSize");
                        var valueHeight = height.ValueAsObject as uint?;
                        if (valueHeight != null)
                            refImageInfos.Size = new Size(valueWidth.Value, valueHeight.Value);
                    }
                }

                var photoOrientationProperty = shellFile.Properties.GetProperty("System.Photo.Orientation");
                var photoOrientationValue = photoOrientationProperty.ValueAsObject as ushort?;
                if (photoOrientationValue != null)
                {
                    // These are the EXIF orientation values for the non-mirrored cases. Values 2,
                    // 4, 5 and 7 are mirrored and map to NOT_DEFINED.
                    switch (photoOrientationValue.Value)
                    {
                        case 1:
                            refImageInfos.Orientation = PhotoOrientation.PHOTO_ORIENTATION_NORMAL;
                            break;
                        case 8:
                            refImageInfos.Orientation = PhotoOrientation.PHOTO_ORIENTATION_ROTATE90;
                            break;
                        case 3:
                            refImageInfos.Orientation = PhotoOrientation.PHOTO_ORIENTATION_ROTATE180;
                            break;
                        case 6:
                            refImageInfos.Orientation = PhotoOrientation.PHOTO_ORIENTATION_ROTATE270;
                            break;
                        default:
                            refImageInfos.Orientation = PhotoOrientation.PHOTO_ORIENTATION_NOT_DEFINED;
                            break;
                    }
                }
            }
            ImagesInfos[path] = refImageInfos;

            return refImageInfos;
        }
        #endregion IMAGE HELPERS

        #region VIDEO HELPERS
        /// <summary>
        /// Returns the media info of a video.
        /// </summary>
        /// <param name="refUri">The uri of the video.</param>
        /// <param name="asyncCallback">The callback invoked once informations retrieved.</param>
        /// <param name="invokeOnUIThread">Indicates if dispatcher callback is used.</param>
        public static IIFWCancellationToken GetVideoInfos(Uri refUri,
            Action<IFWVideoInfos> asyncCallback,
            bool invokeOnUIThread = false)
        {
            // Without a callback there is nowhere to send the result, so nothing is started.
            if (asyncCallback == null)
                return null;

            // Every early exit calls the callback with null synchronously, before returning.
            if (refUri == null)
            {
                asyncCallback(null);
                return null;
            }

            // Attempting to get size for a media embeded on a website: we can't get size in this case if it's absolute
            if (refUri.IsAbsoluteUri && refUri.IsFile == false)
            {
                asyncCallback(null);
                return null;
            }

            string path = IFWFileHelper.GetRealAbsolutePath(refUri);

            if (File.Exists(path) == false)
            {
                asyncCallback(null);
                return null;
            }

            // Do we already have it in memory?
            IFWVideoInfos refVideoInfos;
            if (VideosInfos.TryGetValue(path, out refVideoInfos))
            {
                asyncCallback(refVideoInfos);
                return null;
            }

            // The probe runs "ffmpeg -i" with no output file. ffmpeg writes the stream description
            // to stderr and exits with an error, which is why the parsing below uses ErrorData and
            // not the exit code.
            var ffmpegPath = IFWFFmpegBitmapVideoRender.GetFFmpegBinaryPath();

            return IFWProcessHelper.StartProcess(ffmpegPath,
                "-i \"" + path + "\"",
                (result) =>
                {
                    var outputString = result.ErrorData;
                    if (!string.IsNullOrWhiteSpace(outputString))
                    {
                        var videoDuration = TimeSpan.Zero;
                        var videoResolution = Size.Empty;
                        IFWAspectRatio sar = null;
                        IFWAspectRatio dar = null;
                        bool informationsFound = false;

                        var match = VideoDurationRegex.Match(outputString);
                        // The duration must have at least two digits in each of hours, minutes and
                        // seconds, for example "00:01:23.45". The invariant culture keeps the
                        // decimal point a dot.
                        if (match.Success)
                        {
                            var timeSpan = match.Groups["timespan"].Value;
                            if (!string.IsNullOrWhiteSpace(timeSpan))
                                informationsFound = TimeSpan.TryParse(timeSpan, CultureInfo.InvariantCulture, out videoDuration);
                        }

                        // This is the first WxH in a Stream line followed by a non-word character,
                        // for example ", 1920x1080 [" or ", 1920x1080,".
                        match = VideoSizeRegex.Match(outputString);
                        if (match.Success)
                        {
                            var w = match.Groups["width"].Value;
                            var h = match.Groups["height"].Value;
                            double width;
                            double height;
                            if (IFWMathHelper.TryConvertToDouble(w, out width, null, NumberStyles.Any)
                                && IFWMathHelper.TryConvertToDouble(h, out height, null, NumberStyles.Any))
                            {
                                videoResolution = new Size(width, height);
                                informationsFound = true;
                            }
                        }

                        // In case of multiple match with SAR and DAR every time we match agains the last group
                        var matches = VideoAspectRatiosRegex.Matches(outputString);
                        Match lastAspectMatch = null;
                        foreach (Match aspectRatioMatch in matches)
                        {
                            if (aspectRatioMatch.Success)
                                lastAspectMatch = aspectRatioMatch;
                        }

                        if (lastAspectMatch != null)
                        {
                            var sarString = lastAspectMatch.Groups["sar"].Value;
                            // The regex guarantees "digits:digits", so both array entries exist.
                            // Only int overflow can make TryParse fail, and then that ratio stays
                            // null.
                            var sarArray = sarString.Split(':');
                            int sarn, sard;
                            if (int.TryParse(sarArray[0], out sarn)
                                && int.TryParse(sarArray[1], out sard))
                            {
                                sar = new IFWAspectRatio(sarn, sard);
                            }

                            var darString = lastAspectMatch.Groups["dar"].Value;
                            var darArray = darString.Split(':');
                            int darn, dard;
                            if (int.TryParse(darArray[0], out darn)
                                && int.TryParse(darArray[1], out dard))
                            {
                                dar = new IFWAspectRatio(darn, dard);
                            }
                        }

                        // If neither a duration nor a size is found, nothing is cached and the
                        // callback is called with null. The same happens when stderr is empty.
                        if (informationsFound)
                        {
                            refVideoInfos = new IFWVideoInfos
                                {
                                    Duration = videoDuration,
                                    RealSize = videoResolution,
                                    SAR = sar,
                                    DAR = dar
                                };
                            VideosInfos[path] = refVideoInfos;
                        }
                    }

                    if (invokeOnUIThread && Application.Current != null && Application.Current.Dispatcher != null)
                    {
                        // Invoke callback on application dispatcher
                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, asyncCallback, refVideoInfos);
                    }
                    else
                    {
                        asyncCallback(refVideoInfos);
                    }
                },
                null,
                null,
                ProcessPriorityClass.AboveNormal);
        }

        /// <summary>
        /// Returns the media info of a swf.
        /// </summary>
        /// <param name="refUri">The uri of the swf.</param>
        public static Size GetFlashSizeFromUri(Uri refUri)
        {
            // AbsolutePath requires an absolute URI. The path is unescaped so that spaces and
            // other escaped characters match the file on disk.
            string filePath = Uri.UnescapeDataString(refUri.AbsolutePath);
            try
            {
                IFWSwfHeaderInfos swfHeader = new IFWSwfHeaderInfos(filePath);
                return new Size(swfHeader.Width, swfHeader.Height);
            }
            catch (Exception e)
            {
                IFWLoggerHelper.WriteWarningEntry(null, "Unable to determine size of flash '" + filePath + "'.\nError:" + e);
                return Size.Empty;
            }
        }
        
        /// <summary>
        /// Return generated poster frame from Generated directory if target file is absent and exsit
        /// </summary>
        public static Uri GetExisitingImageFromVideo(IIFWServicesLocator refServicesLocator, Uri refVideoUri)
        {
            if (refVideoUri == null)
                return null;

            var filePath = Path.GetFileNameWithoutExtension(Uri.UnescapeDataString(refVideoUri.AbsolutePath));
            var outputPath = IFWFileHelper.GetSessionTempDirectory(@"Media Thumbnails\");
            // An empty suffix gives the base name of thumbnails for this video. The wildcard below
            // then matches a thumbnail for any frame position.
            var expectedTarget = IFWFileHelper.GetThumbFilePath(outputPath, filePath, string.Empty, refVideoUri.OriginalString, ".jpg");
            var targetFileName = Path.GetFileNameWithoutExtension(expectedTarget);

            var existing = Directory.GetFiles(outputPath, targetFileName + "*.jpg");
            if (existing.Length > 0)
            {
                // An existing session thumbnail is preferred, and the first match in directory
                // order is returned.
                return new Uri(existing.First());
            }

            if (refServicesLocator != null)
            {
                var runtime = refServicesLocator.Resolve<IIFWRuntimeService>();

                // This falls back to poster frames shipped in the runtime's "Generated" folder. A
                // copy is placed in the session folder so that the next call finds it above.
                var runtimeGeneratedDirectory = Path.Combine(runtime.RuntimeLocalPath, runtime.RuntimeDataPath, "Generated");
                runtimeGeneratedDirectory = IFWFileHelper.GetAbsolutePath(runtimeGeneratedDirectory);

                if (Directory.Exists(runtimeGeneratedDirectory))
                {
                    var generated = Directory.GetFiles(runtimeGeneratedDirectory, targetFileName + "*.jpg");
                    if (generated.Length > 0)
                    {
                        IFWLoggerHelper.WriteDebugEntry(refServicesLocator,
                            "Getting existing poster frame from generated folder for " + refVideoUri.OriginalString);

                        try
                        {
                            var newPath = Path.Combine(outputPath, Path.GetFileName(generated.First()));
                            // Copy does not overwrite, so a file already at the target makes this
                            // throw. The error is logged and null is returned.
                            File.Copy(generated.First(), newPath);
                            return new Uri(newPath);
                        }
                        catch (Exception e)
                        {
                            IFWLoggerHelper.WriteErrorEntry(refServicesLocator,
                                "The following action has failed: getting existing poster frame from generated folder for "
                                + refVideoUri.OriginalString + " . " + e);
                        }
                    }
                }
            }

            return null;
        }
        
        /// <summary>
        /// Returns one image (jpg) from the video (a frame) at position indicated.
        /// This method is asynchronous, callback delegate will be invoked at the end of the process.
        /// Invalid arguments values are ignored.
        /// </summary>
        /// <param name="refVideoUri">Uri of the video in source</param>
        /// <param name="imagePosition">Position in the video where the frame is taken.</param>
        /// <param name="callbackDelegate">The callback of the delegate invoked after the process.</param>
        /// <param name="invokeCallbackOnDispatcher">Indicates if callback must be invoked on Dispatcher or not.</param>
        public static IIFWCancellationToken GetImageFromVideo(Uri refVideoUri,
            TimeSpan imagePosition,
            IFWAsyncVideoBitmapRenderCallback callbackDelegate,
            bool invokeCallbackOnDispatcher = true)
        {
            return GetImageFromVideo<IFWFFmpegBitmapVideoRender>(refVideoUri,
                imagePosition,
                callbackDelegate,
                invokeCallbackOnDispatcher);
        }

        /// <summary>
        /// Returns one image (jpg) from the video (a frame) at position indicated.
        /// This method is asynchronous, callback delegate will be invoked at the end of the process.
        /// Invalid arguments values are ignored.
        /// </summary>
        /// <typeparam name="T">The type of render used.</typeparam>
        /// <param name="refVideoUri">Uri of the video in source.</param>
        /// <param name="imagePosition">Position in the video where the frame is taken.</param>
        /// <param name="callbackDelegate">The callback of the delegate invoked after the process.</param>
        /// <param name="invokeCallbackOnDispatcher">Indicates if callback must be invoked on Dispatcher or not.</param>
        public static IIFWCancellationToken GetImageFromVideo<T>(Uri refVideoUri,
            TimeSpan imagePosition,
            IFWAsyncVideoBitmapRenderCallback callbackDelegate,
            bool invokeCallbackOnDispatcher = true)
            where T : IIFWBitmapVideoRender, new()
        {
            if (refVideoUri == null)
            {
                if (callbackDelegate != null)
                    callbackDelegate(new IFWAsyncVideoBitmapRenderResult(refVideoUri, null, false, new NullReferenceException("refVideoUri is null")));

                return null;
            }

            var renderer = new T();
            
            string errorMessage;
            if (!renderer.CheckSource(refVideoUri, out errorMessage))
            {
                if (callbackDelegate != null)
                    callbackDelegate(new IFWAsyncVideoBitmapRenderResult(refVideoUri, null, false, new Exception(errorMessage)));

                return null;
            }

            var filePath = Path.GetFileNameWithoutExtension(Uri.UnescapeDataString(refVideoUri.AbsolutePath));
            // The frame position in ticks is part of the file name, so each position of a video
            // has its own thumbnail.
            var thumbPath = IFWFileHelper.GetThumbFilePath(GetVideoThumbsDirectoryPath(), filePath, imagePosition.Ticks.ToString(CultureInfo.InvariantCulture), refVideoUri.LocalPath, ".jpg");

            // Is the thumbnail still obsolete?
            var existsAndLaterThanVideo = IFWFileHelper.IsThumbnailObsolete(refVideoUri.OriginalString, thumbPath);
            if (existsAndLaterThanVideo)
            {
                var renderArgs = new IFWAsyncVideoBitmapRenderArgs(refVideoUri, new Uri(thumbPath), imagePosition, callbackDelegate, invokeCallbackOnDispatcher);
                return renderer.Render(renderArgs);                
            }
            else
            {
                // This branch does not check the callback for null, unlike the error paths above.
                callbackDelegate(new IFWAsyncVideoBitmapRenderResult(refVideoUri, new Uri(thumbPath), true, null));
            }

            return null;
        }

        /// <summary>
        /// Sets the path where video poster frames are generated.
        /// </summary>
        /// <param name="path">Path of the directory.</param>
        public static void SetVideoThumbsDirectoryPath(string path)
        {
            s_strVideoThumbsDirectoryPath = path;
        }

        /// <summary>
        /// Returns the path of the directory where video poster frames are generated.
        /// </summary>
        public static string GetVideoThumbsDirectoryPath()
        {
            // This defaults lazily to the session temp folder unless SetVideoThumbsDirectoryPath
            // was called first.
            if (string.IsNullOrWhiteSpace(s_strVideoThumbsDirectoryPath))
                s_strVideoThumbsDirectoryPath = IFWFileHelper.GetSessionTempDirectory(@"Media Thumbnails");
            return s_strVideoThumbsDirectoryPath;
        }

        private static void RenderVideoBitmapOnWorkerThread<T>(object arg) where T : IIFWBitmapVideoRender, new()
        {
            var renderArgs = arg as IFWAsyncVideoBitmapRenderArgs;
            if (renderArgs == null)
                return;

            var renderer = new T();
            renderer.Render(renderArgs);
        }

        #endregion VIDEO HELPERS

        #region DOCUMENT HELPERS

        /// <summary>
        /// Returns IFWDocumentInfos for pdf document
        /// </summary>
        public static IFWDocumentInfos GetPdfDocumentInfos(Uri documentUri)
        {
            try
            {
                IFWDocumentInfos refDocInfos = null;

                string strDocId = GetDocumentId(documentUri);
                if (s_refDocumentsInfos.TryGetValue(strDocId, out refDocInfos))
                {
                    return refDocInfos;
                }

                pdftron.PDF.PDFDoc doc = null;

                // Remote PDFs are downloaded completely into memory, because PDFDoc is opened from
                // the bytes here.
                if (documentUri.IsAbsoluteUri && !documentUri.IsFile)
                {
                    var webClient = new System.Net.WebClient();
                    using (var webStream = webClient.OpenRead(documentUri))
                    {
                        if (webStream != null)
                        {
                            var ms = new MemoryStream();
                            webStream.CopyTo(ms);
                            var bytes = ms.ToArray();

                            doc = new pdftron.PDF.PDFDoc(bytes, bytes.Length);

                            ms.Close();
                            ms.Dispose();

                            webStream.Close();
                            webStream.Dispose();
                        }
                    }
                    webClient.Dispose();
                }
                else
                {
                    doc = new pdftron.PDF.PDFDoc(documentUri.LocalPath);
                }

                // doc stays null only when the download stream is null. An empty result with 0
                // pages is cached in that case.
                if (doc == null)
                {
                    refDocInfos = new IFWDocumentInfos { Size = Size.Empty, PagesCount = 0 };
                }
                else
                {
                    // InitSecurityHandler must be called before pages are read. It opens documents
                    // that are encrypted without a user password.
                    doc.InitSecurityHandler();

                    // PDF pages are numbered from 1. Only the first page's size is reported, in
                    // points.
                    pdftron.PDF.Page pg = doc.GetPage(1);
                    Size size = new Size(pg.GetPageWidth(), pg.GetPageHeight());
                    int count = doc.GetPageCount();
                    doc.Close();
                    doc.Dispose();

                    refDocInfos = new IFWDocumentInfos { Size = size, PagesCount = count };
                }

                s_refDocumentsInfos[strDocId] = refDocInfos;

                return refDocInfos;
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(null, "Error getting pdf file infos for '" + documentUri + "'.", ex, IFWLogPriority.Medium);
            }
            return null;
        }

        /// <summary>
        /// Returns IFWDocumentInfos for pdf document asynchronously
        /// </summary>
        public static void GetPdfDocumentInfosAsync(Uri documentUri,
            Action<IFWDocumentInfos> resultCallback)
        {
            var task = Task.Factory.StartNew(() => 
                {
                    return GetPdfDocumentInfos(documentUri);
                }
            );

            Task.Factory.ContinueWhenAll(new Task<IFWDocumentInfos>[] { task }, (tasks) =>
            {
                if (tasks == null || tasks.Length == 0)
                    return;

                if (resultCallback != null)
                    resultCallback(tasks[0].Result);
            });
        }

        /// <summary>
        /// Render a pdf page to bitmap using PdfTron asynchronously
        /// </summary>
        public static void GetImageFromPdf(Uri documentUri,
            int pageNumber,
            string outputFolder,
            Action<IFWAsyncDocumentPageRenderResult> callbackDelegate,
            bool invokeCallbackOnDispatcher = true)
        {
            var documentName = Path.GetFileNameWithoutExtension(documentUri.OriginalString);
            var thumbPath = IFWFileHelper.GetThumbFilePath(outputFolder, documentName, PAGE_SUFFIX + pageNumber + "_96", documentUri.OriginalString, ".png");

            // Is the thumbnail the latest version?
            if (IFWFileHelper.IsThumbnailObsolete(documentUri.OriginalString, thumbPath))
            {
                // The external-process task factory is used here, so PDF rendering does not depend
                // on the caller's thread, unlike the XPS path.
                var task = IFWTaskManager.ExternalProcessTaskFactory.StartNew(
                    () =>
                    {
                        pdftron.PDF.PDFDoc doc = new pdftron.PDF.PDFDoc(documentUri.OriginalString);
                        doc.InitSecurityHandler();

                        // PDF pages are numbered from 1, as is the pageNumber argument.
                        pdftron.PDF.Page pg = doc.GetPage(pageNumber);
                        pdftron.PDF.PDFDraw draw = new pdftron.PDF.PDFDraw();

                        // Use 96 DPI by default
                        draw.SetDPI(96);

                        var heightDPI = (pg.GetPageHeight() / 72 * 96);
                        var widthDPI = (pg.GetPageWidth() / 72 * 96);
                        // The page size is in points (1/72 inch), so dividing by 72 and
                        // multiplying by 96 gives pixels at 96 DPI. For example, a 612x792 page
                        // becomes 816x1056, about 0.86 million pixels, which is under the 4
                        // million limit, so 96 DPI is kept.
                        if ((heightDPI * widthDPI) > (2000 * 2000))
                        {
                            // Images dimensions are too large
                            // S = WH -> WH (72/D)^2 = 2000*2000 -> (72/D) = sqrt(2000*2000/(WH)) -> D = ((72) * sqrt((WH))) / (2000)
                            // to get dpi : D = ((72) * sqrt((72/72.0*W)*(72/72.0*H))) / (2000)
                            int dpi = (int)(Math.Sqrt(2000 * 2000 / (pg.GetPageWidth() * pg.GetPageHeight())) * 72);
                            draw.SetDPI(dpi);
                        }

                        string tempFile = System.IO.Path.GetTempFileName();
                        draw.Export(pg, tempFile);

                        // The check is repeated after the slow render because a concurrent request
                        // may already have produced the thumbnail. In that case it is left in
                        // place.
                        var existsAndLaterThanDocument = IFWFileHelper.IsThumbnailObsolete(documentUri.OriginalString, thumbPath);
                        if (existsAndLaterThanDocument)
                        {
                            File.Copy(tempFile, thumbPath, true);
                        }
                    });

                IFWTaskManager.ExternalProcessTaskFactory.ContinueWhenAll(new Task[] { task }, (tasks) =>
                        {
                            if (tasks == null)
                                return;

                            var lastTask = tasks[0];

                            var success = lastTask.IsCompleted && lastTask.Exception == null;
                            var result = new IFWAsyncDocumentPageRenderResult(documentUri, new Uri(thumbPath), success, lastTask.Exception);
                            if (invokeCallbackOnDispatcher)
                            {
                                if (Application.Current != null && Application.Current.Dispatcher != null)
                                {
                                    // Invoke callback with a low priority on dispatcher to not lock media file
                                    Application.Current.Dispatcher.BeginInvoke((Action)(() => callbackDelegate(result)), System.Windows.Threading.DispatcherPriority.Loaded);
                                }                                
                            }
                            else
                            {
                                callbackDelegate(result);
                            }
                        });
            }
            else
            {
                // Thumbnail is already created
                IFWAsyncDocumentPageRenderResult result = new IFWAsyncDocumentPageRenderResult(documentUri, new Uri(thumbPath), true, null);

                if (invokeCallbackOnDispatcher)
                {
                    if (Application.Current != null && Application.Current.Dispatcher != null)
                    {
                        // Invoke callback with a low priority on dispatcher to not lock media file
                        Application.Current.Dispatcher.BeginInvoke((Action)(() => callbackDelegate(result)), System.Windows.Threading.DispatcherPriority.Loaded);
                    }                    
                }
                else
                {
                    callbackDelegate(result);
                }
            }
        }

        /// <summary>
        /// Execute rasterization for documents asynchronously
        /// </summary>
        public static IFWProcessCancellationToken RasterizePdfAsync(Uri documentUri, int dpi, string outputPath, Action<IFWRasterizeDocumentResult> callbackDelegate, bool invokeCallbackOnDispatcher = true)
        {
            // As with XPS, a failed read returns null and is reported through the callback.
            IFWDocumentInfos documentInfos = GetPdfDocumentInfos(documentUri);
            if (documentInfos == null)
                return NotifyRasterizeFailed(documentUri, callbackDelegate, invokeCallbackOnDispatcher);
            var documentName = Path.GetFileNameWithoutExtension(documentUri.OriginalString);

            var needGeneration = false;

            for (int i = 1; i <= documentInfos.PagesCount; ++i)
            {
                var path = IFWFileHelper.GetThumbFilePath(outputPath, documentName, (PAGE_SUFFIX + i + "_" + dpi), documentUri.OriginalString, ".png");
                if (IFWFileHelper.IsThumbnailObsolete(documentUri.OriginalString, path))
                {
                    needGeneration = true;
                    break;
                }
            }

            // If no thumbnail is invalid, then raise complete immediately
            if (!needGeneration)
            {
                if (callbackDelegate != null)
                {
                    var existingFilePaths = IFWFileHelper.GetExistingThumbFiles(outputPath, documentName, "_" + dpi, documentUri.OriginalString, ".png");
                    var result = new IFWRasterizeDocumentResult(documentUri, existingFilePaths, 0, IFWProcessStatus.Idle, null, null);

                    if (invokeCallbackOnDispatcher)
                    {
                        if (Application.Current != null && Application.Current.Dispatcher != null)
                        {
                            // Invoke callback with a low priority to not lock media file
                            Application.Current.Dispatcher.BeginInvoke((Action)(() => callbackDelegate(result)), System.Windows.Threading.DispatcherPriority.Loaded, null);
                        }
                    }
                    else
                        callbackDelegate(result);
                }

                return null;
            }

            if (string.IsNullOrWhiteSpace(PdfToBitmapProcessPath))
            {
                var testPath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), PdfToBitmapProcess);
                if (!File.Exists(testPath))
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "Can't find PdfToBitmap process : '" + testPath + "'.");
                    return null;
                }

                PdfToBitmapProcessPath = testPath;
            }

            var processArgument = "-pdf \"" + documentUri.OriginalString
                + "\" -thumbpath \"" + outputPath
                + "\" -pagesuffix " + PAGE_SUFFIX
                + " -parentid " + Process.GetCurrentProcess().Id
                + " -pages -dpi " + dpi;

            Action<IFWProcessTaskResult> DoneAction = null;

            if (callbackDelegate != null)
            {
                DoneAction = (processResult) =>
                {
                    var existingFilePaths = IFWFileHelper.GetExistingThumbFiles(outputPath, documentName, "_" + dpi, documentUri.OriginalString, ".png");
                    var result = new IFWRasterizeDocumentResult(documentUri, existingFilePaths, processResult.ExitCode, processResult.Status, processResult.ErrorData, processResult.OutputData);

                    if (invokeCallbackOnDispatcher)
                    {
                        if (Application.Current != null && Application.Current.Dispatcher != null)
                        {
                            // Invoke callback with a low priority to not lock media file
                            Application.Current.Dispatcher.BeginInvoke((Action)(() => callbackDelegate(result)), System.Windows.Threading.DispatcherPriority.Loaded, null);
                        }
                    }
                    else
                        callbackDelegate(result);
                };
            }

            return IFWProcessHelper.StartProcess(PdfToBitmapProcessPath, processArgument, DoneAction, null, null, ProcessPriorityClass.BelowNormal);
        }
        #endregion PDF HELPERS

        #region COMMON HELPERS
        private static string GetDocumentId(Uri documentUri)
        {
            // Attempting to get size for a media embeded on a website: we can't get size in this case if it's absolute
            if (documentUri.IsAbsoluteUri &&
                documentUri.IsFile == false)
            {
                // Remote documents are keyed by their full original string, since there is no
                // local file to measure.
                return documentUri.OriginalString;
            }
            string strFileName = System.IO.Path.GetFileNameWithoutExtension(documentUri.LocalPath);
            string strFileLength = string.Empty;
            // The cache key is the file name plus its byte length, with no folder and no date. Two
            // documents with the same name and size in different folders share one cache entry. A
            // missing or unreadable file gives a key with an empty length, such as "Report_".
            if (File.Exists(documentUri.LocalPath))
            {
                // Header Last Modif date is not stable only on document transfert, but filesize is
                FileInfo fileInfo = IFWFileHelper.TryCreateFileInfo(documentUri.LocalPath);
                if (fileInfo != null)
                {
                    strFileLength = fileInfo.Length.ToString();
                }
            }

            return strFileName + "_" + strFileLength;
        }
        #endregion COMMON HELPERS
    }
}
