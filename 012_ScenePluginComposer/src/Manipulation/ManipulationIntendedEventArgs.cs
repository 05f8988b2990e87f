/*
 * Carries a manipulation intent in a tree event tagged with the shared ManipulationIntended
 * descriptor.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace Scene.Plugin.Composer.Manipulation
{
    public class ManipulationIntendedEventArgs : IFWTreeEventArgs
    {
        public IManipulationIntent ManipulationIntent { get; protected set; }

        /// <summary>
        /// The constructor passes this static descriptor to its base, and Manipulator registers
        /// handlers under it.
        /// </summary>
        public static IFWTreeEvent ManipulationIntendedEvent = new IFWTreeEvent("ManipulationIntended", IFWRoutingMode.Bubbling);

        public ManipulationIntendedEventArgs(IFWTreeViewModel refSource, IManipulationIntent refManipulationIntent)
            : base(ManipulationIntendedEvent, refSource)
        {
            ManipulationIntent = refManipulationIntent;
        }
    }
}
