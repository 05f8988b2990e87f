/*
 * Stores map tiles as images through the shared image cache helper, keyed by URI, and builds a URI
 * from provider and tile coordinates when none is passed. Storage failures are logged and
 * swallowed; misses return null.
 */
using System;
using GMap.NET;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Maps.Controls.GreatMaps.Cache
{
	using GMap.NET.CacheProviders;

	public class IFWFileTileCache : IIFWTileCache
	{
		public void AddTileToMemoryCache(int providerId, Uri tileUri, long x, long y, int zoom, byte[] data)
		{
			if (tileUri == null)
				tileUri = ComputeTileUri(providerId, x, y, zoom);
			try
			{
				IFWImageCacheHelper.StoreImage(tileUri, ImageCacheType.MapTile, data, null);
			}
			catch (Exception tryException)
			{
				IFWLoggerHelper.WriteErrorEntry(null, "Unable to store tile image in file cache!", tryException, IFWLogPriority.High);
			}
		}

		public byte[] GetTileFromMemoryCache(int providerId, Uri tileUri, long x, long y, int zoom)
		{
			if (tileUri == null)
				tileUri = ComputeTileUri(providerId, x, y, zoom);

			if (IFWImageCacheHelper.GetImage(tileUri, ImageCacheType.MapTile, out byte[] pData))
				return pData;

			return null;
		}

		/// <summary>
		/// Nothing is trimmed or released here, so both members are empty.
		/// </summary>
		public void RemoveOverload()
		{
		}

		public void Dispose()
		{
		}

		/// <summary>
		/// Path segments are provider, x, y, then zoom with a .jpg extension: provider 5, tile (10,
		/// 20) at zoom 7 gives a path ending in 5/10/20/7.jpg.
		/// </summary>
		protected Uri ComputeTileUri(int type, long x, long y, int zoom)
		{
			var pstrUri = string.Format("telvefen://{0}/{1}/{2}/{3}.jpg", type, x, y, zoom);
			return new Uri(pstrUri, UriKind.RelativeOrAbsolute);
		}
	}
}
