/*
 * Describes a preset keyboard trigger tied to one fixed shortcut string. CreateTrigger builds a
 * KeyPressed application event whose first condition carries the AutoTriggerCondition extension
 * value and compares the Keys argument for equality with that shortcut. IsMatchingTrigger
 * recognises a model of that shape, so an existing trigger can be mapped back to this definition.
 * The shortcut given at construction is the only state, and both methods read it.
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
    public class KeyboardPredefinedTriggerDefinitionVM : DesignEventTriggerDefinitionVM
    {
        public const string c_strCategory = "Key presses";
        public const string c_strSubCategory = "Specific key pressed";

        /// <summary>
        /// Set once in the constructor and never changed. CreateTrigger writes it into the
        /// condition and IsMatchingTrigger calls Equals on it, so it must be non-null for matching.
        /// </summary>
        private string _shortcut;

        public KeyboardPredefinedTriggerDefinitionVM(IIFWServicesLocator refServicesLocator, IFWEventInfo refEventInfos, string name, string description, string shortcut) 
            : base(refServicesLocator, refEventInfos, PartEnumType.APPLICATION, false)
        {
            Name = name;
            Description = description;
            Category = c_strCategory;
            SubCategory = c_strSubCategory;
            Icon = "SmallActionTextInputKeyboardIcon";

            _shortcut = shortcut;
        }

        public override TriggerModel CreateTrigger()
        {
            EventTriggerModel eventTrigger = new EventTriggerModel();
            eventTrigger.EventName = "KeyPressed";
            eventTrigger.EventType = PartEnumType.APPLICATION;

            // auto-condition
            ComparisonConditionModel condition = new ComparisonConditionModel();
            condition.SetExtensionValue("AutoTriggerCondition", "true");
            condition.Operator = ComparisonConditionOperator.Equal;
            condition.LeftOperand = new ArgumentParameterModel() { ArgumentName = "Keys" };
            condition.RightOperand = new ValueParameterModel() { Value = new ValuePropertyValueModel() { ExplicitValue = _shortcut } };

            // The auto-condition is added first because IsMatchingTrigger reads only
            // Conditions[0]. An empty nested list follows it, and the two are joined with And.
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
                if (refEventTrigger.EventName == "KeyPressed" && refEventTrigger.EventType == PartEnumType.APPLICATION)
                {
                    // Guards the index read below, so an event with no conditions is rejected
                    // rather than indexed.
                    if (refEventTrigger.ConditionsList.Conditions.Count() >= 1)
                    {
                        ComparisonConditionModel refComparison = refEventTrigger.ConditionsList.Conditions[0] as ComparisonConditionModel;
                        // Only a comparison carrying the AutoTriggerCondition extension value, as
                        // CreateTrigger sets, gets past this point; a comparison without it falls
                        // through to false.
                        if (refComparison != null && refComparison.GetExtensionValue("AutoTriggerCondition") != null)
                        {
                            var left = refComparison.LeftOperand as ArgumentParameterModel;
                            var right = refComparison.RightOperand as ValueParameterModel;

                            // Besides the shape, the compared value must equal this instance's
                            // shortcut, so each predefined definition claims only triggers for its
                            // own key. For example, a definition built with one shortcut rejects a
                            // trigger whose value holds a different one.
                            if (refComparison.Operator == ComparisonConditionOperator.Equal && left != null && right != null
                                && left.ArgumentName == "Keys" && _shortcut.Equals(right.Value.Data))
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
