/*
 * Decides whether a movement from an origin point to a current point follows one of the
 * orientations set in an IFWOrientation value. Each set flag is tested in turn. The movement is
 * checked against that flag's axis or diagonal and rejected if it goes backward or sideways
 * further than the wrong-direction threshold. It is accepted once its forward length exceeds the
 * minimum displacement. The result is true as soon as one flag accepts, false if some flag kept
 * its direction but none moved far enough, and null if no flag kept its direction.
 */
using SellaNex.Common;
using System;
using System.Windows;

namespace SellaNex.SystemCore
{
    /// <summary>
    /// Static class used to provide extension method of enumeration 'IFWOrientation'.
    /// </summary>
    public static class IFWOrientationExtension
    {
        /// <summary>
        /// Vérifie si un mouvment est valide dans le sens d'une ou plusieurs orientations données.
        /// </summary>
        /// <param name="refOrienationToTest">Orientation to be tested</param>
        /// <param name="ptOriginPoint">Point d'origine du mouvement</param>
        /// <param name="ptCurrentPoint">Point actuel du mouvement</param>
        /// <param name="dMinDisplacement">Déplacement minimal pour considérer que le mouvement est valide</param>
        /// <param name="dWrongDirectionThreshold">Distance maximale pour considérer la validité du sens du mvt</param>
        public static bool? CheckValidMovementForOrientation(this IFWOrientation refOrienationToTest,
                                                             Point ptOriginPoint, Point ptCurrentPoint,
                                                             double dMinDisplacement, double dWrongDirectionThreshold)
        {
            // bOneGoodDirectionAchieved records that some flag passed its direction checks, even
            // if the movement was too short. bMvtInRightDirection records that one flag also
            // passed the length test.
            bool bMvtInRightDirection = false;
            bool bOneGoodDirectionAchieved = false;
            
            // None tests no flag and goes straight to the null result.
            if (refOrienationToTest != IFWOrientation.None)
            {
                // For each flag of the given enum
                foreach (IFWOrientation orientFlag in Enum.GetValues(typeof(IFWOrientation)))
                {
                    // Enum.GetValues visits every defined value, and each one is tested only when
                    // all of its bits are set in the argument, so a combined member is tested
                    // alongside the members it contains.
                    if (orientFlag != IFWOrientation.None && (refOrienationToTest & orientFlag) == orientFlag)
                    {
                        // Clone points
                        Point ptOrigin = new Point(ptOriginPoint.X, ptOriginPoint.Y);
                        Point ptMove = new Point(ptCurrentPoint.X, ptCurrentPoint.Y);
                        Point ptOriginHoriz = new Point(ptOriginPoint.X, ptOriginPoint.Y);
                        Point ptMoveHoriz = new Point(ptCurrentPoint.X, ptCurrentPoint.Y);

                        // Flag to see if the movement is wrong
                        bool bRightMvt = false;
                        
                        // Projections on the wanted axis
                        switch (orientFlag)
                        {
                            // For horizontal flags, ptOrigin/ptMove keep only X and the Horiz
                            // copies keep only Y, giving the main and sideways components used
                            // below.
                            case IFWOrientation.Left:
                            case IFWOrientation.Right:
                            case IFWOrientation.Horizontal:
                                // X axis
                                ptOrigin.Y = 0;
                                ptMove.Y = 0;
                                ptOriginHoriz.X = 0;
                                ptMoveHoriz.X = 0;
                            
                                // Check direction
                                if ((orientFlag == IFWOrientation.Left && ptMove.X > ptOrigin.X + dWrongDirectionThreshold) ||
                                    (orientFlag == IFWOrientation.Right && ptMove.X < ptOrigin.X - dWrongDirectionThreshold))
                                {
                                    bRightMvt = true;
                                }
                                break;
                            case IFWOrientation.Top:
                            case IFWOrientation.Bottom:
                            case IFWOrientation.Vertical:
                                // Y axis
                                ptOrigin.X = 0;
                                ptMove.X = 0;
                                ptOriginHoriz.Y = 0;
                                ptMoveHoriz.Y = 0;
                            
                                // Check direction
                                if ((orientFlag == IFWOrientation.Top && ptMove.Y > ptOrigin.Y + dWrongDirectionThreshold) ||
                                    (orientFlag == IFWOrientation.Bottom && ptMove.Y < ptOrigin.Y - dWrongDirectionThreshold))
                                {
                                    bRightMvt = true;
                                }

                                break;
                        }

                        // Compute distance
                        double fLengthMainDirection = 0;
                        double fLengthOrthoDirection = 0;

                        switch (orientFlag)
                        {
                            case IFWOrientation.TopLeft:
                            case IFWOrientation.TopRight:
                            case IFWOrientation.BottomLeft:
                            case IFWOrientation.BottomRight:
                                // Angle criteria
                                Vector vMove = (ptMove - ptOrigin);
                                double fAngleRad = 0;

                                // Compute angle
                                if (orientFlag == IFWOrientation.TopLeft)
                                {
                                    fAngleRad = Vector.AngleBetween(new Vector(-1, -1), vMove) * (Math.PI / 180); // Degrees to radians
                                }
                                else if (orientFlag == IFWOrientation.TopRight)
                                {
                                    fAngleRad = Vector.AngleBetween(new Vector(1, -1), vMove) * (Math.PI / 180); // Degrees to radians
                                }
                                else if (orientFlag == IFWOrientation.BottomLeft)
                                {
                                    fAngleRad = Vector.AngleBetween(new Vector(-1, 1), vMove) * (Math.PI / 180); // Degrees to radians
                                }
                                else if (orientFlag == IFWOrientation.BottomRight)
                                {
                                    fAngleRad = Vector.AngleBetween(new Vector(1, 1), vMove) * (Math.PI / 180); // Degrees to radians
                                }

                                // Project main and ortho direction
                                fLengthMainDirection = Math.Cos(fAngleRad) * vMove.Length;
                                fLengthOrthoDirection = Math.Abs(Math.Sin(fAngleRad)) * vMove.Length;

                                // AngleBetween returns -180..180 degrees, so a movement more than
                                // 90 degrees off the diagonal with backward length over the
                                // threshold is marked wrong.
                                if ((fAngleRad < -Math.PI / 2 || fAngleRad > Math.PI / 2) && -fLengthMainDirection > dWrongDirectionThreshold)
                                {
                                    bRightMvt = true;
                                }
                                break;
                            default:
                                // For axis flags, main is the unsigned |dx| or |dy| and ortho is
                                // the other component, so a small backward move inside the
                                // threshold still counts toward the minimum. A flag named in
                                // neither switch keeps unprojected points, so both lengths equal
                                // the full distance.
                                Vector vMoveMainDirection = (ptMove - ptOrigin);
                                Vector vMoveOrhtoDirection = (ptMoveHoriz - ptOriginHoriz);
                                fLengthMainDirection = vMoveMainDirection.Length;
                                fLengthOrthoDirection = vMoveOrhtoDirection.Length;
                                break;
                        }

                        // Sideways drift beyond the threshold rejects every flag except All.
                        if (orientFlag != IFWOrientation.All && fLengthOrthoDirection > dWrongDirectionThreshold)
                        {
                            bRightMvt = true;
                        }

                        // Example for Left with origin (100, 100), current (80, 103), minimum 10
                        // and threshold 5: no backward move, ortho 3 is within 5, and main 20
                        // exceeds 10, so the result is true. With current (95, 103), main is 5, so
                        // this flag only sets bOneGoodDirectionAchieved.
                        if (!bRightMvt)
                        {
                            bOneGoodDirectionAchieved = true;

                            if (fLengthMainDirection > dMinDisplacement)
                            {
                                bMvtInRightDirection = true;
                                // The first flag that keeps its direction and moves far enough
                                // ends the search; later flags are not examined.
                                break;
                            }
                        }
                    }
                }
            }

            if (bMvtInRightDirection)
            {
                return true;
            }
            else if (bOneGoodDirectionAchieved)
            {
                // A movement that stayed on course for some flag but is still no longer than the
                // minimum ends here.
                return false;
            }
            else
            {
                return null;
            }
        }
    }
}
