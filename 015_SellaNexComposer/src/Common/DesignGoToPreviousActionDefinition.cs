/*
 * Describes the designer's Previous action, which moves to the previous scene. It recognizes
 * NavigateModel instances with Type Previous, bare or wrapped in a RemoteActionModel. It creates
 * new ones with a default slide transition and edits them with the navigation editor.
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
    public class DesignGoToPreviousActionDefinition : DesignGlobalActionDefinitionVM
    {
        public DesignGoToPreviousActionDefinition(IIFWServicesLocator refServicesLocator) : base(refServicesLocator, "Previous", "Go to the previous scene.",
            "Scene-to-Scene Navigation")
        {
            // Adds the navigation duration argument definition shared with the other navigation
            // actions.
            Arguments.Add(new DesignNavigateDurationActionArgumentDefinitionVM(m_refServicesLocator));
        }

        public override bool IsMatchingAction(ActionModel refActionModel)
        {
            // Both branches check Type. A remote wrapper whose Action is not a NavigateModel fails
            // the is test before the cast is used.
            return (refActionModel is NavigateModel && (refActionModel as NavigateModel).Type == NavigationType.Previous) ||
                (refActionModel is RemoteActionModel && (refActionModel as RemoteActionModel).Action is NavigateModel &&
                ((refActionModel as RemoteActionModel).Action as NavigateModel).Type == NavigationType.Previous);
        }

        public override ActionModel CreateAction(object objActionTarget)
        {
            var newAction = new NavigateModel();
            newAction.Type = NavigationType.Previous;
            // Slides up to down over 300 ms by default, the opposite of Next.
            newAction.Transition = new SlideTransitionModel { Direction = DirectionEnumType.UpToDown, Duration = TimeSpan.FromMilliseconds(300) };

            if (objActionTarget is RemotePresentationModel)
            {
                return new RemoteActionModel { Target = objActionTarget as RemotePresentationModel, Action = newAction };
            }

            return newAction;
        }

        /// <summary>
        /// The remote flag is not forwarded to the editor here.
        /// </summary>
        public override IActionEditor CreateActionEditor(bool bIsRemote = false)
        {
            return new NavigateActionEditorVM(m_refServicesLocator);
        }
    }
}
