#region

using System;

#endregion

namespace SellaNex.Maths
{
    public class IFWVector
    {
        #region Properties

        public double X { get; set; }

        public double Y { get; set; }

        public double Norm
        {
            get { return Math.Sqrt(X * X + Y * Y); }
        }

        #endregion

        #region Constructors

        public IFWVector()
        {
        }

        public IFWVector(double dX, double dY)
        {
            X = dX;
            Y = dY;
        }

        #endregion

        #region Methods

        /// <summary>
        /// A zero vector is left unchanged. Example: (3, 4) has norm 5 and becomes (0.6, 0.8).
        /// </summary>
        public void Normalize()
        {
            double dNorm = Norm;

            if (dNorm != 0)
            {
                X /= dNorm;
                Y /= dNorm;
            }
        }

        /// <summary>
        /// Scales the second vector by the dot product. This equals the projection only when
        /// refSecondVector has unit length. Example: (3, 4) onto (1, 0) gives (3, 0), but onto (2,
        /// 0) it gives (12, 0).
        /// </summary>
        public static IFWVector Project(IFWVector refFirstVector, IFWVector refSecondVector)
        {
            IFWVector refVector = new IFWVector();

            double dScalarProduct = DotProduct(refFirstVector, refSecondVector);

            refVector.X = dScalarProduct * refSecondVector.X;
            refVector.Y = dScalarProduct * refSecondVector.Y;

            return refVector;
        }

        // The returned value is a double because for a 2D vector we obtain a scalar value
        // instead of a vector value
        public static double DotProduct(IFWVector refFirstVector, IFWVector refSecondVector)
        {
            return ((refFirstVector.X * refSecondVector.X) + (refFirstVector.Y * refSecondVector.Y));
        }

        // The returned value is a double because for a 2D vector we obtain a scalar value
        // instead of a vector value
        public static double CrossProduct(IFWVector refFirstVector, IFWVector refSecondVector)
        {
            // This is the z component of the 3D cross product. It is positive when the second
            // vector lies counterclockwise from the first, e.g. (1, 0) and (0, 1) give 1.
            return ((refFirstVector.X * refSecondVector.Y) - (refFirstVector.Y * refSecondVector.X));
        }

        #endregion
    }
}
