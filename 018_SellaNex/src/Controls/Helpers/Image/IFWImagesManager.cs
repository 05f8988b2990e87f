/*
 * Keeps a shared cache of image sources keyed by a path string taken from each Uri, and decodes
 * bitmaps on a background task factory. GetBitmapImage, ForceRefreshImage and RemoveImage derive
 * the key the same way, so the same Uri reaches the same cached entry. RequestBitmap works apart
 * from the cache: it turns a resolution level into a decode width, decodes on a task that drops to
 * lower resolutions when memory runs out, then passes the result to a finalizer from a
 * continuation. The returned CancellationTokenSource lets the caller stop a pending decode.
 */
using System.Collections.Concurrent;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SellaNex.Base.Deferring;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces.Logger;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SellaNex.Controls.Helpers.Image
{
    public class IFWImagesManager
    {
        #region Singleton
            /// <summary>
            /// Created on first access to Singleton and reused by every later access.
            /// </summary>
            private static IFWImagesManager _singleton;
            public static IFWImagesManager Singleton
            {
                get
                {
                    if (_singleton == null)
                    {
                        _singleton = new IFWImagesManager();
                    }

                    return _singleton;
                }
            }
        #endregion

        #region

        /// <summary>
        /// Maps a path or absolute URI string to its image source; it is a concurrent dictionary
        /// because callers may reach it from several threads.
        /// </summary>
        protected ConcurrentDictionary<string, IFWImageSource> m_refUsedImages = new ConcurrentDictionary<string, IFWImageSource>();

        #endregion

        #region Constructor

        /// <summary>
        /// Protected, so instances come only from Singleton or from a subclass.
        /// </summary>
        protected IFWImagesManager() {} 

        #endregion

        #region Methods using list of ImageSource

        /// <summary>
        /// GetOrAdd builds a new IFWImageSource only when the key is absent, so later calls with
        /// the same key reuse the cached source; under concurrent first calls the factory may run
        /// more than once, but only one value is stored.
        /// </summary>
        public virtual IFWBitmapImage GetBitmapImage(Uri imageUri, double desiredRenderWidth, double desiredRenderHeight)
        {
            string path = imageUri.LocalPath;

            if (!imageUri.IsFile && imageUri.IsAbsoluteUri)
                path = imageUri.AbsoluteUri;

            IFWImageSource ifwImageSource = m_refUsedImages.GetOrAdd(path, uri => new IFWImageSource(imageUri));           

            return ifwImageSource.InitializeBitmapImage(desiredRenderWidth, desiredRenderHeight);
        }

        /// <summary>
        /// Does nothing when the Uri was never cached or has been removed.
        /// </summary>
        public virtual void ForceRefreshImage(Uri imageUri)
        {
            IFWImageSource source;
            string path = imageUri.LocalPath;

            if (!imageUri.IsFile && imageUri.IsAbsoluteUri)
                path = imageUri.AbsoluteUri;

            if (m_refUsedImages.TryGetValue(path, out source))
            {
                source.RefreshBitmap();
            }
        }

        public virtual void RemoveImage(Uri imageUri)
        {
            IFWImageSource source;
            string path = imageUri.LocalPath;

            if (!imageUri.IsFile && imageUri.IsAbsoluteUri)
                path = imageUri.AbsoluteUri;

            // TryRemove returns false and changes nothing when the key is missing; the removed
            // source is discarded.
            m_refUsedImages.TryRemove(path, out source);
        }

        #endregion

        #region Methods using IFWImageSource

        /// <summary>
        /// Original decodes at full size and ignores decodePixelWidth, Custom keeps the caller's
        /// width, and any other level scales the width so that width times height comes out near
        /// the square of the level's integer value.
        /// </summary>
        public virtual CancellationTokenSource RequestBitmap(IFWImageSource source, RequestBitmapFinalizer finalizerDelegate, IFWImageResolution resolution, int decodePixelWidth = 0, bool bForceRefresh = false)
        {
            if (resolution == IFWImageResolution.Original) decodePixelWidth = 0;
            else if (resolution != IFWImageResolution.Custom)
            {
                // Example: for a 4000x3000 source and a level whose integer value is 1000, the
                // side is sqrt(12,000,000) ≈ 3464.1, the divisor is 3.4641 and the width is
                // ceil(1154.7) = 1155, giving roughly 1155x866 ≈ 1,000,000 pixels.
                var imageSurface = Math.Sqrt(source.OriginalWidth * source.OriginalHeight);
                var resolutionSurface = imageSurface / ((int)resolution);

                decodePixelWidth = (int)Math.Ceiling(source.OriginalWidth / resolutionSurface);

                // A width at or above the original means no downscaling, so 0 is used to decode at
                // natural size.
                if (decodePixelWidth >= source.OriginalWidth) decodePixelWidth = 0;
            }

            // The token is given to StartNew, so a task cancelled before it starts never runs, and
            // it is checked again at the top of every retry.
            var cancelToken = new CancellationTokenSource();
            var token = cancelToken.Token;

            Task<Tuple<IFWImageResolution, BitmapImage>> task = IFWTaskManager.ImageTaskFactory.StartNew(() =>
                                                          {
                                                              var currentResolution = resolution;

                                                              try
                                                              {
                                                                  // The loop repeats only after an
                                                                  // OutOfMemoryException; a successful decode or any
                                                                  // other exception returns from it.
                                                                  while (true)
                                                                  {
                                                                      token.ThrowIfCancellationRequested();

                                                                      BitmapImage bi = null;

                                                                      try
                                                                      {
                                                                          bi = new BitmapImage();

                                                                          bi.BeginInit();
                                                                          // The handler rethrows the decode error, sending it
                                                                          // to the catch blocks below.
                                                                          bi.DecodeFailed += BitmapImageOnDecodeFailed;
                                                                          // OnLoad decodes the whole image during EndInit, so
                                                                          // the bitmap does not keep the source open and can
                                                                          // be frozen.
                                                                          bi.CacheOption = BitmapCacheOption.OnLoad; //Decode stream from disk file
                                                                          // A forced refresh uses IgnoreImageCache so a file
                                                                          // that changed on disk is read again instead of
                                                                          // being served from the image cache; in that case
                                                                          // the color profile is not ignored.
                                                                          if (!bForceRefresh)
                                                                              bi.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                                                                          else
                                                                              bi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                                                                          bi.UriSource = source.Uri;

                                                                          if (decodePixelWidth != 0)
                                                                              bi.DecodePixelWidth = decodePixelWidth;

                                                                          bi.EndInit();

                                                                          bi.DecodeFailed -= BitmapImageOnDecodeFailed;
                                                                          // Freezing makes the bitmap read-only, so objects on
                                                                          // other threads, such as the UI thread, can use it
                                                                          // even though it was created on a worker.
                                                                          bi.Freeze();

                                                                          return new Tuple<IFWImageResolution, BitmapImage>(currentResolution, bi);
                                                                      }
                                                                      catch (OutOfMemoryException)
                                                                      {
                                                                          // Custom shrinks the width to two thirds on each
                                                                          // retry, starting from the original width when it
                                                                          // was 0: 3000 gives 2000, then 1333.
                                                                          if (currentResolution == IFWImageResolution.Custom)
                                                                          {
                                                                              if (decodePixelWidth == 0)
                                                                                  decodePixelWidth = source.OriginalWidth;
                                                                              decodePixelWidth = (decodePixelWidth*2) / 3;
                                                                          }
                                                                          else
                                                                          {
                                                                              // Original steps down from the source's highest
                                                                              // available resolution, or to VeryHigh when that is
                                                                              // Original itself; other levels step down one at a
                                                                              // time.
                                                                              if (currentResolution == IFWImageResolution.Original)
                                                                              {
                                                                                  if (source.MaxAvailableResolution == IFWImageResolution.Original)
                                                                                      currentResolution = IFWImageResolution.VeryHigh;
                                                                                  else currentResolution = source.MaxAvailableResolution.GetLowerResolution();
                                                                              }
                                                                              else currentResolution = currentResolution.GetLowerResolution();

                                                                              // Same width formula as above, but without the clamp
                                                                              // to 0, so a retry always sets an explicit decode
                                                                              // width.
                                                                              var currentImageSurface = Math.Sqrt(source.OriginalWidth * source.OriginalHeight);
                                                                              var currentResolutionSurface = currentImageSurface / ((int)currentResolution);
                                                                              decodePixelWidth = (int)Math.Ceiling(source.OriginalWidth / currentResolutionSurface);
                                                                          }
                                                                      }
                                                                      catch (Exception exception)
                                                                      {
                                                                          IFWLoggerHelper.WriteErrorEntry(null, "Error decoding image", exception, IFWLogPriority.Low);
                                                                          // The tuple still holds the resolution with a null
                                                                          // bitmap, so the finalizer runs and receives null.
                                                                          return new Tuple<IFWImageResolution, BitmapImage>(currentResolution, null);
                                                                      }
                                                                  }
                                                              }
                                                              catch (OperationCanceledException)
                                                              {
                                                                  IFWLoggerHelper.WriteDebugEntry(null, "Bitmap request has been canceled", IFWLogPriority.Low);
                                                              }

                                                              // Reached only after cancellation; the null tuple
                                                              // stops the continuation from calling the finalizer.
                                                              return null;

                                                          }, cancelToken.Token);

            // The continuation runs once the task ends in any state, and calls the finalizer only
            // when the task completed without fault or cancellation and returned a tuple.
            IFWTaskManager.ImageTaskFactory.ContinueWhenAll(new[] {task}, (tasks =>
                                                            {
                                                                if (finalizerDelegate == null) return;

                                                                foreach (var t in tasks)
                                                                {
                                                                    if (t.IsCompleted && !t.IsCanceled && !t.IsFaulted && t.Result != null)
                                                                    {
                                                                        finalizerDelegate(t.Result.Item2, t.Result.Item1);
                                                                    }
                                                                }
                                                            }));

            return cancelToken;
        }


        /// <summary>
        /// Unsubscribes first, so the handler does not stay attached to the bitmap once the error
        /// has been raised.
        /// </summary>
        private void BitmapImageOnDecodeFailed(object sender, ExceptionEventArgs args)
        {
            var bi = sender as BitmapImage;
            bi.DecodeFailed -= BitmapImageOnDecodeFailed;

            throw args.ErrorException;
        }

        #endregion
    }
}
