// Stands in for GMap.NET.MapProviders.GMapProvider of GMap.NET: a tile source, with its projection, its
// overlays (tile layers drawn one over another) and tile download by HTTP.
namespace GMap.NET.MapProviders
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Security.Cryptography;

    public abstract class GMapProvider
    {
        /// <summary>Every provider created, as the library keeps them.</summary>
        static readonly List<GMapProvider> MapProviders = new List<GMapProvider>();

        /// <summary>Codec that decodes downloaded tiles.</summary>
        public static PureImageProxy TileImageProxy;

        /// <summary>Number of the provider in caches, taken from its Id.</summary>
        public readonly int DbId;

        public string Copyright = string.Empty;

        public int MinZoom;

        public int? MaxZoom = 17;

        protected GMapProvider()
        {
            using (var sha = SHA1.Create()) {
                DbId = BitConverter.ToInt32(sha.ComputeHash(Id.ToByteArray()), 0) & int.MaxValue;
            }

            lock (MapProviders) {
                MapProviders.Add(this);
            }
        }

        public abstract Guid Id { get; }

        public abstract string Name { get; }

        public abstract PureProjection Projection { get; }

        public abstract GMapProvider[] Overlays { get; }

        public abstract PureImage GetTileImage(GPoint pos, int zoom);

        /// <summary>
        /// Downloads a tile and decodes it with TileImageProxy; the image keeps the downloaded
        /// bytes as its Data.
        /// </summary>
        protected PureImage GetTileImageUsingHttp(string url)
        {
            var request = WebRequest.Create(url);

            using (var response = request.GetResponse())
            using (var responseStream = response.GetResponseStream()) {
                var data = new MemoryStream();
                responseStream.CopyTo(data);
                data.Position = 0;

                var ret = TileImageProxy.FromStream(data);

                if (ret != null) {
                    data.Position = 0;
                    ret.Data = data;
                }
                else {
                    data.Dispose();
                }

                return ret;
            }
        }

        /// <summary>Spreads tiles over max servers by their position.</summary>
        protected virtual int GetServerNum(GPoint pos, int max)
        {
            return (int)(pos.X + 2 * pos.Y) % max;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Provider that gives no tiles: a map showing it is blank.
    /// </summary>
    public class EmptyProvider : GMapProvider
    {
        private readonly Guid id = Guid.NewGuid();

        public override Guid Id
        {
            get { return id; }
        }

        public override string Name
        {
            get { return "None"; }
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
            return null;
        }
    }

    /// <summary>
    /// The library's ready-made providers.
    /// </summary>
    public static class GMapProviders
    {
        public static readonly EmptyProvider EmptyProvider = new EmptyProvider();

        public static readonly GoogleMapProvider GoogleMap = GoogleMapProvider.Instance;
    }
}
