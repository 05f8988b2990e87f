/*
 * Positions for adorners, each holding a computed screen point and rotation. The absolute variant
 * gets both from an ITransformProvider on each call, or only once when IsShared is set. The return
 * value tells the caller whether a screen point is available.
 */
using System.Windows;

namespace Scene.Plugin.Composer.Controls
{
    public abstract class AdornerPosition
    {
        public bool IsShared;
        public Point? ScreenPosition;
        public double ScreenRotation;
        public AdornerPosition()
        {
            IsShared = false;
        }
        public abstract bool UpdateScreenPosition(ITransformProvider refTransformProvider);
    }

    public class AdornerAbsolutePosition : AdornerPosition
    {
        public double XPosition;
        public double YPosition;
        public double Rotation;

        public AdornerAbsolutePosition(double dXPosition, double dYPosition, double dXOffset = 0, double dYOffset = 0)
        {
        }

        public override bool UpdateScreenPosition(ITransformProvider refTransformProvider)
        {
            // A shared position is computed only while ScreenPosition is null, so setting it back
            // to null makes the next call recompute it.
            if (IsShared)
            {
                if (ScreenPosition == null)
                {
                    ScreenPosition = refTransformProvider.TransformPosition(this);
                    ScreenRotation = refTransformProvider.TransformRotation(this);
                }
            } else
            {
                ScreenPosition = refTransformProvider.TransformPosition(this);
                ScreenRotation = refTransformProvider.TransformRotation(this);
            }
            // False when the provider produced no point, for example for a shared position whose
            // transform returned null.
            return ScreenPosition != null;
        }
    }
}
