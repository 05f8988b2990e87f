/*
 * Carries the ISelectableManipulator passed to the constructor in a tree event of the
 * ManipulatorSelectionRequested kind.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace Scene.Plugin.Composer.Manipulation
{
    public class ManipulatorSelectionRequestedEventArgs : IFWTreeEventArgs
    {
        public ISelectableManipulator VisualManipulator { get; protected set; }
        /// <summary>
        /// Static descriptor shared by all instances, declared with Bubbling routing, and passed by
        /// every constructor call to the base.
        /// </summary>
        public static IFWTreeEvent ManipulatorSelectionRequestedEvent = new IFWTreeEvent("ManipulatorSelectionRequested", IFWRoutingMode.Bubbling);

        public ManipulatorSelectionRequestedEventArgs(IFWTreeViewModel refSource, ISelectableManipulator refManipulator)
            : base(ManipulatorSelectionRequestedEvent, refSource)
        {
            VisualManipulator = refManipulator;
        }
    }
}
