/*
 * Routes tile reads and writes under a single lock to one of two caches chosen by
 * IFWTileCacheType: a memory cache and a file cache. Writes also drive periodic trimming through
 * one counter shared by both caches.
 */
using System;
using System.Collections.Generic;
using SellaNex.Maps.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Maps.Controls.GreatMaps.Cache.Services
{
	public class IFWTileCachingService : IFWViewModel, IIFWTileCachingService
	{
		protected const int TileCacheRemoveOverloadInterval = 50;
		/// <summary>
		/// Assigned to the memory cache's Capacity in the constructor.
		/// </summary>
		protected const int TileCacheCapacity = 30;

		protected Dictionary<IFWTileCacheType, IIFWTileCache> m_mapTileCaches;
		protected int m_nLastRemoveOverload;
		protected object m_refLock = new object();

		#region Constructors

		public IFWTileCachingService()
		{
			m_mapTileCaches = new Dictionary<IFWTileCacheType, IIFWTileCache>();
			var pMemoryCache = new IFWMemoryTileCache { Capacity = TileCacheCapacity };
			m_mapTileCaches.Add(IFWTileCacheType.Memory, pMemoryCache);

			var pFileCache = new IFWFileTileCache();
			m_mapTileCaches.Add(IFWTileCacheType.File, pFileCache);
		}

		#endregion

		#region IIFWTileCachingService Implementation

		/// <summary>
		/// The counter counts adds across both cache types, so the 51st add since the last reset
		/// trims the cache that received it; for the file cache that trim does nothing. An unknown
		/// type is ignored.
		/// </summary>
		public void AddTileToMemoryCache(IFWTileCacheType cacheType, int providerId, Uri tileUri, long x, long y, int zoom, byte[] data)
		{
			lock (m_refLock)
			{
				if (m_mapTileCaches.TryGetValue(cacheType, out IIFWTileCache pCache))
				{
					pCache.AddTileToMemoryCache(providerId, tileUri, x, y, zoom, data);

					if (++m_nLastRemoveOverload > TileCacheRemoveOverloadInterval)
					{
						m_nLastRemoveOverload = 0;
						pCache.RemoveOverload();
					}
				}
			}
		}

		/// <summary>
		/// Returns null for an unknown cache type or a miss.
		/// </summary>
		public byte[] GetTileFromMemoryCache(IFWTileCacheType cacheType, int providerId, Uri tileUri, long x, long y, int zoom)
		{
			byte[] pCachedTile = null;
			lock (m_refLock)
			{
				if (m_mapTileCaches.TryGetValue(cacheType, out IIFWTileCache pCache))
					pCachedTile = pCache.GetTileFromMemoryCache(providerId, tileUri, x, y, zoom);
			}

			return pCachedTile;
		}

		#endregion

		#region Overrided Methods

		/// <summary>
		/// Each cache is disposed and the map emptied inside the lock, so later calls find no cache
		/// and do nothing.
		/// </summary>
		public override void Dispose()
		{
			lock (m_refLock)
			{
				foreach (var pCache in m_mapTileCaches.Values)
					pCache.Dispose();
				m_mapTileCaches.Clear();
			}

			base.Dispose();
		}

		#endregion
	}
}
