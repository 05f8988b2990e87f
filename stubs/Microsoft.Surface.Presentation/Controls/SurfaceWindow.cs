// Stands in for Microsoft.Surface.Presentation.Controls.SurfaceWindow (Microsoft Surface SDK 2.0):
// the top-level window of a Surface application, a plain WPF window here.
using System.Windows;

namespace Microsoft.Surface.Presentation.Controls
{
    public class SurfaceWindow : Window
    {
    }
}
