/*
 * Value type holding three vertex indices into the point list a triangulation was built from.
 */
namespace SellaNex.Maths.Triangulation
{
    public struct IFWTriangle
    {
        public int p1;
        public int p2;
        public int p3;

        public IFWTriangle(int point1, int point2, int point3)
        {
            p1 = point1;
            p2 = point2;
            p3 = point3;
        }
    }
}
