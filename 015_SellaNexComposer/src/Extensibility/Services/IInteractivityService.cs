using System;
using SellaNex.Composer.Common;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Triggers; 
using SellaNex.ServicesLocator.Interfaces; 
using System.Collections.Generic;

namespace SellaNex.Composer.Extensibility.Services
{
    /// <summary>
    /// Represents a service to provide trigger and action lists.
    /// </summary>
    public interface IInteractivityService : IIFWService, IIFWServicesClient
    {
        /// <summary>
        /// Gets a list of the available triggers.
        /// </summary>
        /// <param name="refComposite">The composite to get descriptions from.</param>
        /// <returns>The list of the available triggers.</returns>
        List<DesignTriggerDefinitionVM> GetAvailableTriggers(AbstractDesignCompositeVM refComposite);

        /// <summary>
        /// Gets a list of the available actions.
        /// </summary>
        /// <param name="refComposite">The composite to get descriptions from.</param>
        /// <param name="bIncludesGeneric">Whether to include generic actions or not.</param>
        /// <param name="bIncludesMethod">Whether to include method action or not.</param>
        /// <returns>The list of the available actions.</returns>
        List<DesignActionDefinitionVM> GetAvailableActions(AbstractDesignCompositeVM refComposite, Boolean bIncludesGeneric, Boolean bIncludesMethod);

        /// <summary>
        /// Try to get the definition for a trigger represented by its model.
        /// </summary>
        /// <param name="refComposite">The composite to get descriptions from.</param>
        /// <param name="refTriggerModel">The trigger model.</param>
        /// <returns>The trigger definition if found; null otherwise.</returns>
        DesignTriggerDefinitionVM GetTriggerDefinitionForTriggerModel(AbstractDesignCompositeVM refComposite, TriggerModel refTriggerModel);

        /// <summary>
        /// Try to get the definition for an action represented by its model.
        /// </summary>
        /// <param name="refComposite">The composite to get descriptions from.</param>
        /// <param name="refActionModel">The action model.</param>
        /// <param name="strActionDefinitionReferenceTag">The reference tag of the action definition to search for.</param>
        /// <returns>The action definition if found; null otherwise.</returns>
        DesignActionDefinitionVM GetActionDefinitionForActionModel(AbstractDesignCompositeVM refComposite, ActionModel refActionModel, String strActionDefinitionReferenceTag);
    }
}
