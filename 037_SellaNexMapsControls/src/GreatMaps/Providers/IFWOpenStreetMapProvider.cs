/*
 * Fetches map tiles over HTTP from a URL template with bracketed placeholders, and exposes the URL
 * builder so callers such as the provider wrapper can key cached tiles by URI. The constructor
 * turns the template into a composite format string once. MakeTileImageUrl then fills it per tile
 * with a server token chosen from the tile position. The static constructor builds three MapQuest
 * providers; the hybrid one lists the satellite provider and itself as its overlays, so labels are
 * drawn over the imagery.
 */
namespace SellaNex.Maps.Controls.GreatMaps.Providers
{
    using System;
    using GMap.NET;
    using GMap.NET.MapProviders;

    public class IFWOpenStreetMapProvider : OpenStreetMapProviderBase, IIFWGMapProviderExtended
    {
        private readonly Guid id = Guid.NewGuid();
        private readonly string name = "OpenStreetMap";

        private readonly string UrlFormat;

        private const string MAPQUEST_COPYRIGHT = "Tiles Courtesy of MapQuest";

        /// <summary>
        /// Server tokens substituted for [ServerNumber]; they replace the default a, b, c through
        /// the object initializers below.
        /// </summary>
        private static readonly string[] MAPQUEST_SERVERS = new[] { "1", "2", "3", "4" };

        public static readonly GMapProvider MapQuestProvider;
        public static readonly GMapProvider MapQuestSatelliteProvider;
        public static readonly GMapProvider MapQuestHybridProvider;

        public string[] ServersArray { get; set; }

        static IFWOpenStreetMapProvider()
        {
            MapQuestProvider = new IFWOpenStreetMapProvider("http://otile[ServerNumber].mqcdn.com/tiles/1.0.0/map/[Zoom]/[X]/[Y].jpg") {
                ServersArray = MAPQUEST_SERVERS,
                Copyright = MAPQUEST_COPYRIGHT
            };

            MapQuestSatelliteProvider = new IFWOpenStreetMapProvider("http://otile[ServerNumber].mqcdn.com/tiles/1.0.0/sat/[Zoom]/[X]/[Y].jpg") {
                ServersArray = MAPQUEST_SERVERS,
                Copyright = MAPQUEST_COPYRIGHT
            };


            var refSatLabels = new IFWOpenStreetMapProvider("http://otile[ServerNumber].mqcdn.com/tiles/1.0.0/hyb/[Zoom]/[X]/[Y].jpg") {
                ServersArray = MAPQUEST_SERVERS,
                Copyright = MAPQUEST_COPYRIGHT
            };

            // The satellite layer comes first, and this label provider itself is the upper layer.
            // With two overlays, a wrapper built around this provider wraps both of them.
            refSatLabels.SetOverlays(new[] { MapQuestSatelliteProvider, refSatLabels });

            MapQuestHybridProvider = refSatLabels;
        }

        public IFWOpenStreetMapProvider(string urlformat = "http://[ServerNumber].tile.openstreetmap.org/[Zoom]/[X]/[Y].png")
        {
            ServersArray = new[] { "a", "b", "c" };

            urlformat = urlformat.Replace("[ServerNumber]", "{0}");
            urlformat = urlformat.Replace("[Zoom]", "{1}");
            urlformat = urlformat.Replace("[X]", "{2}");
            urlformat = urlformat.Replace("[Y]", "{3}");
            urlformat = urlformat.Replace("[Language]", "{4}");

            UrlFormat = urlformat;
        }

        public override Guid Id {
            get { return id; }
        }

        public override string Name {
            get { return name; }
        }

        GMapProvider[] overlays;

        /// <summary>
        /// Defaults lazily to an array holding only this provider, unless SetOverlays stored
        /// another array first.
        /// </summary>
        public override GMapProvider[] Overlays {
            get {
                if (overlays == null) {
                    overlays = new[] { this };
                }

                return overlays;
            }
        }

        public void SetOverlays(GMapProvider[] lstOverlays)
        {
            overlays = lstOverlays;
        }

        public override PureImage GetTileImage(GPoint pos, int zoom)
        {
            string url = MakeTileImageUrl(pos, zoom, string.Empty);

            return GetTileImageUsingHttp(url);
        }

        public string MakeTileImageUrl(GPoint pos, int zoom, string language)
        {
            // The base class GetServerNum turns the tile position and server count into an index,
            // spreading requests across servers. With the four MapQuest tokens, the index is below
            // 4.
            string serverUrl = ServersArray[GetServerNum(pos, ServersArray.Length)];

                // GetTileImage passes an empty language, so a [Language] slot would come out
                // empty.
                return string.Format(UrlFormat, serverUrl, zoom, pos.X, pos.Y, language);
        }
    }
}
