/*
 * Describes the designer's Launch application action, which runs a locally installed program. It
 * matches LaunchApplicationModel instances, bare or as the Action of a RemoteActionModel. It
 * creates an empty one for a new action and supplies the dedicated launch editor.
 */
using System;
using SellaNex.Attributes;
using SellaNex.Composer.Common.ViewModel;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    /// Class for designer global actions definition
    public class DesignLaunchApplicationActionDefinition : DesignGlobalActionDefinitionVM
    {
        public DesignLaunchApplicationActionDefinition(IIFWServicesLocator refServicesLocator) : base(refServicesLocator, "Launch application",
            "Run a locally installed third party application with or without parameters.", "Overall Experience")
        { }

        public override bool IsMatchingAction(ActionModel refActionModel)
        {
            return refActionModel is LaunchApplicationModel ||
                (refActionModel is RemoteActionModel && (refActionModel as RemoteActionModel).Action is LaunchApplicationModel);
        }

        public override ActionModel CreateAction(object objActionTarget)
        {
            // No application path or parameters are set; the new model holds only its own
            // defaults.
            var newAction = new LaunchApplicationModel();

            // For a RemotePresentationModel target, the action is wrapped with that presentation
            // as Target; otherwise it is returned as is.
            if (objActionTarget is RemotePresentationModel)
            {
                return new RemoteActionModel { Target = objActionTarget as RemotePresentationModel, Action = newAction };
            }

            return newAction;
        }

        public override IActionEditor CreateActionEditor(bool bIsRemote = false)
        {
            return new LaunchApplicationActionEditorVM(m_refServicesLocator);
        }
    }
}
