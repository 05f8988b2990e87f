/*
 * Describes the designer's Exit action, which closes the experience. It matches ExitModel
 * instances, bare or inside a RemoteActionModel, creates new ones, and edits them with the default
 * action editor.
 */
using SellaNex.Attributes;
using SellaNex.Composer.Common.ViewModel;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    /// Class for designer global actions definition
    public class DesignExitActionDefinition : DesignGlobalActionDefinitionVM
    {
        public DesignExitActionDefinition(IIFWServicesLocator refServicesLocator) : base(refServicesLocator, "Exit", "Close the TelveFen Experience.",
            "Overall Experience")
        { }

        public override bool IsMatchingAction(ActionModel refActionModel)
        {
            return refActionModel is ExitModel ||
                (refActionModel is RemoteActionModel && (refActionModel as RemoteActionModel).Action is ExitModel);
        }

        public override ActionModel CreateAction(object objActionTarget)
        {
            // No property is set on the new ExitModel before it is returned or wrapped.
            var newAction = new ExitModel();

            // A RemotePresentationModel target wraps the action with that presentation as Target;
            // any other target, including null, gets it unwrapped.
            if (objActionTarget is RemotePresentationModel)
            {
                return new RemoteActionModel { Target = objActionTarget as RemotePresentationModel, Action = newAction };
            }

            return newAction;
        }

        public override IActionEditor CreateActionEditor(bool bIsRemote = false)
        {
            return new DefaultActionEditorVM(m_refServicesLocator);
        }
    }
}
