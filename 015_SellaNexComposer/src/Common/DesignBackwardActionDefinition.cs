/*
 * Describes the designer's Backward navigation action. It recognizes existing backward
 * navigations, builds new ones with a default transition, and picks the editor used to change
 * them. Both matching and creation handle a local action and the same action wrapped in a
 * RemoteActionModel for a remote presentation.
 */
using System;
using SellaNex.Attributes;
using SellaNex.Composer.Common.ViewModel;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.Presentation.Model.Transitions;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    /// Class for designer global actions definition
    public class DesignBackwardActionDefinition : DesignGlobalActionDefinitionVM
    {
        public DesignBackwardActionDefinition(IIFWServicesLocator refServicesLocator) : base(refServicesLocator, "Backward", "Go backward in navigation history.",
            "Scene-to-Scene Navigation", "Navigation history")
        {
            // Adds an argument definition to the Arguments list, built with the same services
            // locator.
            Arguments.Add(new DesignNavigateDurationActionArgumentDefinitionVM(m_refServicesLocator));
        }

        public override bool IsMatchingAction(ActionModel refActionModel)
        {
            // True for a backward NavigateModel, whether bare or as the Action of a
            // RemoteActionModel; a remote Next navigation, for example, gives false.
            return (refActionModel is NavigateModel && (refActionModel as NavigateModel).Type == NavigationType.Backward) ||
                (refActionModel is RemoteActionModel && (refActionModel as RemoteActionModel).Action is NavigateModel &&
                ((refActionModel as RemoteActionModel).Action as NavigateModel).Type == NavigationType.Backward);
        }

        public override ActionModel CreateAction(object objActionTarget)
        {
            var newAction = new NavigateModel();
            newAction.Type = NavigationType.Backward;
            // New actions start with a 300 ms zoom-out transition.
            newAction.Transition = new ZoomOutTransitionModel() { Duration = TimeSpan.FromMilliseconds(300) };

            // Any other target, including null, yields the bare navigation.
            if (objActionTarget is RemotePresentationModel)
            {
                return new RemoteActionModel { Target = objActionTarget as RemotePresentationModel, Action = newAction };
            }

            return newAction;
        }

        public override IActionEditor CreateActionEditor(bool bIsRemote = false)
        {
            return new NavigateActionEditorVM(m_refServicesLocator);
        }
    }
}
