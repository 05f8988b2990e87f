/*
 * Checks the tweening curves and the polygon helpers. Every tweening type must start at 0 and end
 * at 1, and a few types are pinned to known midpoints. The geometry test tells a true polygon
 * overlap from a bounding-box overlap, then checks that a square splits into two triangles.
 */
using System;
using System.Collections.Generic;
using SellaNex.Animations.Tweening;
using SellaNex.Maths;
using SellaNex.Maths.Triangulation;
using Xunit;

namespace Program.Tests
{
    public class MathsTests
    {
        [Fact]
        public void Tweenings_GiveTheirCurves()
        {
            var factory = IFWTweeningFactory.Instance;
            foreach (IFWTweeningTypes type in Enum.GetValues(typeof(IFWTweeningTypes)))
            {
                // The third argument of Assert.Equal rounds both values to that many decimal
                // places. Each enum member must therefore map 0 to 0 and 1 to 1 within three
                // decimals.
                Assert.Equal(0, factory.GetTweening(type).Tween(0), 3);
                Assert.Equal(1, factory.GetTweening(type).Tween(1), 3);
            }

            Assert.Equal(0.3, factory.GetTweening(IFWTweeningTypes.eLinear).Tween(0.3), 6);
            Assert.Equal(0.145, factory.GetTweening(IFWTweeningTypes.eEaseIn).Tween(0.5), 3);
            Assert.Equal(0.52, factory.GetTweening(IFWTweeningTypes.eEaseInOut).Tween(0.5), 2);
            Assert.True(factory.GetTweening(IFWTweeningTypes.eEaseOut).Tween(0.5) > 0.8);
            // The bounce goes past the end value before settling.
            Assert.True(factory.GetTweening(IFWTweeningTypes.eBounce).Tween(0.9) > 1.05);
        }

        private static IFWVector[] Square(double left, double top, double size)
        {
            return new[] { new IFWVector(left, top), new IFWVector(left + size, top), new IFWVector(left + size, top + size), new IFWVector(left, top + size) };
        }

        [Fact]
        public void GeometryHelper_TestsCollisionsAndTriangulates()
        {
            // A diamond of radius 1 around the origin.
            var diamond = new[] { new IFWVector(0, -1), new IFWVector(1, 0), new IFWVector(0, 1), new IFWVector(-1, 0) };

            // The diamond holds every point with |x| + |y| <= 1. This square's corner (0.2, 0.2)
            // sums to 0.4, so it lies inside and the shapes collide.
            Assert.True(IFWGeometryHelper.TestCollision(diamond, Square(0.2, 0.2, 1)));
            // The boxes overlap, but the square stays beyond the diamond's edge.
            Assert.True(IFWGeometryHelper.TestBoundingCollision(diamond, Square(0.8, 0.8, 1)));
            // The nearest corner (0.8, 0.8) sums to 1.6, outside the diamond. The diamond's box
            // [-1, 1] still overlaps [0.8, 1.8], so only the bounding test reports a hit.
            Assert.False(IFWGeometryHelper.TestCollision(diamond, Square(0.8, 0.8, 1)));
            Assert.False(IFWGeometryHelper.TestCollision(diamond, Square(5, 5, 1)));

            var points = new List<IFWExtendedPoint> { new IFWExtendedPoint(0, 0), new IFWExtendedPoint(10, 0), new IFWExtendedPoint(10, 10), new IFWExtendedPoint(0, 10) };
            List<IFWTriangle> triangles = IFWGeometryHelper.Triangulate(points);

            Assert.Equal(2, triangles.Count);
            // The input list still has four points after triangulating, so Triangulate neither
            // adds to nor removes from it.
            Assert.Equal(4, points.Count);
            var array = points.ToArray();
            // Point (2, 1) lies inside the 10 by 10 square, so one of the two triangles must
            // contain it. The triangles are tested against the point array.
            Assert.Contains(triangles, t => IFWGeometryHelper.TestPointIsInTriangle(2, 1, t, ref array));
            // Two points cannot form a triangle, and Triangulate rejects them with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => IFWGeometryHelper.Triangulate(points.GetRange(0, 2)));
        }
    }
}
