/*
 * Defines the plain page-changed trigger. CreateTrigger emits a PageChanged application event with
 * no conditions. IsMatchingTrigger accepts PageChanged application events only when none of their
 * conditions carries the AutoTriggerCondition extension value.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using System.Linq;

namespace SellaNex.Composer.Extension.DotNet.Triggers
{
    public class PageChangedTriggerDefinitionVM : DesignEventTriggerDefinitionVM
    {
        public const string c_strName = "Page is changed";
        public const string c_strDescription = "Raised when the page has changed.";
        public const string c_strCategory = "Document";
        public const string c_strSubCategory = "";

        public PageChangedTriggerDefinitionVM(IIFWServicesLocator refServicesLocator, IFWEventInfo refEventInfos)
            : base(refServicesLocator, refEventInfos, PartEnumType.APPLICATION, false)
        {
            Name = c_strName;
            Description = c_strDescription;
            Category = c_strCategory;
            SubCategory = c_strSubCategory;
        }

        public override TriggerModel CreateTrigger()
        {
            // No conditions are added, so the returned model passes the marker test in
            // IsMatchingTrigger.
            return new EventTriggerModel()
            {
                EventName = "PageChanged",
                EventType = PartEnumType.APPLICATION
            };
        }

        public override bool IsMatchingTrigger(TriggerModel refTriggerModel)
        {
            if (refTriggerModel is EventTriggerModel)
            {
                EventTriggerModel refEventTrigger = refTriggerModel as EventTriggerModel;
                if (refEventTrigger.EventName == "PageChanged" && refEventTrigger.EventType == PartEnumType.APPLICATION)
                {
                    // Trigger don't have a paginator page number range (auto-condition)
                    if (refEventTrigger.ConditionsList.Conditions.Where(item => item.GetExtensionValue("AutoTriggerCondition") != null).Count() == 0)
                        return true;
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
