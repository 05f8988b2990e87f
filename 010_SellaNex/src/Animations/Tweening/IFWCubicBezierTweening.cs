/*
 * Easing curve defined as a cubic Bezier from (0,0) to (1,1) with two control points. Tween solves
 * x(t) = progress for t by Newton's method, then returns y(t).
 */
using System;

namespace SellaNex.Animations.Tweening
{
    public abstract class IFWCubicBezierTweening : IFWTweening
    {
        protected double m_dX1 = 0.25;
        protected double m_dY1 = 0.25;
        protected double m_dX2 = 0.75;
        protected double m_dY2 = 0.75;


        public IFWCubicBezierTweening(double dX1, double dY1, double dX2, double dY2)
        {
            m_dX1 = dX1;
            m_dY1 = dY1;
            m_dX2 = dX2;
            m_dY2 = dY2;

            // Power-basis coefficients, so x(t) = ax t³ + bx t² + cx t, which BezierX evaluates in
            // Horner form; the y coefficients work the same way.
            m_dCx = 3 * m_dX1;
            m_dBx = 3 * (m_dX2 - m_dX1) - m_dCx;
            m_dAx = 1 - m_dCx - m_dBx;

            m_dCy = 3 * m_dY1;
            m_dBy = 3 * (m_dY2 - m_dY1) - m_dCy;
            m_dAy = 1 - m_dCy - m_dBy;
        }

        protected double BezierX(double dProgress)
        {
            return dProgress * (m_dCx + dProgress * (m_dBx + dProgress * m_dAx));
        }

        protected double BezierY(double dProgress)
        {
            return dProgress * (m_dCy + dProgress * (m_dBy + dProgress * m_dAy));
        }

        protected double FindXForProgress(double dProgress)
        {
            // Newton iteration starting from t = progress, at most five steps, stopping once x(t)
            // is within 0.001. E.g. control points (0.25,0.25) and (0.75,0.75) give cx 0.75, bx
            // 0.75, ax -0.5; x(0.5) = 0.5, so progress 0.5 stops at once and Tween returns 0.5.
            double t = dProgress;
            int nNbIteration;
            double error = 0;
            for (nNbIteration = 0; nNbIteration < 5; nNbIteration++)
            {
                error = BezierX(t) - dProgress;
                if (Math.Abs(error) < 0.001)
                    break;
                t = t - error / ComputeXDerivate(t);
            }
            return t;
        }

        protected double ComputeXDerivate(double dT)
        {
            return m_dCx + dT * (2 * m_dBx + dT * 3 * m_dAx);
        }

        public override double Tween(double dProgress)
        {
            return BezierY(FindXForProgress(dProgress));
        }

        protected double m_dAx;
        protected double m_dAy;

        protected double m_dBx;
        protected double m_dBy;

        protected double m_dCx;
        protected double m_dCy;
    }
}
