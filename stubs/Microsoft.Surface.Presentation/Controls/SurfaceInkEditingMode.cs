// Stands in for Microsoft.Surface.Presentation.Controls.SurfaceInkEditingMode of the Microsoft
// Surface SDK 2.0: what a SurfaceInkCanvas does with contacts (ink, erase, nothing).
namespace Microsoft.Surface.Presentation.Controls
{
    public enum SurfaceInkEditingMode
    {
        None,
        Ink,
        EraseByPoint,
        EraseByStroke
    }
}
