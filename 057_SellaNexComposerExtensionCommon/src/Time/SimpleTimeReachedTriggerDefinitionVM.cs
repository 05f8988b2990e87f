/*
 * Describes a design-time trigger that reacts to the context event "timeChanged" and compares the
 * Int32 arguments hours, minutes and seconds, each with Equal. The constructor publishes those
 * three arguments. CreateTrigger builds an EventTriggerModel whose first three conditions compare
 * the same argument names against the literal "0", then adds an empty nested list and joins
 * everything with And. IsMatchingTrigger recognises a stored trigger by its event name, its event
 * type and the first three conditions. The argument names are the only link between these members,
 * so renaming one means renaming it in all three places.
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
    public class SimpleTimeReachedTriggerDefinitionVM : DesignEventTriggerDefinitionVM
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
        /// Initialise a new instance of SimpleTimeReachedTriggerDefinitionVM
        /// </summary>
        /// <param name="refServicesLocator">Services locator</param>
        /// <param name="refEventInfo">Trigger associated event info</param>
        /// <param name="refDescriptor">Asset descriptor</param>
        public SimpleTimeReachedTriggerDefinitionVM(IIFWServicesLocator refServicesLocator, IFWEventInfo refEventInfo, IFWExternalAssetDescriptor refDescriptor)
            : base(refServicesLocator, refEventInfo, PartEnumType.Context, false)
        {
            Name = c_strName;
            Description = c_strDescription;
            Category = c_strCategory;
            SubCategory = c_strSubCategory;
            Icon = GetIconForIAEvent(refDescriptor);
            
            // Each argument is typed Int32 and uses Equal, the operator CreateTrigger writes into
            // its conditions. The names "hours", "minutes" and "seconds" must stay identical to
            // the ArgumentName strings in CreateTrigger and IsMatchingTrigger, which compare them
            // case-sensitively.
            var refHoursArgument = new DesignConditionTriggerArgumentDefinitionVM(ServicesLocator, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(Int32)), "hours", "hours", ComparisonConditionOperator.Equal, "");
            Arguments.Add(refHoursArgument);
            var refMinutesArgument = new DesignConditionTriggerArgumentDefinitionVM(ServicesLocator, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(Int32)), "minutes", "minutes", ComparisonConditionOperator.Equal, "");
            Arguments.Add(refMinutesArgument);
            var refSecondsArgument = new DesignConditionTriggerArgumentDefinitionVM(ServicesLocator, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(Int32)), "seconds", "seconds", ComparisonConditionOperator.Equal, "");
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
            // The event name is lowercase "timeChanged". C# string equality is ordinal and
            // case-sensitive, so the "TimeChanged" checks in the other Time definitions never
            // claim triggers built here, and this class never claims theirs.
            EventTriggerModel refEventTrigger = new EventTriggerModel();
            refEventTrigger.EventName = "timeChanged";
            refEventTrigger.EventType = PartEnumType.Context;

            var refHoursCondition = new ComparisonConditionModel();
            // The auto-trigger token is what IsMatchingTrigger looks for through a non-null
            // GetExtensionValue. A comparison without it is not examined as one of the time
            // conditions.
            refHoursCondition.SetExtensionValue(DesignConditionalEventTriggerDefinitionVM.c_strAutoTriggerConditionToken, "true");
            refHoursCondition.Operator = ComparisonConditionOperator.Equal;
            refHoursCondition.LeftOperand =  new ArgumentParameterModel() { ArgumentName = "hours" };
            // The right operand is a literal value rather than an argument, so a new trigger
            // starts at 0:0:0. IsMatchingTrigger only checks that this operand is a
            // ValueParameterModel and ignores the value it holds.
            refHoursCondition.RightOperand = new ValueParameterModel() { Value = new ValuePropertyValueModel() { ExplicitValue = "0" } };
            refEventTrigger.ConditionsList.Conditions.Add(refHoursCondition);

            var refMinutesCondition = new ComparisonConditionModel();
            refMinutesCondition.SetExtensionValue(DesignConditionalEventTriggerDefinitionVM.c_strAutoTriggerConditionToken, "true");
            refMinutesCondition.Operator = ComparisonConditionOperator.Equal;
            refMinutesCondition.LeftOperand = new ArgumentParameterModel() { ArgumentName = "minutes" };
            refMinutesCondition.RightOperand = new ValueParameterModel() { Value = new ValuePropertyValueModel() { ExplicitValue = "0" } };
            refEventTrigger.ConditionsList.Conditions.Add(refMinutesCondition);
            
            // Adding hours, then minutes, then seconds puts seconds at index 2, the slot that
            // decides whether IsMatchingTrigger returns true.
            var refSecondsCondition = new ComparisonConditionModel();
            refSecondsCondition.SetExtensionValue(DesignConditionalEventTriggerDefinitionVM.c_strAutoTriggerConditionToken, "true");
            refSecondsCondition.Operator = ComparisonConditionOperator.Equal;
            refSecondsCondition.LeftOperand = new ArgumentParameterModel() { ArgumentName = "seconds" };
            refSecondsCondition.RightOperand = new ValueParameterModel() { Value = new ValuePropertyValueModel() { ExplicitValue = "0" } };
            refEventTrigger.ConditionsList.Conditions.Add(refSecondsCondition);
            
            // An empty nested ConditionsListModel becomes a fourth entry. IsMatchingTrigger
            // requires at least three entries and never inspects this one.
            refEventTrigger.ConditionsList.Conditions.Add(new ConditionsListModel());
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
            // Any other TriggerModel subtype, and null, fails the is test and ends in false.
            if (refTriggerModel is EventTriggerModel)
            {
                EventTriggerModel objEvetTrigger = refTriggerModel as EventTriggerModel;
                // Event name and type must equal what CreateTrigger writes. Requiring at least
                // three entries guarantees that indexes 0 to 2, used below, exist.
                if (objEvetTrigger.EventName == "timeChanged" &&
                    objEvetTrigger.EventType == PartEnumType.Context &&
                    objEvetTrigger.ConditionsList.Conditions.Count() >= 3)
                {
                    // Indexes 0 and 1 can only veto. A comparison with the token, Equal and
                    // argument/value operands is rejected when its argument is not one of the
                    // three names. An entry of another type or shape is skipped without rejecting.
                    // Any of the three names is accepted in any slot, so the order is not
                    // enforced.
                    var cond = objEvetTrigger.ConditionsList.Conditions[0] as ComparisonConditionModel;
                    if (cond != null)
                    {
                        if (cond.GetExtensionValue(DesignConditionalEventTriggerDefinitionVM.c_strAutoTriggerConditionToken) != null &&
                            cond.Operator == ComparisonConditionOperator.Equal &&
                            cond.LeftOperand is ArgumentParameterModel && cond.RightOperand is ValueParameterModel)
                        {
                            var left = cond.LeftOperand as ArgumentParameterModel;

                            if (left.ArgumentName != "hours" 
                                && left.ArgumentName != "minutes" 
                                && left.ArgumentName != "seconds")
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

                            if (left.ArgumentName != "hours"
                                && left.ArgumentName != "minutes"
                                && left.ArgumentName != "seconds")
                            {
                                return false;
                            }
                        }
                    }
                    
                    // Index 2 decides the result. Tracing CreateTrigger's output: the count is 4,
                    // slot 0 (hours) and slot 1 (minutes) pass, and slot 2 (seconds) names a known
                    // argument, so the result is true.
                    cond = objEvetTrigger.ConditionsList.Conditions[2] as ComparisonConditionModel;
                    if (cond != null)
                    {
                        if (cond.GetExtensionValue(DesignConditionalEventTriggerDefinitionVM.c_strAutoTriggerConditionToken) != null &&
                            cond.Operator == ComparisonConditionOperator.Equal &&
                            cond.LeftOperand is ArgumentParameterModel && cond.RightOperand is ValueParameterModel)
                        {
                            var left = cond.LeftOperand as ArgumentParameterModel;

                            if (left.ArgumentName == "hours"
                                || left.ArgumentName == "minutes"
                                || left.ArgumentName == "seconds")
                            {
                                return true;
                            }

                            // A well-formed comparison at index 2 with any other argument name,
                            // such as "days", ends here as false.
                            return false;
                        }
                    }
                }
            }
            // Reached when the trigger is not an EventTriggerModel, when the name, type or count
            // differs, or when index 2 is not a qualifying comparison.
            return false;
        }

        /// <summary>
        /// Create an editor
        /// </summary>
        /// <returns>The ad hoc editor</returns>
        public override ITriggerEditor CreateTriggerEditor()
        {
            // No editor object is built here; callers receive null.
            return null;
        }
        #endregion
    }
}
