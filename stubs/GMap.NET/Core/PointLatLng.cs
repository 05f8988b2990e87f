// Stands in for GMap.NET.PointLatLng of GMap.NET: a geographic point in degrees.
namespace GMap.NET
{
    using System;
    using System.Globalization;

    public struct PointLatLng
    {
        public static readonly PointLatLng Zero = new PointLatLng();

        private double lat;
        private double lng;

        public PointLatLng(double lat, double lng)
        {
            this.lat = lat;
            this.lng = lng;
        }

        public double Lat
        {
            get { return lat; }
            set { lat = value; }
        }

        public double Lng
        {
            get { return lng; }
            set { lng = value; }
        }

        public static bool operator ==(PointLatLng left, PointLatLng right)
        {
            return left.lat == right.lat && left.lng == right.lng;
        }

        public static bool operator !=(PointLatLng left, PointLatLng right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is PointLatLng && this == (PointLatLng)obj;
        }

        public override int GetHashCode()
        {
            return lat.GetHashCode() ^ lng.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{{Lat={0}, Lng={1}}}", lat, lng);
        }
    }
}
