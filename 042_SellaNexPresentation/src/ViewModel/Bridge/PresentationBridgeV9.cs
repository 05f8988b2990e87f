/*
 * Upgrades a presentation model from API number 8 to 9 by adding animation parameters to certain
 * service-invoking trigger actions, and only restamps notebook (mashup) models. Convert checks the
 * version, then walks the view-model tree recursively. For each trigger it looks up every
 * InvokeServiceModel action by its (part type, name) pair in the static table s_sActionBridgeInfos
 * and runs the matching updater. Each updater appends parameters to the action's Parameters list,
 * either the single bResetAtEnd entry or the full six-entry animation set. SetRatioValue first
 * consumes its boolean withAnimation parameter to choose the duration.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SellaNex.Animations;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Animations.Tweening;

namespace SellaNex.Presentation.ViewModel.Bridge
{
    /// <summary>
    /// Bridge to handle conversion from version 8 to version 9.
    /// 
    /// PresentationBridgeV9 handles both ViewModel and Model conversions.
    /// 
    /// </summary>
    public class PresentationBridgeV9 : AbstractPresentationBridge
    {
        #region Members

        private int m_nExperienceWidth;
        private int m_nExperienceHeight;

        #endregion

        #region Public members

        /// <summary>
        /// Default constructor.
        /// </summary>
        public PresentationBridgeV9()
            : base(8, 9)
        {
        }

        /// <summary>
        /// Performs bridge to convert Presentation from ApiNumber 8 to 9.
        /// </summary>
        /// <param name="presentationModel">Presentation model</param>
        public override void Convert(PresentationModel presentationModel)
        {
            // Only a model stamped exactly 8 is accepted; a null model or any other number, such
            // as a model already at 9, raises a plain Exception, so a model is never converted
            // twice by this bridge.
            if (presentationModel == null || presentationModel.ApiNumber != FromApiNumber)
                throw new Exception("Invalid VM version to convert. ApiNumber should be " + FromApiNumber);

            // The tree walk runs before the version is restamped, so if an updater throws,
            // ApiNumber stays at 8.
            UpdateModels(presentationModel);

            // Stamped only after every action has been updated.
            presentationModel.ApiNumber = ToApiNumber;
        }

        /// <summary>
        /// Performs bridge to convert previous Notebook Model version
        /// to a newer version.
        /// </summary>
        /// <param name="mashupModel">Notebook model</param>
        public override void ConvertDesignAccelerator(ModelsMashupModel mashupModel)
        {
            // Same exact-version precondition as Convert; a null or wrongly numbered mashup throws
            // before anything changes.
            if (mashupModel == null || mashupModel.ApiNumber != FromApiNumber)
            {
                throw new Exception("Invalid Model version to convert. ApiNumber should be " + FromApiNumber);
            }

            // noting to convert for notebooks
            mashupModel.ApiNumber = ToApiNumber;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Depth-first recursion over Children: a child that is a TriggerModel has its actions
        /// updated and is not descended into further, and any other child is searched recursively.
        /// A node with no children ends the recursion.
        /// </summary>
        private void UpdateModels(MVVM.ViewModel.TreeViewModel.IFWTreeViewModel viewModel)
        {
            TriggerModel trigger;
            foreach (var child in viewModel.Children)
            {
                trigger = child as TriggerModel;
                if (trigger != null)
                {
                    UpdateTriggers(trigger);
                }

                else
                {
                    // Reached for every non-trigger node, including leaves, whose empty Children
                    // simply end the recursion.
                    UpdateModels(child);
                }
            }
        }

        /// <summary>
        /// Actions of any other type are left untouched; only InvokeServiceModel actions can be
        /// changed.
        /// </summary>
        private void UpdateTriggers(TriggerModel trigger)
        {
            foreach (var action in trigger.Actions)
            {
                if (action is InvokeServiceModel)
                    UpdateInvokeServiceAction((InvokeServiceModel)action);
            }
        }

        private void UpdateInvokeServiceAction(InvokeServiceModel action)
        {
            // Matches on both Type and Name, and the first matching entry wins. For example,
            // WIDGET "SetVolume" runs UpdateActionToAnimated, while VGROUP "SetVolume" finds no
            // entry.
            var actionInfo = s_sActionBridgeInfos.FirstOrDefault(tuple => tuple.Item1 == action.Type && tuple.Item2 == action.Name);
            // An action with no table entry is left exactly as it was.
            if (actionInfo != null)
            {
                actionInfo.Item3(action);
            }
        }

        /// <summary>
        /// We change a Service without animation in a service with animation
        /// </summary>
        /// <param name="action"></param>
        private static void UpdateActionToAnimated(InvokeServiceModel action)
        {
            // Uses every default, so the action gains dDuration "0", the tween type, nRunningCount
            // "1", eRepeatBehavior, dDelayBeforeRepeat "0" and bResetAtEnd.
            AddAnimationParameters(action);
        }

        private static void UpdateAnimatedActions(InvokeServiceModel action)
        {
            // Appends only bResetAtEnd, with the text "False", which bool.ToString gives in any
            // culture. No other animation parameter is added here.
            action.Parameters.Add(new ServiceParameterModel
            {
                ParamName = "bResetAtEnd",
                Parameter = new ValueParameterModel()
                {
                    Value = new ValuePropertyValueModel()
                    {
                        ExplicitValue = false.ToString(CultureInfo.InvariantCulture)
                    }
                }
            });
        }

        private static void UpdateSetRatioValue(InvokeServiceModel action)
        {
            // Reads withAnimation and removes it from the action, since the helper's removal flag
            // defaults to true.
            bool bEnableAnimation = GetParameterValueAsBoolean(action, "withAnimation", false);

            AbstractParameterModel durationParameter = null;
            // Example: withAnimation "True" leads to a duration of "0.5". A missing parameter,
            // "False" or unparsable text leaves durationParameter null, so the helper falls back
            // to "0".
            if (bEnableAnimation)
            {
                durationParameter = new ValueParameterModel()
                {
                    Value = new ValuePropertyValueModel()
                    {
                        ExplicitValue = "0.5"
                    }
                };
            }

            // The duration chosen above is passed on, and the tween type stays at its eLinear
            // default.
            AddAnimationParameters(action, durationParameter);
        }

        /// <summary>
        /// Adds "service_animation" parameters to an action with default values (no animation, tween=None)
        /// and with optional specified durationParameter and tweeningType
        /// Note: If not null, durationParameter is insered in front of the parameters list
        /// </summary>
        /// <param name="action">The InvokeServiceModel object</param>
        /// <param name="durationParameter">The duration parameter, dDuration, of the animation (optional)</param>
        /// <param name="tweeningType">The type of tweening animation of the animation (optional)</param>
        private static void AddAnimationParameters(InvokeServiceModel action,
            AbstractParameterModel durationParameter = null,
            IFWTweeningTypes tweeningType = IFWTweeningTypes.eLinear
        )
        {
            // A null durationParameter is replaced by a value parameter holding "0". A supplied
            // one is used as given.
            var durationParameterValue = durationParameter ?? new ValueParameterModel()
            {
                Value = new ValuePropertyValueModel()
                {
                    ExplicitValue = "0"
                }
            };

            // Each Add appends to the end of the list, so the new entries follow the existing
            // parameters in this order: dDuration, eTweeningTypes, nRunningCount, eRepeatBehavior,
            // dDelayBeforeRepeat, bResetAtEnd.
            action.Parameters.Add(new ServiceParameterModel
            {
                ParamName = "dDuration",
                Parameter = durationParameterValue
            });

            // The tweening and repeat values are stored as enum names from ToString(), e.g.
            // IFWTweeningTypes.eLinear gives the text "NONE".
            action.Parameters.Add(new ServiceParameterModel
            {
                ParamName = "eTweeningTypes",
                Parameter = new ValueParameterModel()
                {
                    Value = new ValuePropertyValueModel()
                    {
                        ExplicitValue = tweeningType.ToString()
                    }
                }
            });

            // "1" is written as fixed text, and no caller can change it.
            action.Parameters.Add(new ServiceParameterModel
            {
                ParamName = "nRunningCount",
                Parameter = new ValueParameterModel()
                {
                    Value = new ValuePropertyValueModel()
                    {
                        ExplicitValue = "1"
                    }
                }
            });

            // Stored as the enum's ToString text, not as a number, just like the tween type above.
            action.Parameters.Add(new ServiceParameterModel
            {
                ParamName = "eRepeatBehavior",
                Parameter = new ValueParameterModel()
                {
                    Value = new ValuePropertyValueModel()
                    {
                        ExplicitValue = IFWAnimationRepeatBehaviors.NONE.ToString()
                    }
                }
            });

            // Fixed text "0", written whatever the repeat behavior.
            action.Parameters.Add(new ServiceParameterModel
            {
                ParamName = "dDelayBeforeRepeat",
                Parameter = new ValueParameterModel()
                {
                    Value = new ValuePropertyValueModel()
                    {
                        ExplicitValue = "0"
                    }
                }
            });

            // bool.ToString with the invariant culture gives "False", the same text
            // UpdateAnimatedActions writes.
            action.Parameters.Add(new ServiceParameterModel
            {
                ParamName = "bResetAtEnd",
                Parameter = new ValueParameterModel()
                {
                    Value = new ValuePropertyValueModel()
                    {
                        ExplicitValue = false.ToString(CultureInfo.InvariantCulture)
                    }
                }
            });
        }

        /// <summary>
        /// Finds the first parameter whose ParamName matches. When none exists, it returns
        /// defaultValue and removes nothing. When one exists, its value is used only if it is a
        /// ValueParameterModel holding a ValuePropertyValueModel whose ExplicitValue parses as a
        /// bool; otherwise defaultValue is returned.
        /// </summary>
        private static bool GetParameterValueAsBoolean(InvokeServiceModel action, string paramName, bool defaultValue, bool finallyRemoveParameter = true)
        {
            var targetParameter = action.Parameters.FirstOrDefault(param => param.ParamName == paramName);
            if (targetParameter == null)
            {
                return defaultValue;
            }

            // bool.TryParse sets its out value to false on failure, so the parsed result is copied
            // into defaultValue only when the parse succeeds. It accepts "True" or "true" without
            // regard to case.
            bool boolParamValue = defaultValue;
            var valueParamModel = targetParameter.Parameter as ValueParameterModel;
            if (valueParamModel != null && valueParamModel.Value is ValuePropertyValueModel && bool.TryParse(((ValuePropertyValueModel)valueParamModel.Value).ExplicitValue, out boolParamValue))
            {
                defaultValue = boolParamValue;
            }

            // yes and now it is time to delete the parameter...
            if (finallyRemoveParameter)
            {
                // Removal happens even when the value was unparsable or of another model type, so
                // the parameter is gone whatever it held.
                action.Parameters.Remove(targetParameter);
            }

            // Holds either the parsed value or the caller's default.
            return defaultValue;
        }
        #endregion

        /// <summary>
        /// Delegate
        /// </summary>
        /// <param name="action"></param>
        private delegate void UpdateActionDelegate(InvokeServiceModel action);

        /// <summary>
        /// Describes which invokeServiceAction should be bridged and the updater to use
        /// </summary>
        private static List<Tuple<PartEnumType, string, UpdateActionDelegate>> s_sActionBridgeInfos = new List<Tuple<PartEnumType, string, UpdateActionDelegate>>
        {
            new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.VGROUP, "Show", UpdateAnimatedActions),
            new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.VGROUP, "Hide", UpdateAnimatedActions),
            new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.VGROUP, "ToggleVisibility", UpdateAnimatedActions),
            new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.WIDGET, "Show", UpdateAnimatedActions),
            new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.WIDGET, "Hide", UpdateAnimatedActions),
            new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.VGROUP, "SetOpacity", UpdateAnimatedActions),
            new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.VGROUP, "ScaleBy", UpdateAnimatedActions),
            new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.VGROUP, "ScaleTo", UpdateAnimatedActions),
            new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.VGROUP, "Resize", UpdateAnimatedActions),
            new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.VGROUP, "RotateBy", UpdateAnimatedActions),
            new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.VGROUP, "RotateTo", UpdateAnimatedActions),
            new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.WIDGET, "SetVolume", UpdateActionToAnimated),
            new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.WIDGET, "SetFontSize", UpdateActionToAnimated),
            new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.WIDGET, "SetFontColor", UpdateActionToAnimated),
            new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.VGROUP, "MoveRotateResize", UpdateAnimatedActions),
            new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.VGROUP, "ShowAtLocation", UpdateAnimatedActions),
            new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.VGROUP, "AnimatedMoveTo", UpdateAnimatedActions),
            new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.VGROUP, "AnimatedMoveBy", UpdateAnimatedActions),
            new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.VGROUP, "Maximize", UpdateAnimatedActions),
            new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.VGROUP, "Minimize", UpdateAnimatedActions),
            new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.VGROUP, "GoToNormal", UpdateAnimatedActions),
            new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.VGROUP, "ToggleMaximize", UpdateAnimatedActions),
            new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.VGROUP, "ToggleMinimize", UpdateAnimatedActions),
            new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.PARTIALVIEW, "SetRatioValue", UpdateSetRatioValue)
        };
    }
}
