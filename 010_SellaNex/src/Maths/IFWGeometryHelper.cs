/*
 * Geometry routines on point arrays: a collision test for two four-point shapes, the bounding-box
 * helpers it uses as a quick filter, and an incremental circumcircle-based triangulation with
 * point-in-triangle and circumcircle tests. TestCollision first rejects pairs whose axis-aligned
 * boxes don't touch. It then projects both shapes onto axes built from their edges and reports no
 * collision as soon as one axis shows a gap. Triangulate inserts points one at a time inside a
 * temporary enclosing triangle, replacing every triangle whose circumcircle contains the new
 * point, and returns index triples into the caller's list.
 */
using System;
using System.Collections.Generic;
using SellaNex.Maths.Triangulation;

namespace SellaNex.Maths
{
    public static class IFWGeometryHelper
    {
        /// <summary>
        /// Reads points 0, 1 and 3 of each array, so each array needs at least four points; edges
        /// 0-1 and 0-3 give the candidate separating axes.
        /// </summary>
        public static bool TestCollision(IFWVector[] arrPointsObjectA, IFWVector[] arrPointsObjectB)
        {
            if (TestBoundingCollision(arrPointsObjectA, arrPointsObjectB))
            {
                List<IFWVector> arrAxeObjectA = new List<IFWVector>();
                List<IFWVector> arrAxeObjectB = new List<IFWVector>();

                // Each axis is added in both directions, so each shape contributes two lines, each
                // present with both signs.
                arrAxeObjectA.Add(new IFWVector(arrPointsObjectA[0].X - arrPointsObjectA[3].X, arrPointsObjectA[0].Y - arrPointsObjectA[3].Y));
                arrAxeObjectA.Add(new IFWVector(arrPointsObjectA[0].X - arrPointsObjectA[1].X, arrPointsObjectA[0].Y - arrPointsObjectA[1].Y));
                arrAxeObjectA.Add(new IFWVector(arrPointsObjectA[1].X - arrPointsObjectA[0].X, arrPointsObjectA[1].Y - arrPointsObjectA[0].Y));
                arrAxeObjectA.Add(new IFWVector(arrPointsObjectA[3].X - arrPointsObjectA[0].X, arrPointsObjectA[3].Y - arrPointsObjectA[0].Y));

                arrAxeObjectB.Add(new IFWVector(arrPointsObjectB[0].X - arrPointsObjectB[3].X, arrPointsObjectB[0].Y - arrPointsObjectB[3].Y));
                arrAxeObjectB.Add(new IFWVector(arrPointsObjectB[0].X - arrPointsObjectB[1].X, arrPointsObjectB[0].Y - arrPointsObjectB[1].Y));
                arrAxeObjectB.Add(new IFWVector(arrPointsObjectB[1].X - arrPointsObjectB[0].X, arrPointsObjectB[1].Y - arrPointsObjectB[0].Y));
                arrAxeObjectB.Add(new IFWVector(arrPointsObjectB[3].X - arrPointsObjectB[0].X, arrPointsObjectB[3].Y - arrPointsObjectB[0].Y));

                // Normalize changes the listed vectors in place, giving unit axes for GetTaux.
                foreach (IFWVector vctAxe in arrAxeObjectA)
                {
                    vctAxe.Normalize();
                }
                foreach (IFWVector vctAxe in arrAxeObjectB)
                {
                    vctAxe.Normalize();
                }

                foreach (IFWVector vctAxe in arrAxeObjectA)
                {
                    // A positive gap on any one axis separates the shapes, so the test stops
                    // there.
                    if (GetTaux(arrPointsObjectA, arrPointsObjectB, vctAxe) > 0)
                    {
                        return false;
                    }
                }
                foreach (IFWVector vctAxe in arrAxeObjectB)
                {
                    if (GetTaux(arrPointsObjectA, arrPointsObjectB, vctAxe) > 0)
                    {
                        return false;
                    }
                }
                // No axis separated the shapes; touching shapes, with a gap of 0, count as
                // colliding.
                return true;
            }

            return false;
        }


        public static bool TestBoundingCollision(IFWVector[] arrPointsObjectA, IFWVector[] arrPointsObjectB)
        {
            double dLeftA = 0;
            double dTopA = 0;
            double dRightA = 0;
            double dBottomA = 0;
            double dLeftB = 0;
            double dTopB = 0;
            double dRightB = 0;
            double dBottomB = 0;
            GetBoundingRect(arrPointsObjectA, out dLeftA, out dTopA, out dRightA, out dBottomA);
            GetBoundingRect(arrPointsObjectB, out dLeftB, out dTopB, out dRightB, out dBottomB);

            // The comparisons are inclusive, so boxes that share only an edge count as
            // overlapping; top is the smaller Y.
            return (dRightA >= dLeftB && dLeftA <= dRightB && dBottomA >= dTopB && dTopA <= dBottomB);
        }


