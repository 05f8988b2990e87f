/*
 * Upgrades a presentation model in place from one API number to the next. Convert checks the
 * model's number against FromApiNumber and renames a misspelled service action. It then marks
 * Tapped event triggers as intrinsic and adds a default shadow or flat-background property to each
 * collection. Only after all of this does it write ToApiNumber. ConvertDesignAccelerator runs the
 * same version check on a mashup model but changes only its number.
 */
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Properties;

using System.Collections.Generic;
using System.Linq;
using System;
using SellaNex.Presentation.Model.Actions;
using SellaNex.SystemCore;
using SellaNex.Presentation.Model;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Presentation.ViewModel.Bridge
{
    public class PresentationBridgeV7 : AbstractPresentationBridge
    {
        #region constructors
        /// <summary>
        /// The version pair goes to the base constructor; FromApiNumber and ToApiNumber used below
        /// come from the base class.
        /// </summary>
        public PresentationBridgeV7()
            : base(6, 7)
        { }
        #endregion

        #region properties
        #endregion

        #region AbstractPresenatationBridge members
        public override void Convert(PresentationModel presentationModel)
        {
            // A null model and a model at any other number both throw, so an already converted
            // model cannot be converted a second time.
            if (presentationModel == null ||
                presentationModel.ApiNumber != FromApiNumber)
            {
                throw new Exception("Invalid VM version to convert. ApiNumber should be " + FromApiNumber);
            }

            UpdateTriggersAndActions(presentationModel);
            UpdateBackgroundCollections(presentationModel);
            // Written only after both passes finish, so an exception in either pass leaves the old
            // number on the model.
            presentationModel.ApiNumber = ToApiNumber;
        }

        public override void ConvertDesignAccelerator(ModelsMashupModel mashupModel)
        {
            if (mashupModel == null || mashupModel.ApiNumber != FromApiNumber)
            {
                throw new Exception("Invalid Model version to convert. ApiNumber should be " + FromApiNumber);
            }
            mashupModel.ApiNumber = ToApiNumber;
        }

        #endregion

        #region convert methods
        private void UpdateTriggersAndActions(IFWTreeViewModel viewModel)
        {
            // Depth-first walk over the tree. Non-trigger children are descended into, while a
            // trigger child goes to the TriggerModel overload, which updates its actions but does
            // not descend into the trigger's own children.
            foreach (IFWTreeViewModel child in viewModel.Children)
            {
                var trigger = child as TriggerModel;
                if (trigger == null)
                {
                    UpdateTriggersAndActions(child);
                    continue;
                }

                UpdateTriggersAndActions(trigger);
            }
        }

        private void UpdateTriggersAndActions(TriggerModel trigger)
        {
            UpdateTappedTriggers(trigger);
            foreach (var action in trigger.Actions)
            {
                UpdateSetOpacity(action);
            }
        }

        private void UpdateSetOpacity(ActionModel action)
        {
            var invokeServiceModel = action as InvokeServiceModel;
            if (invokeServiceModel != null)
            {
                // Exact, case-sensitive match on the misspelled name. A model that already holds
                // "SetOpacity" is left alone, so running the pass twice does no harm.
                if (invokeServiceModel.Name == "SetOpactity")
                {
                    invokeServiceModel.Name = "SetOpacity";
                }
            }
        }

        private void UpdateTappedTriggers(TriggerModel refTrigger)
        {
            if (refTrigger == null)
                return;

            var triggerModel = refTrigger as EventTriggerModel;
            if (triggerModel != null)
            {
                // Only event triggers whose EventName is exactly "Tapped" change; all other
                // triggers keep their event type.
                if (triggerModel.EventName == "Tapped")
                {
                    triggerModel.EventType = Model.Common.PartEnumType.INTRINSIC;
                }
            }
        }

        private void ReorderAllPinboardItems(PresentationModel presentationModel)
        {
            PresentationModel refPresentationModel = presentationModel;
            if (refPresentationModel == null)
                return;

            // Applies ReorderPinboardItems to every collection the model returns; a null list
            // means there is nothing to do.
            List<CollectionModel> refColModels = refPresentationModel.GetCollections(refPresentationModel, null);
            if (refColModels == null)
                return;

            foreach (CollectionModel refColModel in refColModels)
                ReorderPinboardItems(refColModel);
        }

        protected void ReorderPinboardItems(CollectionModel refCollectionModel)
        {
            // Visual is compared case-sensitively, but the container name below is lower-cased
            // first, so "Static" and "STATIC" both count.
            if (refCollectionModel.Visual != "Pinboard")
                return;

            Console.WriteLine("Reorder: " + refCollectionModel.Name);
            List<Model.CollectionItemProviders.CollectionItemProviderModel> staticsItemProviders = new List<Model.CollectionItemProviders.CollectionItemProviderModel>();
            foreach (var itemProvider in refCollectionModel.Providers)
            {
                var visualItemProvider = itemProvider as Model.CollectionItemProviders.VisualCollectionItemProviderModel;
                if (visualItemProvider == null)
                    continue;

                if (visualItemProvider.Visual.Container.ToLowerInvariant() == "static")
                {
                    staticsItemProviders.Add(visualItemProvider);
                }
            }
            // Walking the static providers from last to first and inserting each at index 0 moves
            // them to the front in their original order. For example, [A, S1, B, S2] becomes [S2,
            // A, S1, B] and then [S1, S2, A, B].
            for (int i = staticsItemProviders.Count - 1; i >= 0; i--)
            {
                var itemProvider = staticsItemProviders[i];
                refCollectionModel.Providers.Remove(itemProvider);
                refCollectionModel.Providers.Insert(0, itemProvider);
            }
        }

        protected void UpdateBackgroundCollections(PresentationModel presentationModel)
        {
            const string CAROUSEL_SHOW_SHADOW_DEFINITION_NAME = "ShowCarouselShadow";

            PresentationModel refPresentationModel = presentationModel;
            if (refPresentationModel == null)
                return;

            List<CollectionModel> refColModels = refPresentationModel.GetCollections(refPresentationModel, null);
            if (refColModels == null)
                return;

            foreach (CollectionModel refColModel in refColModels)
            {
                // A collection without a property list gets an empty one, so the lookup and Add
                // below can run.
                if (refColModel.Properties == null)
                {
                    refColModel.Properties = new IFWObservableCollectionEx<PropertyModel>();
                }

                // Carousel collections get the shadow property and every other collection gets the
                // flat-background property, never both.
                if (refColModel.Visual == "Carousel")
                {
                    // A match needs both the name and the INTRINSIC type. A property with the same
                    // name but another type does not count, so a second property is added beside
                    // it.
                    var shadowProp = refColModel.Properties.FirstOrDefault(model => model.Name == CAROUSEL_SHOW_SHADOW_DEFINITION_NAME
                                                                                    && model.Type == Model.Common.PartEnumType.INTRINSIC);
                    if (shadowProp == null)
                    {
                        var prop = new PropertyModel();
                        prop.Name = CAROUSEL_SHOW_SHADOW_DEFINITION_NAME;
                        prop.Type = Model.Common.PartEnumType.INTRINSIC;
                        // New models take the bridge's ServicesLocator, so they share the services
                        // of the bridge doing the conversion.
                        prop.ServicesLocator = ServicesLocator;

                        shadowProp = prop;

                        var modelValue = new ValuePropertyValueModel();
                        // Stored as the string "True", not as a boolean.
                        modelValue.ExplicitValue = "True";
                        modelValue.ServicesLocator = ServicesLocator;

                        var valueModel = modelValue;
                        shadowProp.Value = valueModel;
                        refColModel.Properties.Add(shadowProp);
                    }
                }
                else
                {
                    const string FLAT_BACKGROUND_PROP_NAME = "BackgroundFlat";
                    var flatBackgroundProp = refColModel.Properties.FirstOrDefault(model => model.Name == FLAT_BACKGROUND_PROP_NAME
                                                                                        && model.Type == Model.Common.PartEnumType.INTRINSIC);
                    // Same pattern as the carousel branch, with "False" as the default. Existing
                    // matches are kept, so running the pass again adds nothing.
                    if(flatBackgroundProp == null)
                    {
                        var prop = new PropertyModel();
                        prop.Name = FLAT_BACKGROUND_PROP_NAME;
                        prop.Type = Model.Common.PartEnumType.INTRINSIC;
                        prop.ServicesLocator = ServicesLocator;

                        flatBackgroundProp = prop;

                        var modelValue = new ValuePropertyValueModel();
                        modelValue.ExplicitValue = "False";
                        modelValue.ServicesLocator = ServicesLocator;

                        var valueModel = modelValue;
                        flatBackgroundProp.Value = valueModel;
                        refColModel.Properties.Add(flatBackgroundProp);
                    }
                }
            }
        }
        #endregion
    }
}
