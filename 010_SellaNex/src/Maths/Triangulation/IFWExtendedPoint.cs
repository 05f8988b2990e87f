/*
 * A mutable 2D point with an optional attached object, used as the vertex type for triangulation;
 * the attribute is carried along but takes no part in comparisons.
 */
namespace SellaNex.Maths.Triangulation
{
    public class IFWExtendedPoint
    {
        protected double _X;
        protected double _Y;
        protected object _attr;

        public IFWExtendedPoint(double x, double y)
        {
            _X = x;
            _Y = y;
            _attr = null;
        }

        public IFWExtendedPoint(double x, double y, object attr)
        {
            _X = x;
            _Y = y;
            _attr = attr;
        }

        public double X
        {
            get { return _X; }
            set { _X = value; }
        }

        public double Y
        {
            get { return _Y; }
            set { _Y = value; }
        }

        public object Attribute
        {
            get { return _attr; }
            set { _attr = value; }
        }

        /// <summary>
        /// Compares X and Y each through IFWMathHelper.Equal and ignores Attribute.
        /// </summary>
        public bool Equals2D(IFWExtendedPoint other)
        {
            return IFWMathHelper.Equal(X, other.X) && IFWMathHelper.Equal(Y, other.Y);
        }
    }
}
