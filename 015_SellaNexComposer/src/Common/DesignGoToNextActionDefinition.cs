/*
 * Describes the designer's Next action, which moves to the next scene. It matches NavigateModel
 * instances whose Type is Next, whether local or the Action of a RemoteActionModel. It builds new
 * ones with a vertical slide transition and edits them with the shared navigation editor.
 */
using System;
using SellaNex.Attributes;
using SellaNex.Composer.Common.ViewModel;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.Presentation.Model.Transitions;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    /// Class for designer global actions definition
    public class DesignGoToNextActionDefinition : DesignGlobalActionDefinitionVM
    {
        public DesignGoToNextActionDefinition(IIFWServicesLocator refServicesLocator) : base(refServicesLocator, "Next", "Go to the next scene.",
            "Scene-to-Scene Navigation")
        {
            Arguments.Add(new DesignNavigateDurationActionArgumentDefinitionVM(m_refServicesLocator));
        }

        public override bool IsMatchingAction(ActionModel refActionModel)
        {
            // A NavigateModel of any other type, such as Previous, returns false, so each
            // navigation definition claims only its own type.
            return (refActionModel is NavigateModel && (refActionModel as NavigateModel).Type == NavigationType.Next) ||
                (refActionModel is RemoteActionModel && (refActionModel as RemoteActionModel).Action is NavigateModel &&
                ((refActionModel as RemoteActionModel).Action as NavigateModel).Type == NavigationType.Next);
        }

        public override ActionModel CreateAction(object objActionTarget)
        {
            var newAction = new NavigateModel();
            newAction.Type = NavigationType.Next;
            // The default transition slides down to up over 300 ms, the reverse of the Previous
            // action's default.
            newAction.Transition = new SlideTransitionModel { Direction = DirectionEnumType.DownToUp, Duration = TimeSpan.FromMilliseconds(300) };

            // Wraps only when the target is a RemotePresentationModel; null falls through to the
            // bare action.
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
