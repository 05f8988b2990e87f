/*
 * Two event-argument types that carry an IManipulationIntent through the view-model tree, one for
 * when a manipulation starts and one for when it completes. Each constructor passes its type's
 * shared static event descriptor and the source node to the base. Both descriptors are created
 * with bubbling routing.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System.Windows;

namespace Scene.Plugin.Composer.Manipulation
{
    public class ManipulationStartedEventArgs
        : IFWTreeEventArgs
    {
        #region Properties
        /// <summary>
        /// Assigned only by the constructor or subclasses.
        /// </summary>
        public IManipulationIntent ManipulationIntent { get; protected set; }
        #endregion

        #region Constructor
        public ManipulationStartedEventArgs(IFWTreeViewModel refSource, IManipulationIntent refManipulationIntent) : base(ManipulationStartedEvent, refSource)
        {
            ManipulationIntent = refManipulationIntent;
        }
        #endregion

        #region Manipulation events

        /// <summary>
        /// One descriptor is shared by every instance of these args, so handlers can match on this
        /// field.
        /// </summary>
        public static IFWTreeEvent ManipulationStartedEvent = new IFWTreeEvent("ManipulationStarted", IFWRoutingMode.Bubbling);
        #endregion
    }

    public class ManipulationCompletedEventArgs
        : IFWTreeEventArgs
    {
        #region Properties
        public IManipulationIntent ManipulationIntent { get; protected set; }
        #endregion

        #region Constructor
        public ManipulationCompletedEventArgs(IFWTreeViewModel refSource, IManipulationIntent refManipulationIntent) : base(ManipulationCompletedEvent, refSource)
        {
            ManipulationIntent = refManipulationIntent;
        }
        #endregion

        #region Manipulation events

        public static IFWTreeEvent ManipulationCompletedEvent = new IFWTreeEvent("ManipulationCompleted", IFWRoutingMode.Bubbling);
        #endregion
    }   
}
