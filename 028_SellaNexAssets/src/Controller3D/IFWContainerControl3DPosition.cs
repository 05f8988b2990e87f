/*
 * Holds a plain, mutable description of where a container control sits in 3D space: a center, a
 * rotation for each axis, a size for each axis and a uniform scale. It has no behaviour beyond
 * three constructors, which create default values, take every value explicitly, or copy another
 * instance.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using SellaNex.Assets.Containers;


namespace SellaNex.Assets.Controller3D
{
    public class IFWContainerControl3DPosition
    {
        #region Properties
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double CenterZ { get; set; }

        public double RotationX { get; set; }
        public double RotationY { get; set; }
        public double RotationZ { get; set; }

        public double SizeX { get; set; }
        public double SizeY { get; set; }
        public double SizeZ { get; set; }

        public double Scale { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// The defaults are the origin, no rotation, and a size and scale of 1 on every axis, so a
        /// new instance is a neutral placement.
        /// </summary>
        public IFWContainerControl3DPosition()
        {
            CenterX = 0d;
            CenterY = 0d;
            CenterZ = 0d;

            RotationX = 0d;
            RotationY = 0d;
            RotationZ = 0d;

            SizeX = 1d;
            SizeY = 1d;
            SizeZ = 1d;

            Scale = 1d;
        }

        /// <summary>
        /// Assigns the ten arguments as given with no validation, so zero or negative sizes and
        /// scale are stored unchanged.
        /// </summary>
        public IFWContainerControl3DPosition(double dCenterX, double dCenterY, double dCenterZ, 
            double dRotationX, double dRotationY, double dRotationZ, 
            double dSizeX, double dSizeY, double dSizeZ, double dScale)
        {
            CenterX = dCenterX;
            CenterY = dCenterY;
            CenterZ = dCenterZ;

            RotationX = dRotationX;
            RotationY = dRotationY;
            RotationZ = dRotationZ;

            SizeX = dSizeX;
            SizeY = dSizeY;
            SizeZ = dSizeZ;

            Scale = dScale;
        }

        /// <summary>
        /// Copies each of the ten doubles, so the new instance shares no state with
        /// refModelPosition and later edits to either one leave the other alone. A null argument
        /// throws NullReferenceException.
        /// </summary>
        public IFWContainerControl3DPosition(IFWContainerControl3DPosition refModelPosition)
        {
            CenterX = refModelPosition.CenterX;
            CenterY = refModelPosition.CenterY;
            CenterZ = refModelPosition.CenterZ;

            RotationX = refModelPosition.RotationX;
            RotationY = refModelPosition.RotationY;
            RotationZ = refModelPosition.RotationZ;

            SizeX = refModelPosition.SizeX;
            SizeY = refModelPosition.SizeY;
            SizeZ = refModelPosition.SizeZ;

            Scale = refModelPosition.Scale;
        }
        #endregion
    }
}