        public static void GetBoundingRect(IFWVector[] arrPointsObject, out double dLeft, out double dTop, out double dRight, out double dBottom)
        {
            // These start values let the first point set every bound; an empty array leaves left
            // above right and top above bottom.
            dLeft = double.MaxValue;
            dTop = double.MaxValue;
            dRight = double.MinValue;
            dBottom = double.MinValue;

            foreach (IFWVector vctPoint in arrPointsObject)
            {
                if(vctPoint.X < dLeft)
                {
                    dLeft = vctPoint.X;
                }
                if (vctPoint.X > dRight)
                {
                    dRight = vctPoint.X;
                }

                if (vctPoint.Y < dTop)
                {
                    dTop = vctPoint.Y;
                }
                if (vctPoint.Y > dBottom)
                {
                    dBottom = vctPoint.Y;
                }
            }
        }



        /// <summary>
        /// Returns the gap between the two shapes' projected intervals on the axis; a negative
        /// result means they overlap on it.
        /// </summary>
        private static double GetTaux(IFWVector[] arrPointsA, IFWVector[] arrPointB, IFWVector vctAxe)
        {
            double dMinA = double.MaxValue;
            double dMaxA = double.MinValue;
            double dMinB = double.MaxValue;
            double dMaxB = double.MinValue;

            foreach (IFWVector vctPointObjet in arrPointsA)
            {
                IFWVector vctProjection = IFWVector.Project(vctPointObjet, vctAxe);
                double dValueProjection = 0;
                // The projection becomes a signed coordinate: positive when neither component
                // points against the axis, otherwise negative.
                if (vctProjection.X * vctAxe.X >= 0 && vctProjection.Y * vctAxe.Y >=  0)
                {
                    dValueProjection = vctProjection.Norm;
                }            
                else
                {
                    dValueProjection = -vctProjection.Norm;
                }

                dMinA = Math.Min(dValueProjection, dMinA);
                dMaxA = Math.Max(dValueProjection, dMaxA);
            }

            foreach (IFWVector vctPointObjet in arrPointB)
            {
                IFWVector vctProjection = IFWVector.Project(vctPointObjet, vctAxe);
                double dValueProjection = 0;
                if (vctProjection.X * vctAxe.X >= 0 && vctProjection.Y * vctAxe.Y >= 0)
                {
                    dValueProjection = vctProjection.Norm;
                }
                else
                {
                    dValueProjection = -vctProjection.Norm;
                }

                dMinB = Math.Min(dValueProjection, dMinB);
                dMaxB = Math.Max(dValueProjection, dMaxB);
            }

            // Union span minus the sum of both spans. Example: A in [0,2] and B in [3,5] give 5 -
            // 0 - (2 + 2) = 1, a gap; A in [0,2] and B in [2,4] give 0.
            return Math.Max(dMaxA, dMaxB)-Math.Min(dMinA, dMinB) - ((dMaxB - dMinB) + (dMaxA - dMinA));
        }

        #region Triangulation


