/*
 * Describes the designer's Go to Scene action, a navigation to the scene chosen in its Target
 * parameter. It matches NavigateModel instances of type Normal, bare or inside a
 * RemoteActionModel, and creates them with a zoom-in default. It is the only navigation definition
 * here that gives its editor extra options.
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
    public class DesignGoToSpaceActionDefinition : DesignGlobalActionDefinitionVM
    {
        public DesignGoToSpaceActionDefinition(IIFWServicesLocator refServicesLocator) : base(refServicesLocator, "Go to Scene",
            "Go to the scene specified in the Target parameter.", "Scene-to-Scene Navigation")
        {
            Arguments.Add(new DesignNavigateDurationActionArgumentDefinitionVM(m_refServicesLocator));
        }

        public override bool IsMatchingAction(ActionModel refActionModel)
        {
            // Type Normal is the one navigation type not claimed by the Next, Previous, Forward or
            // Backward definitions.
            return (refActionModel is NavigateModel && (refActionModel as NavigateModel).Type == NavigationType.Normal) ||
                (refActionModel is RemoteActionModel && (refActionModel as RemoteActionModel).Action is NavigateModel &&
                ((refActionModel as RemoteActionModel).Action as NavigateModel).Type == NavigationType.Normal);
        }

        public override ActionModel CreateAction(object objActionTarget)
        {
            var newAction = new NavigateModel();
            newAction.Type = NavigationType.Normal;
            // No destination is set on creation; the 300 ms zoom-in is the only default.
            newAction.Transition = new ZoomInTransitionModel { Duration = TimeSpan.FromMilliseconds(300) };

            if (objActionTarget is RemotePresentationModel)
            {
                return new RemoteActionModel { Target = objActionTarget as RemotePresentationModel, Action = newAction };
            }

            return newAction;
        }

        public override IActionEditor CreateActionEditor(bool bIsRemote = false)
        {
            // Passes true and the caller's remote flag, so the editor can differ for remote
            // actions.
            return new NavigateActionEditorVM(m_refServicesLocator, true, bIsRemote);
        }
    }
}
