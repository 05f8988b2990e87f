/*
 * Declares a disposable in-memory tile cache that stores raw image bytes under a provider id, tile
 * URI, tile coordinates and zoom.
 */
namespace SellaNex.Maps.Controls.GreatMaps.Cache
{
    using System;

    public interface IIFWTileCache : IDisposable
    {
        void AddTileToMemoryCache(int providerId, Uri tileUri, long x, long y, int zoom, byte[] data);

        byte[] GetTileFromMemoryCache(int providerId, Uri tileUri, long x, long y, int zoom);

        void RemoveOverload();
    }
}
