/*
 * Maps a 2D control position to an interpolated 3D camera. A set of positions, each paired with a
 * camera, is triangulated into a net. A query position is resolved by finding the first triangle
 * that contains it and blending the cameras at its three corners in two stages: two triangle sides
 * are each cut at the query's Y to give an edge camera, and those two edge cameras are then
 * blended along that horizontal line. The constructor needs a non-empty list, because the bounds
 * are read with First and Last, and positions outside every triangle give null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SellaNex.Maths;
using SellaNex.Maths.Triangulation;

namespace SellaNex.Assets.Controller3D
{
    /// <summary>
    /// Contract for turning a 2D manipulation position into a camera, together with the position to
    /// start from and the area in which positions are meaningful.
    /// </summary>
    public abstract class IFWCameraManipulator
    {
        public abstract Point GetDefaultPosition();
        public abstract Rect GetManipulationBounds();
        public abstract Camera3D GetCameraAtPosition(Point ptPosition);
    }

    public class IFWCamerasNetManipulator : IFWCameraManipulator
    {
        protected Point m_ptDefaultPosition = new Point();
        protected Rect m_rctManipulationBounds = new Rect();
        /// <summary>
        /// Each point carries its Camera3D in Attribute. The triangle fields p1..p3 are used as
        /// indices into this array, so its order must stay the same as the list handed to
        /// Triangulate.
        /// </summary>
        protected IFWExtendedPoint[] m_arrPointsWithCamera;
        /// <summary>
        /// Triangles of the net, scanned in list order by FindTriangleForPoint.
        /// </summary>
        protected List<IFWTriangle> m_lstTriangle;

        /// <summary>
        /// An empty camera list makes the First calls below throw InvalidOperationException; the
        /// default position is stored as given and is not checked against the bounds.
        /// </summary>
        public IFWCamerasNetManipulator(List<Tuple<Point, Camera3D>> lstCameras, Point ptDefaultPosition)
        {
            m_ptDefaultPosition = ptDefaultPosition;

            // build array of points with camera
            m_arrPointsWithCamera = (from item in lstCameras
                                     select new IFWExtendedPoint(item.Item1.X, item.Item1.Y, item.Item2)).ToArray();

            // use triangulation algorithm to connect and build a net of points with camera
            m_lstTriangle = IFWGeometryHelper.Triangulate(m_arrPointsWithCamera.ToList());


            // Bounds run from the smallest to the largest X and Y of the camera positions. For
            // example, cameras at (0,0), (10,0) and (0,5) give X=0, Y=0, Width=10, Height=5.
            m_rctManipulationBounds = new Rect();
            m_rctManipulationBounds.X = (from item in lstCameras
                                         orderby item.Item1.X
                                         select item.Item1.X).First();
            m_rctManipulationBounds.Y = (from item in lstCameras
                                         orderby item.Item1.Y
                                         select item.Item1.Y).First();
            m_rctManipulationBounds.Width = (from item in lstCameras
                                             orderby item.Item1.X
                                             select item.Item1.X).Last() - m_rctManipulationBounds.X;
            m_rctManipulationBounds.Height = (from item in lstCameras
                                              orderby item.Item1.Y
                                              select item.Item1.Y).Last() - m_rctManipulationBounds.Y;
        }

        override public Point GetDefaultPosition()
        {
            return m_ptDefaultPosition;
        }

        override public Rect GetManipulationBounds()
        {
            return m_rctManipulationBounds;
        }

        override public Camera3D GetCameraAtPosition(Point ptPosition)
        {
            // Null when no triangle contains the position; otherwise the interpolated point's
            // Attribute is a Camera3D newly built by ComputeMidExtendedPoint.
            IFWTriangle? refTriangle = FindTriangleForPoint(ptPosition.X, ptPosition.Y);

            if(refTriangle.HasValue)
            {
                return (Camera3D)GetInterpolatedExtendedPoint(refTriangle.Value, ptPosition).Attribute;
            }
            return null;
        }

        /// <summary>
        /// Linear scan over the triangles; if the test accepts the point for more than one
        /// triangle, the first one in list order wins.
        /// </summary>
        public IFWTriangle? FindTriangleForPoint(double dX, double dY)
        {
            foreach(IFWTriangle refTri in m_lstTriangle)
            {
                if(IFWGeometryHelper.TestPointIsInTriangle(dX, dY, refTri, ref m_arrPointsWithCamera))
                {
                    return refTri;
                }
            }
            return null;
        }

        /// <summary>
        /// Gives the point on the infinite line through the two side points that has the tested
        /// point's Y; the result is not clipped to the segment.
        /// </summary>
        private Point GetMidPointPosition(IFWExtendedPoint[] ptSidePoints, Point ptTestedPoint)
        {
            // find a point on a triangle's side at the y specified in parameter
            if(IFWMathHelper.Equal(ptSidePoints[0].X, ptSidePoints[1].X))
            {
                // vertical line
                return (new Point(ptSidePoints[0].X, ptTestedPoint.Y));
            }
            // A horizontal side has no single point at the tested Y, so the tested X is kept. This
            // is the branch taken when the two edge points from GetInterpolatedExtendedPoint are
            // blended, since both lie at the tested Y.
            if (IFWMathHelper.Equal(ptSidePoints[0].Y, ptSidePoints[1].Y))
            {
                // horizontal line
                return (new Point(ptTestedPoint.X, ptSidePoints[0].Y));
            }

            // normal: compute f(x) = a * x + b
            Vector vecSideDirection = new Vector(ptSidePoints[1].X - ptSidePoints[0].X, ptSidePoints[1].Y - ptSidePoints[0].Y);

            // For a side from (0,0) to (4,2), a = 0.5, so Y = 1 gives x = (1 - 0) / 0.5 + 0 = 2.
            double dA = vecSideDirection.Y / vecSideDirection.X;

            // x = (y - b) / a
            double dX = (ptTestedPoint.Y - ptSidePoints[0].Y) / dA + ptSidePoints[0].X;

            return (new Point(dX, ptTestedPoint.Y));
        }

        private IFWExtendedPoint ComputeMidExtendedPoint(IFWExtendedPoint[] arrSidePoints, Point ptTestedPoint)
        {
            // get mid position
            Point ptMidPointPosition = GetMidPointPosition(arrSidePoints, ptTestedPoint);

            // interpolate values
            Vector vecSideDirection = new Vector(arrSidePoints[1].X - arrSidePoints[0].X, arrSidePoints[1].Y - arrSidePoints[0].Y);
            Vector vecMidToP1Direction = new Vector(ptMidPointPosition.X - arrSidePoints[0].X, ptMidPointPosition.Y - arrSidePoints[0].Y);
                
            // The first side point's weight falls linearly with distance from it: a mid point
            // halfway along gives 0.5 and 0.5, and one at the second point gives 0 and 1. A
            // zero-length side gives weight 1, which copies the first camera.
            double dRatioMidToP1 = vecSideDirection.Length == 0 ? 1 : 1 - vecMidToP1Direction.Length / vecSideDirection.Length;
            double dRatioMidToP2 = 1 - dRatioMidToP1;

            // Every side point's Attribute is cast to Camera3D, and position and the three angles
            // are each blended separately as plain weighted sums.
            Camera3D refCamera = new Camera3D(null);
            refCamera.PositionX = (arrSidePoints[0].Attribute as Camera3D).PositionX * dRatioMidToP1 + (arrSidePoints[1].Attribute as Camera3D).PositionX * dRatioMidToP2;
            refCamera.PositionY = (arrSidePoints[0].Attribute as Camera3D).PositionY * dRatioMidToP1 + (arrSidePoints[1].Attribute as Camera3D).PositionY * dRatioMidToP2;
            refCamera.PositionZ = (arrSidePoints[0].Attribute as Camera3D).PositionZ * dRatioMidToP1 + (arrSidePoints[1].Attribute as Camera3D).PositionZ * dRatioMidToP2;
            refCamera.Roll = (arrSidePoints[0].Attribute as Camera3D).Roll * dRatioMidToP1 + (arrSidePoints[1].Attribute as Camera3D).Roll * dRatioMidToP2;
            refCamera.Pitch = (arrSidePoints[0].Attribute as Camera3D).Pitch * dRatioMidToP1 + (arrSidePoints[1].Attribute as Camera3D).Pitch * dRatioMidToP2;
            refCamera.Yaw = (arrSidePoints[0].Attribute as Camera3D).Yaw * dRatioMidToP1 + (arrSidePoints[1].Attribute as Camera3D).Yaw * dRatioMidToP2;

            IFWExtendedPoint refTestExtendedPoint = new IFWExtendedPoint(ptMidPointPosition.X, ptMidPointPosition.Y,
                                                                            refCamera);

            return (refTestExtendedPoint);
        }

        private IFWExtendedPoint GetInterpolatedExtendedPoint(IFWTriangle refTriangle, Point ptTestedPoint)
        {
            // The triangle's indices pick its corners out of the shared point array.
            IFWExtendedPoint[] arrTrianglePoints = new IFWExtendedPoint[] { m_arrPointsWithCamera[refTriangle.p1], 
                                                                m_arrPointsWithCamera[refTriangle.p2], 
                                                                m_arrPointsWithCamera[refTriangle.p3] };

            IFWExtendedPoint[] arrPointsSortedByY = (from item in arrTrianglePoints
                                         orderby item.Y
                                         select item).ToArray();

            IFWExtendedPoint[] arrSidePoints = new IFWExtendedPoint[2];
            IFWExtendedPoint[] arrSidePoints2 = new IFWExtendedPoint[2];
            IFWExtendedPoint[] arrMidPoints = new IFWExtendedPoint[2];

            // Corners sorted by Y split the triangle at the middle corner's height. With corner Ys
            // of 0, 4 and 10, a tested Y of 2 uses the two sides leaving the lowest corner, while
            // a tested Y of 6 uses the two sides leaving the highest corner.
            if (arrPointsSortedByY[1].Y > ptTestedPoint.Y)
            {
                arrSidePoints[0] = arrPointsSortedByY[0];
                arrSidePoints[1] = arrPointsSortedByY[1];
                arrSidePoints2[0] = arrPointsSortedByY[0];
                arrSidePoints2[1] = arrPointsSortedByY[2];
            }
            else
            {
                arrSidePoints[0] = arrPointsSortedByY[2];
                arrSidePoints[1] = arrPointsSortedByY[0];
                arrSidePoints2[0] = arrPointsSortedByY[2];
                arrSidePoints2[1] = arrPointsSortedByY[1];
            }

            // Both edge points lie at the tested Y, so this last call takes the horizontal-line
            // branch and blends them by the tested X.
            arrMidPoints[0] = ComputeMidExtendedPoint(arrSidePoints, ptTestedPoint);
            arrMidPoints[1] = ComputeMidExtendedPoint(arrSidePoints2, ptTestedPoint);

            return (ComputeMidExtendedPoint(arrMidPoints, ptTestedPoint));
        }

    }
}
