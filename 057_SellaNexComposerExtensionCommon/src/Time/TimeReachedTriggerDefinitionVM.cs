/*
 * Describes a design-time trigger on the context event "TimeChanged" that carries three
 * token-marked Equal conditions on the Int32 arguments Hours, Minutes and Seconds. The constructor
 * publishes those arguments. CreateTrigger builds the trigger with the three comparisons against
 * "0" plus an empty nested list, joined by And. IsMatchingTrigger recognises such a trigger from
 * its event name, event type and first three conditions. TimeChangedTriggerDefinitionVM listens to
 * the same event name but claims only triggers with no token-marked conditions, so the token on
 * each comparison keeps the two definitions from claiming the same trigger.
 */
using System;
using System.Linq;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Composer.Common;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Conditions;
using SellaNex.Presentation.Model.Conditions.List;
using SellaNex.SystemCore.Reflection;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.Common.Time
{
    /// <summary>
    /// Define a time reached trigger definition
    /// </summary>
    public class TimeReachedTriggerDefinitionVM : DesignEventTriggerDefinitionVM
    {
        #region CONSTANTS

        /// <summary>The trigger name</summary>
        public const String c_strName = "Reaches Time";
        /// <summary>The trigger description</summary>
        public const String c_strDescription = "Raised when the specified Time is reached.";
        /// <summary>The trigger category</summary>
        public const String c_strCategory = "Time";
        /// <summary>The trigger sub-category</summary>
        public const String c_strSubCategory = "";

        #endregion

        #region CTOR

        /// <summary>
        /// Initialise a new instance of TimeReachedTriggerDefinitionVM
        /// </summary>
        /// <param name="refServicesLocator">Services locator</param>
        /// <param name="refEventInfo">Trigger associated event info</param>
        /// <param name="refDescriptor">Asset descriptor</param>
        public TimeReachedTriggerDefinitionVM(IIFWServicesLocator refServicesLocator, IFWEventInfo refEventInfo, IFWExternalAssetDescriptor refDescriptor)
            : base(refServicesLocator, refEventInfo, PartEnumType.Context, false)
        {
            Name = c_strName;
            Description = c_strDescription;
            Category = c_strCategory;
            SubCategory = c_strSubCategory;
            Icon = GetIconForIAEvent(refDescriptor);
            
            // The capitalised names "Hours", "Minutes" and "Seconds" must match the ArgumentName
            // strings in CreateTrigger and IsMatchingTrigger exactly, because the comparisons are
            // case-sensitive; lowercase names would fail the checks below.
            var refHoursArgument = new DesignConditionTriggerArgumentDefinitionVM(ServicesLocator, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(Int32)), "Hours", "Hours", ComparisonConditionOperator.Equal, "");
            Arguments.Add(refHoursArgument);
            var refMinutesArgument = new DesignConditionTriggerArgumentDefinitionVM(ServicesLocator, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(Int32)), "Minutes", "Minutes", ComparisonConditionOperator.Equal, "");
            Arguments.Add(refMinutesArgument);
            var refSecondsArgument = new DesignConditionTriggerArgumentDefinitionVM(ServicesLocator, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(Int32)), "Seconds", "Seconds", ComparisonConditionOperator.Equal, "");
            Arguments.Add(refSecondsArgument);
        }

        #endregion

        #region IDesignTriggerDefinitionViewModel methods

        /// <summary>
        /// Create a time reached trigger
        /// </summary>
        /// <returns>The trigger</returns>
        public override TriggerModel CreateTrigger()
        {
            EventTriggerModel refEventTrigger = new EventTriggerModel();
            // "TimeChanged" here is the same event name TimeChangedTriggerDefinitionVM produces.
            // What tells the two trigger kinds apart is the token-marked conditions added below.
            refEventTrigger.EventName = "TimeChanged";
            refEventTrigger.EventType = PartEnumType.Context;

            var refHoursCondition = new ComparisonConditionModel();
            // Setting the token makes GetExtensionValue non-null, which IsMatchingTrigger here
            // requires. The same token causes TimeChangedTriggerDefinitionVM's count of
            // token-marked conditions to be non-zero, so it rejects this trigger.
            refHoursCondition.SetExtensionValue(DesignConditionalEventTriggerDefinitionVM.c_strAutoTriggerConditionToken, "true");
            refHoursCondition.Operator = ComparisonConditionOperator.Equal;
            refHoursCondition.LeftOperand =  new ArgumentParameterModel() { ArgumentName = "Hours" };
            // Hours is compared with the literal "0", so a new trigger starts at 0:0:0. Only the
            // operand's type, ValueParameterModel, is checked later, never its value.
            refHoursCondition.RightOperand = new ValueParameterModel() { Value = new ValuePropertyValueModel() { ExplicitValue = "0" } };
            refEventTrigger.ConditionsList.Conditions.Add(refHoursCondition);

            var refMinutesCondition = new ComparisonConditionModel();
            refMinutesCondition.SetExtensionValue(DesignConditionalEventTriggerDefinitionVM.c_strAutoTriggerConditionToken, "true");
            refMinutesCondition.Operator = ComparisonConditionOperator.Equal;
            refMinutesCondition.LeftOperand = new ArgumentParameterModel() { ArgumentName = "Minutes" };
            refMinutesCondition.RightOperand = new ValueParameterModel() { Value = new ValuePropertyValueModel() { ExplicitValue = "0" } };
            refEventTrigger.ConditionsList.Conditions.Add(refMinutesCondition);
            
            var refSecondsCondition = new ComparisonConditionModel();
            refSecondsCondition.SetExtensionValue(DesignConditionalEventTriggerDefinitionVM.c_strAutoTriggerConditionToken, "true");
            refSecondsCondition.Operator = ComparisonConditionOperator.Equal;
            refSecondsCondition.LeftOperand = new ArgumentParameterModel() { ArgumentName = "Seconds" };
            refSecondsCondition.RightOperand = new ValueParameterModel() { Value = new ValuePropertyValueModel() { ExplicitValue = "0" } };
            // After this call the list holds Hours, Minutes and Seconds at indexes 0, 1 and 2.
            // IsMatchingTrigger relies on index 2 holding a known argument name to answer true.
            refEventTrigger.ConditionsList.Conditions.Add(refSecondsCondition);
            
            // The empty nested list becomes a fourth entry. The matcher requires only three
            // entries and does not look at this one.
            refEventTrigger.ConditionsList.Conditions.Add(new ConditionsListModel());
            // And combines the three comparisons and the nested list rather than treating them as
            // alternatives.
            refEventTrigger.ConditionsList.Operator = ConditionsListOperator.And;
            
            return refEventTrigger;
        }

        /// <summary>
        /// Check if specified trigger is a time reached trigger
        /// </summary>
        /// <param name="refTriggerModel">The trigger</param>
        /// <returns>True if the specified trigger is a time reached trigger</returns>
        public override Boolean IsMatchingTrigger(TriggerModel refTriggerModel)
        {
            // Null and every non-event trigger fail here and reach the final return false.
            if (refTriggerModel is EventTriggerModel)
            {
                EventTriggerModel objEvetTrigger = refTriggerModel as EventTriggerModel;
                // At least three conditions must exist before indexes 0 to 2 are read.
                // TimeChangedTriggerDefinitionVM's own triggers have no conditions and stop at
                // this count.
                if (objEvetTrigger.EventName == "TimeChanged" &&
                    objEvetTrigger.EventType == PartEnumType.Context &&
                    objEvetTrigger.ConditionsList.Conditions.Count() >= 3)
                {
                    // Slots 0 and 1 act only as vetoes. A qualifying comparison naming something
                    // other than Hours, Minutes or Seconds returns false. A non-comparison, or a
                    // comparison without the token or with other operand types, is passed over and
                    // does not reject.
                    var cond = objEvetTrigger.ConditionsList.Conditions[0] as ComparisonConditionModel;
                    if (cond != null)
                    {
                        if (cond.GetExtensionValue(DesignConditionalEventTriggerDefinitionVM.c_strAutoTriggerConditionToken) != null &&
                            cond.Operator == ComparisonConditionOperator.Equal &&
                            cond.LeftOperand is ArgumentParameterModel && cond.RightOperand is ValueParameterModel)
                        {
                            var left = cond.LeftOperand as ArgumentParameterModel;

                            if (left.ArgumentName != "Hours" 
                                && left.ArgumentName != "Minutes" 
                                && left.ArgumentName != "Seconds")
                            {
                                return false;
                            }
                        }
                    }

                    cond = objEvetTrigger.ConditionsList.Conditions[1] as ComparisonConditionModel;
                    if (cond != null)
                    {
                        if (cond.GetExtensionValue(DesignConditionalEventTriggerDefinitionVM.c_strAutoTriggerConditionToken) != null &&
                            cond.Operator == ComparisonConditionOperator.Equal &&
                            cond.LeftOperand is ArgumentParameterModel && cond.RightOperand is ValueParameterModel)
                        {
                            var left = cond.LeftOperand as ArgumentParameterModel;
                            
                            if (left.ArgumentName != "Hours"
                                && left.ArgumentName != "Minutes"
                                && left.ArgumentName != "Seconds")
                            {
                                return false;
                            }
                        }
                    }
                    
                    // Slot 2 alone can return true. For CreateTrigger's output (4 entries: Hours,
                    // Minutes, Seconds, empty list) slots 0 and 1 pass, slot 2 names Seconds, and
                    // the method returns true.
                    cond = objEvetTrigger.ConditionsList.Conditions[2] as ComparisonConditionModel;
                    if (cond != null)
                    {
                        if (cond.GetExtensionValue(DesignConditionalEventTriggerDefinitionVM.c_strAutoTriggerConditionToken) != null &&
                            cond.Operator == ComparisonConditionOperator.Equal &&
                            cond.LeftOperand is ArgumentParameterModel && cond.RightOperand is ValueParameterModel)
                        {
                            var left = cond.LeftOperand as ArgumentParameterModel;

                            if (left.ArgumentName == "Hours" || left.ArgumentName == "Minutes" || left.ArgumentName == "Seconds")
                            {
                                return true;
                            }

                            // A qualifying comparison at index 2 with an unknown name, for example
                            // "Days" or lowercase "seconds", returns false.
                            return false;
                        }
                    }
                }
            }
            // Also reached when index 2 is not a comparison, or is a comparison lacking the token,
            // Equal or argument/value operands.
            return false;
        }

        /// <summary>
        /// Create an editor
        /// </summary>
        /// <returns>The ad hoc editor</returns>
        public override ITriggerEditor CreateTriggerEditor()
        {
            // This definition supplies no editor object; callers get null.
            return null;
        }
        #endregion
    }
}
