/*
 * Defines the general keyboard trigger, whose key or shortcut is a user-set string argument named
 * Keys rather than a value fixed in code. CreateTrigger emits a KeyPressed application event whose
 * first condition carries the AutoTriggerCondition marker and compares Keys for equality with an
 * empty value. IsMatchingTrigger accepts any such event whose first condition is an Equal
 * comparison on Keys. The argument definition wraps a trigger in a
 * DesignKeyboardTriggerArgumentVM, and that argument creates the KeyboardTriggerArgumentEditor, so
 * editing of the key runs through that chain.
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
    public class KeyboardTriggerDefinitionVM : DesignEventTriggerDefinitionVM
    {
        public KeyboardTriggerDefinitionVM(IIFWServicesLocator refServicesLocator, IFWEventInfo refEventInfos)
            : base(refServicesLocator, refEventInfos, PartEnumType.APPLICATION, false)
        {
            Icon = "SmallActionTextInputKeyboardIcon";

            // The name Keys matches the ArgumentName in the condition that CreateTrigger builds
            // and that IsMatchingTrigger checks, and the Equal operator matches too. All three
            // places must stay the same for a created trigger to match again.
            DesignTriggerArgumentDefinitionVM argument = new DesignKeyboardTriggerArgumentDefinitionVM(ServicesLocator, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(string)), "Key or keyboard shortcut", "Keys", ComparisonConditionOperator.Equal);

            Arguments.Add(argument);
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
            // The right operand starts as an empty string, so a new trigger carries no key by
            // default.
            condition.RightOperand = new ValueParameterModel() { Value = new ValuePropertyValueModel() { ExplicitValue = "" } };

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
                    if (refEventTrigger.ConditionsList.Conditions.Count() >= 1)
                    {
                        ComparisonConditionModel refComparison = refEventTrigger.ConditionsList.Conditions[0] as ComparisonConditionModel;
                        // Unlike the predefined keyboard definition, this check reads neither the
                        // AutoTriggerCondition marker nor the compared value. Any KeyPressed
                        // trigger whose first condition is an Equal comparison of Keys against a
                        // value parameter matches here, including the ones built by
                        // KeyboardPredefinedTriggerDefinitionVM.
                        if (refComparison != null)
                        {
                            var left = refComparison.LeftOperand as ArgumentParameterModel;
                            var right = refComparison.RightOperand as ValueParameterModel;

                            if (refComparison.Operator == ComparisonConditionOperator.Equal && left != null && right != null
                                && left.ArgumentName == "Keys")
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

    #region Arguments
    /// <summary>
    /// Argument definition for the Keys value. It reports that it cannot be a binding target, and
    /// it builds the keyboard-specific argument view model for each trigger.
    /// </summary>
    public class DesignKeyboardTriggerArgumentDefinitionVM : DesignConditionTriggerArgumentDefinitionVM
    {
        public override bool CanBeBindingTarget
        {
            get
            {
                return false;
            }
        }

        public DesignKeyboardTriggerArgumentDefinitionVM(IIFWServicesLocator refServicesLocator, IFWTypeDescriptor refType, string strName, string strTriggerParameterName, ComparisonConditionOperator eTriggerConditionType, string strDescription = "")
            : base(refServicesLocator, refType, strName, strTriggerParameterName, eTriggerConditionType, strDescription)
        {
        }

        /// <summary>
        /// Ties this definition to one trigger view model by wrapping both in a new
        /// DesignKeyboardTriggerArgumentVM.
        /// </summary>
        public override DesignTriggerArgumentVM CreateDesignTriggerArgument(DesignTriggerVM refTrigger)
        {
            return new DesignKeyboardTriggerArgumentVM(ServicesLocator, refTrigger, this);
        }
    }

    public class DesignKeyboardTriggerArgumentVM : DesignConditionTriggerArgumentVM
    {
        public DesignKeyboardTriggerArgumentVM(IIFWServicesLocator refServicesLocator, DesignTriggerVM refOwner, DesignTriggerArgumentDefinitionVM refDefinition)
            : base(refServicesLocator, refOwner, refDefinition)
        {
        }

        /// <summary>
        /// Overrides the base class to return a KeyboardTriggerArgumentEditor bound to this
        /// argument.
        /// </summary>
        public override TriggerArgumentEditor CreateTriggerArgumentEditor()
        {
            return new KeyboardTriggerArgumentEditor(ServicesLocator, this);
        }
    }
    #endregion
}
