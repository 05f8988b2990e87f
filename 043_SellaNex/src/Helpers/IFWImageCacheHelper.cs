/*
 * Maps image URIs to PNG files on disk, named by a hash of the URI, in a session temp folder for
 * ordinary images or a permanent temp folder for map tiles. An in-memory concurrent dictionary
 * holds IFWLoadedImage records that only know the file path, and GetImage reads the bytes from
 * disk on every call. StoreImage records the URI at once and writes the file on a background task,
 * decoding the bytes and re-encoding them as PNG before calling the optional callback. Lookups
 * that miss the dictionary fall back to the disk, so files written earlier are found and
 * registered.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using SellaNex.IO;

namespace SellaNex.Helpers
{
  #region Image Cache Helper

  public static class IFWImageCacheHelper
  {
    #region Fields

    /// <summary>
    /// Resolved once, when the class is first used; ComputeCacheFilePath picks one of the two
    /// folders by ImageCacheType.
    /// </summary>
    internal static readonly string IMAGE_CACHE_DIRECTORY_PATH = IFWFileHelper.GetSessionTempDirectory("ImageCache");
    internal static readonly string TILE_CACHE_DIRECTORY_PATH = IFWFileHelper.GetPermanentTempDirectory("TilesCache");
    private static readonly ConcurrentDictionary<Uri, IFWLoadedImage> s_mapLoadedImages = new ConcurrentDictionary<Uri, IFWLoadedImage>();

    #endregion Fields

    public static bool IsInCache(Uri refUri, ImageCacheType cacheType)
    {
      IFWLoadedImage refLoadedImage = GetCachedImage(refUri, cacheType);
      return refLoadedImage != null;
    }

    /// <summary>
    /// Returns false and drops the entry when the file can't be read yet, for example right after
    /// StoreImage while the background write is still running; a later lookup finds the file on
    /// disk and registers it again.
    /// </summary>
    public static bool GetImage(Uri refUri, ImageCacheType cacheType, out byte[] refBytes)
    {
      refBytes = null;

      IFWLoadedImage refLoadedImage = GetCachedImage(refUri, cacheType);

      if (refLoadedImage != null)
      {
        try
        {
          IFWLoggerHelper.WriteDebugEntry(null, "Image " + refUri + " is in cache :)");
          refBytes = refLoadedImage.GetImageCache();
          if (refBytes == null)
          {
            s_mapLoadedImages.TryRemove(refUri, out refLoadedImage);
            return false;
          }
          return true;
        }
        catch (Exception ex)
        {
          IFWLoggerHelper.WriteErrorEntry(null, "IFWImageCacheHelper::GetImage: could not read PNG from '" + refUri + "', " + ex.Message);

          // Tries to remove from dictionary !
          s_mapLoadedImages.TryRemove(refUri, out refLoadedImage);
          return false;
        }
      }
      return false;
    }

    public static void StoreImage(Uri uri, ImageCacheType cacheType, byte[] image, IFWImageCachedCallback afterStoreCallback = null)
    {
      // Replaces any earlier entry for the URI; the file write is started inside the
      // IFWLoadedImage constructor.
      s_mapLoadedImages[uri] = new IFWLoadedImage(uri, cacheType, image, afterStoreCallback);
    }

    public static string GetLocalFilePath(Uri refUri, ImageCacheType cacheType)
    {
      IFWLoadedImage refLoadedImage = GetCachedImage(refUri, cacheType);
      if (refLoadedImage != null)
      {
        return refLoadedImage.LocalFilePath;
      }
      return null;
    }

    private static IFWLoadedImage GetCachedImage(Uri refUri, ImageCacheType cacheType)
    {
      if (refUri == null) return null;
      IFWLoadedImage refLoadedImage;
      // A dictionary hit is returned even when its file has not been written yet.
      if (s_mapLoadedImages.TryGetValue(refUri, out refLoadedImage))
      {
        return refLoadedImage;
      }
      else
      {
        // Try to get image from existing cache
        string localFilePath = ComputeCacheFilePath(refUri, cacheType);
        if (!string.IsNullOrWhiteSpace(localFilePath) && File.Exists(localFilePath))
        {
          // GetOrAdd keeps any record another thread added in the meantime, so callers share one
          // record per URI.
          refLoadedImage = s_mapLoadedImages.GetOrAdd(refUri, (uri) => new IFWLoadedImage(refUri, cacheType));
          return refLoadedImage;
        }
      }
      return null;
    }

    internal static string ComputeCacheFilePath(Uri uri, ImageCacheType cacheType)
    {
      // Relative URIs, and cache types with no folder, give null, which callers treat as not
      // cached.
      if (uri == null || !uri.IsAbsoluteUri) return null;
      string urlString = null;

      // Is local file
      if (uri.IsFile)
      {
        // Local files hash their path, while other URIs hash the full URI including any query, so
        // two URLs that differ only in their query get separate files.
        urlString = uri.AbsolutePath;
      }
      else
      {
        urlString = uri.AbsoluteUri;
      }
      string hash = IFWHashHelper.GetHash(urlString);
      string cacheFolder = null;
      switch (cacheType)
      {
        case ImageCacheType.Image:
          cacheFolder = IMAGE_CACHE_DIRECTORY_PATH;
          break;

        case ImageCacheType.MapTile:
          cacheFolder = TILE_CACHE_DIRECTORY_PATH;
          break;
      }
      if (!string.IsNullOrWhiteSpace(cacheFolder))
      {
        // Creates the folder as a side effect, so the later background write finds it in place.
        if (!Directory.Exists(cacheFolder))
        {
          Directory.CreateDirectory(cacheFolder);
        }
        return Path.Combine(cacheFolder, hash + ".png");
      }
      return null;
    }
  }

  #endregion Image Cache Helper

  #region Async Bytes To File Object

  /// <summary>
  /// Carries the bytes, the target path and the callback into the background task as a single state
  /// object.
  /// </summary>
  internal class IFWAsyncBytesToFileObject
  {
    public byte[] Bytes { get; protected set; }
    public string LocalFilePath { get; protected set; }
    public IFWImageCachedCallback AfterStoreCallback { get; protected set; }

    public IFWAsyncBytesToFileObject(byte[] refBytes, string strLocalFilePath, IFWImageCachedCallback afterStoreCallback)
    {
      Bytes = refBytes;
      LocalFilePath = strLocalFilePath;
      AfterStoreCallback = afterStoreCallback;
    }
  }

  #endregion Async Bytes To File Object

  #region Loaded Image

  /// <summary>
  /// This class helps manage our local cache image.
  /// 
  /// </summary>
  internal class IFWLoadedImage
  {
    public string LocalFilePath { get; protected set; }

    public Uri Uri { get; protected set; }

    public ImageCacheType CacheType { get; protected set; }

    /// <summary>
    /// Contructor which store the image as file.
    /// This constructor is called when the image
    /// is loaded from a network location.
    /// 
    /// </summary>
    /// <param name="refUri"></param>
    /// <param name="cacheType"></param>
    /// <param name="refBytes"></param>
    /// <param name="afterStoreCallback">Delegate called after the image is stored in the cache</param>
    public IFWLoadedImage(Uri refUri, ImageCacheType cacheType, byte[] refBytes, IFWImageCachedCallback afterStoreCallback)
    {
      Uri = refUri;
      CacheType = cacheType;

      StoreImageCache(refBytes, afterStoreCallback);
    }

    /// <summary>
    /// Used for files already on disk: only the path is computed, and nothing is written.
    /// </summary>
    public IFWLoadedImage(Uri refUri, ImageCacheType cacheType)
    {
      Uri = refUri;
      CacheType = cacheType;
      SetLocalFile();
    }

    /// <summary>
    /// Converting files to bytes.
    /// 
    /// </summary>
    /// <param name="strLocalFilePath"></param>
    /// <returns></returns>
    private byte[] FileToBytes(string strLocalFilePath)
    {
      // Returns null while the file is missing, which GetImage treats as a miss.
      if (!File.Exists(strLocalFilePath))
      {
        return null;
      }
      return File.ReadAllBytes(strLocalFilePath);
    }

    /// <summary>
    /// Store bytes as image on the disk.
    /// 
    /// </summary>
    /// <param name="refObject"></param>
    private void BytesToFileAsync(object refObject)
    {
      IFWAsyncBytesToFileObject afile = refObject as IFWAsyncBytesToFileObject;
      if (afile == null) return;

      BytesToFile(afile.Bytes, afile.LocalFilePath);
      // The callback runs on the background task even when BytesToFile has logged a failure; it
      // receives the original URI and a file URI of the local path.
      if (afile.AfterStoreCallback != null)
      {
        afile.AfterStoreCallback(Uri, new Uri(LocalFilePath));
      }
    }

    private void BytesToFile(byte[] refBytes, string strLocalFilePath)
    {
      try
      {
        using (MemoryStream refStream = new MemoryStream(refBytes))
        {
          // Decoding and re-saving means the stored file is PNG whatever format the bytes had;
          // bytes that can't be decoded are logged and no file is written.
          using (var refImage = Image.FromStream(refStream))
          {
            refImage.Save(strLocalFilePath, System.Drawing.Imaging.ImageFormat.Png);
          }
        }
      }
      catch (Exception ex)
      {
        IFWLoggerHelper.WriteErrorEntry(null, "IFWImageCacheHelper::BytesToFile: could not store PNG into '" + strLocalFilePath, ex);
      }
    }

    /// <summary>
    /// Getter for the bytes.
    /// 
    /// </summary>
    /// <returns></returns>
    public byte[] GetImageCache()
    {
      return FileToBytes(LocalFilePath);
    }

    /// <summary>
    /// Set the bytes into an image
    /// (when not taking from our local cache).
    /// </summary>
    /// <param name="refBytes"></param>
    public void StoreImageCache(byte[] refBytes, IFWImageCachedCallback afterStoreCallback)
    {
      // The path has to be set before the task starts, because the task's state object captures
      // it.
      SetLocalFile();

      Task.Factory.StartNew(this.BytesToFileAsync, new IFWAsyncBytesToFileObject(refBytes, LocalFilePath, afterStoreCallback));
    }

    /// <summary>
    /// Compute the local cache file path from the hash of the uri.
    /// </summary>
    public void SetLocalFile()
    {
      LocalFilePath = IFWImageCacheHelper.ComputeCacheFilePath(Uri, CacheType);
    }
  }

  #endregion Loaded Image
}
