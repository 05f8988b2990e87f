// Stands in for GMap.NET.GPoint of GMap.NET: an integer point in pixels or tile numbers.
namespace GMap.NET
{
    public struct GPoint
    {
        private long x;
        private long y;

        public GPoint(long x, long y)
        {
            this.x = x;
            this.y = y;
        }

        public long X
        {
            get { return x; }
            set { x = value; }
        }

        public long Y
        {
            get { return y; }
            set { y = value; }
        }

        public static bool operator ==(GPoint left, GPoint right)
        {
            return left.x == right.x && left.y == right.y;
        }

        public static bool operator !=(GPoint left, GPoint right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is GPoint && this == (GPoint)obj;
        }

        public override int GetHashCode()
        {
            return (int)(x ^ (y << 16) ^ (y >> 16));
        }

        public override string ToString()
        {
            return "{X=" + x + ",Y=" + y + "}";
        }
    }
}
