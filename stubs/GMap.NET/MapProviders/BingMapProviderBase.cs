// Stands in for GMap.NET.MapProviders.BingMapProviderBase of GMap.NET: the base of the providers of
// Bing Maps tiles, addressed by quad keys, in spherical Mercator.
namespace GMap.NET.MapProviders
{
    using System.Text;

    public abstract class BingMapProviderBase : GMapProvider
    {
        /// <summary>Tile generation version put in the tile addresses; none is known here.</summary>
        public string Version = string.Empty;

        /// <summary>Bing Maps key of the client, appended to the tile addresses when set.</summary>
        public string ClientKey = string.Empty;

        protected BingMapProviderBase()
        {
            MaxZoom = null;
            MinZoom = 1;
        }

        public override PureProjection Projection
        {
            get { return MercatorProjection.Instance; }
        }

        public override GMapProvider[] Overlays
        {
            get { return new GMapProvider[] { this }; }
        }

        /// <summary>
        /// Quad key of a tile: one digit per zoom level, from the coarsest, each digit telling
        /// which quarter (0 top-left, 1 top-right, 2 bottom-left, 3 bottom-right) holds the tile.
        /// </summary>
        public string TileXYToQuadKey(long tileX, long tileY, int levelOfDetail)
        {
            var quadKey = new StringBuilder();

            for (int i = levelOfDetail; i > 0; i--) {
                char digit = '0';
                long mask = 1L << (i - 1);

                if ((tileX & mask) != 0) {
                    digit++;
                }

                if ((tileY & mask) != 0) {
                    digit++;
                    digit++;
                }

                quadKey.Append(digit);
            }

            return quadKey.ToString();
        }
    }
}
