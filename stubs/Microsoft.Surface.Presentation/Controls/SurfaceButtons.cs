// Stands in for the button controls of Microsoft.Surface.Presentation.Controls (Microsoft Surface
// SDK 2.0): the WPF buttons, which take touch themselves in WPF 4, without Surface styling.
using System.Windows.Controls;

namespace Microsoft.Surface.Presentation.Controls
{
    public class SurfaceButton : Button
    {
    }

    public class SurfaceCheckBox : CheckBox
    {
    }

    public class SurfaceRadioButton : RadioButton
    {
    }
}
