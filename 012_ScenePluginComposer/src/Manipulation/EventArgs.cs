using SellaNex.MVVM.ViewModel.TreeViewModel;
using Scene.Plugin.Composer.Manipulation.Managers;



namespace Scene.Plugin.Composer.Manipulation
{
    /// <summary>
    /// Common read-only view of selection and edit state, shared by the selection and edition
    /// notices so either can carry any manipulator kind.
    /// </summary>
    public partial interface ISelectableManipulator
    {
        #region Properties

        /// <summary>
        /// Property indicating if Manipulator object is in Edit mode (allowed to change its parameters, ...)
        /// </summary>
        bool IsEdited
        {
            get;
        }

        /// <summary>
        /// Property indicating if Manipulator object is active (allowed to be manipulated by the user) when the zone and the target are activated
        /// </summary>
        bool IsSelected
        {
            get;
        }

        #endregion
    }

    #region Event args

    /// <summary>
    /// Indicates that a manipulator has been added.
    /// Contains the added manipulator and the object that has requested the addition of the manipulator.
    /// </summary>
    public class ManipulatorAddedEventArgs : IFWTreeEventArgs
    {
        /// <summary>
        /// Routed directly, so only the target handler receives it; the name string identifies the
        /// event and should stay unique among these notices.
        /// </summary>
        public static IFWTreeEvent ManipulatorAddedEvent = new IFWTreeEvent("ManipulatorAdded", IFWRoutingMode.Direct);
        public Manipulator Manipulator { get; protected set; }
        /// <summary>
        /// Tells listeners whether this addition was the one a requester was waiting for, as
        /// opposed to an unsolicited addition.
        /// </summary>
        public bool IsAwaitedManipulator { get; protected set; }


        public ManipulatorAddedEventArgs(IFWTreeViewModel refSource, Manipulator refManipulator, bool bIsAwaitedManipulator)
            : base(ManipulatorAddedEvent, refSource)
        {
            Manipulator = refManipulator;
            IsAwaitedManipulator = bIsAwaitedManipulator;
        }
    }


    /// <summary>
    /// Indicates that a manipulator has been removed.
    /// Contains the removed manipulator and the object that has requested the deletion of the manipulator.
    /// </summary>
    public class ManipulatorRemovedEventArgs : IFWTreeEventArgs
    {
        /// <summary>
        /// Shared static event descriptor; every removal notice refers to this same instance.
        /// </summary>
        public static IFWTreeEvent ManipulatorRemovedEvent = new IFWTreeEvent("ManipulatorRemoved", IFWRoutingMode.Direct);
        public Manipulator Manipulator { get; protected set; }


        public ManipulatorRemovedEventArgs(IFWTreeViewModel refSource, Manipulator refManipulator)
            : base(ManipulatorRemovedEvent, refSource)
        {
            Manipulator = refManipulator;
        }
    }

    /// <summary>
    /// Indicates that a manipulator is selected (i.e IsSelected property of the manipulator is changed).
    /// Contains the manipulator selected or unselected and the object that has changed the state.
    /// </summary>
    public class ManipulatorIsSelectedChangedEventArgs : IFWTreeEventArgs
    {
        /// <summary>
        /// Raised whenever IsSelected changes, in both directions, so listeners must read the flag
        /// instead of assuming selection.
        /// </summary>
        public static IFWTreeEvent ManipulatorIsSelectedChangedEvent = new IFWTreeEvent("ManipulatorIsSelectedChanged", IFWRoutingMode.Direct);
        /// <summary>
        /// Typed as the selection interface rather than a concrete manipulator, so only IsSelected
        /// and IsEdited are reachable without a cast.
        /// </summary>
        public ISelectableManipulator VisualManipulator { get; protected set; }


        public ManipulatorIsSelectedChangedEventArgs(IFWTreeViewModel refSource, ISelectableManipulator refManipulator)
            : base(ManipulatorIsSelectedChangedEvent, refSource)
        {
            VisualManipulator = refManipulator;
        }
    }

    /// <summary>
    /// Indicates that a manipulator is edited (i.e IsEdited property of the manipulator is changed).
    /// Contains the manipulator edited or not and the object that has changed the state.
    /// </summary>
    public class ManipulationManagerIsEditedChangedEventArgs : IFWTreeEventArgs
    {
        /// <summary>
        /// Despite the manager in its name, this notice carries the selectable manipulator whose
        /// IsEdited changed, in either direction.
        /// </summary>
        public static IFWTreeEvent ManipulationManagerIsEditedChangedEvent = new IFWTreeEvent("ManipulationManagerIsEditedChanged", IFWRoutingMode.Direct);
        public ISelectableManipulator VisualManipulator { get; protected set; }


        public ManipulationManagerIsEditedChangedEventArgs(IFWTreeViewModel refSource, ISelectableManipulator refManipulator)
            : base(ManipulationManagerIsEditedChangedEvent, refSource)
        {
            VisualManipulator = refManipulator;
        }
    }

    /// <summary>
    /// Indicates that the edition of a manipulation manager is requested.
    /// Contains the manipulation manager to edit and the object that has requested the edition.
    /// </summary>
    public class ManipulationManagerEditionRequestedEventArgs : IFWTreeEventArgs
    {
        /// <summary>
        /// A request to enter editing, not a state change; the edit flag changes only if a listener
        /// acts on it.
        /// </summary>
        public static IFWTreeEvent ManipulationManagerEditionRequestedEvent = new IFWTreeEvent("ManipulationManagerEditionRequested", IFWRoutingMode.Direct);
        public ManipulationManager ManipulationManager { get; protected set; }


        public ManipulationManagerEditionRequestedEventArgs(IFWTreeViewModel refSource, ManipulationManager refManipulator)
            : base(ManipulationManagerEditionRequestedEvent, refSource)
        {
            ManipulationManager = refManipulator;
        }
    }

    #endregion
}
