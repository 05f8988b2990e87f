/*
 * Service contract for in-memory caching of raw tile bytes, keyed by cache type, provider id, tile
 * URI, tile coordinates and zoom.
 */
using System;
using SellaNex.Maps.Common;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Maps.Controls.GreatMaps.Cache.Services
{
    public interface IIFWTileCachingService : IIFWService
    {
        void AddTileToMemoryCache(IFWTileCacheType cacheType, int providerId, Uri tileUri, long x, long y, int zoom, byte[] data);
        /// <summary>
        /// Lookup takes the same key fields as AddTileToMemoryCache.
        /// </summary>
        byte[] GetTileFromMemoryCache(IFWTileCacheType cacheType, int providerId, Uri tileUri, long x, long y, int zoom);
    }
}
