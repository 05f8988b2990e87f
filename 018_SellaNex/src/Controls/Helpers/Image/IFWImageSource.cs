/*
 * Wraps one image address as a bindable view-model that fetches the image once into a local cache
 * and then serves one shared bitmap wrapper, whose resolution follows what its consumers ask for.
 * Assigning a non-file address starts the fetch: a cache hit swaps in the local path, while a pack
 * resource or web download is written to the cache, and the cache callback then switches to the
 * cached file, reads the original size and clears the downloading flag. Each consumer gets an
 * IFWBitmapImage from InitializeBitmapImage, which adds to a per-resolution count, and
 * ChangeDesiredResolution and UnregisteredDesiredResolution move or drop those counts.
 * UpdateBitmap turns the counts into a request to IFWImagesManager, and
 * FinalizeRequestBitmapResult writes the delivered bitmap into the shared wrapper. While a
 * download is in progress, bitmap requests wait and the first consumer's size is kept as a pending
 * custom request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Threading;
using SellaNex.MVVM.ViewModel;
using SellaNex.Helpers;
using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces.Logger;
using System.Security;
using System.Net;
using System.Windows.Resources;

namespace SellaNex.Controls.Helpers.Image
{
    #region IFWImageSource
    public class IFWImageSource : IFWViewModel
    {
        public Uri OriginalUri
        {
            get;
            protected set;
        }

        protected int m_refOriginalWidth;
        /// <summary>
        /// Every setter in this class follows the same order: the Validate hook (by default it
        /// rejects an unchanged value) can veto, then the field is stored, the Handle hook runs,
        /// PropertyChanged fires, and last the typed event carries the old and new values.
        /// </summary>
        public int OriginalWidth
        {
            get
            {
                return m_refOriginalWidth;
            }
            set
            {
                int oldValue = m_refOriginalWidth;
                if (ValidateOriginalWidthChange(oldValue, value))
                {
                    m_refOriginalWidth = value;
                    HandleOriginalWidthChanged(oldValue, m_refOriginalWidth);
                    NotifyPropertyChanged("OriginalWidth");
                    RaiseOriginalWidthChanged(oldValue, m_refOriginalWidth);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<int> OriginalWidthChanged;
        protected void RaiseOriginalWidthChanged(int refOldValue, int refNewValue)
        {
            var handler = this.OriginalWidthChanged;
            if (handler != null)
                handler(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
        }

        protected virtual bool ValidateOriginalWidthChange(int refOldValue, int refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleOriginalWidthChanged(int refOldValue, int refNewValue)
        {
        }

        protected int m_refOriginalHeight;
        public int OriginalHeight
        {
            get
            {
                return m_refOriginalHeight;
            }
            set
            {
                int oldValue = m_refOriginalHeight;
                if (ValidateOriginalHeightChange(oldValue, value))
                {
                    m_refOriginalHeight = value;
                    HandleOriginalHeightChanged(oldValue, m_refOriginalHeight);
                    NotifyPropertyChanged("OriginalHeight");
                    RaiseOriginalHeightChanged(oldValue, m_refOriginalHeight);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<int> OriginalHeightChanged;
        protected void RaiseOriginalHeightChanged(int refOldValue, int refNewValue)
        {
            var handler = this.OriginalHeightChanged;
            if (handler != null)
                handler(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
        }

        protected virtual bool ValidateOriginalHeightChange(int refOldValue, int refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleOriginalHeightChanged(int refOldValue, int refNewValue)
        {
        }

        /// <summary>
        /// Stays Low until a readable size is found, and is then recomputed from the pixel area.
        /// </summary>
        protected IFWImageResolution m_refMaxAvailableResolution = IFWImageResolution.Low;
        public IFWImageResolution MaxAvailableResolution
        {
            get
            {
                return m_refMaxAvailableResolution;
            }
            set
            {
                IFWImageResolution oldValue = m_refMaxAvailableResolution;
                if (ValidateMaxAvailableResolutionChange(oldValue, value))
                {
                    m_refMaxAvailableResolution = value;
                    HandleMaxAvailableResolutionChanged(oldValue, m_refMaxAvailableResolution);
                    NotifyPropertyChanged("MaxAvailableResolution");
                    RaiseMaxAvailableResolutionChanged(oldValue, m_refMaxAvailableResolution);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWImageResolution> MaxAvailableResolutionChanged;
        protected void RaiseMaxAvailableResolutionChanged(IFWImageResolution refOldValue, IFWImageResolution refNewValue)
        {
            var handler = this.MaxAvailableResolutionChanged;
            if (handler != null)
                handler(this, new IFWPropertyChangedEventArgs<IFWImageResolution>(refOldValue, refNewValue));
        }

        protected virtual bool ValidateMaxAvailableResolutionChange(IFWImageResolution refOldValue, IFWImageResolution refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleMaxAvailableResolutionChanged(IFWImageResolution refOldValue, IFWImageResolution refNewValue)
        {
        }

        /// <summary>
        /// Reference count per resolution, holding how many consumers currently want each one;
        /// every enum member is seeded with zero in the constructor so indexer reads never miss,
        /// and decrements are clamped at zero.
        /// </summary>
        protected Dictionary<IFWImageResolution, int> m_refResolutionCounter = new Dictionary<IFWImageResolution, int>();
        /// <summary>
        /// Tracks the resolution of the last bitmap request, so UpdateBitmap does not ask again for
        /// what is already on its way.
        /// </summary>
        protected IFWImageResolution m_refLastRequestedResolution = IFWImageResolution.Custom;
        protected Size m_refLastRequestedCustomSize = Size.Empty;
        protected IFWBitmapImageWrapper m_refBitmapImage;
        public IFWBitmapImageWrapper BitmapImage
        {
            get
            {
                return m_refBitmapImage;
            }
            protected set
            {
                IFWBitmapImageWrapper oldValue = m_refBitmapImage;
                if (ValidateBitmapImageChange(oldValue, value))
                {
                    m_refBitmapImage = value;
                    HandleBitmapImageChanged(oldValue, m_refBitmapImage);
                    NotifyPropertyChanged("BitmapImage");
                    RaiseBitmapImageChanged(oldValue, m_refBitmapImage);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWBitmapImageWrapper> BitmapImageChanged;
        protected void RaiseBitmapImageChanged(IFWBitmapImageWrapper refOldValue, IFWBitmapImageWrapper refNewValue)
        {
            var handler = this.BitmapImageChanged;
            if (handler != null)
                handler(this, new IFWPropertyChangedEventArgs<IFWBitmapImageWrapper>(refOldValue, refNewValue));
        }

        protected virtual bool ValidateBitmapImageChange(IFWBitmapImageWrapper refOldValue, IFWBitmapImageWrapper refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleBitmapImageChanged(IFWBitmapImageWrapper refOldValue, IFWBitmapImageWrapper refNewValue)
        {
        }

        protected Uri m_refUri;
        public Uri Uri
        {
            get
            {
                return m_refUri;
            }
            protected set
            {
                // Only a real change acts; a cache hit inside DownloadImage assigns a local file
                // Uri back through this setter, which stops here because IsFile is true.
                if (m_refUri != value)
                {
                    m_refUri = value;

                    if (m_refUri != null && !m_refUri.IsFile)
                    {
                        DownloadImage(m_refUri);
                    }
                }
            }
        }

        public bool IsDownloading
        {
            get;
            protected set;
        }

        /// <summary>
        /// Replaced by each new request; UpdateBitmap and Dispose cancel the one it holds.
        /// </summary>
        protected CancellationTokenSource m_refBitmapRequestCancellationToken;
        /// <summary>
        /// Set when no size could be read; while set, every consumer resolves to Original until an
        /// Original bitmap supplies the pixel size.
        /// </summary>
        protected bool m_bInvalidSizeInfo = false;
        public IFWImageSource(Uri imageUri)
        {
            OriginalUri = imageUri;
            Uri = imageUri;

            // The loop variable is an int, so each member's underlying value is used directly as
            // the dictionary key after the cast.
            foreach (int value in Enum.GetValues(typeof(IFWImageResolution)))
            {
                m_refResolutionCounter[(IFWImageResolution)value] = 0;
            }

            // Remote sources without a cached copy get their size only after the download lands
            // in the cache.
            if (Uri.IsFile)
            {
                UpdateOriginalSizeAndResolution();
            }
        }

        protected void UpdateOriginalSizeAndResolution()
        {
            //Update the original size of the image
            try
            {
                Size size = IFWMediaHelper.GetImageSizeFromUri(Uri);
                if (!size.IsEmpty)
                {
                    OriginalWidth = (int)size.Width;
                    OriginalHeight = (int)size.Height;

                    //Compare the size of the image with the available resolution one
                    long imageSize = OriginalWidth * OriginalHeight;
                    // Enum.GetValues yields members in ascending value order, and each value is
                    // treated as a side length whose square is compared with the pixel area; the
                    // result is the largest member whose square is still below the area, or
                    // Original if the first member already covers it. With members valued 256, 512
                    // and 1024 and an area of 1,000,000, the loop picks 256, then 512, then breaks
                    // at 1024.
                    var resolutions = Enum.GetValues(typeof(IFWImageResolution));
                    MaxAvailableResolution = IFWImageResolution.Original;
                    foreach (int resolution in resolutions)
                    {
                        if (imageSize <= resolution * resolution)
                        {
                            break;
                        }
                        MaxAvailableResolution = (IFWImageResolution)resolution;
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(null, "Can't get size info for image '" + Uri + "'.", ex, IFWLogPriority.High);
            }
            // Reached on an exception or on an empty size; the empty wrapper makes
            // InitializeBitmapImage take its non-first path, where GetImageResolution answers
            // Original.
            m_bInvalidSizeInfo = true;
            BitmapImage = new IFWBitmapImageWrapper();
        }

        /// <summary>
        /// Every bitmap request, and the removal in Dispose, goes through this property.
        /// </summary>
        protected virtual IFWImagesManager ImagesManager
        {
            get
            {
                return IFWImagesManager.Singleton;
            }
        }

        /// <summary>
        /// Moves one consumer's count from the old bucket to the new one, then lets UpdateBitmap
        /// decide whether a new bitmap is needed.
        /// </summary>
        public void ChangeDesiredResolution(IFWImageResolution oldResolution, IFWImageResolution newResolution)
        {
            m_refResolutionCounter[oldResolution] = Math.Max(m_refResolutionCounter[oldResolution] - 1, 0);
            m_refResolutionCounter[newResolution] = m_refResolutionCounter[newResolution] + 1;
            UpdateBitmap();
        }

        /// <summary>
        /// Holds the desired size of a consumer that arrived while the image was still downloading;
        /// UpdateBitmap or the next InitializeBitmapImage call consumes it.
        /// </summary>
        protected Size m_refPendingCustomResolutionRequest = Size.Empty;
        /// <summary>
        /// The first caller creates the shared wrapper and issues the first request; later callers
        /// only add a count and go through UpdateBitmap. All callers get the same wrapper, so a
        /// later bitmap delivery reaches each of them.
        /// </summary>
        public IFWBitmapImage InitializeBitmapImage(double desiredWidth, double desiredHeight)
        {
            IFWImageResolution defaultReso = IFWImageResolution.Original;
            if (BitmapImage == null)
            {
                defaultReso = IFWImageResolution.Custom;
                BitmapImage = new IFWBitmapImageWrapper();
                if (!IsDownloading)
                {
                    // Ceiling rounding here keeps the requested size from falling below the
                    // displayed size.
                    Size uniformRatio = IFWVisualHelper.ComputeUniformRatio(new Size(OriginalWidth, OriginalHeight), new Size(desiredWidth, desiredHeight));
                    int requestedWidth = (int)Math.Ceiling(OriginalWidth * uniformRatio.Width);
                    int requestedHeight = (int)Math.Ceiling(OriginalHeight * uniformRatio.Height);

                    // A fit smaller than the original asks for an exact custom size; otherwise the
                    // original image is used.
                    if (requestedWidth < OriginalWidth)
                    {
                        m_refLastRequestedCustomSize = new Size(requestedWidth, requestedHeight);
                    }
                    else
                    {
                        defaultReso = IFWImageResolution.Original;
                    }
                    m_refLastRequestedResolution = defaultReso;
                    m_refResolutionCounter[defaultReso] = m_refResolutionCounter[defaultReso] + 1;

                    m_refBitmapRequestCancellationToken = ImagesManager.RequestBitmap(this, FinalizeRequestBitmapResult, defaultReso, requestedWidth);
                }
                else
                {
                    // No size is known during a download, so the count is not taken here;
                    // UpdateBitmap adds it to Custom once the download completes.
                    m_refPendingCustomResolutionRequest = new Size(desiredWidth, desiredHeight);
                }
            }
            else
            {
                // A deferred first consumer is counted now in the bucket its size maps to, and the
                // pending request is dropped so UpdateBitmap does not also count it.
                if (!m_refPendingCustomResolutionRequest.IsEmpty)
                {
                    IFWImageResolution pendingReso = GetImageResolution(m_refPendingCustomResolutionRequest.Width, m_refPendingCustomResolutionRequest.Height);
                    m_refResolutionCounter[pendingReso] = m_refResolutionCounter[pendingReso] + 1;
                    m_refPendingCustomResolutionRequest = Size.Empty;
                }
                defaultReso = GetImageResolution(desiredWidth, desiredHeight);
                m_refResolutionCounter[defaultReso] = m_refResolutionCounter[defaultReso] + 1;
                UpdateBitmap();
            }
            return new IFWBitmapImage(this, defaultReso, BitmapImage);
        }

        /// <summary>
        /// Maps a display size to the smallest member whose squared value covers the fitted pixel
        /// area. For example, if the ratio is 0.5 on both axes for an 800x600 image, the fit is
        /// 400x300, the area is 120,000, and the first member whose square reaches 120,000 is
        /// returned.
        /// </summary>
        public IFWImageResolution GetImageResolution(double desiredWidth, double desiredHeight)
        {
            if (m_bInvalidSizeInfo)
            {
                return IFWImageResolution.Original;
            }

            Size uniformRatio = IFWVisualHelper.ComputeUniformRatio(new Size(OriginalWidth, OriginalHeight), new Size(desiredWidth, desiredHeight));
            // Truncates where InitializeBitmapImage rounds up.
            int requestedWidth = (int)(OriginalWidth * uniformRatio.Width);
            int requestedHeight = (int)(OriginalHeight * uniformRatio.Height);

            //if the requested size is higher than the original one, return the original size
            if (requestedWidth >= OriginalWidth)
            {
                return IFWImageResolution.Original;
            }

            long requestedSize = requestedWidth * requestedHeight;

            var resolutions = Enum.GetValues(typeof(IFWImageResolution));
            foreach (int resolution in resolutions)
            {
                if (requestedSize <= resolution * resolution)
                {
                    return (IFWImageResolution)resolution;
                }
            }
            return IFWImageResolution.Original;
        }

        /// <summary>
        /// Drops one consumer's count; once all counts reach zero, UpdateBitmap makes no request
        /// and the current bitmap stays in place.
        /// </summary>
        public void UnregisteredDesiredResolution(IFWImageResolution resolution)
        {
            m_refResolutionCounter[resolution] = Math.Max(m_refResolutionCounter[resolution] - 1, 0);
            UpdateBitmap();
        }

        /// <summary>
        /// Re-requests the current choice even when it matches what is shown or already requested.
        /// </summary>
        public void RefreshBitmap()
        {
            UpdateBitmap(true);
        }

        /// <summary>
        /// Does nothing before any consumer exists, after Dispose, or while downloading;
        /// ImageCacheStoreCallback calls it again once the file is cached.
        /// </summary>
        protected void UpdateBitmap(bool bForceRefresh = false)
        {
            if (BitmapImage == null)
                return;

            if (IsDownloading)
            {
                return;
            }

            // Serves the consumer deferred during the download as an exact custom size and returns
            // without looking at the other counts.
            if (!m_refPendingCustomResolutionRequest.IsEmpty)
            {
                Size uniformRatio = IFWVisualHelper.ComputeUniformRatio(new Size(OriginalWidth, OriginalHeight), new Size(m_refPendingCustomResolutionRequest.Width, m_refPendingCustomResolutionRequest.Height));
                int requestedWidth = (int)Math.Ceiling(OriginalWidth * uniformRatio.Width);
                int requestedHeight = (int)Math.Ceiling(OriginalHeight * uniformRatio.Height);

                m_refLastRequestedResolution = IFWImageResolution.Custom;
                m_refResolutionCounter[IFWImageResolution.Custom] = m_refResolutionCounter[IFWImageResolution.Custom] + 1;
                m_refLastRequestedCustomSize = new Size(requestedWidth, requestedHeight);
                m_refBitmapRequestCancellationToken = ImagesManager.RequestBitmap(this, FinalizeRequestBitmapResult, IFWImageResolution.Custom, requestedWidth, false);
                m_refPendingCustomResolutionRequest = Size.Empty;
                return;
            }

            IFWImageResolution desiredResolution = IFWImageResolution.Custom;
            int totalResolutionRegistered = 0;
            bool bUseLastRequestedSize = false;
            var items = m_refResolutionCounter.ToList();
            // The highest-valued member with a positive count wins, and a positive Custom count is
            // noted.
            foreach (var resolution in items)
            {
                if (resolution.Value > 0)
                {
                    totalResolutionRegistered += resolution.Value;
                    if (resolution.Key == IFWImageResolution.Custom)
                    {
                        bUseLastRequestedSize = true;
                    }
                    if (resolution.Key > desiredResolution)
                    {
                        desiredResolution = resolution.Key;
                    }
                }
            }

            if (totalResolutionRegistered == 0)
                return;

            // When Custom is registered and the winning member is lower than the last custom size,
            // the exact custom size is requested instead.
            if (bUseLastRequestedSize && desiredResolution.IsLowerThanSize(m_refLastRequestedCustomSize.Width, m_refLastRequestedCustomSize.Height))
            {
                desiredResolution = IFWImageResolution.Custom;
            }

            // Without a forced refresh, a request goes out only when the choice differs from both
            // the shown resolution and the one already in flight.
            if (bForceRefresh || (desiredResolution != BitmapImage.Resolution && desiredResolution != m_refLastRequestedResolution))
            {
                // The earlier request is cancelled before the token field is overwritten.
                if (m_refBitmapRequestCancellationToken != null)
                {
                    m_refBitmapRequestCancellationToken.Cancel();
                }

                m_refLastRequestedResolution = desiredResolution;
                m_refBitmapRequestCancellationToken = ImagesManager.RequestBitmap(this, FinalizeRequestBitmapResult, desiredResolution, bForceRefresh: bForceRefresh);
            }
        }

        /// <summary>
        /// Callback handed to IFWImagesManager; it updates the existing wrapper in place so every
        /// IFWBitmapImage that shares it sees the new bitmap, and it creates a wrapper only if none
        /// exists.
        /// </summary>
        protected void FinalizeRequestBitmapResult(BitmapImage bitmap, IFWImageResolution resolution)
        {
            if (BitmapImage == null)
            {
                BitmapImage = new IFWBitmapImageWrapper
                {
                    Bitmap = bitmap,
                    Resolution = resolution
                };
            }
            else
            {
                BitmapImage.Resolution = resolution;
                BitmapImage.Bitmap = bitmap;
            }

            // Recovery path for an unreadable size: the pixel dimensions of a delivered Original
            // bitmap become the original size and clear the flag, so later consumers get
            // resolution-based choices.
            if (m_bInvalidSizeInfo && bitmap != null && resolution == IFWImageResolution.Original)
            {
                try
                {
                    if (bitmap.PixelWidth > 0 && bitmap.PixelHeight > 0)
                    {
                        OriginalWidth = bitmap.PixelWidth;
                        OriginalHeight = bitmap.PixelHeight;
                        m_bInvalidSizeInfo = false;
                    }

                }
                catch (Exception)
                {
                    IFWLoggerHelper.WriteDebugEntry(null, "IFWImageSource : Still can't get original size of '" + OriginalUri + "'", IFWLogPriority.High);
                }
            }
        }

        /// <summary>
        /// Repeats UpdateBitmap's selection without side effects and reports the pixel size that
        /// choice implies.
        /// </summary>
        public void GetUsedResolution(out IFWImageResolution resolution, out int width, out int height)
        {
            IFWImageResolution desiredResolution = IFWImageResolution.Custom;
            int totalResolutionRegistered = 0;
            bool bUseLastRequestedSize = false;
            var items = m_refResolutionCounter.ToList();
            foreach (var res in items)
            {
                if (res.Value > 0)
                {
                    totalResolutionRegistered += res.Value;
                    if (res.Key == IFWImageResolution.Custom)
                    {
                        bUseLastRequestedSize = true;
                    }
                    if (res.Key > desiredResolution)
                    {
                        desiredResolution = res.Key;
                    }
                }
            }

            // With no consumer registered, it reports Custom with a zero size.
            if (totalResolutionRegistered == 0)
            {
                resolution = IFWImageResolution.Custom;
                width = 0;
                height = 0;
                return;
            }

            if (bUseLastRequestedSize && desiredResolution.IsLowerThanSize(m_refLastRequestedCustomSize.Width, m_refLastRequestedCustomSize.Height))
            {
                desiredResolution = IFWImageResolution.Custom;
            }

            resolution = desiredResolution;

            if (resolution == IFWImageResolution.Custom)
            {
                width = (int)m_refLastRequestedCustomSize.Width;
                height = (int)m_refLastRequestedCustomSize.Height;
            }
            else
            {
                // Scales the image so its area is about the member's value squared while keeping
                // the aspect ratio: for 1600x900 the square root of the area is 1200, so a member
                // valued 600 gives ratio 2 and a size of 800x450.
                double ratio = Math.Sqrt(OriginalWidth * OriginalHeight) / (int)resolution;
                width = (int)Math.Ceiling(OriginalWidth / ratio);
                height = (int)Math.Ceiling(OriginalHeight / ratio);
            }
        }

        /// <summary>
        /// Three sources are handled: an existing cache entry, an application pack resource, or a
        /// web address; the last two both end in ImageCacheStoreCallback.
        /// </summary>
        protected void DownloadImage(Uri sourceUri)
        {
            if (sourceUri != null && !sourceUri.IsFile)
            {
                //Check if an image is locally cached
                var localUriStr = IFWImageCacheHelper.GetLocalFilePath(sourceUri, ImageCacheType.Image);
                // A cache hit only swaps the Uri; the constructor then reads the size because the
                // new Uri is a file.
                if (!String.IsNullOrWhiteSpace(localUriStr))
                {
                    Uri = new Uri(localUriStr, UriKind.RelativeOrAbsolute);
                    return;
                }

                if (sourceUri.Scheme == "pack")
                {
                    //Extract the bitmap from the resources
                    try
                    {
                        StreamResourceInfo streamInfo = Application.GetResourceStream(sourceUri);
                        if (streamInfo != null && streamInfo.Stream != null)
                        {
                            // The flag is set before the cache store so UpdateBitmap waits for the
                            // callback; on an exception it is cleared again.
                            IsDownloading = true;

                            byte[] content;
                            using (MemoryStream downloadStream = new MemoryStream())
                            {
                                streamInfo.Stream.CopyTo(downloadStream);
                                content = downloadStream.ToArray();
                            }

                            IFWImageCacheHelper.StoreImage(sourceUri, ImageCacheType.Image, content, ImageCacheStoreCallback);
                        }
                    }
                    catch (Exception ex)
                    {
                        IFWLoggerHelper.WriteErrorEntry(null, "Error creating bitmap from resource", ex, IFWLogPriority.High);
                        IsDownloading = false;
                    }
                }
                else
                {
                    WebClient webClient = new WebClient();
                    webClient.DownloadDataCompleted += OnWebClientDownloadDataCompleted;
                    try
                    {
                        IsDownloading = true;
                        // The source Uri is passed as user state so the completion handler can
                        // recover it.
                        webClient.DownloadDataAsync(sourceUri, sourceUri);
                    }
                    catch (WebException webEx)
                    {
                        IFWLoggerHelper.WriteErrorEntry(null, "Error creating bitmap from web source", webEx, IFWLogPriority.High);
                        IsDownloading = false;
                    }
                }
            }
        }

        /// <summary>
        /// Detaches and disposes the client first; only a result that was not cancelled, has no
        /// error and is not null is written to the cache.
        /// </summary>
        void OnWebClientDownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            WebClient webClient = sender as WebClient;
            if (webClient != null)
            {
                webClient.DownloadDataCompleted -= OnWebClientDownloadDataCompleted;
                webClient.Dispose();
            }
            Uri sourceUri = e.UserState as Uri;
            if (!e.Cancelled && e.Error == null && e.Result != null)
            {
                IFWImageCacheHelper.StoreImage(sourceUri, ImageCacheType.Image, e.Result, ImageCacheStoreCallback);
            }
        }

        /// <summary>
        /// The order matters: the Uri must point to the cached file before its size is read, and
        /// IsDownloading must be cleared before UpdateBitmap, which otherwise returns at once; that
        /// call also serves any pending custom request.
        /// </summary>
        void ImageCacheStoreCallback(Uri sourceUri, Uri cachedFileUri)
        {
            if (cachedFileUri != null)
            {
                Uri = cachedFileUri;
                UpdateOriginalSizeAndResolution();
                IsDownloading = false;
                UpdateBitmap();
            }
        }

        /// <summary>
        /// The manager entry is keyed by OriginalUri, not the cached path; clearing the wrapper
        /// makes later UpdateBitmap calls do nothing, and the in-flight request is cancelled.
        /// </summary>
        public override void Dispose()
        {
            ImagesManager.RemoveImage(OriginalUri);
            BitmapImage = null;

            if (m_refBitmapRequestCancellationToken != null)
            {
                m_refBitmapRequestCancellationToken.Cancel();
            }
            m_refBitmapRequestCancellationToken = null;

            base.Dispose();
        }
    }
    #endregion
}
