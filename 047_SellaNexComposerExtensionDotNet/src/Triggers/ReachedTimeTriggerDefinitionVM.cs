/*
 * Describes the asset trigger for reaching a given time, built on the ReachedTime event. The
 * constructor exposes one TimeSpan argument named Time with an Equal comparison. CreateTrigger
 * emits a model whose first condition compares that argument to a value and is tagged as an
 * automatic trigger condition, and IsMatchingTrigger recognises models of that shape. The tag is
 * what separates this definition from the time-changes definition, which uses the same event but
 * rejects tagged conditions.
 */
namespace SellaNex.Composer.Extension.DotNet.Triggers
{
    using SellaNex.Composer.Common;
    using SellaNex.Composer.Extensibility.Interfaces;
    using SellaNex.Presentation.Model.Conditions.Comparison;
    using SellaNex.Presentation.Model.Conditions.List;
    using SellaNex.Presentation.Model.Parameters;
    using SellaNex.Presentation.Model.Properties;
    using SellaNex.Presentation.Model.Triggers;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.SystemCore.Reflection;
    using System;
    using System.Linq;

    public class ReachedTimeTriggerDefinitionVM : DesignEventTriggerDefinitionVM
    {
        public const string c_strName = "Reaches time";
        public const string c_strDescription = "Raised when the timestamp specified below has been reached.";
        public const string c_strSubCategory = "";

        public ReachedTimeTriggerDefinitionVM(IIFWServicesLocator refServicesLocator, IFWEventInfo refEventInfo, string strCategory)
            : base(refServicesLocator, refEventInfo, Presentation.Model.Common.PartEnumType.Asset, false)
        {
            Name = c_strName;
            Description = c_strDescription;
            Category = strCategory;
            SubCategory = c_strSubCategory;

            // The argument name Time must stay in step with the ArgumentName written in
            // CreateTrigger and checked in IsMatchingTrigger.
            DesignTriggerArgumentDefinitionVM l_refResult = new DesignConditionTriggerArgumentDefinitionVM(ServicesLocator, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(TimeSpan)), "Time", "Time", ComparisonConditionOperator.Equal, "");
            Arguments.Add(l_refResult);
        }

        public override Presentation.Model.Triggers.TriggerModel CreateTrigger()
        {
            // <And>
            // <Equal>
            // <Parameter ArgumentName="Time"/>
            // <Value Type="...TimeSpan">00:00:00</Value>  
            // </Equal>
            // <ConditionsList/>
            // </And>

            EventTriggerModel l_refEventTrigger = new EventTriggerModel();
            l_refEventTrigger.EventName = "ReachedTime";
            l_refEventTrigger.EventType = Presentation.Model.Common.PartEnumType.Asset;

            ComparisonConditionModel l_refComparisonCondition = new ComparisonConditionModel();
            // This extension marker is what IsMatchingTrigger looks for and what the time-changes
            // definition rejects. Only its presence is tested, not its text.
            l_refComparisonCondition.SetExtensionValue("AutoTriggerCondition", "true");
            l_refComparisonCondition.Operator = ComparisonConditionOperator.Equal;
            l_refComparisonCondition.LeftOperand =
                new ArgumentParameterModel()
                {
                    ArgumentName = "Time"
                };
            // The right operand starts as TimeSpan.Zero in its default string form, "00:00:00", so
            // a new trigger compares against zero until the value is edited.
            l_refComparisonCondition.RightOperand = new ValueParameterModel()
            {
                Value = new ValuePropertyValueModel()
                {
                    ExplicitValue = TimeSpan.Zero.ToString()
                }
            };

            // The comparison is added first because IsMatchingTrigger inspects only the element at
            // index 0. The empty nested list follows it.
            l_refEventTrigger.ConditionsList.Conditions.Add(l_refComparisonCondition);
            l_refEventTrigger.ConditionsList.Conditions.Add(new SellaNex.Presentation.Model.Conditions.List.ConditionsListModel());
            l_refEventTrigger.ConditionsList.Operator = ConditionsListOperator.And;

            return l_refEventTrigger;
        }

        /// <summary>
        /// Checks only the shape of the model: event name and type, then the first condition's tag,
        /// operator and operand kinds, then the left argument name.
        /// </summary>
        public override bool IsMatchingTrigger(Presentation.Model.Triggers.TriggerModel refTriggerModel)
        {
            if (refTriggerModel is EventTriggerModel)
            {
                EventTriggerModel l_refEventTriggerModel = refTriggerModel as EventTriggerModel;

                // At least one condition is needed before index 0 is read.
                if (l_refEventTriggerModel.EventName == "ReachedTime" && l_refEventTriggerModel.EventType == Presentation.Model.Common.PartEnumType.Asset &&
                    l_refEventTriggerModel.ConditionsList.Conditions.Count() >= 1)
                {
                    ComparisonConditionModel l_refComparisonCondition =
                        l_refEventTriggerModel.ConditionsList.Conditions[0] as ComparisonConditionModel;
                    // The right operand's value is not compared, so a model matches whatever time
                    // it holds, for example 00:05:00 as well as 00:00:00.
                    if (l_refComparisonCondition != null && l_refComparisonCondition.GetExtensionValue("AutoTriggerCondition") != null &&
                        l_refComparisonCondition.Operator == ComparisonConditionOperator.Equal &&
                        l_refComparisonCondition.LeftOperand is ArgumentParameterModel &&
                        l_refComparisonCondition.RightOperand is ValueParameterModel)
                    {
                        ArgumentParameterModel l_refLeftParameter = l_refComparisonCondition.LeftOperand as ArgumentParameterModel;
                        if (l_refLeftParameter.ArgumentName == "Time")
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null, so no trigger editor object comes from this definition.
        /// </summary>
        public override ITriggerEditor CreateTriggerEditor()
        {
            return null;
        }
    }
}
