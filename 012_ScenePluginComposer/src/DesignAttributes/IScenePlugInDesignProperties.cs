using SellaNex.Assets.Visuals;
using SellaNex.Presentation.ViewModel.Visuals.Collection;
using Scene.Plugin.Composer.Manipulation.Managers;
using Scene.Plugin.Composer.Manipulation;

namespace Scene.Plugin.Composer.DesignAttributes
{
    /// <summary>
    /// Implemented by visual types that supply their own manipulator.
    /// </summary>
    public interface IVisualManipulatorScenePlugInDesignProperties
    {
        /// <summary>
        /// Create a new VisualManipulator of type of visual.
        /// </summary>
        VisualManipulator PrepareManipulatorForVisual(IFWContainableVisualVM refContainableVisualVM);
    }

    /// <summary>
    /// Implemented by collection types that supply their own manipulation manager. The scene
    /// manager and the collection are both passed in.
    /// </summary>
    public interface ICollectionScenePlugInDesignProperties
    {
        /// <summary>
        /// Create a new CollectionManipulatorManager instance.
        /// </summary>
        CollectionManipulationManager GetManipulationManager(SceneManipulationManagerVM refSceneManipulationManager, CollectionVM refCollection);
    }
}
