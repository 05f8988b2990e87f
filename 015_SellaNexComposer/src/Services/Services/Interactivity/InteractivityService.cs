/*
 * Looks up trigger and action definitions on a design composite's view model. The listing methods
 * copy or filter the definition's Triggers and Actions into new lists. The lookup methods return
 * the first definition that matches a trigger or action model. An InvokeServiceModel with a target
 * is looked up on the target composite from IDesignCompositeManager, which needs ServicesLocator
 * set first. A temporary reference tag surrounds the search, and the found action definition keeps
 * the caller's own tag.
 */
using System.Collections.Generic;
using System.Linq;

using SystemCore = SellaNex.SystemCore;
using ServiceLocator = SellaNex.ServicesLocator.Interfaces;

using SellaNex.Composer.Extensibility.Services;
using SellaNex.Composer.Common.Interfaces.Services;
using ComposerCommon = SellaNex.Composer.Common;

using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Model.Targets;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Composer.Common;

namespace SellaNex.Composer.Services.Services.Interactivity
{
    /// <summary>
    /// Implementation of the interactivity service.
    /// </summary>
    public class InteractivityService : IInteractivityService, ServiceLocator.IIFWService, ServiceLocator.IIFWServicesClient
    {
        #region Composite-level services
        /// <summary>
        /// Method which returns the triggers of the composite definition.
        /// </summary>
        /// <param name="refComposite">Specify the composer composite.</param>
        /// <returns>List of DesignTriggerDefinitionVM</returns>
        public List<DesignTriggerDefinitionVM> GetAvailableTriggers(AbstractDesignCompositeVM refComposite)
        {                                                        
            // The identity Select only copies the sequence, so callers can change the returned
            // list without touching the definition.
            return refComposite.Definition.Triggers.Select(item => item).ToList();
        }

        /// <summary>
        /// Method which returns the actions of the composite definition.
        /// </summary>
        /// <param name="refComposite">Specify the composer composite.</param>
        /// <param name="bIncludesGeneric">Indicate if need to include generic actions, true = include generic actions.</param>
        /// <param name="bIncludesMethod">Indicate if need to include method actions, true = include method actions.</param>
        public List<DesignActionDefinitionVM> GetAvailableActions(AbstractDesignCompositeVM refComposite, bool bIncludesGeneric, bool bIncludesMethod)
        {                                    
            // The two flags act independently: both true returns every action, and both false
            // returns an empty list. Global definitions count as generic; all other definitions
            // count as method actions.
            return refComposite.Definition.Actions.Where(item =>
                    (bIncludesGeneric && item is DesignGlobalActionDefinitionVM)
                    || (bIncludesMethod && !(item is DesignGlobalActionDefinitionVM))
                    ).ToList();            
        }

        /// <summary>
        /// Returns null when nothing matches; with several matches, the first in definition order
        /// wins.
        /// </summary>
        public DesignTriggerDefinitionVM GetTriggerDefinitionForTriggerModel(AbstractDesignCompositeVM refComposite, TriggerModel refTriggerModel)
        {
            return refComposite.Definition.Triggers.Where(item => item.IsMatchingTrigger(refTriggerModel)).FirstOrDefault();
        }

        public DesignActionDefinitionVM GetActionDefinitionForActionModel(AbstractDesignCompositeVM refComposite, ActionModel refActionModel, string strActionDefinitionReferenceTag)
        {
            AbstractDesignCompositeVM targetComposite = null;
            // Only service invocations that have a target are redirected; every other action model
            // is searched on refComposite.
            if (refActionModel is InvokeServiceModel && (refActionModel as InvokeServiceModel).Target != null)
            {
                TargetReferenceModel targetRef = (refActionModel as InvokeServiceModel).Target;
                if (targetRef is LocalTargetReferenceModel)
                {
                    CompositeModel targetCompositeModel = (targetRef as LocalTargetReferenceModel).Target.Data as CompositeModel;
                    // Passes the same tag that the RemoveReference call after the search removes
                    // again.
                    targetComposite = this.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(targetCompositeModel, "IS_GetADFAM");
                }
                else if (targetRef is RemoteTargetReferenceModel)
                {
                    RemoteCompositeModel remoteConnectedComposite = (targetRef as RemoteTargetReferenceModel).Target;
                    targetComposite = this.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(remoteConnectedComposite, "IS_GetADFAM");
                }
            }

            // Reached for non-service actions, an unrecognised target kind or a null result from
            // the manager. The caller's composite is searched and given the temporary tag so the
            // removal below stays paired.
            if (targetComposite == null)
            {
                targetComposite = refComposite;
                targetComposite.AddReference("IS_GetADFAM");                
            }
            
            var actionDef = targetComposite.Definition.Actions.Where(item => item.IsMatchingAction(refActionModel)).FirstOrDefault();
            // Removed before returning; if IsMatchingAction throws, this line is skipped and the
            // tag remains.
            targetComposite.RemoveReference("IS_GetADFAM");
            if (actionDef != null)
            {
                // Only a found definition receives the caller's tag; removing it later is up to
                // the caller.
                actionDef.AddReference(strActionDefinitionReferenceTag);
            }                            

            return actionDef;
        }
        #endregion

        /// <summary>
        /// Dereferenced when GetActionDefinitionForActionModel handles a targeted service call, so
        /// it must be assigned before such a call.
        /// </summary>
        public ServiceLocator.IIFWServicesLocator ServicesLocator
        {
            get;
            set;
        }
    }
}
