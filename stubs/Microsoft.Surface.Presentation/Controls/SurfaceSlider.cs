// Stands in for Microsoft.Surface.Presentation.Controls.SurfaceSlider (Microsoft Surface SDK 2.0):
// the WPF slider, which takes touch itself in WPF 4.
using System.Windows.Controls;

namespace Microsoft.Surface.Presentation.Controls
{
    public class SurfaceSlider : Slider
    {
    }
}
