using System.Windows.Controls;

namespace Scene.Plugin.Composer.View
{
    /// <summary>
    /// View of the scene panel; the zoom control inside it hooks the mouse on this ancestor.
    /// </summary>
    public class SceneControl : UserControl
    {
    }
}
