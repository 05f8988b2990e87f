/*
 * Describes the designer's Call URL action, which sends a GET request. It recognizes
 * CallUrlActionModel instances, creates new ones and supplies their editor. As with the other
 * global actions, a RemotePresentationModel target makes the new action travel inside a
 * RemoteActionModel.
 */
using System;
using SellaNex.Attributes;
using SellaNex.Composer.Common.ViewModel;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    /// Class for designer global actions definition
    public class DesignCallUrlActionDefinition : DesignGlobalActionDefinitionVM
    {
        public DesignCallUrlActionDefinition(IIFWServicesLocator refServicesLocator) : base(refServicesLocator, "Call URL", "Send a GET request to the specified URL.",
            "Overall Experience")
        { }

        public override bool IsMatchingAction(ActionModel refActionModel)
        {
            // Matches any CallUrlActionModel, bare or wrapped as a remote action's Action,
            // whatever its URL holds.
            return refActionModel is CallUrlActionModel ||
                (refActionModel is RemoteActionModel && (refActionModel as RemoteActionModel).Action is CallUrlActionModel);
        }

        public override ActionModel CreateAction(object objActionTarget)
        {
            var newAction = new CallUrlActionModel();
            // The URL starts as an explicit value holding only the scheme prefix, for the user to
            // complete.
            newAction.Url = new ValuePropertyValueModel
                                {
                                    ExplicitValue = "http://"
                                };

            // Only a remote presentation target causes wrapping; null or any other target returns
            // the bare action.
            if (objActionTarget is RemotePresentationModel)
            {
                return new RemoteActionModel { Target = objActionTarget as RemotePresentationModel, Action = newAction };
            }

            return newAction;
        }

        public override IActionEditor CreateActionEditor(bool bIsRemote = false)
        {
            return new CallUrlActionEditorVM(m_refServicesLocator);
        }
    }
}
