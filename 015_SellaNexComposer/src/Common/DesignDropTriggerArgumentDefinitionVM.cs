/*
 * Specializes the condition trigger argument definition for drop triggers. It forwards every
 * constructor argument unchanged and reports that it cannot be a binding target. Its factory
 * produces a DesignDropTriggerArgumentVM instead of a DesignConditionTriggerArgumentVM.
 */
using SellaNex.Composer.Common;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Composer.Common
{
    public class DesignDropTriggerArgumentDefinitionVM : DesignConditionTriggerArgumentDefinitionVM
    {
        /// <summary>
        /// Returns false in every state, overriding whatever the base definition reports.
        /// </summary>
        public override bool CanBeBindingTarget
        {
            get { return false; }
        }

        public DesignDropTriggerArgumentDefinitionVM(IIFWServicesLocator refServicesLocator,
                                                    IFWTypeDescriptor refType,
                                                    string strName,
                                                    string strTriggerParameterName,
                                                    ComparisonConditionOperator eTriggerConditionType,
                                                    string strDescription = "")
            : base(refServicesLocator, refType, strName, strTriggerParameterName, eTriggerConditionType, strDescription)
        {
        }

        #region DesignTriggerVM

        /// <summary>
        /// Overrides the parent factory so that the drop-specific view model is built, again with
        /// the trigger's services locator.
        /// </summary>
        public override DesignTriggerArgumentVM CreateDesignTriggerArgument(DesignTriggerVM refTrigger)
        {
            return new DesignDropTriggerArgumentVM(refTrigger.ServicesLocator, refTrigger, this);
        }

        #endregion
    }
}
