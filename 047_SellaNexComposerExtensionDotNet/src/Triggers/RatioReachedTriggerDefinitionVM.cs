/*
 * Defines the scratch-card trigger that reacts once the scratched share reaches a threshold. It is
 * based on the ScratchedRatioChanged event of a Visual part rather than an application event.
 * CreateTrigger puts a marked auto-condition first, comparing the int argument ScratchedPercentage
 * with GreaterThanOrEqual against a default of "90". IsMatchingTrigger recognises that shape
 * without reading the threshold.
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
    public class RatioReachedTriggerDefinitionVM : DesignEventTriggerDefinitionVM
    {
        public const string c_strName = "Reaches percentage";
        public const string c_strDescription = "Raised when the scratched percentage identified below has been reached.";
        public const string c_strCategory = "Scratch card";
        public const string c_strSubCategory = "";

        /// <summary>
        /// This base constructor takes the event name, part type, name, description and category
        /// directly. The other definitions here instead pass event info and set those texts
        /// afterwards.
        /// </summary>
        public RatioReachedTriggerDefinitionVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator, "ScratchedRatioChanged", PartEnumType.Visual, c_strName, c_strDescription, c_strCategory, c_strSubCategory)
        {
            // The GreaterThanOrEqual operator and the ScratchedPercentage name must stay in step
            // with CreateTrigger and IsMatchingTrigger, which repeat both.
            DesignTriggerArgumentDefinitionVM argument = new DesignConditionTriggerArgumentDefinitionVM(ServicesLocator, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(int)), "Scratched percentage", "ScratchedPercentage", ComparisonConditionOperator.GreaterThanOrEqual);

            Arguments.Add(argument);
        }

        public override TriggerModel CreateTrigger()
        {
            EventTriggerModel eventTrigger = new EventTriggerModel();
            eventTrigger.EventName = "ScratchedRatioChanged";
            eventTrigger.EventType = PartEnumType.Visual;

            // auto-condition
            ComparisonConditionModel condition = new ComparisonConditionModel();
            condition.SetExtensionValue("AutoTriggerCondition", "true");
            condition.Operator = ComparisonConditionOperator.GreaterThanOrEqual;
            condition.LeftOperand = new ArgumentParameterModel() { ArgumentName = "ScratchedPercentage" };
            // With the default "90" and GreaterThanOrEqual, a ScratchedPercentage of 90 or 95
            // meets the comparison and 89 does not.
            condition.RightOperand = new ValueParameterModel() { Value = new ValuePropertyValueModel() { ExplicitValue = "90" } };

            eventTrigger.ConditionsList.Conditions.Add(condition);
            eventTrigger.ConditionsList.Conditions.Add(new ConditionsListModel());
            eventTrigger.ConditionsList.Operator = ConditionsListOperator.And;

            return eventTrigger;
        }

        public override bool IsMatchingTrigger(TriggerModel refTriggerModel)
        {
            if (refTriggerModel is EventTriggerModel)
            {
                EventTriggerModel refEventTrigger = refTriggerModel as EventTriggerModel;
                if (refEventTrigger.EventName == "ScratchedRatioChanged" && refEventTrigger.EventType == PartEnumType.Visual)
                {
                    if (refEventTrigger.ConditionsList.Conditions.Count() >= 1)
                    {
                        ComparisonConditionModel refComparison = refEventTrigger.ConditionsList.Conditions[0] as ComparisonConditionModel;
                        // The operator must be GreaterThanOrEqual, so a trigger whose operator was
                        // switched to Equal no longer matches this definition, even with the same
                        // event and argument.
                        if (refComparison != null && refComparison.GetExtensionValue("AutoTriggerCondition") != null && refComparison.Operator == ComparisonConditionOperator.GreaterThanOrEqual
                            && refComparison.LeftOperand is ArgumentParameterModel && refComparison.RightOperand is ValueParameterModel)
                        {
                            var left = refComparison.LeftOperand as ArgumentParameterModel;
                            // The threshold itself is not compared, so triggers set to 50 or to 90
                            // both match.
                            if (left.ArgumentName == "ScratchedPercentage")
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
