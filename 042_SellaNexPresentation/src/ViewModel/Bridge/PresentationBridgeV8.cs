/*
 * Upgrades a presentation model tree from one API number to the next by walking it recursively and
 * rewriting it in place. Convert checks the version, stores the experience size in two fields and
 * then walks the tree. Pinboard children have their X/Y positions clamped into the pinboard's
 * size. Spaces lose their "SnapshotTaken" event triggers. Invoke-service actions are dispatched
 * through a static table keyed by part type and action name, and the matching converter renames
 * the action or appends animation parameters. The mashup conversion only bumps the API number.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SellaNex.Animations;
using SellaNex.Animations.Tweening;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Containers;
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.ViewModel.Services;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Presentation.ViewModel.Bridge
{
   /// <summary>
   /// Bridge between two consecutive model API numbers. The two size fields are instance state set
   /// by Convert and read later during the same walk, so a converter instance carries the size of
   /// the last model it converted.
   /// </summary>
   public class PresentationBridgeV8 : AbstractPresentationBridge
   {
      #region Private Members
      /// <summary>
      /// Experience width copied from the presentation model at the start of Convert;
      /// UpdatePinboardItem uses it as the bound for children of a LayerModel pinboard.
      /// </summary>
      private int m_nExperienceWidth;
      /// <summary>
      /// Experience height copied from the presentation model at the start of Convert; used the
      /// same way as the width for the Y bound.
      /// </summary>
      private int m_nExperienceHeight;
      #endregion Private Members


      #region Public Methods
      /// <summary>
      /// Passes 7 and 8 to the base constructor; Convert and ConvertDesignAccelerator accept a
      /// model only when its ApiNumber equals FromApiNumber, and they stamp ToApiNumber on success.
      /// </summary>
      public PresentationBridgeV8()
         : base(7, 8)
      {}

      /// <summary>
      /// Converts the whole presentation tree in place. The size fields must be set before
      /// UpdateModels because pinboard clamping reads them, and the API number is written last, so
      /// an exception during the walk leaves the old number on the model.
      /// </summary>
      public override void Convert(PresentationModel presentationModel)
      {
         // A null model and a model at any other API number are both rejected with the same
         // exception, so no partial conversion starts.
         if (presentationModel == null || presentationModel.ApiNumber != FromApiNumber)
         {
            throw new Exception("Invalid VM version to convert. ApiNumber should be " + FromApiNumber);
         }

         // Store the size before walking, since UpdatePinboardItem has no other access to the root
         // model's dimensions.
         m_nExperienceWidth = presentationModel.Width;
         m_nExperienceHeight = presentationModel.Height;
         UpdateModels(presentationModel);
         presentationModel.ApiNumber = ToApiNumber;
      }

      /// <summary>
      /// Design-accelerator mashups get the same version check as presentations, but their content
      /// is not touched; only ApiNumber is advanced.
      /// </summary>
      public override void ConvertDesignAccelerator(ModelsMashupModel mashupModel)
      {
         if (mashupModel == null || mashupModel.ApiNumber != FromApiNumber)
         {
            throw new Exception("Invalid Model version to convert. ApiNumber should be " + FromApiNumber);
         }

         // V7.5 -> V8 haven't modification
         mashupModel.ApiNumber = ToApiNumber;
      }
      #endregion Public Methods


      #region Private Methods
      /// <summary>
      /// Depth-first walk over the tree. A child can match several of the type checks, for example
      /// both a containable visual and something with children, so each check runs independently.
      /// Recursion continues into every child except triggers, so nodes below a TriggerModel are
      /// never visited; its actions are handled by UpdateTriggers instead.
      /// </summary>
      private void UpdateModels(IFWTreeViewModel viewModel)
      {
         // Iterates the live Children collection. The handlers below modify properties,
         // attachments and action parameters, but they do not add or remove children, which keeps
         // this enumeration valid.
         foreach (IFWTreeViewModel child in viewModel.Children)
         {
            ContainableVisualModel containableVisual = child as ContainableVisualModel;
            if (containableVisual != null)
            {
               UpdatePinboardItem(containableVisual);
            }

            SpaceModel space = child as SpaceModel;
            if (space != null)
            {
               UpdateSpace(space);
            }

            // Triggers are the only nodes whose subtree is not walked; the else branch also covers
            // visuals and spaces, so their own children are converted too.
            TriggerModel trigger = child as TriggerModel;
            if (trigger != null)
            {
               UpdateTriggers(trigger);
            }
            else
            {
               UpdateModels(child);
            }
         }
      }

      /// <summary>
      /// Strips every event trigger named "SnapshotTaken" from a space's attachments. Spaces
      /// without an attachment collection are left unchanged.
      /// </summary>
      private void UpdateSpace(SpaceModel space)
      {
         if (space.Attachments != null)
         {
            // The matches are copied into a list first because removing items from Attachments
            // while enumerating the OfType/Where query over it would invalidate that enumeration.
            List<EventTriggerModel> eventTriggerModels = space.Attachments.OfType<EventTriggerModel>().Where(model => model.EventName == "SnapshotTaken").ToList();
            foreach (var eventTriggerModel in eventTriggerModels)
            {
               space.Attachments.Remove(eventTriggerModel);
            }
         }
      }

      /// <summary>
      /// Only InvokeServiceModel actions are converted; every other action type in the trigger
      /// passes through untouched.
      /// </summary>
      private void UpdateTriggers(TriggerModel trigger)
      {
         foreach (var action in trigger.Actions)
         {
            InvokeServiceModel invokeServiceModel = action as InvokeServiceModel;
            if (invokeServiceModel != null)
            {
               UpdateInvokeServiceAction(invokeServiceModel);
            }
         }
      }

      /// <summary>
      /// Looks up the converter by exact match on both part type and action name. Only the first
      /// matching table entry runs, and an action with no entry is left as it is. The lookup
      /// happens once, so a converter that renames the action, such as MoveTo to AnimatedMoveTo,
      /// does not cause a second dispatch here.
      /// </summary>
      private void UpdateInvokeServiceAction(InvokeServiceModel action)
      {
         Tuple<PartEnumType, string, UpdateActionDelegate> foundItem = s_sActionBridgeInfos.FirstOrDefault(
            tuple => tuple.Item1 == action.Type &&
                     tuple.Item2 == action.Name);
         if (foundItem != null)
         {
            foundItem.Item3.Invoke(action);
         }
      }

      /// <summary>
      /// Clamps a pinboard child's X and Y into the range from 0 to the pinboard's width and
      /// height. The size comes from the experience for a LayerModel, otherwise from the composite
      /// view model when the mapping service is available, and finally from the pinboard's own
      /// Width and Height properties.
      /// </summary>
      private void UpdatePinboardItem(ContainableVisualModel visual)
      {
         // Change the position
         CollectionModel pinboardModel = visual.ParentNode as CollectionModel;
         // Only children whose direct parent is a CollectionModel with Visual set to "Pinboard"
         // are repositioned; every other visual returns unchanged.
         if (pinboardModel == null || pinboardModel.Visual != "Pinboard")
         {
            return;
         }

         // NaN marks "size unknown" so the later positivity checks skip clamping on an axis for
         // which no size was found.
         double width = double.NaN;
         double height = double.NaN;

         if (pinboardModel is LayerModel)
         {
            width = m_nExperienceWidth;
            height = m_nExperienceHeight;
         }
         else if (ServicesLocator != null && ServicesLocator.HasService<IModelVMCompositeMappingService>())
         {
            IModelVMCompositeMappingService modelVmCompositeMappingService = ServicesLocator.Resolve<IModelVMCompositeMappingService>();
            var layerVM = modelVmCompositeMappingService.GetCompositeVM(pinboardModel);
            if (layerVM != null)
            {
               // The size is read only when the mapped composite exposes a sized container part;
               // any other part type leaves width and height as NaN.
               var compositeLayerVM = layerVM.GetPart(IFWCompositePartTypes.Container) as IFWSizedContainerVM;
               if (compositeLayerVM != null)
               {
                  width = compositeLayerVM.Width;
                  height = compositeLayerVM.Height;
               }
            }
         }

         // The property fallback runs only when neither dimension is positive. If one dimension
         // was found above and the other was not, the missing axis stays unset and is not clamped.
         if (!IFWMathHelper.IsPositiveNumeric(width) &&
             !IFWMathHelper.IsPositiveNumeric(height))
         {
            // First let's try to get the width and height values from properties
            PropertyModel widthPropertyModel = pinboardModel.Properties.FirstOrDefault(model => model.Name == "Width" && model.Type == PartEnumType.CompositeLayer);
            if (widthPropertyModel != null)
            {
               // Width is read from the pinboard's CompositeLayer "Width" property data; the
               // result of the conversion is not checked, and the positivity test below decides
               // whether it is used.
               IFWMathHelper.TryConvertToDouble(widthPropertyModel.Value.Data, out width);
            }

            PropertyModel heightPropertyModel = pinboardModel.Properties.FirstOrDefault(model => model.Name == "Height" && model.Type == PartEnumType.CompositeLayer);
            if (heightPropertyModel != null)
            {
               IFWMathHelper.TryConvertToDouble(heightPropertyModel.Value.Data, out height);
            }
         }

         // Each axis is clamped independently, so a known width with an unknown height still fixes
         // X.
         if (IFWMathHelper.IsPositiveNumeric(width))
         {
            PropertyModel positionXPropertyModel = visual.Properties.FirstOrDefault(model => model.Name == "X" && model.Type == PartEnumType.CompositeLayer);
            if (positionXPropertyModel != null)
            {
               double positionX;
               ValuePropertyValueModel valuePropertyValueModel = positionXPropertyModel.Value as ValuePropertyValueModel;
               // Only literal value properties whose data parses as a double are clamped; bound or
               // otherwise non-literal X values are left alone.
               if (valuePropertyValueModel != null &&
                   IFWMathHelper.TryConvertToDouble(valuePropertyValueModel.Data, out positionX))
               {
                  // Example with a width of 800: X = -20 becomes 0, X = 950 becomes 800, and X =
                  // 300 stays 300. The result is written to ExplicitValue, while the value that
                  // was read came from Data.
                  positionX = Math.Max(positionX, 0);
                  positionX = Math.Min(positionX, width);
                  // The invariant culture keeps the decimal separator a dot, whatever the
                  // machine's locale.
                  valuePropertyValueModel.ExplicitValue = positionX.ToString(CultureInfo.InvariantCulture);
               }
            }
         }

         // Same clamping as for X, using the height as the upper bound and the CompositeLayer "Y"
         // property.
         if (IFWMathHelper.IsPositiveNumeric(height))
         {
            PropertyModel positionYPropertyModel = visual.Properties.FirstOrDefault(model => model.Name == "Y" && model.Type == PartEnumType.CompositeLayer);
            if (positionYPropertyModel != null)
            {
               double positionY;
               ValuePropertyValueModel valuePropertyValueModel = positionYPropertyModel.Value as ValuePropertyValueModel;
               if (valuePropertyValueModel != null &&
                   IFWMathHelper.TryConvertToDouble(valuePropertyValueModel.Data, out positionY))
               {
                  positionY = Math.Max(positionY, 0);
                  positionY = Math.Min(positionY, height);
                  valuePropertyValueModel.ExplicitValue = positionY.ToString(CultureInfo.InvariantCulture);
               }
            }
         }
      }

      #region Invoke Service Converters

      /// <summary>
      /// Appends the five animation parameters dDuration, eTweeningTypes, nRunningCount,
      /// eRepeatBehavior and dDelayBeforeRepeat to the end of the action's parameter list, without
      /// checking whether any of them already exist. Defaults are a duration of "0", linear
      /// tweening, one run, repeat behaviour eSetStartValue and no delay before a repeat.
      /// </summary>
      private static void AddAnimationParameters(InvokeServiceModel action, AbstractParameterModel durationParameter = null, IFWTweeningTypes tweeningType = IFWTweeningTypes.eLinear)
      {
         // A caller-supplied duration parameter is used as given, which can be a non-literal
         // parameter cloned from the old action; otherwise an explicit "0" is created.
         AbstractParameterModel dDurationParameter = durationParameter ?? new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = "0" } };
         action.Parameters.Add(new ServiceParameterModel { ParamName = "dDuration", Parameter = dDurationParameter });
         action.Parameters.Add(new ServiceParameterModel { ParamName = "eTweeningTypes", Parameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = tweeningType.ToString() } } });
         action.Parameters.Add(new ServiceParameterModel { ParamName = "nRunningCount", Parameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = "1" } } });
         action.Parameters.Add(new ServiceParameterModel { ParamName = "eRepeatBehavior", Parameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = IFWAnimationRepeatBehaviors.eSetStartValue.ToString() } } });
         action.Parameters.Add(new ServiceParameterModel { ParamName = "dDelayBeforeRepeat", Parameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = "0" } } });
      }

      /// <summary>
      /// Used for both RequestExport and CancelExport. An action with no parameters gets one empty
      /// "refList" parameter; an action that already has any parameter is left unchanged.
      /// </summary>
      private static void UpdateExportActions(InvokeServiceModel action)
      {
         if (action.Parameters.Count == 0)
         {
            action.Parameters.Add(new ServiceParameterModel { ParamName = "refList", Parameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = "" } } });
         }
      }

      /// <summary>
      /// A Create action without parameters receives width and height set to "0"; an action that
      /// already has parameters is not touched.
      /// </summary>
      private static void UpdateCreateAssetAction(InvokeServiceModel action)
      {
         if (action.Parameters.Count == 0)
         {
            action.Parameters.Add(new ServiceParameterModel { ParamName = "width", Parameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = "0" } } });
            action.Parameters.Add(new ServiceParameterModel { ParamName = "height", Parameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = "0" } } });
         }
      }

      /// <summary>
      /// Converts the old dDuration, which is read as an integer, by dividing by 1000 and replaces
      /// it with the new parameter set. For example, "1500" becomes "1.5". A value that is not an
      /// integer, such as "1.5" or an empty string, becomes "0".
      /// </summary>
      private static void UpdateAnimatedMoveTo(InvokeServiceModel action)
      {
         ServiceParameterModel durationParameter = action.Parameters.FirstOrDefault(paramModel => paramModel.ParamName == "dDuration");
         AbstractParameterModel dDurationParameter = null;
         if (durationParameter != null)
         {
            ValueParameterModel value = durationParameter.Parameter as ValueParameterModel;
            // A literal value is converted numerically; any other parameter kind is cloned as it
            // is, because its value cannot be rescaled here.
            if (value != null && value.Value is ValuePropertyValueModel)
            {
               double dDuration = 0.0;
               int conversionResult;
               if (int.TryParse(((ValuePropertyValueModel)value.Value).ExplicitValue, out conversionResult))
               {
                  dDuration = conversionResult/1000.0;
               }
               dDurationParameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = dDuration.ToString(CultureInfo.InvariantCulture) } };
            }
            else
            {
               dDurationParameter = (AbstractParameterModel)durationParameter.Parameter.Clone(null);
            }

            // The old parameter is removed before AddAnimationParameters appends the new
            // dDuration, so the action ends up with only one parameter of that name, placed at the
            // end of the list. Without an old dDuration, the default "0" is used.
            action.Parameters.Remove(durationParameter);
         }

         AddAnimationParameters(action, dDurationParameter);
      }

      /// <summary>
      /// Renames MoveTo to AnimatedMoveTo and then applies exactly the AnimatedMoveTo conversion,
      /// so both old names end in the same parameter layout.
      /// </summary>
      private static void UpdateMoveTo(InvokeServiceModel action)
      {
         action.Name = "AnimatedMoveTo";
         UpdateAnimatedMoveTo(action);
      }

      /// <summary>
      /// Rotate becomes RotateTo with the default animation parameters, which means a zero-length
      /// linear animation.
      /// </summary>
      private static void UpdateRotate(InvokeServiceModel action)
      {
         action.Name = "RotateTo";
         AddAnimationParameters(action);
      }

      /// <summary>
      /// Scale becomes ScaleBy with the default animation parameters.
      /// </summary>
      private static void UpdateScale(InvokeServiceModel action)
      {
         action.Name = "ScaleBy";
         AddAnimationParameters(action);
      }

      /// <summary>
      /// ScaleTo keeps its name and only gains the default animation parameters.
      /// </summary>
      private static void UpdateScaleTo(InvokeServiceModel action)
      {
         AddAnimationParameters(action);
      }

      /// <summary>
      /// The Maximize, Minimize, GoToNormal, ToggleMaximize and ToggleMinimize converters all add
      /// the animation parameters with a fixed duration of "0.3".
      /// </summary>
      private static void UpdateMaximize(InvokeServiceModel action)
      {
         var durationParameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = "0.3" } };
         AddAnimationParameters(action, durationParameter);
      }

      private static void UpdateMinimize(InvokeServiceModel action)
      {
         var durationParameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = "0.3" } };
         AddAnimationParameters(action, durationParameter);
      }

      private static void UpdateGoToNormal(InvokeServiceModel action)
      {
         var durationParameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = "0.3" } };
         AddAnimationParameters(action, durationParameter);
      }

      private static void UpdateToggleMaximize(InvokeServiceModel action)
      {
         var durationParameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = "0.3" } };
         AddAnimationParameters(action, durationParameter);
      }

      private static void UpdateToggleMinimize(InvokeServiceModel action)
      {
         var durationParameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = "0.3" } };
         AddAnimationParameters(action, durationParameter);
      }

      /// <summary>
      /// Reads and removes bHideWithAnimation: when it is true the duration is "0.5", when it is
      /// false, missing or unparsable the duration is the default "0". A Fade animationType is
      /// always added before the animation parameters.
      /// </summary>
      private static void UpdateHide(InvokeServiceModel action)
      {
         bool bHideWithAnimation = GetParameterValueAsBoolean(action, "bHideWithAnimation", false, true);
         AbstractParameterModel dDurationParameter = null;
         if (bHideWithAnimation)
         {
            dDurationParameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = "0.5" } };
         }

         action.Parameters.Add(new ServiceParameterModel { ParamName = "animationType", Parameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = IFWVisibilityAnimationType.Fade.ToString() } } });
         AddAnimationParameters(action, dDurationParameter);
      }

      private static void UpdateSetOpacity(InvokeServiceModel action)
      {
         // Consumes the withAnimation flag the same way as the visibility converters, giving a
         // duration of "0.5" or "0".
         bool bWithAnimation = GetParameterValueAsBoolean(action, "withAnimation", false, true);
         AbstractParameterModel dDurationParameter = null;
         if (bWithAnimation)
         {
            dDurationParameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = "0.5" } };
         }

         // The existing opacity parameter is renamed to dOpacity in place, so its value and
         // position are kept; an action without it is left without one.
         ServiceParameterModel opacityParameter = action.Parameters.FirstOrDefault(paramModel => paramModel.ParamName == "opacity");
         if (opacityParameter != null)
         {
            opacityParameter.ParamName = "dOpacity";
         }
         
         AddAnimationParameters(action, dDurationParameter);
      }

      /// <summary>
      /// Same flag-to-duration rule as UpdateHide, using bShowWithAnimation.
      /// </summary>
      private static void UpdateShow(InvokeServiceModel action)
      {
         bool bShowWithAnimation = GetParameterValueAsBoolean(action, "bShowWithAnimation", false, true);
         AbstractParameterModel dDurationParameter = null;
         if (bShowWithAnimation)
         {
            dDurationParameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = "0.5" } };
         }

         action.Parameters.Add(new ServiceParameterModel { ParamName = "animationType", Parameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = IFWVisibilityAnimationType.Fade.ToString() } } });
         AddAnimationParameters(action, dDurationParameter);
      }

      /// <summary>
      /// Registered under ShowAtLocation; it converts the action exactly like Show, with the flag
      /// removed, Fade added and a duration of "0.5" or "0".
      /// </summary>
      private static void UpdateShowAtLoaction(InvokeServiceModel action)
      {
         bool bShowWithAnimation = GetParameterValueAsBoolean(action, "bShowWithAnimation", false, true);
         AbstractParameterModel dDurationParameter = null;
         if (bShowWithAnimation)
         {
            dDurationParameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = "0.5" } };
         }

         action.Parameters.Add(new ServiceParameterModel { ParamName = "animationType", Parameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = IFWVisibilityAnimationType.Fade.ToString() } } });
         AddAnimationParameters(action, dDurationParameter);
      }

      /// <summary>
      /// Same pattern, driven by bToggleWithAnimation.
      /// </summary>
      private static void UpdateToggleVisibility(InvokeServiceModel action)
      {
         bool bToggleWithAnimation = GetParameterValueAsBoolean(action, "bToggleWithAnimation", false, true);
         AbstractParameterModel dDurationParameter = null;
         if (bToggleWithAnimation)
         {
            dDurationParameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = "0.5" } };
         }

         action.Parameters.Add(new ServiceParameterModel { ParamName = "animationType", Parameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = IFWVisibilityAnimationType.Fade.ToString() } } });
         AddAnimationParameters(action, dDurationParameter);
      }

      /// <summary>
      /// Asset Show and Hide actions have no animation flag, so they always get Fade with a "0.5"
      /// duration.
      /// </summary>
      private static void UpdateShowHideAssetByName(InvokeServiceModel action)
      {
         var dDurationParameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = "0.5" } };

         action.Parameters.Add(new ServiceParameterModel { ParamName = "animationType", Parameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = IFWVisibilityAnimationType.Fade.ToString() } } });
         AddAnimationParameters(action, dDurationParameter);
      }

      /// <summary>
      /// Returns the boolean value of the first parameter named paramName, or defaultValue when the
      /// parameter is missing, is not a literal value, or does not parse; bool.TryParse accepts
      /// "true" and "false" in any letter case. When finallyRemoveParameter is set, the found
      /// parameter is removed even if parsing failed, so the old flag never survives the
      /// conversion.
      /// </summary>
      private static bool GetParameterValueAsBoolean(InvokeServiceModel action, string paramName, bool defaultValue, bool finallyRemoveParameter)
      {
         ServiceParameterModel foundParameterModel = action.Parameters.FirstOrDefault(param => param.ParamName == paramName);
         if (foundParameterModel == null)
         {
            return defaultValue;
         }

         bool returnValue = defaultValue;
         ValueParameterModel valueParameterModel = foundParameterModel.Parameter as ValueParameterModel;
         bool tmpValue;
         if (valueParameterModel != null &&
            valueParameterModel.Value is ValuePropertyValueModel &&
            bool.TryParse(((ValuePropertyValueModel)valueParameterModel.Value).ExplicitValue, out tmpValue))
         {
            returnValue = tmpValue;
         }

         if (finallyRemoveParameter)
         {
            action.Parameters.Remove(foundParameterModel);
         }

         return returnValue;
      }

      /// <summary>
      /// Dispatch table used by UpdateInvokeServiceAction, where each tuple holds a part type, the
      /// old action name and the converter to run. The same name can appear under different part
      /// types, as Show and Hide do for CompositeLayer and Asset, and the part type decides which
      /// converter applies. Actions whose type and name pair is not listed are not converted.
      /// </summary>
      private static List<Tuple<PartEnumType, string, UpdateActionDelegate>> s_sActionBridgeInfos = new List<Tuple<PartEnumType, string, UpdateActionDelegate>>
                                                                                      {
                                                                                         new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.CompositeLayer, "AnimatedMoveTo", UpdateAnimatedMoveTo),
                                                                                         new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.CompositeLayer, "MoveTo", UpdateMoveTo),
                                                                                         new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.CompositeLayer, "Rotate", UpdateRotate),
                                                                                         new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.CompositeLayer, "Scale", UpdateScale),
                                                                                         new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.CompositeLayer, "ScaleTo", UpdateScaleTo),
                                                                                         new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.CompositeLayer, "Maximize", UpdateMaximize),
                                                                                         new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.CompositeLayer, "Minimize", UpdateMinimize),
                                                                                         new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.CompositeLayer, "GoToNormal", UpdateGoToNormal),
                                                                                         new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.CompositeLayer, "ToggleMaximize", UpdateToggleMaximize),
                                                                                         new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.CompositeLayer, "ToggleMinimize", UpdateToggleMinimize),
                                                                                         new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.CompositeLayer, "Hide", UpdateHide),
                                                                                         new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.CompositeLayer, "SetOpacity", UpdateSetOpacity),
                                                                                         new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.CompositeLayer, "Show", UpdateShow),
                                                                                         new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.CompositeLayer, "ShowAtLocation", UpdateShowAtLoaction),
                                                                                         new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.CompositeLayer, "ToggleVisibility", UpdateToggleVisibility),
                                                                                         new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.Asset, "Show", UpdateShowHideAssetByName),
                                                                                         new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.Asset, "Hide", UpdateShowHideAssetByName),
                                                                                         new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.LibraryAnimationManager, "RequestExport", UpdateExportActions),
                                                                                         new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.LibraryAnimationManager, "CancelExport", UpdateExportActions),
                                                                                         new Tuple<PartEnumType, string, UpdateActionDelegate>(PartEnumType.Asset, "Create", UpdateCreateAssetAction),
                                                                                      };
      #endregion Invoke Service Converters
      #endregion Private Methods
   }
}
