using System.Windows.Controls;

namespace Scene.Plugin.Composer.View
{
    /// <summary>
    /// View of the scene panel; the zoom control inside it hooks the mouse on this ancestor.
    /// </summary>
    public class SceneControl : UserControl
    {
        /// <summary>
        /// Gets the manipulation manager of the scene panel shown by this view.
        /// </summary>
        public SceneManipulationManagerVM SceneManipulationManager
        {
            get
            {
                ScenePanelVM refScenePanel = DataContext as ScenePanelVM;
                return refScenePanel != null ? refScenePanel.SceneManipulationManager : null;
            }
        }
    }
}
