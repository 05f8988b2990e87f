// Stands in for Microsoft.Surface.Presentation.Controls.SurfaceInkCanvas (Microsoft Surface SDK
// 2.0): the WPF ink canvas, which takes touch as stylus input itself in WPF 4.
using System.Windows.Controls;

namespace Microsoft.Surface.Presentation.Controls
{
    public class SurfaceInkCanvas : InkCanvas
    {
    }
}
