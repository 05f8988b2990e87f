/*
 * A GMap tile provider that builds each tile URL from a format string, a language and an optional
 * API key given to the constructor, then downloads the tile over HTTP. The three static format
 * strings cover aerial, hybrid and road tiles.
 */
using System;
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsPresentation;

namespace SellaNex.Maps.Controls.GreatMaps.Providers
{
    public class IFWBingMapProvider : BingMapProviderBase
    {
        #region Private attributes

        private readonly string BingLanguage;

        #endregion Private attributes

        #region Public properties

        /// <summary>
        /// Placeholders are filled in MakeTileImageUrl: {0} server number, {1} quad key, {2}
        /// Version, {3} language, {4} key suffix or nothing.
        /// </summary>
        public static readonly string SatelliteUrlFormat = "http://ecn.t{0}.tiles.virtualearth.net/tiles/a{1}.jpeg?g={2}&mkt={3}{4}";

        public static readonly string HybridUrlFormat = "http://ecn.t{0}.tiles.virtualearth.net/tiles/h{1}.jpeg?g={2}&mkt={3}{4}";

        public static readonly string MapUrlFormat = "http://ecn.t{0}.tiles.virtualearth.net/tiles/r{1}.png?g={2}&mkt={3}&lbl=l1&stl=h&shading=hill&n=z{4}";

        #endregion Public properties

        #region Private attributes

        private readonly string UrlFormat;

        #endregion Private attributes

        #region Constructors/Destructor

        /// <summary>
        /// The format string can be one of the static ones or any string with the same five
        /// placeholders.
        /// </summary>
        public IFWBingMapProvider(string urlFormat, string language, string apiKey)
        {
            UrlFormat = urlFormat;
            BingLanguage = language;
            ClientKey = apiKey;
        }

        #endregion Constructors/Destructor

        #region Public methods

        public override PureImage GetTileImage(GPoint pos, int zoom)
        {
            string url = MakeTileImageUrl(pos, zoom, BingLanguage);

            return GetTileImageUsingHttp(url);
        }

        #endregion Public methods

        #region Private methods

        private string MakeTileImageUrl(GPoint pos, int zoom, string language)
        {
            string key = TileXYToQuadKey(pos.X, pos.Y, zoom);

            // The tile's X, Y and zoom become a quad key, GetServerNum spreads requests over four
            // server numbers, and "&key=" is added only when ClientKey is not null or empty.
            return string.Format(UrlFormat, GetServerNum(pos, 4), key, Version, language, !string.IsNullOrEmpty(ClientKey) ? "&key=" + ClientKey : string.Empty);
        }

        #endregion Private methods

        #region GMapProvider implementation

        /// <summary>
        /// A new Guid for each instance, so two providers never share an Id even though their Name
        /// is the same.
        /// </summary>
        private readonly Guid id = Guid.NewGuid();

        public override Guid Id
        {
            get { return id; }
        }

        private readonly string name = "BingMaps";

        public override string Name
        {
            get { return name; }
        }

        #endregion GMapProvider implementation
    }
}
