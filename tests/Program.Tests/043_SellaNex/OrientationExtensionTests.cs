/*
 * Checks CheckValidMovementForOrientation for the BottomRight diagonal: a move straight back, or
 * 45 degrees off the diagonal on either side, gives null; a move along it gives true. The last two
 * arguments are the same in every call.
 */
using System.Windows;
using SellaNex.Common;
using SellaNex.SystemCore;
using Xunit;

namespace Program.Tests
{
    public class OrientationExtensionTests
    {
        [Fact]
        public void DiagonalOrientation_RefusesReverseAndOffAxisMoves()
        {
            // Every move starts here and goes 50 units along each axis it uses, so only the
            // direction differs.
            var ptOrigin = new Point(0, 0);

            // Straight back along the diagonal.
            Assert.Null(IFWOrientation.BottomRight.CheckValidMovementForOrientation(ptOrigin, new Point(-50, -50), 20, 10));
            // 45 degrees off the diagonal, on either side.
            Assert.Null(IFWOrientation.BottomRight.CheckValidMovementForOrientation(ptOrigin, new Point(50, 0), 20, 10));
            Assert.Null(IFWOrientation.BottomRight.CheckValidMovementForOrientation(ptOrigin, new Point(0, 50), 20, 10));
            // Along the diagonal.
            Assert.True(IFWOrientation.BottomRight.CheckValidMovementForOrientation(ptOrigin, new Point(50, 50), 20, 10));
        }
    }
}
