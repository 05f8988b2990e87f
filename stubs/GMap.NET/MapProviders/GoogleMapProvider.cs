// Stands in for GMap.NET.MapProviders.GoogleMapProvider of GMap.NET: Google-style map tiles,
// addressed by x, y and zoom, in spherical Mercator. The stand-in names no tile server: the
// address format comes from the application setting "GMap.NET.GoogleMap.UrlFormat"
// ({0} = x, {1} = y, {2} = zoom); without it the provider gives no tiles.
using System;
using System.Configuration;

namespace GMap.NET.MapProviders
{
    public class GoogleMapProvider : GMapProvider
    {
        public const string UrlFormatSetting = "GMap.NET.GoogleMap.UrlFormat";

        public static readonly GoogleMapProvider Instance = new GoogleMapProvider();

        private readonly Guid id = new Guid("D7287DA0-A7FF-405F-8166-B6BAF26D066C");

        public override Guid Id
        {
            get { return id; }
        }

        public override string Name
        {
            get { return "GoogleMap"; }
        }

        public override PureProjection Projection
        {
            get { return MercatorProjection.Instance; }
        }

        public override GMapProvider[] Overlays
        {
            get { return new GMapProvider[] { this }; }
        }

        public override PureImage GetTileImage(GPoint pos, int zoom)
        {
            string urlFormat = ConfigurationManager.AppSettings[UrlFormatSetting];
            if (string.IsNullOrEmpty(urlFormat))
            {
                return null;
            }
            return GetTileImageUsingHttp(string.Format(urlFormat, pos.X, pos.Y, zoom));
        }
    }
}
