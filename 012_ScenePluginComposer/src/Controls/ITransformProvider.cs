/*
 * Maps adorner anchor or absolute positions to points, which may be null, and to rotation angles
 * given as doubles.
 */
using System.Windows;
using System.Windows.Controls;

namespace Scene.Plugin.Composer.Controls
{
    public interface ITransformProvider
    {
        Point? TransformPosition(AdornerAnchorPosition refPosition);
        Point? TransformPosition(AdornerAbsolutePosition refAdornerAbsolutePosition);

        double TransformRotation(AdornerAnchorPosition refAdornerAnchorPosition);
        double TransformRotation(AdornerAbsolutePosition refAdornerAbsolutePosition);
    }
}
