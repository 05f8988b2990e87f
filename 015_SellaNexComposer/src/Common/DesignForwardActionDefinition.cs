/*
 * Describes the designer's Forward action, the counterpart of Backward. It recognizes forward
 * navigations in navigation history, creates new ones with a default transition, and edits them
 * with the navigation editor. Matching and creation cover both the local NavigateModel and one
 * wrapped in a RemoteActionModel.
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
    public class DesignForwardActionDefinition : DesignGlobalActionDefinitionVM
    {
        public DesignForwardActionDefinition(IIFWServicesLocator refServicesLocator) : base(refServicesLocator, "Forward", "Go forward in navigation history.",
            "Scene-to-Scene Navigation", "Navigation history")
        {
            Arguments.Add(new DesignNavigateDurationActionArgumentDefinitionVM(m_refServicesLocator));
        }

        public override bool IsMatchingAction(ActionModel refActionModel)
        {
            // Every navigation definition builds a NavigateModel, so only the Type field tells
            // them apart. Here it must be Forward, either directly or inside a remote action.
            return (refActionModel is NavigateModel && (refActionModel as NavigateModel).Type == NavigationType.Forward) ||
                (refActionModel is RemoteActionModel && (refActionModel as RemoteActionModel).Action is NavigateModel &&
                ((refActionModel as RemoteActionModel).Action as NavigateModel).Type == NavigationType.Forward);
        }

        public override ActionModel CreateAction(object objActionTarget)
        {
            var newAction = new NavigateModel();
            newAction.Type = NavigationType.Forward;
            // Defaults to a 300 ms zoom-in, mirroring the zoom-out used by Backward.
            newAction.Transition = new ZoomInTransitionModel { Duration = TimeSpan.FromMilliseconds(300) };

            if (objActionTarget is RemotePresentationModel)
            {
                return new RemoteActionModel { Target = objActionTarget as RemotePresentationModel, Action = newAction };
            }

            return newAction;
        }

        public override IActionEditor CreateActionEditor(bool bIsRemote = false)
        {
            // The navigation editor is built without the extra arguments that Go to Scene passes.
            return new NavigateActionEditorVM(m_refServicesLocator);
        }
    }
}
