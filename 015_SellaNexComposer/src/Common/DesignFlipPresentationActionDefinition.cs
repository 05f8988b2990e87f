/*
 * Describes the designer's Flip screen action, which rotates the presentation by 180 degrees. The
 * constructor adds a duration argument definition. Matching accepts FlipPresentationModel
 * instances bare or wrapped in a RemoteActionModel, and creation wraps the new model only for a
 * remote presentation target.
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
    public class DesignFlipPresentationActionDefinition : DesignGlobalActionDefinitionVM
    {
        public DesignFlipPresentationActionDefinition(IIFWServicesLocator refServicesLocator) : base(refServicesLocator, "Flip screen",
            "Rotate the screen by 180°.", "Overall Experience")
        {
            // This argument definition is specific to flipping, unlike the navigation one used by
            // Backward, Forward, Next, Previous and Go to Scene.
            Arguments.Add(new DesignFlipPresentationDurationActionArgumentDefinitionVM(m_refServicesLocator));
        }

        public override bool IsMatchingAction(ActionModel refActionModel)
        {
            return refActionModel is FlipPresentationModel ||
                (refActionModel is RemoteActionModel && (refActionModel as RemoteActionModel).Action is FlipPresentationModel);
        }

        public override ActionModel CreateAction(object objActionTarget)
        {
            // The new model keeps its own defaults; no duration is set here.
            var newAction = new FlipPresentationModel();

            if (objActionTarget is RemotePresentationModel)
            {
                return new RemoteActionModel { Target = objActionTarget as RemotePresentationModel, Action = newAction };
            }

            return newAction;
        }

        public override IActionEditor CreateActionEditor(bool bIsRemote = false)
        {
            return new FlipPresentationActionEditorVM(m_refServicesLocator);
        }
    }
}
