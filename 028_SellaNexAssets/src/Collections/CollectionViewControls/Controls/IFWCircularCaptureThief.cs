using System;
using System.Windows;
using SellaNex.Controls.Common;

namespace SellaNex.Assets.Collections.CollectionViewControls.Controls
{
    /// <summary>
    /// Capture thief of the circular scroll viewer: the viewer scrolls by turning around its centre,
    /// so a child's contact is taken over once it has moved far enough along the circle, and left
    /// to the child when it moves along the radius first.
    /// </summary>
    public class IFWCircularCaptureThief : IFWCaptureThief
    {
        private readonly IFWCircularScrollViewer m_refScrollViewer;

        public IFWCircularCaptureThief(IFWCircularScrollViewer refOwner)
            : base(refOwner)
        {
            m_refScrollViewer = refOwner;
        }

        protected override bool? CheckStealMovement(DependencyObject refCaptured, Point ptOrigin, Point ptCurrent)
        {
            Point ptCenter = new Point(m_refScrollViewer.ActualWidth / 2, m_refScrollViewer.ActualHeight / 2);
            double dRadiusOrigin = (ptOrigin - ptCenter).Length;
            double dRadiusCurrent = (ptCurrent - ptCenter).Length;

            double dAngle = Math.Abs(m_refScrollViewer.CalculateAngle(ptCurrent) - m_refScrollViewer.CalculateAngle(ptOrigin));
            if (dAngle > 180)
                dAngle = 360 - dAngle;
            double dArcLength = dAngle * Math.PI / 180 * Math.Max(dRadiusOrigin, dRadiusCurrent);

            if (dArcLength >= GetParentStealCaptureRadiusThreshold(refCaptured))
                return true;
            if (Math.Abs(dRadiusCurrent - dRadiusOrigin) >= GetParentStealCaptureWrongDirectionThreshold(refCaptured))
                return null;
            return false;
        }
    }
}