        /// <summary>
        /// Vertex is changed during the call: three points are appended and removed again before a
        /// normal return. The returned triangles hold indices into this list.
        /// </summary>
        public static List<IFWTriangle> Triangulate(List<IFWExtendedPoint> Vertex)
        {
            int nv = Vertex.Count;

            if (nv < 3)
                throw new System.ArgumentException("Need at least three vertices for triangulation");

            // Upper bound on the triangle count; reaching it while adding triangles throws.
            int nt = 4 * nv;

            // find the maximum and minimum vertex bounds.
            // This is to allow calculation of the bounding triangle
            double xmin = Vertex[0].X;
            double ymin = Vertex[0].Y;
            double xmax = xmin;
            double ymax = ymin;

            for (int i = 1; i < nv; i++)
            {
                if (Vertex[i].X < xmin)
                    xmin = Vertex[i].X;
                if (Vertex[i].X > xmax)
                    xmax = Vertex[i].X;
                if (Vertex[i].Y < ymin)
                    ymin = Vertex[i].Y;
                if (Vertex[i].Y > ymax)
                    ymax = Vertex[i].Y;
            }

            double dx = xmax - xmin;
            double dy = ymax - ymin;
            // Example: points spanning x 0..10 and y 0..4 give dmax 10 and centre (5,2), so the
            // supertriangle is (-15,-8), (5,22), (25,-8).
            double dmax = (dx > dy) ? dx : dy;
            double xmid = (xmax + xmin) * 0.5;
            double ymid = (ymax + ymin) * 0.5;

            // The goal is to find a "supertriangle" that encloses
            // all the vertices.

            // Add the supertriangle vertices to the end of the vertex list.
            Vertex.Add(new IFWExtendedPoint(xmid - 2 * dmax, ymid - dmax));
            Vertex.Add(new IFWExtendedPoint(xmid, ymid + 2 * dmax));
            Vertex.Add(new IFWExtendedPoint(xmid + 2 * dmax, ymid - dmax));


            List<IFWTriangle> Triangle;
            // The starting triangle uses indices nv, nv+1 and nv+2, the three appended points.
            Triangle = new List<IFWTriangle>();
            // Add the first triangle - the encompassing triangle. This triangle is always last
            Triangle.Add(new IFWTriangle(nv, nv + 1, nv + 2));

            //Now include the vertices one at a time.
            for (int i = 0; i < nv; i++)
            {
                List<IFWEdge> complete = new List<IFWEdge>(); //this will be a list of all the edges that are not shared.

                int j = 0;

                //First find all the triangles that are no longer valid due to the insertion
                while (j < Triangle.Count)
                {
                    // A triangle whose circumcircle holds the new point is removed, and its three
                    // edges are kept in complete.
                    if (InCircle(Vertex[i], Vertex[Triangle[j].p1], Vertex[Triangle[j].p2], Vertex[Triangle[j].p3]))
                    {
                        complete.Add(new IFWEdge(Triangle[j].p1, Triangle[j].p2));
                        complete.Add(new IFWEdge(Triangle[j].p2, Triangle[j].p3));
                        complete.Add(new IFWEdge(Triangle[j].p3, Triangle[j].p1));
                        Triangle.RemoveAt(j);
                        // RemoveAt shifts the next triangle into index j; this undoes the
                        // following ++j so that triangle is still checked.
                        --j;
                    }

                    ++j;
                }

                if (i < nv)
                {

                    // Find duplicate edges and remove them.
                    for (int ix = complete.Count - 2; ix >= 0; ix--)
                    {
                        for (int iy = complete.Count - 1; iy >= ix + 1; iy--)
                        {
                            // Edge equality ignores direction. An edge shared by two removed
                            // triangles appears twice, and dropping both copies leaves the outline
                            // of the removed region.
                            if (complete[ix].Equals(complete[iy]))
                            {
                                //If edges are the same then they are not unique so remove them
                                complete.RemoveAt(iy);
                                complete.RemoveAt(ix);
                                iy--;
                            }
                        }
                    }

                    // Add the remaining edges
                    for (int ix = 0; ix < complete.Count; ix++)
                    {
                        if (Triangle.Count >= nt)
                            throw new System.Exception("Exceeded maximum edges");
                        // Each remaining outline edge, joined to the new vertex i, forms a new
                        // triangle.
                        Triangle.Add(new IFWTriangle(complete[ix].p1, complete[ix].p2, i));
                    }

                    complete.Clear();
                    complete = null;
                }
            }

            //remove the triangles including the vertex of the initializing supertriangle
            for (int i = Triangle.Count - 1; i >= 0; i--)
            {
                // A triangle with any index of nv or above touches the supertriangle and is
                // dropped; walking backwards keeps RemoveAt from skipping entries.
                if (Triangle[i].p1 >= nv || Triangle[i].p2 >= nv || Triangle[i].p3 >= nv)
                {
                    Triangle.RemoveAt(i);
                }
            }

            //remove the supertriangle vertices
            Vertex.RemoveAt(Vertex.Count - 1);
            Vertex.RemoveAt(Vertex.Count - 1);
            Vertex.RemoveAt(Vertex.Count - 1);

            // Removes any unused excess capacity on the fly. This is useful lower the memory requirements in the future
            Triangle.TrimExcess();
            return Triangle;
        }

        #region Test Point
        /// <summary>
        /// The cross products of AB with AP1 and with AP2 share a sign when P1 and P2 lie on the
        /// same side of line AB; a zero product, from a point on the line, counts as the same side.
        /// </summary>
        private static bool SameSide(double dP1X, double dP1Y, IFWExtendedPoint ptP2, IFWExtendedPoint ptA, IFWExtendedPoint ptB)
        {
            //A is the first point in our line
            //B is our 2nd point in our line.

            IFWVector vctAB = new IFWVector(ptB.X - ptA.X, ptB.Y - ptA.Y);
            IFWVector vctAP1 = new IFWVector(dP1X - ptA.X, dP1Y - ptA.Y);
            IFWVector vctAP2 = new IFWVector(ptP2.X - ptA.X, ptP2.Y - ptA.Y);

            double dCP1 = IFWVector.CrossProduct(vctAB, vctAP1);
            double dCP2 = IFWVector.CrossProduct(vctAB, vctAP2);

            return (dCP1 * dCP2) >= 0 ;
        }

