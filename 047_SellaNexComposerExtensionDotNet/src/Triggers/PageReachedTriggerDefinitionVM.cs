/*
 * Defines the trigger that reacts when a given page number is reached, built on the same
 * PageChanged application event as PageChangedTriggerDefinitionVM. Its one int argument,
 * PageNumber, feeds an auto-condition that CreateTrigger puts first: an Equal comparison of
 * PageNumber against a value that defaults to "1". IsMatchingTrigger recognises that shape by
 * event, marker, operator, operand types and argument name, and ignores the compared page, so one
 * definition claims every page-reached trigger.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Conditions.List;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using System.Linq;

namespace SellaNex.Composer.Extension.DotNet.Triggers
{
    public class PageReachedTriggerDefinitionVM : DesignEventTriggerDefinitionVM
    {
        public const string c_strName = "Reaches a page";
        public const string c_strDescription = "Raised when the page number identified below has been reached.";
        public const string c_strCategory = "Document";
        public const string c_strSubCategory = "";

        public PageReachedTriggerDefinitionVM(IIFWServicesLocator refServicesLocator, IFWEventInfo refEventInfos)
            : base(refServicesLocator, refEventInfos, PartEnumType.APPLICATION, false)
        {
            Name = c_strName;
            Description = c_strDescription;
            Category = c_strCategory;
            SubCategory = c_strSubCategory;

            // PageNumber and the Equal operator are repeated in the condition below and in
            // IsMatchingTrigger, so all three places must change together.
            DesignTriggerArgumentDefinitionVM argument = new DesignConditionTriggerArgumentDefinitionVM(ServicesLocator, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(int)), "Page number", "PageNumber", ComparisonConditionOperator.Equal);

            Arguments.Add(argument);
        }

        public override TriggerModel CreateTrigger()
        {
            EventTriggerModel eventTrigger = new EventTriggerModel();
            eventTrigger.EventName = "PageChanged";
            eventTrigger.EventType = PartEnumType.APPLICATION;

            // auto-condition
            ComparisonConditionModel condition = new ComparisonConditionModel();
            condition.SetExtensionValue("AutoTriggerCondition", "true");
            condition.Operator = ComparisonConditionOperator.Equal;
            condition.LeftOperand = new ArgumentParameterModel() { ArgumentName = "PageNumber" };
            // The default page is stored as the string "1" in ExplicitValue, even though the
            // argument is typed int.
            condition.RightOperand = new ValueParameterModel() { Value = new ValuePropertyValueModel() { ExplicitValue = "1" } };

            eventTrigger.ConditionsList.Conditions.Add(condition);
            // The empty nested list goes after the auto-condition so that the auto-condition keeps
            // index 0, which is the index IsMatchingTrigger reads.
            eventTrigger.ConditionsList.Conditions.Add(new ConditionsListModel());
            eventTrigger.ConditionsList.Operator = ConditionsListOperator.And;

            return eventTrigger;
        }

        public override bool IsMatchingTrigger(TriggerModel refTriggerModel)
        {
            if (refTriggerModel is EventTriggerModel)
            {
                EventTriggerModel refEventTrigger = refTriggerModel as EventTriggerModel;
                if (refEventTrigger.EventName == "PageChanged" && refEventTrigger.EventType == PartEnumType.APPLICATION)
                {
                    if (refEventTrigger.ConditionsList.Conditions.Count() >= 1)
                    {
                        ComparisonConditionModel refComparison = refEventTrigger.ConditionsList.Conditions[0] as ComparisonConditionModel;
                        // The type tests on both operands run before the cast below, so left is
                        // never null when ArgumentName is read.
                        if (refComparison != null && refComparison.GetExtensionValue("AutoTriggerCondition") != null && refComparison.Operator == ComparisonConditionOperator.Equal
                            && refComparison.LeftOperand is ArgumentParameterModel && refComparison.RightOperand is ValueParameterModel)
                        {
                            var left = refComparison.LeftOperand as ArgumentParameterModel;
                            // The page value is not compared, so triggers set to page 1 and to
                            // page 7 both match. A trigger whose operator was changed away from
                            // Equal does not match.
                            if (left.ArgumentName == "PageNumber")
                                return true;
                        }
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
