#region

using System.Collections.Generic;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extension.DotNet.Actions;
using SellaNex.Composer.Extension.DotNet.Impactors;
using SellaNex.ServicesLocator.Interfaces;

#endregion

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Design Component for a Enterprise Analytics Activity PART
    /// </summary>
    [DesignPartDomainDefinition(Domain = "EnterpriseAnalytics")]
    public class DesignEnterpriseAnalyticsActivityDCVM : DesignPartDomainDefinitionVM
    {
        #region [Constructor(s)]

        /// <summary>
        /// Constructor of the Design Component for Enterprise Analytics Activity PART
        /// </summary>
        /// <param name="refServicesLocator"> The service locator containing the services.</param>
        public DesignEnterpriseAnalyticsActivityDCVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }
        #endregion

        #region [Method(s)]

        /// <summary>
        /// Declare custom event triggers
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of DesignTriggerDefinitionVM associated to the Enterprise Analytics Activity PART</returns>
        public override List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // The list is always empty, so this part declares no custom event triggers.
            return new List<DesignTriggerDefinitionVM>();
        }

        /// <summary>
        /// Declare the Custom properties
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of DesignPropertyDefinitionVM associated to the Enterprise Analytics Activity PART</returns>
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // This part exposes only a name property. It has no source or asset property.
            DesignNamePropertyDefinitionVM designNamePropertyDefinitionVM = new DesignNamePropertyDefinitionVM(ServicesLocator);
            //This reference is here to prevent from being erase by a GC.Collect
            designNamePropertyDefinitionVM.AddReference("DEAN_DCVM");
            // Only the name definition is declared, and it still holds the reference added just
            // above.
            return new List<DesignPropertyDefinitionVM> { designNamePropertyDefinitionVM };
        }

        /// <summary>
        /// Declare custom edition actions
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of DesignActionDefinitionVM associated to the Enterprise Analytics Activity PART</returns>
        public override List<DesignActionDefinitionVM> DeclareCustomAction(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // The custom send-analytics action replaces the generated "Send", which is hidden
            // below.
            return new List<DesignActionDefinitionVM> { new DesignSendEnterpriseAnalyticsActionDefinition(ServicesLocator) };
        }

        /// <summary>
        /// Declare the properties to be hidden
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of properties to be hidden</returns>
        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // This starts from a new empty list instead of the base list. As a result, no
            // generated property is hidden for this part, not even those the base class would
            // hide.
            return new List<string>();
        }

        /// <summary>
        /// Declare the actions to be hidden
        /// </summary>
        /// <param name="refCompositeDefinition">Design composite of the PART</param>
        /// <returns>Returns the list of actions to be hidden</returns>
        public override List<string> DeclareIgnoredGeneratedActions(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Unlike the properties list, this one starts from the base list, so the base hidden
            // actions still apply.
            List<string> baseGeneratedActions = base.DeclareIgnoredGeneratedActions(refCompositeDefinition);

            baseGeneratedActions.Add("Send");

            return baseGeneratedActions;
        }

        /// <summary>
        /// Gets the edition impactor
        /// </summary>
        /// <returns>Returns the edition impactor</returns>
        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            // A new impactor instance is created on every call.
            return new DesignEnterpriseAnalyticsActivityDCVMEditionImpactor();
        }

        #endregion
    }
}
