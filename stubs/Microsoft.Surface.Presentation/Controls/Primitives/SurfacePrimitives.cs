// Stands in for Microsoft.Surface.Presentation.Controls.Primitives (Microsoft Surface SDK 2.0): the
// WPF primitives, which take touch themselves in WPF 4, without Surface styling.
using System.Windows.Controls.Primitives;

namespace Microsoft.Surface.Presentation.Controls.Primitives
{
    public class SurfaceRepeatButton : RepeatButton
    {
    }

    public class SurfaceScrollBar : ScrollBar
    {
    }

    public class SurfaceThumb : Thumb
    {
    }

    public class SurfaceToggleButton : ToggleButton
    {
    }
}
