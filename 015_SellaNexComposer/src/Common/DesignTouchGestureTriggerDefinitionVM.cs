/*
 * Describes gesture-triggered events. It builds "GestureDetected" trigger models whose first
 * condition compares the event argument "GestureName" with one gesture's model name, recognises
 * such triggers, and reports the chosen gesture's displayed name. The gesture list is fixed at
 * construction, either supplied by the caller or taken from the built-in table, and it must not be
 * empty. The static helpers read the gesture name back from a trigger model, which GetInfos relies
 * on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Conditions.List;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Composer.Common
{
    public class DesignTouchGestureTriggerDefinitionVM : DesignEventTriggerDefinitionVM
    {
        /// <summary>
        /// Each entry holds a model name, which is stored in trigger conditions and matched by
        /// GetInfos; an empty second value; a displayed name, which is shown and used for ordering;
        /// and a group label. Some groups, such as "Directions", appear in more than one block.
        /// </summary>
        private static readonly List<DesignGestureDefinition> DEFAULT_AVAILABLE_GESTURES = new List<DesignGestureDefinition>()
        {
            //Multitouch Gestures
			new DesignGestureDefinition("Grab", string.Empty, "Grab", "Multitouch gestures"),
			new DesignGestureDefinition("Ungrab", string.Empty, "Ungrab", "Multitouch gestures"),

            //Directions
            new DesignGestureDefinition("DirectionN", string.Empty, "Swipe Up", "Directions"),
            new DesignGestureDefinition("DirectionS", string.Empty, "Swipe Down", "Directions"),
            new DesignGestureDefinition("DirectionE", string.Empty, "Swipe Right", "Directions"),
            new DesignGestureDefinition("DirectionW", string.Empty, "Swipe Left", "Directions"),

            //Letters
            new DesignGestureDefinition("Alpha", string.Empty, "Alpha sign", "Letters sign"),
            new DesignGestureDefinition("Gamma", string.Empty, "Gamma sign", "Letters sign"),
            new DesignGestureDefinition("L", string.Empty, "L sign", "Letters sign"),
            new DesignGestureDefinition("M", string.Empty, "M sign", "Letters sign"),
            new DesignGestureDefinition("S", string.Empty, "S sign", "Letters sign"),
            new DesignGestureDefinition("V", string.Empty, "V sign", "Letters sign"),
            new DesignGestureDefinition("W", string.Empty, "W sign", "Letters sign"),
            new DesignGestureDefinition("Z", string.Empty, "Z sign", "Letters sign"),

            //Shapes
            new DesignGestureDefinition("Circle", string.Empty, "Circle", "Shapes"),
            new DesignGestureDefinition("Triangle", string.Empty, "Triangle", "Shapes"),
            new DesignGestureDefinition("Rectangle", string.Empty, "Rectangle", "Shapes"),

            //Symbols
            new DesignGestureDefinition("Caret", string.Empty, "Caret", "Symbols"),
            new DesignGestureDefinition("Smaller", string.Empty, "Less than", "Symbols"),
            new DesignGestureDefinition("Greater", string.Empty, "Greater than", "Symbols"),

			//New
			new DesignGestureDefinition("HorizontalReturn", string.Empty, "Horizontal return", "Directions"),
			new DesignGestureDefinition("VerticalReturn", string.Empty, "Vertical return", "Directions"),
			new DesignGestureDefinition("HorizontalSawtooth", string.Empty, "Horizontal sawtooth", "Directions"),
			new DesignGestureDefinition("VerticalSawtooth", string.Empty, "Vertical sawtooth", "Directions"),
			new DesignGestureDefinition("Loops", string.Empty, "Loops", "Shapes")
        };

        /// <summary>
        /// Holds the gestures that a trigger built by this definition may compare against.
        /// </summary>
        public List<DesignGestureDefinition> AvailableGestures { get; protected set; }

        /// <summary>
        /// Passes PartEnumType.Element to the base. It throws on a null or empty list so that
        /// CreateTrigger and GetInfos always have a gesture to use. The list is stored by
        /// reference, so later changes made through the caller's list show up here.
        /// </summary>
        public DesignTouchGestureTriggerDefinitionVM(IIFWServicesLocator refServicesLocator, IFWEventInfo eventInfos, List<DesignGestureDefinition> availableGestures)
            : base(refServicesLocator, eventInfos, PartEnumType.Element, false)
        {
            Icon = @"GestureTriggerActionIcon";

            if (availableGestures == null || availableGestures.Count == 0)
            {
                throw new InvalidOperationException("Can't have a gesture trigger definition on an object without any gesture available.");
            }

            AvailableGestures = availableGestures;
        }

        /// <summary>
        /// Every instance built this way shares the one static default list.
        /// </summary>
        public DesignTouchGestureTriggerDefinitionVM(IIFWServicesLocator refServicesLocator, IFWEventInfo eventInfo)
            : this(refServicesLocator, eventInfo, DEFAULT_AVAILABLE_GESTURES)
        { }

        /// <summary>
        /// Defaults to "DirectionW" when that gesture is available, otherwise to the gesture whose
        /// displayed name sorts first. The conditions are an And list holding the gesture
        /// comparison first and an empty nested list second; IsMatchingTrigger depends on the
        /// comparison sitting at index 0. The result is null only if the list has been emptied
        /// after construction.
        /// </summary>
        public override TriggerModel CreateTrigger()
        {
            EventTriggerModel triggerModel = new EventTriggerModel();
            triggerModel.EventName = @"GestureDetected";
            triggerModel.EventType = PartEnumType.Element;

            var gestureDef = AvailableGestures.FirstOrDefault((definition) => definition.ModelName == "DirectionW");

            if (gestureDef == null)
            {
                gestureDef = AvailableGestures.OrderBy(item => item.DisplayedName).FirstOrDefault();
            }

            if (gestureDef != null)
            {
                triggerModel.ConditionsList = new ConditionsListModel() { Operator = ConditionsListOperator.And };

                ComparisonConditionModel conditionModel = new ComparisonConditionModel();
                conditionModel.Operator = ComparisonConditionOperator.Equal;
                conditionModel.LeftOperand = new ArgumentParameterModel() { ArgumentName = "GestureName" };
                conditionModel.RightOperand = new ValueParameterModel() { Value = new SellaNex.Presentation.Model.Properties.ValuePropertyValueModel() { ExplicitValue = gestureDef.ModelName } };
                // Marks the condition as generated here; IsMatchingTrigger checks only that this
                // extension exists, not its value.
                conditionModel.SetExtensionValue("AutoTriggerCondition", "true");

                triggerModel.ConditionsList.Conditions.Add(conditionModel);
                triggerModel.ConditionsList.Conditions.Add(new ConditionsListModel());

                return triggerModel;
            }

            return null;
        }

        /// <summary>
        /// Matches when the event name equals this definition's, the type is Element, and the first
        /// condition is an Equal comparison carrying the AutoTriggerCondition mark. That comparison
        /// must have a "GestureName" argument on the left and a value parameter on the right. The
        /// gesture value itself is not checked, so a trigger for any gesture matches.
        /// </summary>
        public override bool IsMatchingTrigger(TriggerModel refTriggerModel)
        {
            if (refTriggerModel is EventTriggerModel)
            {
                var eventTrigger = refTriggerModel as EventTriggerModel;
                if (eventTrigger.EventName == EventName && eventTrigger.EventType == PartEnumType.Element && eventTrigger.ConditionsList.Conditions.Count() >= 1)
                {
                    var conditionModel = eventTrigger.ConditionsList.Conditions[0] as ComparisonConditionModel;
                    if (conditionModel != null && conditionModel.GetExtensionValue("AutoTriggerCondition") != null
                        && conditionModel.Operator == ComparisonConditionOperator.Equal && conditionModel.LeftOperand is ArgumentParameterModel
                        && conditionModel.RightOperand is ValueParameterModel)
                    {
                        var argumentParameter = conditionModel.LeftOperand as ArgumentParameterModel;
                        if (argumentParameter.ArgumentName == @"GestureName")
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public override ITriggerEditor CreateTriggerEditor()
        {
            return new ViewModel.GestureTriggerEditorVM(ServicesLocator);
        }

        /// <summary>
        /// Wraps the displayed name in single quotes, for example 'Swipe Left' for "DirectionW" in
        /// the default table. Returns null when the trigger has no gesture name or when the name is
        /// not in this definition's list.
        /// </summary>
        public override string GetInfos(DesignTriggerVM refAssociatedTriggerVM)
        {
            var eventTrigger = refAssociatedTriggerVM.Model as EventTriggerModel;
            var gestureName = GetGestureName(eventTrigger);
            if (!string.IsNullOrWhiteSpace(gestureName))
            {
                var detectedGesture = AvailableGestures.FirstOrDefault((definition) => definition.ModelName == gestureName);

                if (detectedGesture != null)
                {
                    return @"'" + detectedGesture.DisplayedName + @"'";
                }
            }

            return null;
        }

        /// <summary>
        /// Follows the right operand to its value model and returns ExplicitValue, or null when any
        /// step is missing or has another type.
        /// </summary>
        public static string GetGestureName(EventTriggerModel model)
        {
            var conditionsModel = GetGestureCondition(model);

            if (conditionsModel != null)
            {
                var argumentModel = conditionsModel.RightOperand as ValueParameterModel;
                if (argumentModel != null)
                {
                    var value = argumentModel.Value as SellaNex.Presentation.Model.Properties.ValuePropertyValueModel;

                    if (value != null)
                    {
                        return value.ExplicitValue;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike IsMatchingTrigger, this searches all conditions, ignores the AutoTriggerCondition
        /// mark and position, and takes the first Equal comparison whose left argument is
        /// "GestureName". It returns null for a null model or a null conditions list.
        /// </summary>
        public static ComparisonConditionModel GetGestureCondition(EventTriggerModel model)
        {
            if (model != null && model.ConditionsList != null)
            {
                var conditionsModel = model.ConditionsList.Conditions.OfType<ComparisonConditionModel>().FirstOrDefault(conditionModel =>
                {
                    if (conditionModel.Operator == ComparisonConditionOperator.Equal)
                    {
                        var argumentModel = conditionModel.LeftOperand as ArgumentParameterModel;
                        if (argumentModel != null && argumentModel.ArgumentName == @"GestureName")
                        {
                            return true;
                        }
                    }

                    return false;
                });

                return conditionsModel;
            }

            return null;
        }
    }
}
