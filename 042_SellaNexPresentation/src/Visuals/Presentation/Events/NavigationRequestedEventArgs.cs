/*
 * Event arguments for a navigation request, raised through the view-model tree as
 * PresentationVM.NavigationRequestedEvent. They carry the kind of navigation, the name of the
 * target screen and the transition to play. The constructor fixes all three, since their setters
 * are protected.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Transitions.ScreenTransitions;

namespace SellaNex.Presentation.Visuals.Presentation.Events
{
    public class NavigationRequestedEventArgs : IFWTreeEventArgs
    {
        public string TargetScreenName { get; protected set; }

        public AbstractScreenTransition ScreenTransition { get; protected set; }

        public NavigationType NavigationType { get; protected set; }

        public NavigationRequestedEventArgs(IFWTreeViewModel refTreeViewModel, NavigationType refNavigationType, string strTargetScreenName, AbstractScreenTransition refScreenTransition) : base(PresentationVM.NavigationRequestedEvent, refTreeViewModel)
        {
            TargetScreenName = strTargetScreenName;
            ScreenTransition = refScreenTransition;
            NavigationType = refNavigationType;
        }
    }
}
