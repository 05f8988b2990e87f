/*
 * Produces a new visual manipulator of type T for a containable visual view model; each call
 * constructs a fresh instance and initializes it with that visual before returning it.
 */
using Scene.Plugin.Composer.Manipulation;
using SellaNex.Assets.Visuals;

namespace Scene.Plugin.Composer.DesignAttributes
{
    public class VisualManipulatorScenePlugInDesignProperties<T> : IVisualManipulatorScenePlugInDesignProperties where T : VisualManipulator, new()
    {
        #region Functions

        /// <summary>
        /// Prepare the manipulator.
        /// </summary>
        /// <param name="refContainableVisualVM"></param>
        /// <returns></returns>
        public VisualManipulator PrepareManipulatorForVisual(IFWContainableVisualVM refContainableVisualVM)
        {
            T manip = new T();
            manip.Initialize(refContainableVisualVM);
            return manip;
        }

        #endregion
    }
}
