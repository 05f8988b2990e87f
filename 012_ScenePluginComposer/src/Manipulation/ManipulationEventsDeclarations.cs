/*
 * Declares the delegate signatures for manipulator and manipulation manager events; each handler
 * receives the raising tree view model as its source plus a dedicated event-args type.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace Scene.Plugin.Composer.Manipulation
{
    /// <summary>
    /// Added, removed and selection handlers concern manipulators; the edition handlers concern
    /// manipulation managers.
    /// </summary>
    public delegate void ManipulatorAddedEventHandler(IFWTreeViewModel refSource, ManipulatorAddedEventArgs refArgs);
    public delegate void ManipulatorRemovedEventHandler(IFWTreeViewModel refSource, ManipulatorRemovedEventArgs refArgs);
    public delegate void ManipulatorIsSelectedChangedEventHandler(IFWTreeViewModel refSource, ManipulatorIsSelectedChangedEventArgs refArgs);
    public delegate void ManipulatorSelectionRequestedEventHandler(IFWTreeViewModel refSource, ManipulatorSelectionRequestedEventArgs refArgs);
    public delegate void ManipulationManagerEditionRequestedEventHandler(IFWTreeViewModel refSource, ManipulationManagerEditionRequestedEventArgs refArgs);
    public delegate void ManipulationManagerIsEditedChangedEventHandler(IFWTreeViewModel refSource, ManipulationManagerIsEditedChangedEventArgs refArgs);
    /// <summary>
    /// Started, intended and completed match the three manipulation steps a manipulation intent
    /// client handles.
    /// </summary>
    public delegate void ManipulationStartedEventHandler(IFWTreeViewModel refSource, ManipulationStartedEventArgs refArgs);
    public delegate void ManipulationIntendedEventHandler(IFWTreeViewModel refSource, ManipulationIntendedEventArgs refArgs);
    public delegate void ManipulationCompletedEventHandler(IFWTreeViewModel refSource, ManipulationCompletedEventArgs refArgs);
}
