/*
 * Trigger definition "Reaches Seconds", which the composer offers for the "TimeChanged" event with
 * a Seconds equality condition. The constructor sets the display texts and an icon from the asset
 * descriptor and declares an Int32 "Seconds" argument compared with Equal. CreateTrigger builds a
 * new event trigger whose first condition tests Seconds against "60". IsMatchingTrigger recognises
 * an existing model as belonging to this definition by the shape of that first condition. The two
 * methods must stay in step: anything CreateTrigger writes that IsMatchingTrigger checks cannot
 * change independently.
 */
using System;
using System.Linq;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using SellaNex.Composer.Common;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Conditions;
using SellaNex.Presentation.Model.Conditions.List;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Composer.Extension.Common.Time
{
    public class SecondsReachedTriggerDefinitionVM : DesignEventTriggerDefinitionVM
    {
        #region Constants
        public const string c_strName = "Reaches Seconds";
        public const string c_strDescription = "Raised when the specified Seconds is reached.";
        public const string c_strCategory = "Time";
        public const string c_strSubCategory = "";
        #endregion
        #region Constructor
        public SecondsReachedTriggerDefinitionVM(IIFWServicesLocator refServicesLocator, IFWEventInfo refEventInfo, IFWExternalAssetDescriptor refDescriptor)
            : base(refServicesLocator, refEventInfo, PartEnumType.Original)
        {
            Name = c_strName;
            Description = c_strDescription;
            Category = c_strCategory;
            SubCategory = c_strSubCategory;
            Icon = (base.GetIconForIAEvent(refDescriptor));

            // The argument is typed Int32 and fixed to the Equal operator, matching the comparison
            // CreateTrigger writes.
            DesignTriggerArgumentDefinitionVM refArgument = new DesignConditionTriggerArgumentDefinitionVM(ServicesLocator, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(Int32)), "Seconds", "Seconds", ComparisonConditionOperator.Equal, "");
            this.Arguments.Add(refArgument);
        }
        #endregion
        #region Methods
        public override TriggerModel CreateTrigger()
        {
            EventTriggerModel refTrigger = new EventTriggerModel();
            // Capital "T"; the simple time trigger uses "timeChanged", and the two must not be
            // confused because the names are compared exactly.
            refTrigger.EventName = "TimeChanged";
            refTrigger.EventType = PartEnumType.Original;
            ComparisonConditionModel refComparison = new ComparisonConditionModel();
            // Marks the condition as generated; IsMatchingTrigger only checks that the extension
            // value is non-null, not that it is "true".
            refComparison.SetExtensionValue("AutoTriggerCondition", "true");
            refComparison.Operator = ComparisonConditionOperator.Equal;
            refComparison.LeftOperand = new ArgumentParameterModel() { ArgumentName = "Seconds" };
            // The initial value is the text "60", not a number.
            refComparison.RightOperand = new ValueParameterModel() { Value = new ValuePropertyValueModel() { ExplicitValue = "60" } };
            refTrigger.ConditionsList.Conditions.Add(refComparison);
            // An empty nested conditions list follows the comparison, so a new trigger holds two
            // conditions joined with And.
            refTrigger.ConditionsList.Conditions.Add(new ConditionsListModel());
            refTrigger.ConditionsList.Operator = ConditionsListOperator.And;
            return refTrigger;
        }

        public override bool IsMatchingTrigger(TriggerModel refTriggerModel)
        {
            if (refTriggerModel is EventTriggerModel)
            {
                EventTriggerModel refTrigger = refTriggerModel as EventTriggerModel;

                // Uses ">= 1" rather than an exact count, so models with the extra nested list or
                // further conditions still match.
                if (refTrigger.EventName == "TimeChanged" && refTrigger.EventType == PartEnumType.Original && refTrigger.ConditionsList.Conditions.Count() >= 1)
                {
                    // Only the first condition is inspected; if it is not a
                    // ComparisonConditionModel, "as" yields null and the check below fails.
                    ComparisonConditionModel refComparison = refTrigger.ConditionsList.Conditions[0] as ComparisonConditionModel;

                    // The right operand's value is not checked, so a model still matches after its
                    // seconds value is edited from "60" to, say, "30".
                    if (refComparison != null && refComparison.GetExtensionValue("AutoTriggerCondition") != null && refComparison.Operator == ComparisonConditionOperator.Equal && refComparison.LeftOperand is ArgumentParameterModel && refComparison.RightOperand is ValueParameterModel)
                    {
                        ArgumentParameterModel refLeftOperand = refComparison.LeftOperand as ArgumentParameterModel;
                        if (refLeftOperand.ArgumentName == "Seconds")
                        {
                            return true;
                        }
                    }
                }
            }
            // Any other trigger type, event name or condition shape is not claimed by this
            // definition.
            return false;
        }

        public override ITriggerEditor CreateTriggerEditor()
        {
            // No dedicated editor is provided for this trigger.
            return null;
        }
        #endregion
    }
}
