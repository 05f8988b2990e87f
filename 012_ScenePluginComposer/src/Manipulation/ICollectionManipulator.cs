using Scene.Plugin.Composer.Manipulation.Managers;
using SellaNex.Presentation.ViewModel.Visuals.Collection;

namespace Scene.Plugin.Composer.Manipulation
{
    /// <summary>
    /// Interface for collection which do not handle their item manipulators, for instance Polygon and Polyline.
    /// </summary>
    public interface ICollectionManipulator
    {
        /// <summary>
        /// Manager that handles the item manipulators for the collection.
        /// </summary>
        CollectionManipulationManager CollectionManager { get; set; }
    }
}
