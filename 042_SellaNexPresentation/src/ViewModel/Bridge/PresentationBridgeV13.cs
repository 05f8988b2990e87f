/*
 * Upgrades a presentation or a mashup model from API 12 to 13 in one recursive walk over the model
 * tree. The walk marks comparison conditions with an extension value and maps the QWERTY and
 * AZERTY keyboard names to ALPHANUMERIC. It also appends a Reset parameter to AddFilter service
 * calls, and appends limitMin and limitMax parameters to linear converters that have fewer than
 * seven. Both entry points run the walk before stamping the new number.
 */
namespace SellaNex.Presentation.ViewModel.Bridge
{
    using System;
    using System.Globalization;
    using System.Linq;
    using SellaNex.MVVM.ViewModel.TreeViewModel;
    using SellaNex.Presentation.Model.Actions;
    using SellaNex.Presentation.Model.Common;
    using SellaNex.Presentation.Model.Conditions.Comparison;
    using SellaNex.Presentation.Model.Contracts;
    using SellaNex.Presentation.Model.MashUp;
    using SellaNex.Presentation.Model.Parameters;
    using SellaNex.Presentation.Model.Properties;
    using SellaNex.Presentation.Model.Services;
    using SellaNex.Presentation.Model.Style;
    using SellaNex.Presentation.Model.Triggers;
    using SellaNex.Presentation.Model.Uris;
    using SellaNex.Presentation.Model.Visuals;

    /// <summary>
    /// Bridge that upgrade a version 12 serialized presentation to version 13
    /// </summary>
    public class PresentationBridgeV13 : AbstractPresentationBridge
    {
        public PresentationBridgeV13() : base(12, 13) { }

        /// <summary>
        /// Convert current instance model to a model usable for newer version (Api13)
        /// </summary>
        /// <param name="presentationModel">VM to convert</param>
        public override void Convert(PresentationModel presentationModel)
        {
            // A model not at API 12 is rejected, so running this step twice on one model throws
            // instead of appending the parameters a second time.
            if (presentationModel == null || presentationModel.ApiNumber != FromApiNumber)
            {
                throw new Exception("Invalid VM version to convert. ApiNumber should be " + FromApiNumber);
            }

            UpgradeModel(presentationModel);

            presentationModel.ApiNumber = ToApiNumber;
        }

        /// <summary>
        /// Convert current instance Design Accelerator model to a model usable for newer version (Api13)
        /// </summary>
        /// <param name="mashupModel">Model to convert</param>
        public override void ConvertDesignAccelerator(ModelsMashupModel mashupModel)
        {
            if (mashupModel == null || mashupModel.ApiNumber != FromApiNumber)
            {
                throw new Exception("Invalid Model version to convert. ApiNumber should be " + FromApiNumber);
            }

            // The mashup model goes through the same walk, so its conditions, keyboards, filters
            // and converters are upgraded as well.
            UpgradeModel(mashupModel);

            mashupModel.ApiNumber = ToApiNumber;
        }

        /// <summary>
        /// Upgrade model for retro compatibility
        /// </summary>
        /// <param name="refModel"></param>
        private void UpgradeModel(IFWTreeViewModel refModel)
        {
            // Each check below tests the same node against a different type, so one node can match
            // several of them. All checks run before the node's children are visited.
            if (refModel is ComparisonConditionModel)
            {
                ComparisonConditionModel condition = refModel as ComparisonConditionModel;
                // Every comparison condition in the tree gets AutoTriggerCondition set to the
                // string "true".
                condition.SetExtensionValue("AutoTriggerCondition", "true");
            }

            if (refModel is VisualModel)
            {
                VisualModel visual = (VisualModel)refModel;
                if (visual != null)
                {
                    // Only the first collection-part property named Keyboard is examined, and only
                    // when its runtime data is a string; any other layout name is kept.
                    PropertyModel keyboardProperty = visual.Properties.FirstOrDefault(model => model.Type == PartEnumType.CollectionPart && model.Name == "Keyboard");
                    // Note: The AZERTY keyboard was a wrong name because for every language (including French) they are always QWERTY keys
                    if (keyboardProperty != null && keyboardProperty.RuntimeData is string)
                    {
                        string name = (string)keyboardProperty.RuntimeData;
                        if (name == "QWERTY" || name == "AZERTY")
                        {
                            // The whole value model is replaced, so the property now holds a plain
                            // explicit value whatever kind of value named the old layout.
                            keyboardProperty.Value = new ValuePropertyValueModel { ExplicitValue = "ALPHANUMERIC" };
                        }
                    }
                }
            }

            if (refModel is InvokeServiceModel)
            {
                UpdateInvokeServiceAction((InvokeServiceModel)refModel);
            }

            if (refModel is ConvertedPropertyValueModel)
            {
                ConvertedPropertyValueModel convertedPropertyModel = (ConvertedPropertyValueModel)refModel;
                // Nodes without a converter instance are skipped, and the converter is recognised
                // by its external asset name rather than by its type.
                if (convertedPropertyModel.ConverterInstance != null)
                {
                    // [<=API12]Set correct values for linear converter, which did not contain min/max distance <=> AND could lead to exceptions
                    ExternalConvertersModel converter = convertedPropertyModel.ConverterInstance.Data as ExternalConvertersModel;
                    // A linear converter with six or fewer parameters gets two more, limitMin and
                    // limitMax, both set to "False". Five parameters become seven; with seven or
                    // more, nothing is added.
                    if (converter != null && converter.ExternalAssetName == "LinearConverterBC" && convertedPropertyModel.Parameters.Count < 7)
                    {
                        convertedPropertyModel.Parameters.Add(new ServiceParameterModel
                        {
                            ParamName = "limitMin",
                            Parameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = false.ToString(CultureInfo.InvariantCulture) } }
                        });
                        convertedPropertyModel.Parameters.Add(new ServiceParameterModel
                        {
                            ParamName = "limitMax",
                            Parameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = false.ToString(CultureInfo.InvariantCulture) } }
                        });
                    }
                }
            }

            foreach (IFWTreeViewModel child in refModel.Children)
            {
                UpgradeModel(child);
            }
        }

        /// <summary>
        /// Upgrade triggers
        /// </summary>
        /// <param name="trigger"></param>
        private void UpdateTriggers(TriggerModel trigger)
        {
            foreach (ActionModel action in trigger.Actions)
            {
                if (action is InvokeServiceModel)
                {
                    UpdateInvokeServiceAction((InvokeServiceModel)action);
                }
            }
        }

        /// <summary>
        /// Update IFWMap functions and attributes
        /// </summary>
        /// <param name="action"></param>
        private void UpdateInvokeServiceAction(InvokeServiceModel action)
        {
            // Reached from the tree walk for each invoke-service node and from UpdateTriggers for
            // each invoke-service action of a trigger; a null action is ignored.
            if (action == null)
            {
                return;
            }

            // Any invoked service named AddFilter gets a Reset parameter set to "False" appended
            // after its existing parameters.
            if (action.Name == "AddFilter")
            {
                action.Parameters.Add(new ServiceParameterModel
                {
                    ParamName = "Reset",
                    Parameter = new ValueParameterModel { Value = new ValuePropertyValueModel { ExplicitValue = bool.FalseString } }
                });
            }
        }
    }
}
