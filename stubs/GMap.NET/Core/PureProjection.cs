// Stands in for GMap.NET.PureProjection and GMap.NET.Projections.MercatorProjection of GMap.NET: the
// map projection, from geographic coordinates to the world square the tiles cover.
namespace GMap.NET
{
    using System;

    public abstract class PureProjection
    {
        /// <summary>Side of a square tile, in pixels.</summary>
        public virtual int TileSize
        {
            get { return 256; }
        }

        /// <summary>
        /// Places a point in the unit world square: x from 0 (west) to 1 (east), y from 0 (north)
        /// to 1 (south).
        /// </summary>
        public abstract void FromLatLngToUnit(PointLatLng p, out double x, out double y);

        public abstract PointLatLng FromUnitToLatLng(double x, double y);

        /// <summary>Side of the whole world in pixels at a zoom level, which may be fractional.</summary>
        public double GetMapSize(double zoom)
        {
            return TileSize * Math.Pow(2, zoom);
        }
    }

    /// <summary>
    /// Spherical (web) Mercator, the projection of the usual tile servers.
    /// </summary>
    public class MercatorProjection : PureProjection
    {
        public static readonly MercatorProjection Instance = new MercatorProjection();

        public const double MinLatitude = -85.05112878;
        public const double MaxLatitude = 85.05112878;
        public const double MinLongitude = -180;
        public const double MaxLongitude = 180;

        public override void FromLatLngToUnit(PointLatLng p, out double x, out double y)
        {
            double lat = Math.Min(Math.Max(p.Lat, MinLatitude), MaxLatitude);
            double lng = Math.Min(Math.Max(p.Lng, MinLongitude), MaxLongitude);

            double sinLatitude = Math.Sin(lat * Math.PI / 180);
            x = (lng + 180) / 360;
            y = 0.5 - Math.Log((1 + sinLatitude) / (1 - sinLatitude)) / (4 * Math.PI);
        }

        public override PointLatLng FromUnitToLatLng(double x, double y)
        {
            x = Math.Min(Math.Max(x, 0), 1);
            y = Math.Min(Math.Max(y, 0), 1);

            double lng = 360 * x - 180;
            double lat = 90 - 360 * Math.Atan(Math.Exp((y - 0.5) * 2 * Math.PI)) / Math.PI;
            return new PointLatLng(lat, lng);
        }
    }
}
