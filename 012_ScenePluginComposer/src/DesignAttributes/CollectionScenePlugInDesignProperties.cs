/*
 * Creates a new collection manipulation manager of type T on each call that supplies a collection,
 * initializing it with the collection's services locator, the given scene manager and the
 * collection before returning it.
 */
using Scene.Plugin.Composer.Manipulation.Managers;
using SellaNex.Presentation.ViewModel.Visuals.Collection;

namespace Scene.Plugin.Composer.DesignAttributes
{
    public class CollectionScenePlugInDesignProperties<T> : ICollectionScenePlugInDesignProperties where T : CollectionManipulationManager, new()
    {
        #region Functions

        /// <summary>
        /// Return the collection manipulation manager 
        /// </summary>
        /// <param name="refSceneManipulationManager"></param>
        /// <param name="refCollection"></param>
        /// <returns></returns>
        public CollectionManipulationManager GetManipulationManager(SceneManipulationManagerVM refSceneManipulationManager, CollectionVM refCollection)
        {
            if (refCollection != null)
            {
                T manip = new T();
                manip.Initialize(refCollection.ServicesLocator, refSceneManipulationManager, refCollection);
                return manip;
            }

            // With no collection there is nothing to initialize from, so callers receive null and
            // must check for it.
            return null;
        }

        #endregion
    }
}
