// Stands in for GMap.NET.RectLatLng of GMap.NET: a geographic rectangle given by its top-left
// (north-west) corner, a width in degrees of longitude and a height in degrees of latitude.
namespace GMap.NET
{
    public struct RectLatLng
    {
        private double lat;
        private double lng;
        private double widthLng;
        private double heightLat;

        public RectLatLng(double lat, double lng, double widthLng, double heightLat)
        {
            this.lat = lat;
            this.lng = lng;
            this.widthLng = widthLng;
            this.heightLat = heightLat;
        }

        public static RectLatLng FromLTRB(double leftLng, double topLat, double rightLng, double bottomLat)
        {
            return new RectLatLng(topLat, leftLng, rightLng - leftLng, topLat - bottomLat);
        }

        public PointLatLng LocationTopLeft
        {
            get { return new PointLatLng(lat, lng); }
        }

        public PointLatLng LocationRightBottom
        {
            get { return new PointLatLng(lat - heightLat, lng + widthLng); }
        }

        public double WidthLng
        {
            get { return widthLng; }
        }

        public double HeightLat
        {
            get { return heightLat; }
        }

        public double Top
        {
            get { return lat; }
        }

        public double Left
        {
            get { return lng; }
        }

        public double Bottom
        {
            get { return lat - heightLat; }
        }

        public double Right
        {
            get { return lng + widthLng; }
        }

        public PointLatLng LocationMiddle
        {
            get { return new PointLatLng(lat - heightLat / 2, lng + widthLng / 2); }
        }
    }
}
