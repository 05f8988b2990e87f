/*
 * Checks the tile caching service's memory cache and the OpenStreetMap provider's filling of a URL
 * template. The cache must give back a stored tile only when every key part matches.
 */
using GMap.NET;
using SellaNex.Maps.Common;
using SellaNex.Maps.Controls.GreatMaps.Cache.Services;
using SellaNex.Maps.Controls.GreatMaps.Providers;
using Xunit;

namespace Program.Tests
{
    public class MapTilesTests
    {
        [Fact]
        public void MemoryTileCacheKeepsTilesByProviderPositionAndZoom()
        {
            var service = new IFWTileCachingService();
            var tile = new byte[] { 1, 2, 3 };

            // A tile is stored for provider 7 with the values 3, 4 and 5. The lookups below change
            // only the last value or the provider, and each of them must miss.
            service.AddTileToMemoryCache(IFWTileCacheType.Memory, 7, null, 3, 4, 5, tile);

            Assert.Equal(tile, service.GetTileFromMemoryCache(IFWTileCacheType.Memory, 7, null, 3, 4, 5));
            Assert.Null(service.GetTileFromMemoryCache(IFWTileCacheType.Memory, 7, null, 3, 4, 6));
            Assert.Null(service.GetTileFromMemoryCache(IFWTileCacheType.Memory, 8, null, 3, 4, 5));
        }

        [Fact]
        public void OpenStreetMapTileAddressFillsTemplateAndSpreadsServers()
        {
            // The square-bracket placeholders are replaced by the server letter, the zoom and the
            // tile coordinates.
            var provider = new IFWOpenStreetMapProvider("http://[ServerNumber].tiles.test/[Zoom]/[X]/[Y].png");

            // Server index (x + 2y) % 3: (10 + 24) % 3 = 1, the second of a, b, c.
            Assert.Equal("http://b.tiles.test/5/10/12.png", provider.MakeTileImageUrl(new GPoint(10, 12), 5, ""));
        }
    }
}
