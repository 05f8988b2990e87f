/*
 * Describes an event trigger that carries a built-in comparison on one event argument. The
 * constructor stores the argument's names, type, default value and operator, then adds one
 * condition argument definition to Arguments. CreateTrigger builds an EventTriggerModel whose
 * first condition compares that argument with the default value and is tagged with the
 * AutoTriggerCondition extension value. IsMatchingTrigger recognises models by that tagged first
 * condition, its operator and the argument name. DesignEventTriggerDefinitionVM.IsMatchingTrigger
 * rejects models that carry the tag, so the two definitions divide event triggers between them.
 */
#region Using Directives

using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Conditions;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Conditions.List;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Triggers;

using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Linq;

#endregion

namespace SellaNex.Composer.Common
{
    public class DesignConditionalEventTriggerDefinitionVM : DesignEventTriggerDefinitionVM
    {
        #region Constants

        /// <summary>
        /// Extension key that marks the generated comparison; DesignEventTriggerDefinitionVM reads
        /// it too, so changing it affects both kinds of matching.
        /// </summary>
        public const string c_strAutoTriggerConditionToken = "AutoTriggerCondition";

        #endregion

        #region Properties

        public string ArgumentUnderlyingName
        {
            get;
            set;
        }

        public string ArgumentDisplayedName
        {
            get;
            set;
        }

        public string ArgumentDescription
        {
            get;
            set;
        }

        public Type ArgumentType
        {
            get;
            set;
        }

        public string ArgumentDefaultValue
        {
            get;
            set;
        }

        /// <summary>
        /// Used both as the operator of the generated condition and as a required match in
        /// IsMatchingTrigger.
        /// </summary>
        public ComparisonConditionOperator UnderlyingOperatorType
        {
            get;
            set;
        }

        #endregion

        #region Constructors

        public DesignConditionalEventTriggerDefinitionVM(IIFWServicesLocator refServicesLocator, string strEventUnderlyingName, PartEnumType eEventUnderlyingType, string strArgumentUnderlyingName, ComparisonConditionOperator eUnderlyingOperatorType,
            string strEventName, string strDescription, string strArgumentDisplayedName, string strArgumentDescription, Type typArgumentType, string strArgumentDefaultValue, string strCategory, string strSubCategory = "")
            : base(refServicesLocator, strEventUnderlyingName, eEventUnderlyingType, strEventName, strDescription, strCategory, strSubCategory)
        {
            ArgumentUnderlyingName = strArgumentUnderlyingName;
            ArgumentDisplayedName = strArgumentDisplayedName;
            ArgumentDescription = strArgumentDescription;
            ArgumentType = typArgumentType;
            ArgumentDefaultValue = strArgumentDefaultValue;
            UnderlyingOperatorType = eUnderlyingOperatorType;

            // The argument type is wrapped in an explicit type descriptor before it is passed on;
            // this is the only argument this constructor adds.
            DesignTriggerArgumentDefinitionVM argDefinition = new DesignConditionTriggerArgumentDefinitionVM(ServicesLocator, SellaNex.SystemCore.Reflection.IFWExplicitTypeDescriptor.GetTypeDescriptor(ArgumentType), ArgumentDisplayedName, ArgumentUnderlyingName, UnderlyingOperatorType, ArgumentDescription);
            Arguments.Add(argDefinition);
        }

        #endregion

        #region Methods

        public override TriggerModel CreateTrigger()
        {
            #region Code

            EventTriggerModel model = new EventTriggerModel();
            model.EventName = EventName;
            model.EventType = EventType;

            ComparisonConditionModel conditionSelectionChanged = new ComparisonConditionModel();
            // Only the presence of this value is checked when matching, so the text "true" itself
            // is never compared.
            conditionSelectionChanged.SetExtensionValue(c_strAutoTriggerConditionToken, "true");
            conditionSelectionChanged.Operator = UnderlyingOperatorType;
            // The left side names the event argument and the right side holds the default as an
            // explicit value. For example, argument "Value" with default "1" produces a condition
            // comparing argument Value with explicit value "1" using UnderlyingOperatorType.
            conditionSelectionChanged.LeftOperand = new ArgumentParameterModel() { ArgumentName = ArgumentUnderlyingName };
            conditionSelectionChanged.RightOperand = new ValueParameterModel() { Value = new ValuePropertyValueModel() { ExplicitValue = ArgumentDefaultValue } };
            model.ConditionsList.Conditions.Add(conditionSelectionChanged);

            // The list then holds the tagged comparison at index 0 followed by an empty nested
            // list, joined with And. IsMatchingTrigger reads index 0, so the tagged condition must
            // stay first.
            model.ConditionsList.Conditions.Add(new ConditionsListModel());
            model.ConditionsList.Operator = ConditionsListOperator.And;

            return model;

            #endregion
        }

        public override bool IsMatchingTrigger(TriggerModel refTriggerModel)
        {
            #region Code

            if (refTriggerModel is EventTriggerModel)
            {
                EventTriggerModel eventModel = refTriggerModel as EventTriggerModel;
                if (eventModel.EventName == EventName && eventModel.EventType == EventType)
                {
                    // Guards the Conditions[0] access below against an empty list.
                    if(eventModel.ConditionsList.Conditions.Count() >= 1)
                    {
                        ComparisonConditionModel eventCnditionModel = eventModel.ConditionsList.Conditions[0] as ComparisonConditionModel;
                        if(eventCnditionModel != null && eventCnditionModel.GetExtensionValue(c_strAutoTriggerConditionToken) != null)
                        {
                            // The right operand is only type-checked, not compared, so a model
                            // whose comparison value was edited still matches this definition.
                            if(eventCnditionModel.Operator == UnderlyingOperatorType && eventCnditionModel.LeftOperand is ArgumentParameterModel && eventCnditionModel.RightOperand is ValueParameterModel)
                            {
                                ArgumentParameterModel arg = eventCnditionModel.LeftOperand as ArgumentParameterModel;
                                if(arg.ArgumentName == this.ArgumentUnderlyingName)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;

            #endregion
        }

        public override ITriggerEditor CreateTriggerEditor()
        {
            #region Code

            // No editor is provided for this trigger kind; callers receive null.
            return null;

            #endregion
        }
        
        #endregion
    }

}