        /// <summary>
        /// The point is inside when, for each edge, it lies on the same side as the opposite
        /// vertex, so points on an edge count as inside. The triangle's indices must be valid
        /// positions in arrPoints.
        /// </summary>
        public static bool TestPointIsInTriangle(double dX, double dY, IFWTriangle refTriangle, ref IFWExtendedPoint[] arrPoints)
        {
            IFWExtendedPoint ptP1 = arrPoints[refTriangle.p1];
            IFWExtendedPoint ptP2 = arrPoints[refTriangle.p2];
            IFWExtendedPoint ptP3 = arrPoints[refTriangle.p3];

            return SameSide(dX, dY, ptP1, ptP2, ptP3) && SameSide(dX, dY, ptP2, ptP1, ptP3) && SameSide(dX, dY, ptP3, ptP1, ptP2);
        }
        #endregion Test Point

        #region InCircle
        /// <summary>
        /// The circumcentre is found where the perpendicular bisectors of p1p2 and p2p3 cross; p is
        /// inside when its squared distance to that centre is at most the squared radius.
        /// </summary>
        private static bool InCircle(IFWExtendedPoint p, IFWExtendedPoint p1, IFWExtendedPoint p2, IFWExtendedPoint p3)
        {
            //Return TRUE if the point (xp, yp) lies inside the circumcircle made up by points (x1, y1), (x2, y2), (x3, y3)
            //NOTE: A point on the edge is inside the circumcircle

            if (Math.Abs(p1.Y - p2.Y) < double.Epsilon && Math.Abs(p2.Y - p3.Y) < double.Epsilon)
            {
                // Three points with the same Y have bisectors that never cross, so no circle is
                // formed.
                return false;
            }

            double fc1;
            double fc2;
            double fc3;
            double fg1;
            double fg2;
            double fs1;
            double fs2;
            double fx;
            double fy;

            if (Math.Abs(p2.Y - p1.Y) < double.Epsilon)
            {
                // With p1p2 horizontal, its bisector is the vertical line through its midpoint, so
                // fx comes from there and fy from the p2p3 bisector.
                fc2 = -(p3.X - p2.X) / (p3.Y - p2.Y);
                fg2 = (p2.X + p3.X) * 0.5;
                fs2 = (p2.Y + p3.Y) * 0.5;
                fx = (p2.X + p1.X) * 0.5;
                fy = fc2 * (fx - fg2) + fs2;
            }

            else if (Math.Abs(p3.Y - p2.Y) < double.Epsilon)
            {
                // Mirror case: with p2p3 horizontal, fx is fixed at its midpoint and fy comes from
                // the p1p2 bisector.
                fc1 = -(p2.X - p1.X) / (p2.Y - p1.Y);
                fg1 = (p1.X + p2.X) * 0.5;
                fs1 = (p1.Y + p2.Y) * 0.5;
                fx = (p3.X + p2.X) * 0.5;
                fy = fc1 * (fx - fg1) + fs1;
            }

            else
            {
                // fc1 and fc2 are the bisector slopes, the negative reciprocals of the edge
                // slopes, and (fg, fs) are edge midpoints. Example: p1(0,0), p2(1,1), p3(2,0) give
                // slopes -1 and 1, midpoints (0.5,0.5) and (1.5,0.5), and centre (1,0).
                fc1 = -(p2.X - p1.X) / (p2.Y - p1.Y);
                fc2 = -(p3.X - p2.X) / (p3.Y - p2.Y);
                fg1 = (p1.X + p2.X) * 0.5;
                fg2 = (p2.X + p3.X) * 0.5;
                fs1 = (p1.Y + p2.Y) * 0.5;
                fs2 = (p2.Y + p3.Y) * 0.5;
                fx = (fc1 * fg1 - fc2 * fg2 + fs2 - fs1) / (fc1 - fc2);
                fy = fc1 * (fx - fg1) + fs1;
            }


            double dx1p2x1 = p2.X - fx;
            double dy1p2y1 = p2.Y - fy;
            // Squared radius measured to p2; it is 1 for the example above.
            double fr = dx1p2x1 * dx1p2x1 + dy1p2y1 * dy1p2y1;

            double dxpx1 = p.X - fx;
            double dypy1 = p.Y - fy;
            double fdist = dxpx1 * dxpx1 + dypy1 * dypy1;

            // Comparing squared distances avoids a square root; a point exactly on the circle
            // counts as inside.
            return fdist <= fr;
        }
        #endregion InCircle

        #endregion Triangulation
    }
}
