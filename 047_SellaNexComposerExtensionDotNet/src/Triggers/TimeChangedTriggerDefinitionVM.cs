/*
 * Describes the asset trigger raised on any time change, reusing the ReachedTime event.
 * CreateTrigger emits a bare event model with no conditions. IsMatchingTrigger accepts an event
 * model of that name and type as long as none of its conditions carries the automatic trigger
 * marker, which keeps it apart from the reaches-time definition.
 */
namespace SellaNex.Composer.Extension.DotNet.Triggers
{
    using SellaNex.Composer.Common;
    using SellaNex.Composer.Extensibility.Interfaces;
    using SellaNex.Presentation.Model.Triggers;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.SystemCore.Reflection;
    using System;
    using System.Linq;

    public class TimeChangedTriggerDefinitionVM : DesignEventTriggerDefinitionVM
    {
        public const string c_strName = "Time changes";
        public const string c_strDescription = "Raised when the time has changed.";
        public const string c_strSubCategory = "";

        public TimeChangedTriggerDefinitionVM(IIFWServicesLocator refServicesLocator, IFWEventInfo refEventInfo, string strCategory)
            : base(refServicesLocator, refEventInfo, Presentation.Model.Common.PartEnumType.Asset, false)
        {
            Name = c_strName;
            Description = c_strDescription;
            Category = strCategory;
            SubCategory = c_strSubCategory;
        }

        public override Presentation.Model.Triggers.TriggerModel CreateTrigger()
        {
            // No condition is attached, so the model carries no automatic trigger marker and
            // passes IsMatchingTrigger.
            return new EventTriggerModel()
            {
                EventName = "ReachedTime",
                EventType = Presentation.Model.Common.PartEnumType.Asset
            };
        }

        public override bool IsMatchingTrigger(Presentation.Model.Triggers.TriggerModel refTriggerModel)
        {
            if (refTriggerModel is EventTriggerModel)
            {
                EventTriggerModel l_refEventTriggerModel = refTriggerModel as EventTriggerModel;

                if (l_refEventTriggerModel.EventName == "ReachedTime" && l_refEventTriggerModel.EventType == Presentation.Model.Common.PartEnumType.Asset)
                {
                    // Any condition with the marker disqualifies the model. For example, the model
                    // built by the reaches-time definition has one tagged comparison, so the count
                    // is 1 and this returns false. Untagged conditions alone still give 0 and
                    // match.
                    int l_iNumberOfConditionsWithAutoTrigger = l_refEventTriggerModel.ConditionsList.Conditions.Where(item => item.GetExtensionValue("AutoTriggerCondition") != null).Count();
                    if (l_iNumberOfConditionsWithAutoTrigger == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override ITriggerEditor CreateTriggerEditor()
        {
            return null;
        }
    }
}
