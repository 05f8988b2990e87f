/*
 * Upgrades a presentation model in place from the bridge's source API number to its target number.
 * Convert checks the version, then makes three passes over the model: stroke annotations on
 * spaces, a chain of per-asset rewrites, and collection rewrites. Only after all three does it
 * stamp the new ApiNumber. The asset rewrites pick assets by their Visual string and rename,
 * duplicate or retype properties, actions and event triggers. They do this mostly by cloning an
 * entry, adding the clone and removing the old one. ConvertDesignAccelerator applies the same
 * version gate to a mashup model but changes nothing except its ApiNumber.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.ViewModel.Bridge;

namespace SellaNex.Presentation.ViewModel.Bridge
{
    /// <summary>
    /// Manages presentation's version conversions and model compatibility checks.
    /// </summary>
    public class PresentationBridgeV5 : AbstractPresentationBridge
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public PresentationBridgeV5() : base(4, 5) { }

        /// <summary>
        /// Converts the PresentationModel to a compatible format.
        /// </summary>
        /// <param name="presentationModel">Current PresentationModel</param>
        public override void Convert(PresentationModel presentationModel)
        {
            // A null model or any ApiNumber other than FromApiNumber throws, so a model already
            // stamped with ToApiNumber cannot be converted a second time.
            if (presentationModel == null || presentationModel.ApiNumber != FromApiNumber)
                throw new Exception("Invalid VM version to convert. ApiNumber should be " + FromApiNumber);

            // Spaces go through the same stroke rewrite that assets get later, because each space
            // is passed on as a VisualModel.
            UpdateAnnotationConfigurationForSpaces(presentationModel);
            UpdateAssets(presentationModel);
            UpdateCollections(presentationModel);

            // The new number is stamped only after every pass finishes. If a pass throws,
            // ApiNumber keeps its old value even though earlier passes have already changed the
            // model.
            presentationModel.ApiNumber = ToApiNumber;
        }

        /// <summary>
        /// Converts the ModelsMashupModel to a compatible format.
        /// </summary>
        /// <param name="mashupModel">Current ModelsMashupModel</param>
        public override void ConvertDesignAccelerator(ModelsMashupModel mashupModel)
        {
            // The mashup gets the same null and version gate as Convert, and an already converted
            // mashup also throws here.
            if (mashupModel == null || mashupModel.ApiNumber != FromApiNumber)
                throw new Exception("Invalid Model version to convert. ApiNumber should be " + FromApiNumber);

            // No content of the mashup is rewritten; only its version number moves forward.
            mashupModel.ApiNumber = ToApiNumber;
        }

        /// <summary>
        /// Update PropertyValueModel annotations in spaces.
        /// </summary>
        /// <param name="presentationModel">The presentation model containing spaces.</param>
        private void UpdateAnnotationConfigurationForSpaces(PresentationModel presentationModel)
        {
            foreach (SpaceModel space in presentationModel.Spaces)
            {
                UpdateAnnotationConfigurationForVisual(space);
            }
        }

        /// <summary>
        /// Updates configuration for `AssetModel`. 
        /// Transformation Uri => PropertyModel.
        /// </summary>
        /// <param name="presentationModel">The presentation model</param>
        protected void UpdateAssets(PresentationModel presentationModel)
        {
            // A null asset list skips every asset rewrite below. A non-null list is handed to each
            // rewrite in turn, in this order.
            List<AssetModel> lstAssets = presentationModel.GetAssets(presentationModel, null);

            if (lstAssets == null)
                return;

            // Uri-to-Source copying runs first, and every later step filters the same list by
            // Visual name.
            ConvertUriToSource(lstAssets);
            UpdateAnnotationConfigurationForAssets(lstAssets);
            UpdateWebBrowserProperties(lstAssets);
            UpdateBingMapProperties(lstAssets);
            UpdateRichTextProperties(lstAssets);
            UpdateButtonProperties(lstAssets);
        }

        /// <summary>
        /// Converts Uri PropertyValueModel to Source PropertyModel.
        /// </summary>
        /// <param name="lstAssets">List of assets to process.</param>
        private void ConvertUriToSource(List<AssetModel> lstAssets)
        {
            if (lstAssets == null)
                return;
            foreach (AssetModel asset in lstAssets)
            {
                // Web browser assets are skipped, so they keep only their Uri and never receive a
                // Source property.
                if (asset.Visual == "DefaultWebBrowser")
                    continue;
                PropertyValueModel uri = asset.Uri;
                if (uri != null)
                {
                    // A Source is added only when no Visual-typed "Source" property exists yet, so
                    // an asset that already has one keeps it unchanged. Asset.Uri itself is left
                    // in place, so after conversion both carry the address.
                    PropertyModel source = asset.Properties.FirstOrDefault(model => model.Name == "Source" && model.Type == PartEnumType.Visual);
                    if (source == null)
                    {
                        // The Uri value is cloned rather than shared, so later edits to Source do
                        // not affect the Uri value object.
                        PropertyValueModel value = uri.Clone(this.ServicesLocator) as PropertyValueModel;
                        source = new PropertyModel { Name = "Source", Type = PartEnumType.Visual, Value = value };
                        asset.Properties.Add(source);
                    }
                }
            }
        }

        /// <summary>
        /// Update PropertyValueModel annotations in assets.
        /// </summary>
        /// <param name="lstAssets">The assets models list to update.</param>
        private void UpdateAnnotationConfigurationForAssets(List<AssetModel> lstAssets)
        {
            if (lstAssets == null)
                return;
            foreach (AssetModel asset in lstAssets)
            {
                UpdateAnnotationConfigurationForVisual(asset);
            }
        }

        /// <summary>
        /// Updates `PropertyValueModel` AvailableStrokes annotation value.
        /// </summary>
        /// <param name="visual">The `VisualModel`.</param>
        private void UpdateAnnotationConfigurationForVisual(VisualModel visual)
        {
            if (visual == null)
                return;

            // Only the first property named "AvailableStrokes" is examined, whatever its Type.
            PropertyModel availableStrokesProperty = visual.Properties.FirstOrDefault(model => model.Name == "AvailableStrokes");

            if (availableStrokesProperty != null)
            {
                ValuePropertyValueModel availableStrokesValues = availableStrokesProperty.Value as ValuePropertyValueModel;
                // Replace rewrites every occurrence of the prefix inside the string, so
                // "IFWStyles.Strato.Pen" becomes "IFWControls.Pen". A null ExplicitValue, or a
                // value that is not a ValuePropertyValueModel, is left untouched.
                if (availableStrokesValues != null && availableStrokesValues.ExplicitValue != null)
                    availableStrokesValues.ExplicitValue = availableStrokesValues.ExplicitValue.Replace("IFWStyles.Strato", "IFWControls");
            }
        }

        /// <summary>
        /// Update Web Browser properties.
        /// </summary>
        /// <param name="lstAssets">The assets models list to update.</param>
        protected void UpdateWebBrowserProperties(List<AssetModel> lstAssets)
        {
            if (lstAssets == null)
                return;

            // Filtering into a separate list snapshots the matching assets before their property
            // collections are modified.
            List<AssetModel> lstMaps = lstAssets.Where(asset => asset.Visual == "DefaultWebBrowser").ToList();

            foreach (AssetModel asset in lstMaps)
            {
                if (asset.Properties != null)
                {
                    // Update AllowKeyboard property to AllowUrlEdition and to AllowWebEdition
                    PropertyModel allowKeyboardMap = asset.Properties.FirstOrDefault(model => model.Name.ToLowerInvariant() == "allowkeyboard");
                    if (allowKeyboardMap != null)
                    {
                        // Update AllowKeyboard property to AllowUrlEdition
                        PropertyModel allowUrlEditionMap = allowKeyboardMap.Clone(null) as PropertyModel;
                        allowUrlEditionMap.Name = "AllowUrlEdition";
                        asset.Properties.Add(allowUrlEditionMap);

                        PropertyModel allowWebKeyboardMap = allowKeyboardMap.Clone(null) as PropertyModel;
                        allowWebKeyboardMap.Name = "AllowWebEdition";
                        asset.Properties.Add(allowWebKeyboardMap);

                        asset.Properties.Remove(allowKeyboardMap);
                    }

                    // Update QWERTY and AZERTY keyboard type
                    PropertyModel keyboard = asset.Properties.FirstOrDefault(model => model.Name.ToLowerInvariant() == "keyboard");
                    if (keyboard != null)
                    {
                        PropertyModel keyboardMap = keyboard.Clone(null) as PropertyModel;
                        // The layout is chosen from RuntimeData, not from Value. A missing or
                        // non-string RuntimeData becomes an empty string and falls to the QWERTY
                        // branch.
                        string lang = keyboard.RuntimeData as string ?? string.Empty;
                        // "International" (any casing) maps to QWERTY, "French" maps to AZERTY,
                        // and every other string also maps to QWERTY.
                        if (lang.ToLowerInvariant() == "international")
                        {
                            keyboardMap.Value = new ValuePropertyValueModel() { ExplicitValue = "QWERTY" };
                        }
                        else if (lang.ToLowerInvariant() == "french")
                        {
                            keyboardMap.Value = new ValuePropertyValueModel() { ExplicitValue = "AZERTY" };
                        }
                        else
                        {
                            keyboardMap.Value = new ValuePropertyValueModel() { ExplicitValue = "QWERTY" };
                        }
                        // The old entry is removed and the clone is re-added through Add instead
                        // of being edited in place, so its position in the collection can change.
                        asset.Properties.Remove(keyboard);
                        asset.Properties.Add(keyboardMap);
                    }
                }
            }
        }


        /// <summary>
        /// Update Bing Maps properties.
        /// </summary>
        /// <param name="lstAssets">The assets models list to update.</param>
        protected void UpdateBingMapProperties(List<AssetModel> lstAssets)
        {
            if (lstAssets == null)
                return;

            // Only assets whose Visual is exactly "Bing" are rewritten, and only Local-typed
            // properties with exact-case names are matched.
            List<AssetModel> lstMaps = lstAssets.Where(asset => asset.Visual == "Bing").ToList();

            foreach (AssetModel asset in lstMaps)
            {
                if (asset.Properties != null)
                {
                    // Update AllowTranslate property
                    PropertyModel allowTranslateMap = asset.Properties.FirstOrDefault(model => model.Name == "AllowTranslate" && model.Type == PartEnumType.Local);
                    if (allowTranslateMap != null)
                    {
                        PropertyModel bingAllowTranslateMap = allowTranslateMap.Clone(null) as PropertyModel;
                        bingAllowTranslateMap.Name = "AllowTranslateMap";
                        asset.Properties.Add(bingAllowTranslateMap);
                        asset.Properties.Remove(allowTranslateMap);
                    }

                    // Update AllowRotate property
                    PropertyModel allowRotateMap = asset.Properties.FirstOrDefault(model => model.Name == "AllowRotate" && model.Type == PartEnumType.Local);
                    if (allowRotateMap != null)
                    {
                        PropertyModel bingAllowRotateMap = allowRotateMap.Clone(null) as PropertyModel;
                        bingAllowRotateMap.Name = "AllowRotateMap";
                        asset.Properties.Add(bingAllowRotateMap);
                        asset.Properties.Remove(allowRotateMap);
                    }

                    // Update AllowScale property
                    PropertyModel allowScaleMap = asset.Properties.FirstOrDefault(model => model.Name == "AllowScale" && model.Type == PartEnumType.Local);
                    if (allowScaleMap != null)
                    {
                        PropertyModel bingAllowScaleMap = allowScaleMap.Clone(null) as PropertyModel;
                        bingAllowScaleMap.Name = "AllowScaleMap";
                        asset.Properties.Add(bingAllowScaleMap);
                        asset.Properties.Remove(allowScaleMap);
                    }

                    // Update Orientation property
                    PropertyModel orientation = asset.Properties.FirstOrDefault(model => model.Name == "Orientation" && model.Type == PartEnumType.Local);
                    if (orientation != null)
                    {
                        PropertyModel heading = orientation.Clone(null) as PropertyModel;
                        heading.Name = "Heading";
                        asset.Properties.Add(heading);
                        asset.Properties.Remove(orientation);
                    }
                }
            }
        }

        /// <summary>
        /// Update DefaultRichtext properties i.e change the type of SetText actions. 
        /// </summary>
        /// <param name="lstAssets">The assets models list to update.</param>
        protected void UpdateRichTextProperties(List<AssetModel> lstAssets)
        {
            if (lstAssets == null)
                return;

            List<AssetModel> lstRichTexts = lstAssets.Where(asset => asset.Visual == "DefaultRichText").ToList();

            foreach (AssetModel asset in lstRichTexts)
            {
                if (asset.Attachments != null)
                {
                    foreach (AttachmentModel attachment in asset.Attachments)
                    {
                        // Only TriggerModel attachments are inspected; other attachment kinds on
                        // rich text assets are left as they are.
                        if (attachment is TriggerModel)
                        {
                            TriggerModel trigger = attachment as TriggerModel;
                            if (trigger.Actions != null)
                            {
                                // The matching SetText actions are copied into a separate list
                                // first. This lets the loop below remove and add entries on
                                // trigger.Actions without enumerating the collection it changes.
                                List<ActionModel> lstInvokeVisualTriggerAction    = trigger.Actions.Where(
                                        action => action is InvokeServiceModel &&
                                        ((InvokeServiceModel)action).Type == PartEnumType.Visual &&
                                        ((InvokeServiceModel)action).Name == "SetText").ToList();
                                foreach (ActionModel action in lstInvokeVisualTriggerAction)
                                {
                                    // The action is cloned with the bridge's ServicesLocator,
                                    // retyped from Visual to Local and swapped in. Because it is
                                    // re-added through Add, its order relative to other actions on
                                    // the trigger can change.
                                    InvokeServiceModel actionMap = action.Clone(this.ServicesLocator) as InvokeServiceModel;
                                    actionMap.Type = PartEnumType.Local;
                                    trigger.Actions.Remove(action);
                                    trigger.Actions.Add(actionMap);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update Button properties (TextHorizontalAlignment, TextVerticalAlignment and Triggered event name).
        /// </summary>
        /// <param name="lstAssets">The assets models list to update.</param>
        protected void UpdateButtonProperties(List<AssetModel> lstAssets)
        {
            if (lstAssets == null)
                return;

            // All five button variants share the same alignment and trigger rewrite, and the
            // Visual strings must match exactly.
            List<AssetModel> lstRichTexts = lstAssets.Where(asset => asset.Visual == "Button"
                || asset.Visual == "Two-stageButton"
                || asset.Visual == "ToggleButton"
                || asset.Visual == "ImageToggleButton"
                || asset.Visual == "ImageButton"
                ).ToList();

            foreach (AssetModel asset in lstRichTexts)
            {
                if (asset.Properties != null)
                {
                    // Update TextHorizontalAlignment and TextVerticalAlignment
                    PropertyModel textHorizontalAlignment = asset.Properties.FirstOrDefault(model => model.Name == "TextHorizontalAlignment" && model.Type == PartEnumType.Local);
                    if (textHorizontalAlignment != null)
                    {
                        // As with the keyboard, the decision reads RuntimeData, while the
                        // replacement is written to Value. So RuntimeData can still say "Stretch"
                        // after Value has become "Center".
                        string lang = textHorizontalAlignment.RuntimeData as string;
                        // Only "Stretch" is replaced, for example Stretch becomes Center while
                        // Left or Top stay as they were. A missing property or non-string
                        // RuntimeData leaves the alignment unchanged.
                        if (!string.IsNullOrEmpty(lang) && lang == "Stretch")
                        {
                            textHorizontalAlignment.Value = new ValuePropertyValueModel() { ExplicitValue = "Center", ServicesLocator = this.ServicesLocator };
                        }
                    }
                    PropertyModel textVerticalAlignment = asset.Properties.FirstOrDefault(model => model.Name == "TextVerticalAlignment" && model.Type == PartEnumType.Local);
                    if (textVerticalAlignment != null)
                    {
                        string lang = textVerticalAlignment.RuntimeData as string;
                        if (!string.IsNullOrEmpty(lang) && lang == "Stretch")
                        {
                            textVerticalAlignment.Value = new ValuePropertyValueModel() { ExplicitValue = "Center", ServicesLocator = this.ServicesLocator };
                        }
                    }
                }
                // Attachments are handled independently of the Properties null check above, so a
                // button without properties can still have its triggers converted.
                if (asset.Attachments != null)
                {
                    foreach (AttachmentModel attachment in asset.Attachments)
                    {
                        if (attachment is EventTriggerModel)
                        {
                            EventTriggerModel trigger = attachment as EventTriggerModel;
                            // Only a Visual-typed "Triggered" event is converted. It is edited in
                            // place rather than cloned, so the trigger keeps its position and its
                            // actions.
                            if (trigger.EventName == "Triggered" && trigger.EventType == PartEnumType.Visual)
                            {
                                trigger.EventType = PartEnumType.Local;
                                trigger.EventName = "Released";
                            }
                        }
                    }
                }
             }
        }

        /// <summary>
        /// Updates `CollectionModel`.
        /// </summary>
        /// <param name="presentationModel">The presentation model.</param>
        protected void UpdateCollections(PresentationModel presentationModel)
        {
            // A null collection list skips both collection rewrites.
            List<CollectionModel> lstCollections = presentationModel.GetCollections(presentationModel, null);

            if (lstCollections == null)
                return;

            // The Orientation-to-Axis rename applies to every collection regardless of Visual, so
            // timelines are renamed here too before the timeline-specific step runs.
            UpdateCollectionWithOrientation(lstCollections);
            UpdateTimelineContainers(lstCollections);
        }

        /// <summary>
        /// Update CollectionModel properties.
        /// </summary>
        /// <param name="lstCollections">The collections models list to update.</param>
        protected void UpdateCollectionWithOrientation(List<CollectionModel> lstCollections)
        {
            if (lstCollections == null)
                return;

            foreach (CollectionModel collection in lstCollections)
            {
                if (collection.Properties != null)
                {
                    // Only a Local-typed "Orientation" is renamed. The first match is cloned as
                    // "Axis", appended and then removed, so its value is kept.
                    PropertyModel orientation = collection.Properties.FirstOrDefault(model => model.Name == "Orientation" && model.Type == PartEnumType.Local);
                    if (orientation != null)
                    {
                        PropertyModel axis = orientation.Clone(null) as PropertyModel;
                        axis.Name = "Axis";
                        collection.Properties.Add(axis);
                        collection.Properties.Remove(orientation);
                    }
                }
            }
        }

        /// <summary>
        /// Updates TimelineContainer orientation.
        /// </summary>
        /// <param name="lstCollections">The collection models list to update.</param>
        protected void UpdateTimelineContainers(List<CollectionModel> lstCollections)
        {
            if (lstCollections == null)
                return;

            // Only collections whose Visual is exactly "Timeline" get the provider and EndDate
            // rewrites below.
            List<CollectionModel> lstTimelines = lstCollections.Where(collection => collection.Visual == "Timeline").ToList();

            foreach(CollectionModel timeline in lstTimelines)
            {
                if (timeline.Providers != null)
                {
                    foreach(CollectionItemProviderModel provider in timeline.Providers)
                    {
                        // Providers that are not VisualCollectionItemProviderModel, or that have
                        // no visual or properties, are skipped.
                        VisualCollectionItemProviderModel visualProvider = provider as VisualCollectionItemProviderModel;
                        if (visualProvider != null && visualProvider.Visual != null && visualProvider.Visual.Properties != null)
                        {
                            // Within each item visual, the first External-typed "StartDate" is
                            // renamed to "ItemStartDate" by clone, add and remove, keeping its
                            // value.
                            PropertyModel startDate = visualProvider.Visual.Properties.FirstOrDefault(model => model.Name == "StartDate" && model.Type == PartEnumType.External);
                            if (startDate != null)
                            {
                                PropertyModel itemStartDate = startDate.Clone(null) as PropertyModel;
                                itemStartDate.Name = "ItemStartDate";
                                visualProvider.Visual.Properties.Add(itemStartDate);
                                visualProvider.Visual.Properties.Remove(startDate);
                            }
                        }
                    }
                }

                // Duplicate Local "EndDate" entries are reduced to the first one found. For
                // example, with three matches, entries 1 and 2 are removed and entry 0 stays. Zero
                // or one match changes nothing.
                List<PropertyModel> properties = timeline.Properties.Where(property => property.Type == PartEnumType.Local && property.Name == "EndDate").ToList();
                if (properties.Count > 1)
                {
                    for (int i = 1; i < properties.Count; ++i)
                        timeline.Properties.Remove(properties[i]);
                }
            }
        }
    }
}
