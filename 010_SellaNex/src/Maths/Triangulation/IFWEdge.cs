/*
 * Undirected edge between two vertex indices, compared without regard to direction so that
 * duplicate edges can be matched during triangulation.
 */
using System;

namespace SellaNex.Maths.Triangulation
{
    public class IFWEdge : IEquatable<IFWEdge>
    {
        public int p1;
        public int p2;

        public IFWEdge(int point1, int point2)
        {
            p1 = point1;
            p2 = point2;
        }

        public IFWEdge() : this(0, 0)
        {
        }

        /// <summary>
        /// Edge (1,2) equals edge (2,1).
        /// </summary>
        public bool Equals(IFWEdge other)
        {
            return (p1 == other.p2 && p2 == other.p1) || (p1 == other.p1 && p2 == other.p2);
        }
    }
}
