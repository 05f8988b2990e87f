/*
 * Turns an in-memory presentation model into a tree of Dictionary<string, object> and ArrayList
 * nodes, which Json.NET then writes as JSON objects and arrays. Control starts at SerializeToJSON
 * and walks down from the presentation to its spaces, layers, collections and assets, then to
 * triggers, actions, parameters, conditions, templates and resources. Every property value goes
 * through SerializePropertyValueToJSON, which either inlines a structured value or falls back to
 * PropertyValueToJSON and the URI builders. Each dispatcher logs unknown model types at high
 * priority and then throws. Serializing is not read-only: it writes file lengths, modification
 * dates and a default snapshot path back into the model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Conditions;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Conditions.List;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Dependencies;
using SellaNex.Presentation.Model.Model.Properties;
using SellaNex.Presentation.Model.Model.Targets;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.Model.Templates;
using SellaNex.Presentation.Model.Templates.Asset;
using SellaNex.Presentation.Model.Templates.Conditions;
using SellaNex.Presentation.Model.Templates.Generic;
using SellaNex.Presentation.Model.Templates.Generic.Actions;
using SellaNex.Presentation.Model.Templates.Generic.Conditions;
using SellaNex.Presentation.Model.Transitions;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Uris;
using SellaNex.Presentation.Model.Utils;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using Newtonsoft.Json;

namespace SellaNex.Presentation.Model.Json
{
    /// <summary>
    /// Keeps no serialization state between calls. Each Serialize method builds fresh dictionaries
    /// and returns them, and callers either nest those dictionaries or merge their keys.
    /// ServicesLocator should be assigned before use. Every error and warning path logs through it,
    /// and data-URI dependencies resolve the runtime service from it.
    /// </summary>
    public class JsonSerializer : IIFWServicesClient, IDisposable
    {
        private IDictionary<string, IDictionary<string, PropertyValueModel>> m_refLanguageResources;
        private CompositeModel m_refCurrentComposite;
        private SpaceModel m_refCurrentSpace;
        public IIFWServicesLocator ServicesLocator { get; set; }
        /// <summary>
        /// Set only by SerializeFile and cleared by Dispose. SerializeToJSON does not touch it, so
        /// after a call to that method alone it still holds whatever was there before.
        /// </summary>
        public PresentationModel Presentation { get; protected set; }
         public JsonSerializer(){ 
		}
		/// <summary>
		/// Returns a root dictionary with a single Presentation key that holds the whole content
		/// tree. Calling it updates the model: it sets the presentation's LastModificationDate and
		/// may set its SnapshotPath and refresh resource lengths and dates. Serializing the same
		/// model twice therefore gives different modification dates.
		/// </summary>
		public Dictionary<string,object> SerializeToJSON(PresentationModel refPresentation){
			return SerializePresentationToJSON (refPresentation);
		}
        /// <summary>
        /// Builds the JSON text in memory, writes it to a fresh temporary file, and copies that
        /// file over strFileName with overwrite enabled. The destination changes only through that
        /// one copy, after the whole text has been produced.
        /// </summary>
        public void SerializeFile(PresentationModel refPresentation, string strFileName)
        {
            this.Presentation = refPresentation;
            // Path.GetTempFileName creates an empty file on disk and returns its path.
            // WriteAllText then replaces that file's content.
            string tempFileName = Path.GetTempFileName();
            string jsonContent = JsonConvert.SerializeObject(SerializeToJSON(refPresentation));
            System.IO.File.WriteAllText(tempFileName, jsonContent);
            System.IO.File.Copy(tempFileName, strFileName, true);
            // Only the cleanup step is guarded. An exception from serializing, writing or copying
            // reaches the caller and leaves the temporary file in place. A failed delete is logged
            // at medium priority and does not fail the save.
            try
            {
                System.IO.File.Delete(tempFileName);
            }
            catch (Exception)
            {
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Cannot delete serial temp file: " + tempFileName, IFWLogPriority.Medium);
            }
        }
        /// <summary>
        /// Drops only the Presentation reference. The class holds no open files or streams between
        /// calls, so there is nothing else to release.
        /// </summary>
        public void Dispose()
        {
            this.Presentation = null;
        }
        /// <summary>
        /// Returns the composite's full path unchanged, with no remote prefix or query part added.
        /// </summary>
        protected string UnParseInvokeServiceActionTargetName(CompositeModel refCompositeModel)
        {
            return refCompositeModel.GetFullPath();
        }
        /// <summary>
        /// Works out the value written under an invoke-service action's Target key. A local target
        /// yields either a bare value or a dictionary. A remote target yields a URI-like string
        /// whose prefix depends on its targeting mode. Any other target, or any other targeting
        /// mode, yields null, and the caller then writes no Target at all.
        /// </summary>
        protected object UnParseInvokeServiceActionTargetName(TargetReferenceModel refTargetModel)
        {
            if (refTargetModel is LocalTargetReferenceModel)
            {
                // A null key makes a plain value or URI land under the literal "value" key.
                // Structured values, such as inline visuals, bindings, resource references and
                // lists, merge their own keys into the dictionary instead.
                Dictionary<string, object> targetDict = SerializePropertyValueToJSON((refTargetModel as LocalTargetReferenceModel).Target, null, null);
                object valueParamInnerValue = null;
                // Anything stored under "value" is returned bare: a string, a number, a boolean,
                // or the resource dictionary that SerializeUriToJSON produces. When there is no
                // "value" key, the whole dictionary is returned so that the structured form is
                // kept.
                targetDict.TryGetValue("value", out valueParamInnerValue);
                if (valueParamInnerValue != null)
                {
                    return valueParamInnerValue;
                }
                return targetDict;
            }
            if (refTargetModel is RemoteTargetReferenceModel)
            {
                if ((refTargetModel as RemoteTargetReferenceModel).Target.RemotePresentation.RemotePresentationTargeting is RemotePresentationStrictTargetingModel)
                {
                    RemotePresentationStrictTargetingModel curRemoteStrictTargetingModel = ((refTargetModel as RemoteTargetReferenceModel).Target.RemotePresentation.RemotePresentationTargeting as RemotePresentationStrictTargetingModel);
                    if (curRemoteStrictTargetingModel != null)
                    {
                        // A null, empty or whitespace-only name becomes "[All]" so that the path
                        // always has both segments.
                        string remoteDeviceName = string.IsNullOrWhiteSpace(curRemoteStrictTargetingModel.DeviceName) ? "[All]" : curRemoteStrictTargetingModel.DeviceName;
                        string remotePresentationName = string.IsNullOrWhiteSpace(curRemoteStrictTargetingModel.PresentationName) ? "[All]" : curRemoteStrictTargetingModel.PresentationName;
                        return "remote://" + remoteDeviceName + "/" + remotePresentationName + "/" +
                               BuildVisualPathForInvokeServiceActionTarget((refTargetModel as RemoteTargetReferenceModel).Target);
                    }
                }
                else if ((refTargetModel as RemoteTargetReferenceModel).Target.RemotePresentation.RemotePresentationTargeting is RemotePresentationAmbiguousTargetingModel)
                {
                    RemotePresentationAmbiguousTargetingModel curRemotePresentationAmbiguousTargetingModel = ((refTargetModel as RemoteTargetReferenceModel).Target.RemotePresentation.RemotePresentationTargeting as RemotePresentationAmbiguousTargetingModel);
                    if (curRemotePresentationAmbiguousTargetingModel != null)
                    {
                        string remoteDeviceOrPresentationName = string.IsNullOrWhiteSpace(curRemotePresentationAmbiguousTargetingModel.PresentationOrDeviceName) ? "[All]" : curRemotePresentationAmbiguousTargetingModel.PresentationOrDeviceName;
                        return "remote_ambiguous://" + remoteDeviceOrPresentationName + "/" +
                               BuildVisualPathForInvokeServiceActionTarget((refTargetModel as RemoteTargetReferenceModel).Target);

                    }
                }
            }
            // Reached when the target is neither local nor remote, or when the remote targeting is
            // neither strict nor ambiguous. SerializeInvokeServiceActionToJSON then leaves out the
            // Target key.
            return null;
        }
        /// <summary>
        /// Builds the path and query part of a remote target. The shape is
        /// [space/][layer/]name?Type=Kind, followed by optional parameters in a fixed order. Assets
        /// use Type=Asset, collections use Type=Group, layers have no layer segment, and spaces are
        /// the name alone. Any other remote composite type throws.
        /// </summary>
        protected string BuildVisualPathForInvokeServiceActionTarget(RemoteCompositeModel refRemoteCompositeModel)
        {
            if (refRemoteCompositeModel is RemoteAssetModel)
            {
                RemoteAssetModel curRemoteAssetModel = refRemoteCompositeModel as RemoteAssetModel;
                // Each check is against null only, so an empty string still adds its key. For
                // example, ExpectedDomain "" produces "&Domain=".
                string domainString = curRemoteAssetModel.ExpectedDomain != null ? "&Domain=" + curRemoteAssetModel.ExpectedDomain : "";
                string visualString = curRemoteAssetModel.ExpectedVisual != null ? "&Visual=" + curRemoteAssetModel.ExpectedVisual : "";
                string parentCollectionString = curRemoteAssetModel.ExpectedParentCollection != null ? "&ParentCollection=" + curRemoteAssetModel.ExpectedParentCollection : "";
                string containerString = curRemoteAssetModel.ExpectedContainer != null ? "&Container=" + curRemoteAssetModel.ExpectedContainer : "";
                string spacePart = curRemoteAssetModel.Space != null ? curRemoteAssetModel.Space + "/" : "";
                // Example: Space "S", Layer "L", Name "Btn", ExpectedDomain "D" and ExpectedVisual
                // "V" give "S/L/Btn?Type=Asset&Domain=D&Visual=V". With a null Space, the leading
                // "S/" is dropped.
                return spacePart + curRemoteAssetModel.Layer + "/" + curRemoteAssetModel.Name + "?Type=Asset" + domainString + visualString + parentCollectionString + containerString;
            }
            if (refRemoteCompositeModel is RemoteCollectionModel)
            {
                RemoteCollectionModel curRemoteCollectionModel = refRemoteCompositeModel as RemoteCollectionModel;
                string visualString = curRemoteCollectionModel.ExpectedVisual != null ? "&Visual=" + curRemoteCollectionModel.ExpectedVisual : "";
                string parentCollectionString = curRemoteCollectionModel.ExpectedParentCollection != null ? "&ParentCollection=" + curRemoteCollectionModel.ExpectedParentCollection : "";
                string containerString = curRemoteCollectionModel.ExpectedContainer != null ? "&Container=" + curRemoteCollectionModel.ExpectedContainer : "";
                string spacePart = curRemoteCollectionModel.Space != null ? curRemoteCollectionModel.Space + "/" : "";
                // Collections follow the asset format without a Domain parameter and are tagged
                // Type=Group. For example, space "S", layer "L" and name "Menu" give
                // "S/L/Menu?Type=Group".
                return spacePart + curRemoteCollectionModel.Layer + "/" + curRemoteCollectionModel.Name + "?Type=Group" + visualString + parentCollectionString + containerString;
            }
            if (refRemoteCompositeModel is RemoteLayerModel)
            {
                RemoteLayerModel curRemoteLayerModel = refRemoteCompositeModel as RemoteLayerModel;
                string visualString = curRemoteLayerModel.ExpectedVisual != null ? "&Visual=" + curRemoteLayerModel.ExpectedVisual : "";
                string spacePart = curRemoteLayerModel.Space != null ? curRemoteLayerModel.Space + "/" : "";
                // A layer has no layer segment of its own. For example, Space "S", Name "Top" and
                // ExpectedVisual "V" give "S/Top?Type=Layer&Visual=V".
                return spacePart + curRemoteLayerModel.Name + "?Type=Layer" + visualString;
            }
            if (refRemoteCompositeModel is RemoteSpaceModel)
            {
                RemoteSpaceModel curRemoteSpaceModel = refRemoteCompositeModel as RemoteSpaceModel;
                string visualString = curRemoteSpaceModel.ExpectedVisual != null ? "&Visual=" + curRemoteSpaceModel.ExpectedVisual : "";
                // A space is addressed by its name alone. For example, "Main" with no expected
                // visual gives "Main?Type=Space".
                return curRemoteSpaceModel.Name + "?Type=Space" + visualString;
            }
            // Reached by any remote composite that is not an asset, collection, layer or space.
            // The exception is not logged here, unlike the other dispatchers.
            throw new Exception("Invalid remote target type");
        }
        /// <summary>
        /// Chooses the serializer for each action type. Two output shapes result. Navigate and
        /// invoke service are flat dictionaries tagged under JsonHelper.ActionType. The other
        /// actions are wrapped as a one-key dictionary whose key names the action and whose value
        /// holds the content. A deprecated CreateAsset returns null, and each caller decides
        /// whether to drop it.
        /// </summary>
        protected Dictionary<string, object> SerializeActionToJSON(ActionModel refActionModel)
        {
            Dictionary<string, object> jsonElement = new Dictionary<string, object>();
            if (refActionModel is ActionsGroupModel)
            {
                jsonElement = SerializeActionsGroupToJSON((ActionsGroupModel)refActionModel);
            }
            else if (refActionModel is NavigateModel)
            {
                jsonElement = SerializeNavigateActionToJSON((NavigateModel)refActionModel);
            }
            else if (refActionModel is InvokeServiceModel)
            {
                jsonElement = SerializeInvokeServiceActionToJSON((InvokeServiceModel)refActionModel);
            }
            else if (refActionModel is CreateAssetModel)
            {
                // CreateAsset is deprecated
                return null;
            }
            else if (refActionModel is LaunchApplicationModel)
            {
                jsonElement = SerializeLaunchApplicationActionToJSON((LaunchApplicationModel)refActionModel);
            }
            else if ((refActionModel) is ExitModel)
            {
                jsonElement = SerializeExitActionToJSON((ExitModel)refActionModel);
            }
            else if ((refActionModel) is FlipPresentationModel)
            {
                jsonElement = SerializeFlipPresentationActionToJSON((FlipPresentationModel)refActionModel);
            }
            else if ((refActionModel) is RemoteActionModel)
            {
                jsonElement = SerializeRemoteActionToJSON((RemoteActionModel)refActionModel);
            }
            else if ((refActionModel) is CallUrlActionModel)
            {
                jsonElement = SerializeCallUrlActionToJSON((CallUrlActionModel)refActionModel);
            }
            else
            {
                // An unknown action type is logged at high priority and then thrown, so a single
                // unsupported action stops the whole serialization.
                string strErrorMessage = "[Serializer.SerializeAction] " + refActionModel.GetType().Name + " item is not a known action !";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strErrorMessage, IFWLogPriority.High);
                throw new Exception(strErrorMessage);
            }
            return jsonElement;
        }
        /// <summary>
        /// Produces the ActionsGroup key on two levels. The outer key holds a content dictionary,
        /// and that dictionary holds the child list under the same key plus any delay. The group's
        /// Name sits on the outer dictionary, beside the wrapper rather than inside it.
        /// </summary>
        protected Dictionary<string, object> SerializeActionsGroupToJSON(ActionsGroupModel refActionsGroupModel)
        {
            var jsonActionsGroupObject = new Dictionary<string, object>();
            var jsonActionGroupContent = new Dictionary<string, object>();
            jsonActionsGroupObject.Add(JsonHelper.ToLowerFirstChar("ActionsGroup"), jsonActionGroupContent);

            // Only a null Name is skipped. An empty name is still written.
            if(refActionsGroupModel.Name != null)
                jsonActionsGroupObject.Add(JsonHelper.ToLowerFirstChar("Name"), refActionsGroupModel.Name);

            var jsonActionsGroupItem = new ArrayList();
            // Each child goes through the action dispatcher, so groups can nest to any depth. A
            // null from a deprecated CreateAsset child is added to the list as it is, which
            // differs from triggers, where null actions are dropped.
            foreach (ActionModel curAction in refActionsGroupModel.Actions)
            {
                var jsonAction = SerializeActionToJSON(curAction);
                jsonActionsGroupItem.Add(jsonAction);
            }

            jsonActionGroupContent.Add(JsonHelper.ToLowerFirstChar("ActionsGroup"), jsonActionsGroupItem);
            // The delay is written into the inner content, so it sits next to the child list and
            // not next to Name.
            SerializeActionDelayToJSON(jsonActionGroupContent, refActionsGroupModel);
            return jsonActionsGroupObject;
        }
        /// <summary>
        /// Writes a delay only when it is given as a ValueParameterModel. Delays of any other
        /// parameter kind produce no key. When the value is null, the helper adds nothing. A plain
        /// value goes under the Delay key, while a structured value merges its own keys into the
        /// action content.
        /// </summary>
        protected void SerializeActionDelayToJSON(Dictionary<string, object> actionElmt, ActionModel refActionModel)
        {
            if (refActionModel.Delay != null && refActionModel.Delay is ValueParameterModel)
            {
                SerializePropertyValueToAttributeOrElementToJSON(((ValueParameterModel) refActionModel.Delay).Value, actionElmt, JsonHelper.ToLowerFirstChar("Delay"));
            }
        }
        /// <summary>
        /// Adds ArgumentName to the dictionary that is passed in and returns that same dictionary.
        /// A null parameter or a null name leaves it unchanged.
        /// </summary>
        protected Dictionary<string, object> SerializeArgumentParameterAttributesToJSON(Dictionary<string, object> jsonElement, ArgumentParameterModel refArgumentParameterModel)
        {
            if(refArgumentParameterModel != null)
                if (refArgumentParameterModel.ArgumentName != null)
                    jsonElement.Add(JsonHelper.ToLowerFirstChar("ArgumentName"), refArgumentParameterModel.ArgumentName);
            return jsonElement;
        }
        /// <summary>
        /// Serializes an asset into jsonAsset when one is given, otherwise into a new dictionary.
        /// Passing a dictionary lets a property value's keys be merged straight into the caller's
        /// node. Because keys are added with Dictionary.Add, jsonAsset must not already hold any of
        /// the asset keys, or an ArgumentException is thrown.
        /// </summary>
        public Dictionary<string, object> SerializeAssetToJSON(AssetModel refAssetModel, Dictionary<string, object> jsonAsset)
        {
            if (jsonAsset == null)
            {
                jsonAsset = new Dictionary<string, object>();
            }
            // The item-type tag is written first and marks this node as an asset. Collections
            // write their own tag in SerializeCollectionToJSON.
            jsonAsset.Add(JsonHelper.ItemType, "Asset");
            FullfillContainableVisualInfosToJSON(refAssetModel, jsonAsset);
            if (refAssetModel.Type != null)
            {
                jsonAsset.Add(JsonHelper.ToLowerFirstChar("Type"), refAssetModel.Type);
            }
            // The helper skips a null Domain. A plain domain value lands under the Domain key,
            // while a structured one, such as a binding, merges its keys into the asset node.
            SerializePropertyValueToAttributeOrElementToJSON(refAssetModel.Domain, jsonAsset, JsonHelper.ToLowerFirstChar("Domain"));
            var jsonuris = SerializePropertyValueToAttributeOrElementToJSON(refAssetModel.Uri, null, null);
            if(jsonuris != null)
                jsonAsset.Add(JsonHelper.ToLowerFirstChar("Uri"), jsonuris);
            return jsonAsset;
        }
        /// <summary>
        /// Only the four trigger kinds are accepted as attachments. An event trigger may return
        /// null when it has nothing to write, and FullfillCompositeInfosToJSON drops that null. Any
        /// other attachment type is logged and thrown.
        /// </summary>
        protected Dictionary<string, object> SerializeAttachmentToJSON(AttachmentModel refAttachmentModel)
        {
            if ((refAttachmentModel) is EventTriggerModel)
            {
                return SerializeEventTriggerToJSON((EventTriggerModel)refAttachmentModel);
            }
            if ((refAttachmentModel) is TimerTriggerModel)
            {
                return SerializeTimerTriggerToJSON((TimerTriggerModel)refAttachmentModel);
            }
            if ((refAttachmentModel) is InactivityTriggerModel)
            {
                return SerializeInactivityTriggerToJSON((InactivityTriggerModel)refAttachmentModel);
            }
            if ((refAttachmentModel) is UserActivityTriggerModel)
            {
                return SerializeUserActivityTriggerToJSON((UserActivityTriggerModel)refAttachmentModel);
            }
            
            var refErrorMessage = "[Serializer.SerializeAttachment] " + (refAttachmentModel).GetType().Name
                                  + " is not a known attachment !";
            IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, refErrorMessage, IFWLogPriority.High);
            throw new Exception(refErrorMessage);
        }
        /// <summary>
        /// Wrapped shape with only a Duration. The crossfade and zoom transitions below use the
        /// same layout.
        /// </summary>
        protected Dictionary<string, object> SerializeBlackFadeTransitionToJSON(BlackFadeTransitionModel refBlackFadeTransitionModel)
        {
            Dictionary<string, object> jsonElementRoot = new Dictionary<string, object>();
            Dictionary<string, object> jsonElementContent = new Dictionary<string, object>();
            jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("BlackFadeTransition"), jsonElementContent);
            FullfillTransitionInfosToJSON(refBlackFadeTransitionModel, jsonElementContent);
            return jsonElementRoot;
        }
        /// <summary>
        /// The Url key is written only when the model has a Url. A plain URL is nested as {value:
        /// ...}, and the optional delay follows in the same content.
        /// </summary>
        protected Dictionary<string, object> SerializeCallUrlActionToJSON(CallUrlActionModel refCallUrlActionModel)
        {
            Dictionary<string, object> jsonElementRoot = new Dictionary<string, object>();
            Dictionary<string, object> jsonElementContent = new Dictionary<string, object>();
            jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("CallUrl"), jsonElementContent);
            Dictionary<string, object> jsonUrl = SerializePropertyValueToAttributeOrElementToJSON(refCallUrlActionModel.Url, null, null);
            if (jsonUrl != null)
            {
                jsonElementContent.Add(JsonHelper.ToLowerFirstChar("Url"), jsonUrl);
            }
            SerializeActionDelayToJSON(jsonElementContent, refCallUrlActionModel);
            return jsonElementRoot;
        }
        /// <summary>
        /// Same as the fade transitions, plus Direction taken from the enum's ToString name.
        /// </summary>
        protected Dictionary<string, object> SerializeCircularTransitionToJSON(CircularTransitionModel refCircularTransitionModel)
        {
            Dictionary<string, object> jsonElementRoot = new Dictionary<string, object>();
            Dictionary<string, object> jsonElementContent = new Dictionary<string, object>();
            jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("CircularTransition"), jsonElementContent);
            FullfillTransitionInfosToJSON(refCircularTransitionModel, jsonElementContent);
            jsonElementContent.Add(JsonHelper.ToLowerFirstChar("Direction"), refCircularTransitionModel.Direction.ToString());
            return jsonElementRoot;
        }
        /// <summary>
        /// Same contract as SerializeAssetToJSON: fill the given dictionary or a new one, and tag
        /// it. After the shared visual fields it adds the collection's providers, which may recurse
        /// into nested collections and assets.
        /// </summary>
        protected Dictionary<string, object> SerializeCollectionToJSON(CollectionModel refCollectionModel, Dictionary<string, object> jsonCollection)
        {
            if (jsonCollection == null)
            {
                jsonCollection = new Dictionary<string, object>();
            }
            jsonCollection.Add(JsonHelper.ItemType, "Collection");
            FullfillContainableVisualInfosToJSON(refCollectionModel, jsonCollection);
            SerializeCollectionItemProviderToJSON(refCollectionModel, jsonCollection);
            return jsonCollection;
        }
        /// <summary>
        /// Sorts providers into two lists. Visual providers become inline child visuals under
        /// JsonHelper.ItemListProperty, and data-source providers go under DataSourceProvider.
        /// Empty lists are left out entirely. A layer is passed here as a CollectionModel, which
        /// compiles only because LayerModel derives from it.
        /// </summary>
        protected void SerializeCollectionItemProviderToJSON(CollectionModel refCollectionModel, Dictionary<string, object> jsonCollection)
        {
            ArrayList jsonVisualCollectionItemProvider = new ArrayList();
            ArrayList jsonDataSourceCollectionItemProvider = new ArrayList();

            foreach (CollectionItemProviderModel refCollectionItemProveriderModel in refCollectionModel.Providers)
            {
                if (refCollectionItemProveriderModel is VisualCollectionItemProviderModel)
                {
                    jsonVisualCollectionItemProvider.Add(SerializeVisualCollectionItemProviderToJSON((VisualCollectionItemProviderModel)refCollectionItemProveriderModel));
                }
                else if (refCollectionItemProveriderModel is DataSourceCollectionItemProviderModel)
                {
                    jsonDataSourceCollectionItemProvider.Add(SerializeDataSourceCollectionItemProviderToJSON((DataSourceCollectionItemProviderModel)refCollectionItemProveriderModel));
                }
                else
                {
                    // A provider of any other type stops serialization after a high-priority log,
                    // even if earlier providers were already serialized.
                    string strErrorMessage = "[Serializer.SerializeCollectionItemProvider] " + refCollectionItemProveriderModel.GetType().Name + " item is not a known collection item provider !";
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strErrorMessage, IFWLogPriority.High);
                    throw new Exception(strErrorMessage);
                }
            }

            if (jsonVisualCollectionItemProvider.Count > 0)
                jsonCollection.Add(JsonHelper.ItemListProperty, jsonVisualCollectionItemProvider);
            if (jsonDataSourceCollectionItemProvider.Count > 0)
                jsonCollection.Add(JsonHelper.ToLowerFirstChar("DataSourceProvider"), jsonDataSourceCollectionItemProvider);
        }
        /// <summary>
        /// The Operator is always written. Each operand is written only when it is present, so a
        /// comparison with one missing side serializes with just the other operand.
        /// </summary>
        protected Dictionary<string, object> SerializeComparisonConditionToJSON(ComparisonConditionModel refComparisonConditionModel)
        {
            Dictionary<string, object> jsonComparison = new Dictionary<string, object>();
            jsonComparison.Add(JsonHelper.ToLowerFirstChar("Operator"), refComparisonConditionModel.Operator.ToString());
            if (refComparisonConditionModel.LeftOperand != null)
            {
                Dictionary<string, object> jsonLeftOperand;
                jsonLeftOperand = SerializeComparisonConditionOperandToJSON(refComparisonConditionModel.LeftOperand);
                jsonComparison.Add(JsonHelper.ToLowerFirstChar("LeftOperand"), jsonLeftOperand);
            }

            if (refComparisonConditionModel.RightOperand != null)
            {
                Dictionary<string, object> jsonRightOperand;
                jsonRightOperand = SerializeComparisonConditionOperandToJSON(refComparisonConditionModel.RightOperand);
                jsonComparison.Add(JsonHelper.ToLowerFirstChar("RightOperand"), jsonRightOperand);
            }

            return jsonComparison;
        }
        /// <summary>
        /// Wraps an operand in a key that names its kind. An argument gives {ArgumentParameter:
        /// {ArgumentName}} and a value gives {ValueParameter: {Value}}. Any other parameter type
        /// leaves the result empty, and that empty result is turned into an exception.
        /// </summary>
        protected Dictionary<string, object> SerializeComparisonConditionOperandToJSON(AbstractParameterModel refOperandModel)
        {
            Dictionary<string, object> jsonParameter = new Dictionary<string, object>();
            Dictionary<string, object> jsonValue;
           if (refOperandModel is ArgumentParameterModel)
            {
                ArgumentParameterModel paramArgument = refOperandModel as ArgumentParameterModel;
                jsonValue = new Dictionary<string, object>();
                var jsonActionParamArgumentAttrs = SerializeArgumentParameterAttributesToJSON(jsonValue,paramArgument);
                jsonParameter.Add(JsonHelper.ToLowerFirstChar("ArgumentParameter"), jsonActionParamArgumentAttrs);
            }
            else if (refOperandModel is ValueParameterModel)
            {
                ValueParameterModel valueParameterModel = refOperandModel as ValueParameterModel;
                jsonValue = new Dictionary<string, object>();
                var jsonActionParamValueAttrs = SerializeValueParameterAttributesToJSON(jsonValue, valueParameterModel);
                jsonParameter.Add(JsonHelper.ToLowerFirstChar("ValueParameter"), jsonActionParamValueAttrs);
            }
            // An empty result means that neither known branch ran. A value parameter whose Value
            // is null still adds a ValueParameter key holding an empty dictionary, so it does not
            // reach this point.
            if (jsonParameter.Count == 0)
            {
                string strErrorMessage = "[Serializer.SerializeComparisonConditionOperand] " + refOperandModel.GetType().Name + " item is not a known parameter !";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strErrorMessage, IFWLogPriority.High);
                throw new Exception(strErrorMessage);
            }
            return jsonParameter;
        }
        /// <summary>
        /// Writes the fields shared by all composites: Name, Attachments and Properties. Only a
        /// Name equal to "" is skipped, so a null Name is written as a JSON null. Attachments that
        /// serialize to null are dropped, and when all of them are dropped the Attachments key is
        /// omitted. Every property is kept.
        /// </summary>
        protected void FullfillCompositeInfosToJSON(CompositeModel refCompositeModel, Dictionary<string, object> jsonElement)
        {
            if (refCompositeModel.Name != "")
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Name"), refCompositeModel.Name);
            }
            if (refCompositeModel.Attachments.Count != 0)
            {
                ArrayList jsonAttachments = new ArrayList();
                foreach (AttachmentModel curAttachment in refCompositeModel.Attachments)
                {
                    var jsonAttachment = SerializeAttachmentToJSON(curAttachment);
                    if (jsonAttachment != null)
                    {
                        jsonAttachments.Add(jsonAttachment);
                    }
                }
                if (jsonAttachments.Count > 0)
                {
                    jsonElement.Add(JsonHelper.ToLowerFirstChar("Attachments"), jsonAttachments);
                }
            }

            // Properties are written in model order. Each entry holds the property's own Type and
            // Name with its value keys merged in.
            if (refCompositeModel.Properties.Count != 0)
            {
                ArrayList jsonProperties = new ArrayList();
                foreach (PropertyModel curProperty in refCompositeModel.Properties)
                {
                    var jsonProperty = SerializePropertyToJSON(curProperty);
                    jsonProperties.Add(jsonProperty);
                }
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Properties"), jsonProperties);
            }
        }
        /// <summary>
        /// Only a conditions list is accepted, and anything else, including a bare comparison,
        /// throws. Children are split into two arrays. For example, a list with [cmp1, nested list
        /// with [cmp2], cmp3] gives {Operator, Conditions: [{Operator, ComparisonCondition:
        /// [cmp2]}], ComparisonCondition: [cmp1, cmp3]}. The interleaving of comparisons and nested
        /// lists is therefore not kept.
        /// </summary>
        protected void SerializeConditionsToJSON(ConditionModel refConditionModel, Dictionary<string, object> refJsonElement)
        {
            if (refConditionModel is ConditionsListModel)
            {
                ConditionsListModel conditionsListModel = refConditionModel as ConditionsListModel;
                // A null or empty list writes nothing, not even Operator. The trigger caller
                // checks for an empty dictionary and then omits Conditions.
                if (conditionsListModel.Conditions != null && conditionsListModel.Conditions.Count != 0)
                {
                    ArrayList subConds = new ArrayList();
                    ArrayList comparisonConditions = new ArrayList();
                    refJsonElement.Add(JsonHelper.ToLowerFirstChar("Operator"), conditionsListModel.Operator.ToString());
                    foreach (ConditionModel subCondition in conditionsListModel.Conditions)
                    {
                        if (subCondition is ComparisonConditionModel)
                        {
                            var subComparison = SerializeComparisonConditionToJSON(subCondition as ComparisonConditionModel);
                            comparisonConditions.Add(subComparison);
                        }
                        else
                        {
                            // Nested lists recurse into their own fresh dictionary. An empty
                            // nested list is dropped instead of being written as {}.
                            var subCond = new Dictionary<string, object>();
                            SerializeConditionsToJSON(subCondition, subCond);
                            if (subCond.Count > 0)
                            {
                                subConds.Add(subCond);
                            }
                        }
                    }

                    if (subConds.Count > 0)
                        refJsonElement.Add(JsonHelper.ToLowerFirstChar("Conditions"), subConds);
                    if (comparisonConditions.Count > 0)
                        refJsonElement.Add(JsonHelper.ToLowerFirstChar("ComparisonCondition"), comparisonConditions);
                }
            }
            else
            {
                string strErrorMessage = "[Serializer.SerializeConditions] " + refConditionModel.GetType().Name + " item is not a known condition !";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strErrorMessage, IFWLogPriority.High);
                throw new Exception(strErrorMessage);
            }
        }
        /// <summary>
        /// Only assets and collections can be placed inside a layer or a collection. The given
        /// dictionary is passed through so that inline property values can merge into it. Any other
        /// containable visual is logged and thrown.
        /// </summary>
        protected Dictionary<string, object> SerializeContainableVisualToJSON(ContainableVisualModel refContainableVisualModel, Dictionary<string, object> jsonRefElement)
        {
            if (refContainableVisualModel is AssetModel)
            {
                return SerializeAssetToJSON((AssetModel)refContainableVisualModel, jsonRefElement);
            }
            if (refContainableVisualModel is CollectionModel)
            {
                return SerializeCollectionToJSON((CollectionModel)refContainableVisualModel, jsonRefElement);
            }
            
            string strErrorMessage = "[Serializer.SerializeContainableVisual] " + refContainableVisualModel.GetType().Name
                + " item is not a known containable visual !";
            IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strErrorMessage, IFWLogPriority.High);
            throw new Exception(strErrorMessage);
            
        }
        /// <summary>
        /// Adds Container and ContainerStyle after the visual fields. Both are tested only against
        /// null, so empty strings are still written.
        /// </summary>
        protected void FullfillContainableVisualInfosToJSON(ContainableVisualModel refContainableVisualModel, Dictionary<string, object> jsonElement)
        {
            FullfillVisualInfosToJSON(refContainableVisualModel, jsonElement);

            if (refContainableVisualModel.Container != null)
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Container"), refContainableVisualModel.Container);
            }

            if (refContainableVisualModel.ContainerStyle != null)
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("ContainerStyle"), refContainableVisualModel.ContainerStyle);
            }
        }
        protected Dictionary<string, object> SerializeCrossFadeTransitionToJSON(CrossFadeTransitionModel refCrossFadeTransitionModel)
        {
            Dictionary<string, object> jsonElementRoot = new Dictionary<string, object>();
            Dictionary<string, object> jsonElementContent = new Dictionary<string, object>();
            jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("CrossFadeTransition"), jsonElementContent);
            FullfillTransitionInfosToJSON(refCrossFadeTransitionModel, jsonElementContent);
            return jsonElementRoot;
        }
        /// <summary>
        /// A data-source provider must have a DataSource. Without one it is logged and thrown. The
        /// contract is nested under DataSource. An optional Master is wrapped twice, under Master
        /// and then under JsonHelper.AssetTemplateProperty, and its value is serialized with the
        /// default "value" key when it is plain.
        /// </summary>
        protected Dictionary<string, object> SerializeDataSourceCollectionItemProviderToJSON(DataSourceCollectionItemProviderModel refCollectionItemProviderModel)
        {
            if (refCollectionItemProviderModel.DataSource != null)
            {
                var jsonDataSourceCollectionItemProvider = new Dictionary<string, object>();
                Dictionary<string, object> jsonContract = SerializeContractToJSON(refCollectionItemProviderModel.DataSource);
                jsonDataSourceCollectionItemProvider.Add(JsonHelper.ToLowerFirstChar("DataSource"), jsonContract);
                if (refCollectionItemProviderModel.Master != null)
                {
                    Dictionary<string, object> jsonMasterContent = new Dictionary<string, object>();
                    jsonMasterContent.Add(JsonHelper.AssetTemplateProperty, SerializePropertyValueToJSON(refCollectionItemProviderModel.Master, null, null));
                    jsonDataSourceCollectionItemProvider.Add(JsonHelper.ToLowerFirstChar("Master"), jsonMasterContent);
                }

                return jsonDataSourceCollectionItemProvider;
            }

            string strErrorMessage = "[Serializer.SerializeDataSourceCollectionItemProvider] " + refCollectionItemProviderModel.GetType().Name
                + " doesn't define any datasource !";
            IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strErrorMessage, IFWLogPriority.High);
            throw new Exception(strErrorMessage);
        }
        /// <summary>
        /// FullfillTriggerInfosToJSON writes nothing when none of the trigger's actions survive
        /// serialization. Source is added next, when present.
        /// </summary>
        protected Dictionary<string, object> SerializeEventTriggerToJSON(EventTriggerModel refEventTriggerModel)
        {
            Dictionary<string, object> jsonElementRoot = new Dictionary<string, object>();
            Dictionary<string, object> jsonElementContent = new Dictionary<string, object>();
            jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("EventTrigger"), jsonElementContent);
            FullfillTriggerInfosToJSON(refEventTriggerModel, jsonElementContent);
            SerializePropertyValueToAttributeOrElementToJSON(refEventTriggerModel.Source, jsonElementContent, JsonHelper.ToLowerFirstChar("Source"));
            // If neither actions nor Source added anything, the trigger is dropped by returning
            // null. A trigger that has a Source but no surviving actions is still kept, with
            // EventType and no actions.
            if (jsonElementContent.Count > 0)
            {
                jsonElementContent.Add(JsonHelper.ToLowerFirstChar("EventType"), refEventTriggerModel.EventType.ToString());
                if (!string.IsNullOrEmpty(refEventTriggerModel.EventName))
                    jsonElementContent.Add(JsonHelper.ToLowerFirstChar("EventName"), refEventTriggerModel.EventName);
            }
            else
            {
                return null;
            }
            return jsonElementRoot;
        }
        /// <summary>
        /// Exit has no fields of its own, so its content is empty unless a value delay is set.
        /// </summary>
        protected Dictionary<string, object> SerializeExitActionToJSON(ExitModel refExitModel)
        {
            Dictionary<string, object> jsonElementRoot = new Dictionary<string, object>();
            Dictionary<string, object> jsonElementContent = new Dictionary<string, object>();
            jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("Exit"), jsonElementContent);
            SerializeActionDelayToJSON(jsonElementContent, refExitModel);
            return jsonElementRoot;
        }
        /// <summary>
        /// External assets carry composite fields only: Name, Attachments and Properties. There is
        /// no item-type tag, Visual or Style. DescriptorPath follows the usual property-value
        /// rules. Dependencies are refreshed from disk and then serialized with all size and date
        /// fields. A null Dependencies list writes no key, while an empty list writes an empty
        /// array.
        /// </summary>
        protected Dictionary<string, object> SerializeExternalAssetToJSON(ExternalAssetModel refExternalAssetModel, Dictionary<string, object> jsonExternalAsset)
        {
            if (jsonExternalAsset == null)
            {
                jsonExternalAsset = new Dictionary<string, object>();
            }

            FullfillCompositeInfosToJSON(refExternalAssetModel, jsonExternalAsset);
            SerializePropertyValueToAttributeOrElementToJSON(refExternalAssetModel.DescriptorPath, jsonExternalAsset, JsonHelper.ToLowerFirstChar("DescriptorPath"));
            if (refExternalAssetModel.ExternalAssetName != null)
            {
                jsonExternalAsset.Add(JsonHelper.ToLowerFirstChar("ExternalAssetName"), refExternalAssetModel.ExternalAssetName);
            }
            if (refExternalAssetModel.Dependencies != null)
            {
                ArrayList jsonDependencies = new ArrayList();
                foreach (var curDep in refExternalAssetModel.Dependencies)
                {
                    try
                    {
                        // Before serializing, each dependency's Length and LastModificationDate
                        // are overwritten from the file it points to. A missing file, an
                        // unresolvable URI or any other failure is logged at debug level only, and
                        // the values already in the model are kept.
                        FileInfo curFileInfo = this.GetInfoFromUri(curDep.URI);
                        curDep.Length = curFileInfo.Length;
                        curDep.LastModificationDate = curFileInfo.LastWriteTimeUtc;
                    }
                    catch (Exception ex)
                    {
                        IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator,
                            "Unable to get file info for " + curDep.URI + " : " + ex.StackTrace);
                    }
                    // The flag is false, so Length and LastModificationDate are kept.
                    // SerializeResourceDependencyModelToJSON also refreshes both values again from
                    // the URI's Data when that Data is a file URI.
                    var jsonDep = SerializeResourceDependencyModelToJSON(curDep, false);
                    jsonDependencies.Add(jsonDep);
                }
                jsonExternalAsset.Add(JsonHelper.ToLowerFirstChar("Dependencies"), jsonDependencies);
            }
            return jsonExternalAsset;
        }

        /// <summary>
        /// Maps a dependency URI to a local file. A data URI is the runtime local path, then the
        /// runtime data path, then the relative path. An explicit URI uses its LocalPath. Any other
        /// kind leaves the path empty, and new FileInfo("") throws ArgumentException, which the
        /// caller catches and logs.
        /// </summary>
        private FileInfo GetInfoFromUri(PropertyValueModel url)
        {
            string filePath = "";
            if (url is DataUriValueModel)
            {
                var ifwRuntimeService = this.ServicesLocator.Resolve<IIFWRuntimeService>();
                // The three parts are joined by plain concatenation with no separator added. The
                // runtime paths must therefore already end in a directory separator for the result
                // to name the intended file.
                filePath = ifwRuntimeService.RuntimeLocalPath + ifwRuntimeService.RuntimeDataPath +
                           (url as DataUriValueModel).DataRelativePath;
            }
            else if (url is ExplicitUriValueModel)
            {
                filePath = (url as ExplicitUriValueModel).ExplicitUri.LocalPath;
            }
            return new FileInfo(filePath);
        }
        protected Dictionary<string, object> SerializeFlipPresentationActionToJSON(FlipPresentationModel refFlipPresentationModel)
        {
            Dictionary<string, object> jsonElementRoot = new Dictionary<string, object>();
            Dictionary<string, object> jsonElementContent = new Dictionary<string, object>();
            jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("FlipPresentation"), jsonElementContent);

            // Duration is always written, formatted with the invariant culture so that the text
            // does not depend on the machine's regional settings.
            jsonElementContent.Add(JsonHelper.ToLowerFirstChar("Duration"), refFlipPresentationModel.Duration.ToString(null, CultureInfo.InvariantCulture));
            SerializeActionDelayToJSON(jsonElementContent, refFlipPresentationModel);
            return jsonElementRoot;
        }
        
        /// <summary>
        /// TimeoutInSeconds is written only when set and may be a plain value or a binding.
        /// RepeatTimer is always written, as the model's raw value.
        /// </summary>
        protected Dictionary<string, object> SerializeInactivityTriggerToJSON(InactivityTriggerModel refInactivityTriggerModel)
        {
            Dictionary<string, object> jsonElementRoot = new Dictionary<string, object>();
            Dictionary<string, object> jsonElementContent = new Dictionary<string, object>();
            jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("InactivityTrigger"), jsonElementContent);
            FullfillTriggerInfosToJSON(refInactivityTriggerModel, jsonElementContent);
            SerializePropertyValueToAttributeOrElementToJSON(refInactivityTriggerModel.TimeoutInSeconds, jsonElementContent, JsonHelper.ToLowerFirstChar("TimeoutInSeconds"));
            jsonElementContent.Add(JsonHelper.ToLowerFirstChar("RepeatTimer"), refInactivityTriggerModel.RepeatTimer);

            return jsonElementRoot;
        }
        /// <summary>
        /// Flat action shape, tagged under JsonHelper.ActionType. Target is written first, then
        /// Type, the optional Name and PropertyPath, the three parameter arrays, and a delay last,
        /// all at the same level.
        /// </summary>
        public Dictionary<string, object> SerializeInvokeServiceActionToJSON(InvokeServiceModel refInvokeServiceModel)
        {
            Dictionary<string, object> jsonElementRoot = new Dictionary<string, object>
            {
                {JsonHelper.ActionType, JsonHelper.ToLowerFirstChar("InvokeService")}
            };
            if (refInvokeServiceModel.Target != null)
            {
                // The target resolver can return a string, a dictionary, a bare number or boolean,
                // or null. Only strings, XCData and dictionaries are written. Any other result,
                // including null, leaves out the Target key.
                var parsedInvokeServiceTargetValue = UnParseInvokeServiceActionTargetName(refInvokeServiceModel.Target);
                if (parsedInvokeServiceTargetValue is string)
                {
                    jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("Target"), parsedInvokeServiceTargetValue as string);
                }
                else if (parsedInvokeServiceTargetValue is XCData)
                {
                    jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("Target"), (parsedInvokeServiceTargetValue as XCData).Value);
                }
                else if (parsedInvokeServiceTargetValue is Dictionary<string, object>)
                {
                    jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("Target"), parsedInvokeServiceTargetValue);
                }
            }
            jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("Type"), (refInvokeServiceModel.Type).ToString());
            if (refInvokeServiceModel.Name != null)
                jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("Name"), refInvokeServiceModel.Name);
            if (refInvokeServiceModel.PropertyPath != null)
                jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("PropertyPath"), refInvokeServiceModel.PropertyPath);
            // Parameters are grouped by kind, and each array is written only when it is non-empty.
            // Within a group the model order is kept, but the order between groups is not.
            ArrayList jsonActionParamArguments = new ArrayList();
            var jsonActionParamValues = new ArrayList();
            var jsonActionParamSources = new ArrayList();
            foreach (ServiceParameterModel actionParam in refInvokeServiceModel.Parameters)
            {
                SerializeServiceParameterToJSON(actionParam, jsonActionParamValues, jsonActionParamArguments, jsonActionParamSources);
            }
            if (jsonActionParamValues.Count > 0)
                jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("ServiceValueParameter"), jsonActionParamValues);
            if (jsonActionParamArguments.Count > 0)
                jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("ServiceArgumentParameter"), jsonActionParamArguments);
            if (jsonActionParamSources.Count > 0)
                jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("ServiceSourceParameter"), jsonActionParamSources);
            SerializeActionDelayToJSON(jsonElementRoot, refInvokeServiceModel);
            return jsonElementRoot;
        }
        /// <summary>
        /// ApplicationUri is always present. It is the nested {value: ...} form when a URI is set
        /// and an empty string when none is set. Parameters is written as the model's raw object,
        /// for Json.NET to convert.
        /// </summary>
        protected Dictionary<string, object> SerializeLaunchApplicationActionToJSON(LaunchApplicationModel refLaunchApplicationModel)
        {
            Dictionary<string, object> jsonElementRoot = new Dictionary<string, object>();
            Dictionary<string, object> jsonElementContent = new Dictionary<string, object>();
            jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("LaunchApplication"), jsonElementContent);
            var jsonuris = SerializePropertyValueToAttributeOrElementToJSON(refLaunchApplicationModel.ApplicationUri, null, null);
            if(jsonuris != null)
                jsonElementContent.Add(JsonHelper.ToLowerFirstChar("ApplicationUri"), jsonuris);
            else
                jsonElementContent.Add(JsonHelper.ToLowerFirstChar("ApplicationUri"), string.Empty);
            if (refLaunchApplicationModel.Parameters != null)
            {
                jsonElementContent.Add(JsonHelper.ToLowerFirstChar("Parameters"), refLaunchApplicationModel.Parameters);
            }
            SerializeActionDelayToJSON(jsonElementContent, refLaunchApplicationModel);
            return jsonElementRoot;
        }
        /// <summary>
        /// A layer is serialized as a visual with collection providers. It has no item-type tag and
        /// no Container fields.
        /// </summary>
        protected Dictionary<string, object> SerializeLayerToJSON(LayerModel refLayerModel)
        {
            Dictionary<string, object> jsonLayer = new Dictionary<string, object>();
            FullfillVisualInfosToJSON(refLayerModel, jsonLayer);
            SerializeCollectionItemProviderToJSON(refLayerModel, jsonLayer);
            return jsonLayer;
        }
        /// <summary>
        /// Writes the list under the List key of the given or new dictionary. Each item becomes its
        /// own object, so a list of two plain values gives [{ListItem: {value: a}}, {ListItem:
        /// {value: b}}].
        /// </summary>
        protected Dictionary<string, object> SerializeListToJSON(ListPropertyValueModel refListModel, Dictionary<string, object> jsonElement)
        {
            if (jsonElement == null)
            {
                jsonElement = new Dictionary<string, object>();
            }
            var jsonList = new ArrayList();
            foreach (ListPropertyValueItemModel refListItem in refListModel.Items)
            {
                var jsonItem = SerializeItemToJSON(refListItem);
                jsonList.Add(jsonItem);
            }
            jsonElement.Add(JsonHelper.ToLowerFirstChar("List"), jsonList);
            return jsonElement;
        }
        /// <summary>
        /// An item with a null Value becomes an empty object. It still takes its slot in the list,
        /// so positions are preserved.
        /// </summary>
        protected Dictionary<string, object> SerializeItemToJSON(ListPropertyValueItemModel refListItemModel)
        {
            Dictionary<string, object> jsonListItemValue = new Dictionary<string, object>();
            if (refListItemModel.Value != null)
                jsonListItemValue.Add(JsonHelper.ToLowerFirstChar("ListItem"), SerializePropertyValueToJSON(refListItemModel.Value, null, null));
            return jsonListItemValue;
        }
        /// <summary>
        /// Flat action shape, tagged under JsonHelper.ActionType. Target goes through the
        /// property-value helper, so a structured target merges its keys into the action instead of
        /// nesting under Target. RemoteTarget is copied only when it is non-null.
        /// </summary>
        protected Dictionary<string, object> SerializeNavigateActionToJSON(NavigateModel refNavigateModel)
        {
            Dictionary<string, object> jsonElementRoot = new Dictionary<string, object>
            {
                {JsonHelper.ActionType, JsonHelper.ToLowerFirstChar("Navigate")}
            };
            SerializePropertyValueToAttributeOrElementToJSON(refNavigateModel.Target, jsonElementRoot, JsonHelper.ToLowerFirstChar("Target"));
            if (refNavigateModel.RemoteTarget != null)
                jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("RemoteTarget"), refNavigateModel.RemoteTarget);
            // The enum name is passed through JsonHelper.ToLowerFirstChar, the same as the keys.
            // This differs from most other enum fields in this class, which are written through
            // ToString alone.
            jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("Type"), (JsonHelper.ToLowerFirstChar(refNavigateModel.Type.ToString())));
            if (refNavigateModel.Transition != null)
            {
                jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("Transition"), SerializeTransitionToJSON(refNavigateModel.Transition));
            }
            SerializeActionDelayToJSON(jsonElementRoot, refNavigateModel);
            return jsonElementRoot;
        }
        /// <summary>
        /// Builds the top-level Presentation content. The order is visual fields, identity and
        /// license fields, display settings, spaces, shared contracts, converters, external assets,
        /// internal resources, the sequence, and bookkeeping fields. Sequence must not be null,
        /// because SerializeSequenceToJSON reads its Name directly.
        /// </summary>
        protected Dictionary<string, object> SerializePresentationToJSON(PresentationModel refPresentationModel)
        {
            Dictionary<string, object> jsonElementRoot = new Dictionary<string, object>();
            Dictionary<string, object> jsonElementContent = new Dictionary<string, object>();
            jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("Presentation"), jsonElementContent);
            FullfillVisualInfosToJSON(refPresentationModel, jsonElementContent);
            jsonElementContent.Add(JsonHelper.ToLowerFirstChar("Id"), refPresentationModel.Id);
            if (!string.IsNullOrEmpty(refPresentationModel.OriginalId))
            {
                jsonElementContent.Add(JsonHelper.ToLowerFirstChar("OriginalId"), refPresentationModel.OriginalId);
            }
            // The experience key and creator come from the license service singleton. Each is
            // written only when non-blank, and only after passing through its EncryptKey call.
            string experienceApiKey = SellaNex.Licensing.IFWLicenseService.Instance.GetCurrentExperienceApiKey();
            if (!string.IsNullOrWhiteSpace(experienceApiKey))
            {
                jsonElementContent.Add(JsonHelper.ToLowerFirstChar("ApiKey"), SellaNex.Licensing.IFWLicenseService.Instance.EncryptKey(experienceApiKey));
            }
            string experienceCreator = SellaNex.Licensing.IFWLicenseService.Instance.GetCurrentExperienceCreator();
            if (!string.IsNullOrWhiteSpace(experienceCreator))
            {
                jsonElementContent.Add(JsonHelper.ToLowerFirstChar("CreatorId"), SellaNex.Licensing.IFWLicenseService.Instance.EncryptKey(experienceCreator));
            }

            string editionLevel = SellaNex.Licensing.IFWLicenseService.Instance.EditionLevel;
            if (!string.IsNullOrWhiteSpace(editionLevel))
            {
                jsonElementContent.Add(JsonHelper.EditionLevel, editionLevel);
            }
            // These display fields are always written, even when they hold null or default values.
            jsonElementContent.Add(JsonHelper.ToLowerFirstChar("KeyboardLanguage"), (refPresentationModel.KeyboardLanguage).ToString());
            jsonElementContent.Add(JsonHelper.ToLowerFirstChar("DataPath"), refPresentationModel.DataPath);
            jsonElementContent.Add(JsonHelper.ToLowerFirstChar("Width"), refPresentationModel.Width);
            jsonElementContent.Add(JsonHelper.ToLowerFirstChar("Height"), refPresentationModel.Height);
            jsonElementContent.Add(JsonHelper.ToLowerFirstChar("ShowLoadingIndicator"), refPresentationModel.ShowLoadingIndicator);
            if (!string.IsNullOrEmpty(refPresentationModel.LoadingIndicatorStyle))
            {
                jsonElementContent.Add(JsonHelper.ToLowerFirstChar("LoadingIndicatorStyle"), refPresentationModel.LoadingIndicatorStyle);
            }
            jsonElementContent.Add(JsonHelper.ToLowerFirstChar("NavigateWithKeyboardEnabled"), refPresentationModel.NavigateWithKeyboardEnabled);
            jsonElementContent.Add(JsonHelper.ToLowerFirstChar("Platform"), refPresentationModel.Platform);
            var jsonSpaces = new ArrayList();
            foreach (SpaceModel curSpace in refPresentationModel.Spaces)
            {
                var jSpace = SerializeSpaceToJSON(curSpace);
                jsonSpaces.Add(jSpace);
            }

            if (jsonSpaces.Count > 0)
                jsonElementContent.Add(JsonHelper.ToLowerFirstChar("Spaces"), jsonSpaces);
                                                    
            // Shared contracts use the same wrapped Contract form as data sources.
            if (refPresentationModel.Contracts.Any())
            {
                var sharedContracts = new ArrayList();
                foreach (ContractModel curContract in refPresentationModel.Contracts)
                {
                    sharedContracts.Add(SerializeContractToJSON(curContract));
                }
                jsonElementContent.Add(JsonHelper.ToLowerFirstChar("SharedContracts"), sharedContracts);
            }
            
            // Converters and external assets share one serializer, and each one's dependencies are
            // refreshed from disk.
            var jsonConverters = new ArrayList();
            foreach (ExternalAssetModel curExternalAsset in refPresentationModel.Converters)
            {
                var jsConvertor = SerializeExternalAssetToJSON(curExternalAsset, null);
                jsonConverters.Add(jsConvertor);
            }
            if (jsonConverters.Count > 0)
                jsonElementContent.Add(JsonHelper.ToLowerFirstChar("Converters"), jsonConverters);

            var jsonExternalAssets = new ArrayList();
            foreach (ExternalAssetModel curExternalAsset in refPresentationModel.ExternalAssets)
            {
                var jsExternalAsset = SerializeExternalAssetToJSON(curExternalAsset, null);
                jsonExternalAssets.Add(jsExternalAsset);
            }
            if (jsonExternalAssets.Count > 0)
                jsonElementContent.Add(JsonHelper.ToLowerFirstChar("ExternalAssets"), jsonExternalAssets);

            var jsonResources = new ArrayList();
            foreach (ResourceModel curResourceModel in refPresentationModel.Resources)
            {
                // External resources are not written here. A resource of type "snapshot" returns
                // null and is skipped as well, so neither appears in the Resources array.
                if (!curResourceModel.IsExternal)
                {
                    var jsResource = SerializeResourceToJSON(curResourceModel, false);
                    if (jsResource != null)
                        jsonResources.Add(jsResource);
                }
            }

            if (jsonResources.Count > 0)
                jsonElementContent.Add(JsonHelper.ToLowerFirstChar("Resources"), jsonResources);

            var jsonSequence = SerializeSequenceToJSON(refPresentationModel.Sequence);
            jsonElementContent.Add(JsonHelper.Sequences, jsonSequence);
            // Only the startup space's name is written. The loader has to find the space again
            // among Spaces by that name.
            if (refPresentationModel.StartUpSpace != null)
            {
                jsonElementContent.Add(JsonHelper.ToLowerFirstChar("StartUpSpaceName"), refPresentationModel.StartUpSpace.Name);
            }

            jsonElementContent.Add(JsonHelper.ToLowerFirstChar("ApiNumber"), refPresentationModel.ApiNumber);

            // The JSON API number is written as the constant 0, whatever value the model holds.
            jsonElementContent.Add(JsonHelper.ToLowerFirstChar("JsonApiNumber"), 0);
            // The model's own LastModificationDate is set to the current UTC time, and that same
            // value is serialized.
            refPresentationModel.LastModificationDate = DateTime.UtcNow;
            jsonElementContent.Add(JsonHelper.ToLowerFirstChar("LastModificationDate"), refPresentationModel.LastModificationDate);
            
            var author = SellaNex.Licensing.IFWLicenseService.Instance.UserId;
            jsonElementContent.Add(JsonHelper.ToLowerFirstChar("Author"), author);
           
            // A missing snapshot path is replaced by the default player path, and the change is
            // written back into the model.
            if (string.IsNullOrEmpty(refPresentationModel.SnapshotPath))
            {
                refPresentationModel.SnapshotPath = "player://data/Snapshots/default.jpg";
            }
            jsonElementContent.Add(JsonHelper.ToLowerFirstChar("SnapshotPath"), refPresentationModel.SnapshotPath);
            return jsonElementRoot;
        }
        /// <summary>
        /// Writes the property's Type as the enum name, its Name passed through
        /// JsonHelper.ToLowerFirstChar, and then the keys of its value. A null value produces a
        /// property that has only Type and Name.
        /// </summary>
        protected Dictionary<string,object> SerializePropertyToJSON(PropertyModel refPropertyModel)
        {
            Dictionary<string, object> jsonProperty = new Dictionary<string, object>();
            jsonProperty.Add(JsonHelper.ToLowerFirstChar("Type"), refPropertyModel.Type.ToString());
            jsonProperty.Add(JsonHelper.ToLowerFirstChar("Name"), JsonHelper.ToLowerFirstChar(refPropertyModel.Name));

            if (refPropertyModel.Value != null)
            {
                var valueNode = SerializePropertyValueToJSON(refPropertyModel.Value, null, null);               
                // The value's keys are merged with Add. If the value serializes to a node that has
                // its own Type or Name key, for example an inline asset, Add throws
                // ArgumentException.
                valueNode.ToList().ForEach(x => jsonProperty.Add(x.Key, x.Value));
            }
            return jsonProperty;
        }
        /// <summary>
        /// Central dispatch for property values. Resource references, composite bindings,
        /// non-binding external assets and visuals, converted values, lists, template collections
        /// and XML values each merge their own keys into jsonRefElement and ignore keyAttr.
        /// Everything else is reduced by PropertyValueToJSON to one value under keyAttr, or under
        /// "value" when keyAttr is null. Because of this, a key name passed in by a caller applies
        /// only to plain values.
        /// </summary>
        public Dictionary<string, object> SerializePropertyValueToJSON(PropertyValueModel refPropertyValueModel, Dictionary<string,object> jsonRefElement, string keyAttr)
        {
            if (jsonRefElement == null)
                jsonRefElement = new Dictionary<string, object>();

            if (refPropertyValueModel is ResourceReferencePropertyValueModel)
            {
                return SerializeResourceReferencePropertyValueToJSON((ResourceReferencePropertyValueModel)refPropertyValueModel, jsonRefElement);
            }
            if (refPropertyValueModel is CompositeReferenceBindingPropertyValueModel)
            {
                return SerializeCompositeReferenceBindingPropertyValueToJSON((CompositeReferenceBindingPropertyValueModel)refPropertyValueModel, jsonRefElement);
            }
            // A binding external asset or binding visual skips these inline branches and falls
            // through to PropertyValueToJSON. There it is written as a URI string built from its
            // full path and property path.
            if (refPropertyValueModel is ExternalAssetPropertyValueModel && ((ExternalAssetPropertyValueModel)refPropertyValueModel).IsBinding == false)
            {
                return SerializeExternalAssetToJSON((refPropertyValueModel as ExternalAssetPropertyValueModel).Composite, jsonRefElement);
            }
            if (refPropertyValueModel is VisualPropertyValueModel && ((VisualPropertyValueModel)refPropertyValueModel).IsBinding == false)
            {
                return SerializeContainableVisualToJSON((refPropertyValueModel as VisualPropertyValueModel).Composite as ContainableVisualModel, jsonRefElement);
            }
            if (refPropertyValueModel is ConvertedPropertyValueModel)
            {
                return SerializeConvertedPropertyValueToJSON((ConvertedPropertyValueModel)refPropertyValueModel, jsonRefElement);
            }
            if (refPropertyValueModel is ListPropertyValueModel)
            {
                return SerializeListToJSON((ListPropertyValueModel)refPropertyValueModel, jsonRefElement);
            }
            if (refPropertyValueModel is TemplatesCollectionPropertyValueModel)
            {
                return SerializeTemplatesCollectionToJSON((refPropertyValueModel as TemplatesCollectionPropertyValueModel).TemplatesCollection, jsonRefElement);
            }
            // Only values explicitly formatted as XML take this path. Other value formats go
            // through PropertyValueToJSON's number and boolean detection below.
            if (refPropertyValueModel is ValuePropertyValueModel && (refPropertyValueModel as ValuePropertyValueModel).ValueFormat == ValuePropertyValueFormats.eXml)
            {
                return SerializeXmlPropertyValueToJSON(refPropertyValueModel as ValuePropertyValueModel, jsonRefElement);
            }
            if (keyAttr != null)
            {
              jsonRefElement.Add(keyAttr, PropertyValueToJSON(refPropertyValueModel));
            }
            else
            {
                jsonRefElement.Add("value", PropertyValueToJSON(refPropertyValueModel));                
            }
            
            return jsonRefElement;
        }
        /// <summary>
        /// Converts an XML value into JSON. Text-only child elements with no attributes become
        /// simple fields, and every other child becomes an object in a list. For example,
        /// &lt;Effects&gt;&lt;Blur Radius="4"/&gt;&lt;/Effects&gt; has no simple children, so the
        /// result is the root name's key mapped to [{effectType: "Blur", radius: "4"}]. Invalid XML
        /// throws during parsing.
        /// </summary>
        public Dictionary<string, object> SerializeXmlPropertyValueToJSON(ValuePropertyValueModel refValuePropertyValueModel, Dictionary<string, object> jsonRefElement)
        {
            // The text is parsed with XElement and then reloaded into an XmlDocument.
            // XElement.ToString produces no declaration, so the document's FirstChild is the root
            // element.
            var xmlRootElmt = XElement.Parse(refValuePropertyValueModel.ExplicitValue);
            if (jsonRefElement == null)
                jsonRefElement = new Dictionary<string, object>();

            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlRootElmt.ToString());
            var xmlDocRoot = xmlDoc.FirstChild;
            var valuesDictionary = new Dictionary<string, object>();
            ArrayList jsonArrayList = new ArrayList();
            foreach (XmlNode xmlChild in xmlDocRoot.ChildNodes)
            {
                // A child counts as simple only when it has exactly one node, that node is text,
                // and it has no attributes. For example, <Name>Ok</Name> is simple, while <Name
                // a="1">Ok</Name> is not.
                if (xmlChild.HasChildNodes && xmlChild.ChildNodes.Count == 1 && xmlChild.FirstChild is XmlText && ((xmlChild.Attributes == null) 
                    || (xmlChild.Attributes.Count == 0)))
                {
                    valuesDictionary.Add(JsonHelper.ToLowerFirstChar(xmlChild.Name), xmlChild.InnerText);
                }
                else
                {
                    var jsonChild = SerializeXmlPropertyValueToJSON(xmlChild);
                    jsonArrayList.Add(jsonChild);
                }
            }

            // When any simple field exists, the result is nested under "value", and the complex
            // children go into an "items" list inside it. When no simple field exists, the list is
            // stored under the root element's name instead. Repeated simple child names throw,
            // because Add rejects duplicate keys.
            if (valuesDictionary.Count > 0)
            {
                if (jsonArrayList.Count > 0)
                    valuesDictionary.Add("items", jsonArrayList);
                jsonRefElement.Add("value", valuesDictionary);
            }
           else
            jsonRefElement.Add(JsonHelper.ToLowerFirstChar(xmlDocRoot.Name), jsonArrayList);
            return jsonRefElement;
        }
        /// <summary>
        /// Flattens one XML element into a dictionary of strings. Attributes come first, then one
        /// key per child node. Names are passed through JsonHelper.ToLowerFirstChar, but values are
        /// kept as text.
        /// </summary>
        public Dictionary<string, object> SerializeXmlPropertyValueToJSON(XmlNode xmlRefElement)
        {
            var jsonElement = new Dictionary<string, object>();
            string effectType = xmlRefElement.Name;
            string effectTypeLowerCase = effectType.ToLowerInvariant();
            // The five effect names are matched without regard to case. When one matches, the
            // element name is recorded under JsonHelper.EffectType with its original casing. Other
            // element names get no type key.
            if (effectTypeLowerCase == "blur" || effectTypeLowerCase == "sepia" || effectTypeLowerCase == "grayscale"
                || effectTypeLowerCase == "brightness" || effectTypeLowerCase == "huerotate")
                jsonElement.Add(JsonHelper.EffectType, effectType);
            foreach (XmlAttribute xmlAttribute in xmlRefElement.Attributes)
            {                
                jsonElement.Add(JsonHelper.ToLowerFirstChar(xmlAttribute.Name), xmlAttribute.Value);
            }
            // A child's value is the node's own Value for text nodes, or otherwise its first
            // child's Value, or otherwise an empty string. For example, <Level>5</Level> gives the
            // key for "Level" with "5". A direct text child gives the key built from "#text".
            foreach (XmlNode xmlChild in xmlRefElement.ChildNodes)
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar(xmlChild.Name), xmlChild.Value != null ? xmlChild.Value : (xmlChild.FirstChild != null ? xmlChild.FirstChild.Value : string.Empty));
            }
            return jsonElement;
        }
        /// <summary>
        /// Writes PropertyPath, then FallbackValue, then the referenced composite nested under
        /// Reference. A plain fallback goes under the FallbackValue key, while a structured
        /// fallback merges its keys into the same node.
        /// </summary>
        public Dictionary<string, object> SerializeCompositeReferenceBindingPropertyValueToJSON(CompositeReferenceBindingPropertyValueModel refCompositeReferenceBindingPropertyValueModel, Dictionary<string, object> jsonValueRoot)
        {
            if (jsonValueRoot == null)
            {
                jsonValueRoot = new Dictionary<string, object>();
            }
            if (refCompositeReferenceBindingPropertyValueModel.PropertyPath != null)
            {
                jsonValueRoot.Add(JsonHelper.ToLowerFirstChar("PropertyPath"), refCompositeReferenceBindingPropertyValueModel.PropertyPath);
            }
            SerializePropertyValueToAttributeOrElementToJSON(refCompositeReferenceBindingPropertyValueModel.FallbackValue, jsonValueRoot, JsonHelper.ToLowerFirstChar("FallbackValue"));
            var jsonReferenceValue = SerializeCompositeReferenceModelToJSON(refCompositeReferenceBindingPropertyValueModel.Composite);
            jsonValueRoot.Add(JsonHelper.ToLowerFirstChar("Reference"), jsonReferenceValue);
            return jsonValueRoot;
        }
        /// <summary>
        /// Nests the reference's Key, Type and DefaultValue under ReferenceResourceValue in the
        /// given or new dictionary.
        /// </summary>
        public Dictionary<string, object> SerializeResourceReferencePropertyValueToJSON(ResourceReferencePropertyValueModel refResourceReferencePropertyValueModel, Dictionary<string ,object> jsonRefElement)
        {
            if(jsonRefElement == null)
                jsonRefElement = new Dictionary<string, object>();

            var jsonReferenceResourceValue = SerializeResourceReferenceModelToJSON(refResourceReferencePropertyValueModel.Resource);
            jsonRefElement.Add(JsonHelper.ToLowerFirstChar("ReferenceResourceValue"), jsonReferenceResourceValue);
            return jsonRefElement;
        }
        
        /// <summary>
        /// Writes the converter's name and instance and its parameters under a nested
        /// ConvertedValue key. Plain name and instance values land under their own keys, while
        /// structured ones merge into the ConvertedValue content.
        /// </summary>
        public Dictionary<string, object> SerializeConvertedPropertyValueToJSON(ConvertedPropertyValueModel refConvertedPropertyValueModel, Dictionary<string, object> jsonValueRoot)
        {
            if (jsonValueRoot == null)
            {
                jsonValueRoot = new Dictionary<string, object>();
            }
            var jsonConvertedValue = new Dictionary<string, object>();
            jsonValueRoot.Add(JsonHelper.ToLowerFirstChar("ConvertedValue"), jsonConvertedValue);
            SerializePropertyValueToAttributeOrElementToJSON(refConvertedPropertyValueModel.ConverterName, jsonConvertedValue, JsonHelper.ToLowerFirstChar("ConverterName"));

            SerializePropertyValueToAttributeOrElementToJSON(refConvertedPropertyValueModel.ConverterInstance, jsonConvertedValue, JsonHelper.ToLowerFirstChar("ConverterInstance"));
            var jsonValueParameters = new ArrayList();
            var jsonSourceParameters = new ArrayList();
            foreach (ServiceParameterModel refConvertedPropertyValueParameter in refConvertedPropertyValueModel.Parameters)
            {

                // The same list is passed for both value and argument parameters, so both kinds
                // land together under the Parameter key in model order. Source parameters are kept
                // in a separate list.
                SerializeServiceParameterToJSON(refConvertedPropertyValueParameter, jsonValueParameters,
                    jsonValueParameters, jsonSourceParameters);
            }
            if (jsonValueParameters.Count > 0)
                jsonConvertedValue.Add(JsonHelper.ToLowerFirstChar("Parameter"), jsonValueParameters);
            if (jsonSourceParameters.Count > 0)
                jsonConvertedValue.Add(JsonHelper.ToLowerFirstChar("ServiceSourceParameter"), jsonSourceParameters);
            return jsonValueRoot;

        }
        /// <summary>
        /// Returns null, and leaves the target dictionary untouched, when the model is null.
        /// Several callers use that null result to decide whether to add a nested key at all.
        /// </summary>
        public Dictionary<string, object> SerializePropertyValueToAttributeOrElementToJSON(PropertyValueModel refPropertyValueModel, Dictionary<string, object> jsonRefElement, string keyAttr)
        {
            if (refPropertyValueModel != null)
            {
                return SerializePropertyValueToJSON(refPropertyValueModel, jsonRefElement, keyAttr);
            }
            return null;
        }
        /// <summary>
        /// Reduces a single value to a JSON scalar. Explicit values become a number, a boolean or a
        /// string, and every other model becomes a URI string or a resource dictionary. Examples:
        /// "12" gives int 12, " 7 " gives int 7, "12.0" and "12.5" give doubles, "true" gives a
        /// boolean, "1,5" stays a string, and "-3" or "1e5" stay strings.
        /// </summary>
        public object PropertyValueToJSON(PropertyValueModel refPropertyValueModel)
        {
            if (refPropertyValueModel is SellaNex.Presentation.Model.Properties.ValuePropertyValueModel)
            {
                ValuePropertyValueModel refValue = (ValuePropertyValueModel)refPropertyValueModel;
                string refValueToParse = refValue.ExplicitValue;

                // A null explicit value becomes an empty string, not a JSON null.
                if (refValueToParse == null)
                    return "";
                int resInt;
                double resDouble;
                Boolean resBoolean;

                // The allowed styles include surrounding whitespace, a decimal point and thousands
                // separators. There is no sign and no exponent, so a negative or exponent-form
                // number falls through and is returned as text.
                const NumberStyles styles = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                                      NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands;
                // If the string contains a comma, we may consider it to be a colour. So we keep it as a string
                // the converter will interpret it and try a convertion if needed.
                if (refValueToParse.Contains(","))
                    return refValueToParse;

                if (Int32.TryParse(refValueToParse, styles, CultureInfo.InvariantCulture, out resInt))
                {
                    // Int32 parsing accepts "12.0" as 12 because the fractional digits are zeros.
                    // Text that contains a dot is rejected here and falls through to the double
                    // parse, so "12.0" becomes 12.0d.
                    if (!refValueToParse.Contains("."))
                    return resInt;
                }

                if (Double.TryParse(refValueToParse,styles, CultureInfo.InvariantCulture, out resDouble))
                {
                    return resDouble;
                }

                // Boolean.TryParse ignores case and surrounding whitespace, so "True" and " false
                // " are both read as booleans.
                if(Boolean.TryParse(refValueToParse, out resBoolean))
                {
                    return resBoolean;
                }
                return refValueToParse;
            }

            // Non-value models are turned into URI strings. Resources are the exception and expand
            // into their full resource dictionary.
            return SerializeUriToJSON(refPropertyValueModel);
        }

       /// <summary>
       /// Chooses the serializer for each reference kind, tested in a fixed order. Each reference
       /// serializes into a new flat dictionary of its identifying fields. Any other reference type
       /// throws without a log entry.
       /// </summary>
       public Dictionary<string, object> SerializeCompositeReferenceModelToJSON(CompositeReferenceModel refCompositeReferenceModel)
        {
            if (refCompositeReferenceModel is AssetReferenceModel)
            {
                return SerializeAssetReferenceModelToJSON(refCompositeReferenceModel as AssetReferenceModel);
            }
            if (refCompositeReferenceModel is CollectionReferenceModel)
            {
                return SerializeCollectionReferenceModelToJSON(refCompositeReferenceModel as CollectionReferenceModel);
            }
            if (refCompositeReferenceModel is SpaceReferenceModel)
            {
                return SerializeSpaceReferenceModelToJSON(refCompositeReferenceModel as SpaceReferenceModel);
            }
            if (refCompositeReferenceModel is ExternalAssetReferenceModel)
            {
                return SerializeExternalAssetReferenceModelToJSON(refCompositeReferenceModel as ExternalAssetReferenceModel);
            }
            if (refCompositeReferenceModel is SharedContractReferenceModel)
            {
                return SerializeSharedContractReferenceModelToJSON(refCompositeReferenceModel as SharedContractReferenceModel);
            }
            throw new Exception("Unknow reference model type !");
        }
        /// <summary>
        /// Key and Type are written only when non-null. DefaultValue is serialized into its own
        /// dictionary, so a plain default nests as {value: ...}.
        /// </summary>
        public Dictionary<string, object> SerializeResourceReferenceModelToJSON(ResourceReferenceModel refResourceReferenceModel)
        {
            Dictionary<string, object> jsonElementRoot = new Dictionary<string, object>();
            if (refResourceReferenceModel.Key != null)
            {
                jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("Key"), refResourceReferenceModel.Key);
            }
            if (refResourceReferenceModel.Type != null)
            {
                jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("Type"), refResourceReferenceModel.Type);
            }
            var jsondefault = SerializePropertyValueToAttributeOrElementToJSON(refResourceReferenceModel.DefaultValue, null, null);
            if (jsondefault != null)
                jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("DefaultValue"), jsondefault);
            return jsonElementRoot;
        }

        /// <summary>
        /// Asset references extend the containable-visual fields with an optional Domain.
        /// </summary>
        public Dictionary<string, object> SerializeAssetReferenceModelToJSON(AssetReferenceModel refAssetReferenceModel)
        {
            Dictionary<string, object> jsonElementRoot = new Dictionary<string, object>();
            FullfillContainableVisualReferenceInfosToJSON(refAssetReferenceModel, jsonElementRoot);
            if (refAssetReferenceModel.Domain != null)
            {
                jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("Domain"), refAssetReferenceModel.Domain);
            }
            return jsonElementRoot;
        }
        public Dictionary<string, object> SerializeCollectionReferenceModelToJSON(CollectionReferenceModel refCollectionReferenceModel)
        {
            Dictionary<string, object> jsonElementRoot = new Dictionary<string, object>();
            FullfillContainableVisualReferenceInfosToJSON(refCollectionReferenceModel, jsonElementRoot);
            return jsonElementRoot;
        }
        public Dictionary<string, object> SerializeSpaceReferenceModelToJSON(SpaceReferenceModel refSpaceReferenceModel)
        {
            Dictionary<string, object> jsonElementRoot = new Dictionary<string, object>();
            FullfillVisualReferenceInfosToJSON(refSpaceReferenceModel, jsonElementRoot);
            return jsonElementRoot;
        }
        /// <summary>
        /// The descriptor is reduced straight to a scalar or a URI, so it is not nested as {value:
        /// ...} the way DescriptorPath is in SerializeExternalAssetToJSON.
        /// </summary>
        public Dictionary<string, object> SerializeExternalAssetReferenceModelToJSON(ExternalAssetReferenceModel refExternalAssetReferenceModel)
        {
            Dictionary<string, object> jsonElementRoot = new Dictionary<string, object>();
            FullfillCompositeReferenceInfosToJSON(refExternalAssetReferenceModel, jsonElementRoot);
            if(refExternalAssetReferenceModel.Descriptor != null)
                jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("DescriptorPath"), PropertyValueToJSON(refExternalAssetReferenceModel.Descriptor));
            if (refExternalAssetReferenceModel.ExternalAssetName != null)
            {
                jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("ExternalAssetName"), refExternalAssetReferenceModel.ExternalAssetName);
            }
            return jsonElementRoot;
        }
        /// <summary>
        /// Shared-contract references write their Name and an optional Domain.
        /// </summary>
        public Dictionary<string, object> SerializeSharedContractReferenceModelToJSON(SharedContractReferenceModel refSharedContractReferenceModel)
        {
            Dictionary<string, object> jsonElementRoot = new Dictionary<string, object>();
            FullfillCompositeReferenceInfosToJSON(refSharedContractReferenceModel, jsonElementRoot);
            if (refSharedContractReferenceModel.Domain != null)
            {
                jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("Domain"), refSharedContractReferenceModel.Domain);
            }
            return jsonElementRoot;
        }
        /// <summary>
        /// The reference fields are built up in layers: Name from the composite reference, then
        /// Visual and AbsolutePath from the visual reference, then Container here. Each field is
        /// written only when it is non-null.
        /// </summary>
        protected void FullfillContainableVisualReferenceInfosToJSON(ContainableVisualReferenceModel refContainableVisualReferenceModel, Dictionary<string, object> jsonElement)
        {
            FullfillVisualReferenceInfosToJSON(refContainableVisualReferenceModel, jsonElement);
            if (refContainableVisualReferenceModel.Container != null)
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Container"), refContainableVisualReferenceModel.Container);
            }
        }
        protected void FullfillVisualReferenceInfosToJSON(VisualReferenceModel refVisualReferenceModel, Dictionary<string, object> jsonElement)
        {
            FullfillCompositeReferenceInfosToJSON(refVisualReferenceModel, jsonElement);
            if (refVisualReferenceModel.Visual != null)
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Visual"), refVisualReferenceModel.Visual);
            }
            if (refVisualReferenceModel.AbsolutePath != null)
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("AbsolutePath"), refVisualReferenceModel.AbsolutePath);
            }
        }
        protected void FullfillCompositeReferenceInfosToJSON(CompositeReferenceModel refCompositeReferenceModel, Dictionary<string, object> jsonElement)
        {
            if (refCompositeReferenceModel.Name != null)
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Name"), refCompositeReferenceModel.Name);
            }
        }
        /// <summary>
        /// Builds the target string of a remote action. Ambiguous targeting gives a single name,
        /// and strict targeting gives "device/presentation". A blank part becomes "[All]". For
        /// example, DeviceName "Wall" and a blank PresentationName give "Wall/[All]". Any other
        /// targeting yields null, which is still added under Target.
        /// </summary>
        protected string UnParseRemotePresentationName(RemotePresentationModel refRemotePresentation)
        {
            if (refRemotePresentation.RemotePresentationTargeting is RemotePresentationAmbiguousTargetingModel)
            {
                string remoteDeviceOrPresentationName = (refRemotePresentation.RemotePresentationTargeting as RemotePresentationAmbiguousTargetingModel).PresentationOrDeviceName;
                if (string.IsNullOrWhiteSpace(remoteDeviceOrPresentationName))
                {
                    return "[All]";
                }
                return remoteDeviceOrPresentationName;
            }
            if (refRemotePresentation.RemotePresentationTargeting is RemotePresentationStrictTargetingModel)
            {
                string remoteDeviceName = (refRemotePresentation.RemotePresentationTargeting as RemotePresentationStrictTargetingModel).DeviceName;
                string remotePresentationName = (refRemotePresentation.RemotePresentationTargeting as RemotePresentationStrictTargetingModel).PresentationName;
                return (string.IsNullOrWhiteSpace(remoteDeviceName) ? "[All]" : remoteDeviceName) + "/" + (string.IsNullOrWhiteSpace(remotePresentationName) ? "[All]" : remotePresentationName);
            }
            return null;
        }
        /// <summary>
        /// Wrapped shape under RemoteAction. Target comes first, so the merge check below can see
        /// whether the inner action would overwrite it.
        /// </summary>
        protected Dictionary<string, object> SerializeRemoteActionToJSON(RemoteActionModel refRemoteActionModel)
        {
            Dictionary<string, object> jsonElementRoot = new Dictionary<string, object>();
            Dictionary<string, object> jsonElementContent = new Dictionary<string, object>();
            jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("RemoteAction"), jsonElementContent);
            if (refRemoteActionModel.Target != null)
            {
                jsonElementContent.Add(JsonHelper.ToLowerFirstChar("Target"), UnParseRemotePresentationName(refRemoteActionModel.Target));
            }
            if (refRemoteActionModel.Action != null)
            {
                var jsonAction = SerializeActionToJSON(refRemoteActionModel.Action);
                // The inner action's top-level keys are merged into the remote-action content next
                // to "target". A flat inner action with its own "target" (navigate or invoke service)
                // is written whole under its action type instead, like a wrapped action, so both
                // targets are kept. The inner action carries its own delay, so the remote action's
                // own delay is written only when there is no inner action. A deprecated CreateAsset
                // action yields null and is left out, as in a trigger.
                if (jsonAction == null)
                    return jsonElementRoot;
                // Example: Target "Wall/[All]" and an inner flat navigate action whose keys
                // include Target give the content {Target, <navigate type name>: {...whole
                // navigate...}}. When Target is null, the content starts empty, so even a flat
                // action is merged key by key.
                if (jsonAction.Keys.Any(jsonElementContent.ContainsKey))
                    jsonElementContent.Add((string)jsonAction[JsonHelper.ActionType], jsonAction);
                else
                    jsonAction.ToList().ForEach(x => jsonElementContent.Add(x.Key, x.Value));
            }
            else
            {
                SerializeActionDelayToJSON(jsonElementContent, refRemoteActionModel);
            }
            return jsonElementRoot;
        }
        /// <summary>
        /// Thin wrapper that serializes a template collection into a new dictionary, so the result
        /// can be nested under a DefaultValue key.
        /// </summary>
        protected Dictionary<string, object> SerializeTemplatesToJSON(
            TemplatesCollectionPropertyValueModel refTemplatesCollectionPropertyValueModel)
        {
            var jsonTemplatesCollection = SerializeTemplatesCollectionToJSON(
                refTemplatesCollectionPropertyValueModel.TemplatesCollection, null);
            return jsonTemplatesCollection;
        }

        /// <summary>
        /// Serializes one resource. With doNotAddUselessProperties set, the Length and
        /// LastModificationDate values of the resource, its dependencies and its alternates are
        /// left out. This is how a resource is inlined as a property value. Width, Height, Archive
        /// and DefaultValue are written in both modes.
        /// </summary>
        public Dictionary<string, object> SerializeResourceToJSON(ResourceModel refResourceModel, bool doNotAddUselessProperties)
        {
            Dictionary<string, object> jsonElement = new Dictionary<string, object>();
            if (refResourceModel.Type != null)
            {
                // A snapshot resource produces null, and the presentation serializer skips it.
                // Only a non-null Type is compared.
                if (refResourceModel.Type == "snapshot")
                {
                    return null;
                }
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Type"), refResourceModel.Type);
            }
            if (!string.IsNullOrEmpty(refResourceModel.Name))
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Name"), refResourceModel.Name);
            }
            try
            {
                // When RuntimeData is an absolute file URI, Length and LastModificationDate are
                // refreshed on the model from the disk. A directory gives only a date, and a
                // missing path changes nothing. Any exception is logged at debug level and the
                // stored values are kept.
                Uri uri = refResourceModel.RuntimeData as Uri;
                if (uri != null && uri.IsAbsoluteUri && uri.IsFile)
                {
                    if (System.IO.File.Exists(uri.LocalPath))
                    {
                        FileInfo curFileInfo = new System.IO.FileInfo(uri.LocalPath);
                        refResourceModel.Length = curFileInfo.Length;
                        refResourceModel.LastModificationDate = curFileInfo.LastWriteTimeUtc;
                    }
                    else if (Directory.Exists(uri.LocalPath))
                    {
                        DirectoryInfo curDirectoryInfo = new DirectoryInfo(uri.LocalPath);
                        refResourceModel.LastModificationDate = curDirectoryInfo.LastWriteTimeUtc;
                    }
                }
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator,
                    "Unable to get file info for " + refResourceModel.RuntimeData + " : " + ex.StackTrace);
            }
            // A negative Length means the size is unknown, and then it is not written.
            if (refResourceModel.Length >= 0 && !doNotAddUselessProperties)
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Length"), refResourceModel.Length);
            }
            // A width or height of 0 or more is written as is. Only when both are negative is the
            // image size read from the RuntimeData URI. If only one is negative, only the other is
            // written and nothing is read.
            if (refResourceModel.Width >= 0)
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Width"), refResourceModel.Width);
            }
            if (refResourceModel.Height >= 0)
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Height"), refResourceModel.Height);
            }
            if (refResourceModel.Width < 0 && refResourceModel.Height < 0)
            {
                Size imgSize = IFWMediaHelper.GetImageSizeFromUri(refResourceModel.RuntimeData as Uri);
                // The probed size is used only when both dimensions pass the numeric validity
                // check. Otherwise the resource has no Width or Height.
                if (IFWMathHelper.IsValidNumeric(imgSize.Width) && IFWMathHelper.IsValidNumeric(imgSize.Height))
                {
                    jsonElement.Add(JsonHelper.ToLowerFirstChar("Width"), imgSize.Width);
                    jsonElement.Add(JsonHelper.ToLowerFirstChar("Height"), imgSize.Height);
                }
            }
            // The date is converted to UTC before writing. The value refreshed from disk already
            // comes from LastWriteTimeUtc.
            if (refResourceModel.LastModificationDate.HasValue && !doNotAddUselessProperties)
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("LastModificationDate"),
                    refResourceModel.LastModificationDate.Value.ToUniversalTime());
            }
            // An archive name is looked up from the default value's text and the resource length.
            // It is written only when that lookup returns a non-empty name, and only for resources
            // whose length is known.
            if (refResourceModel.Length >= 0 && refResourceModel.DefaultValue != null)
            {
                var valueString = PropertyValueToJSON(refResourceModel.DefaultValue).ToString();
                if (!string.IsNullOrEmpty(valueString))
                {
                    string fileName = LandeRa.IfxHelper.GetZipFileName(valueString, refResourceModel.Length);
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        jsonElement.Add(JsonHelper.ToLowerFirstChar("Archive"), fileName);
                    }
                }
            }
            if (refResourceModel.DefaultValue != null)
            {
                // A templates default is nested as a full templates dictionary, while any other
                // default is reduced to a scalar or a URI.
                if (refResourceModel.DefaultValue is TemplatesCollectionPropertyValueModel)
                {
                    var jsonTemplatesCollection =
                        SerializeTemplatesToJSON(refResourceModel.DefaultValue as TemplatesCollectionPropertyValueModel);
                    jsonElement.Add(JsonHelper.ToLowerFirstChar("DefaultValue"), jsonTemplatesCollection);
                }
                else
                {
                    jsonElement.Add(JsonHelper.ToLowerFirstChar("DefaultValue"), PropertyValueToJSON(refResourceModel.DefaultValue));                    
                }
            }
            if ((refResourceModel.Dependencies) != null && (refResourceModel.Dependencies).Any())
            {
                var jsonDependencies = new ArrayList();
                foreach (ResourceDependencyModel curDependency in refResourceModel.Dependencies)
                {
                    var jsDependency = SerializeResourceDependencyModelToJSON(curDependency, doNotAddUselessProperties);
                    jsonDependencies.Add(jsDependency);
                }
                
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Dependencies"), jsonDependencies);
            }

            // Alternates are written whenever the list exists, so an empty list gives an empty
            // array under JsonHelper.Alternates.
            if (refResourceModel.AlternateValues != null)
            {
                var jsonDependencies = new ArrayList();
                foreach (var curAlternateValue in refResourceModel.AlternateValues)
                {
                    var jsAlternateValue = SerializeResourceAlternateToJSON(curAlternateValue, doNotAddUselessProperties);
                    jsonDependencies.Add(jsAlternateValue);
                }
                jsonElement.Add(JsonHelper.Alternates, jsonDependencies);
            }

            // The templates form of a resource merges its Templates array straight into the
            // resource node. An empty collection adds no key. Key is written only for templated
            // resources.
            if (refResourceModel.Templates != null)
            {
                if (refResourceModel.Key != null)
                    jsonElement.Add(JsonHelper.ToLowerFirstChar("Key"), refResourceModel.Key);
                var jsonTemplateCollection = SerializeTemplatesCollectionToJSON(refResourceModel.Templates, null);
                jsonTemplateCollection.ToList().ForEach(x => jsonElement.Add(x.Key, x.Value));
            }

            return jsonElement;
        }

        /// <summary>
        /// Serializes one alternate value of a resource. Width and Height must be strictly positive
        /// to be written, unlike the resource's own zero-or-more rule.
        /// </summary>
        protected Dictionary<string, object> SerializeResourceAlternateToJSON(ResourceAlternateValueModel refAlternateValue, bool doNotAddUselessProperties)
        {
            Dictionary<string, object> jsonElement = new Dictionary<string, object>();
            if (refAlternateValue.Value != null)
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Value"), PropertyValueToJSON(refAlternateValue.Value));
            }
            if (refAlternateValue.Width > 0)
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Width"), refAlternateValue.Width);
            }
            if (refAlternateValue.Height > 0)
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Height"), refAlternateValue.Height);
            }
            if (!string.IsNullOrWhiteSpace(refAlternateValue.Encoding))
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Encoding"), refAlternateValue.Encoding);
            }
            // -1 is the only length left out. Other negative values are still written, but they do
            // not produce an Archive.
            if (refAlternateValue.Length != -1 && !doNotAddUselessProperties)
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Length"), refAlternateValue.Length);
            }
            if ((refAlternateValue.LastModificationDate != null) && !doNotAddUselessProperties)
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("LastModificationDate"), refAlternateValue.LastModificationDate);
            }
            // As for the resource itself, an archive name is looked up from the value's text and
            // the known length, and only a non-empty result is written.
            if (refAlternateValue.Length >= 0 && refAlternateValue.Value != null)
            {
                var valueString = PropertyValueToJSON(refAlternateValue.Value).ToString();
                string fileName = LandeRa.IfxHelper.GetZipFileName(valueString, refAlternateValue.Length);
                if (!string.IsNullOrEmpty(fileName))
                {
                    jsonElement.Add(JsonHelper.ToLowerFirstChar("Archive"), fileName);
                }
            }
            return jsonElement;
        }

        /// <summary>
        /// Serializes one resource dependency. The URI is written under the literal key "URI",
        /// which is not passed through JsonHelper.ToLowerFirstChar, and a plain URI is stored
        /// directly under it. The flag removes Length and LastModificationDate. Archive depends
        /// only on the length being known.
        /// </summary>
        protected Dictionary<string, object> SerializeResourceDependencyModelToJSON(ResourceDependencyModel refResourceDependencyModel, bool doNotAddUselessProperties)
        {
            var jsonElement = new Dictionary<string, object>();
            if (refResourceDependencyModel.URI != null)
            {
                SerializePropertyValueToJSON(refResourceDependencyModel.URI, jsonElement, "URI");
                
                try
                {
                    // Uses the URI model's Data. When that Data is an absolute file URI, the
                    // length and date are refreshed in the same way as for resources, and failures
                    // are logged at debug level and ignored.
                    Uri uri = refResourceDependencyModel.URI.Data as Uri;
                    if (uri != null && uri.IsAbsoluteUri && uri.IsFile)
                    {
                        if (System.IO.File.Exists(uri.LocalPath))
                        {
                            FileInfo curFileInfo = new System.IO.FileInfo(uri.LocalPath);
                            refResourceDependencyModel.Length = curFileInfo.Length;
                            refResourceDependencyModel.LastModificationDate = curFileInfo.LastWriteTimeUtc;
                        }
                        else if (Directory.Exists(uri.LocalPath))
                        {
                            DirectoryInfo curDirectoryInfo = new DirectoryInfo(uri.LocalPath);
                            refResourceDependencyModel.LastModificationDate = curDirectoryInfo.LastWriteTimeUtc;
                        }
                    }
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator,
                        "Unable to get file info for " + refResourceDependencyModel.URI.Data + " : " + ex.StackTrace);
                }
            }
            // Info entries are copied as strings, with each key passed through
            // JsonHelper.ToLowerFirstChar. Two keys that become the same after conversion make Add
            // throw.
            if (refResourceDependencyModel.Infos != null)
            {
                Dictionary<string, object> jsonInfos = new Dictionary<string, object>();
                foreach (KeyValuePair<string, string> info in refResourceDependencyModel.Infos)
                {
                    jsonInfos.Add(JsonHelper.ToLowerFirstChar(info.Key), info.Value);
                }
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Infos"), jsonInfos);
            }
            // Unless the flag is set, Length is always written, even when it is negative.
            if (!doNotAddUselessProperties)
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Length"), refResourceDependencyModel.Length);
            }
            if (refResourceDependencyModel.LastModificationDate != null)
            {
                if (!doNotAddUselessProperties)
                {
                    jsonElement.Add(JsonHelper.ToLowerFirstChar("LastModificationDate"), refResourceDependencyModel.LastModificationDate);
                }
            }
            if (refResourceDependencyModel.Length >= 0 && refResourceDependencyModel.URI!=null)
            {
                var valueString = PropertyValueToJSON(refResourceDependencyModel.URI).ToString();
                string fileName = LandeRa.IfxHelper.GetZipFileName(valueString, refResourceDependencyModel.Length);
                if (!string.IsNullOrEmpty(fileName))
                {
                    jsonElement.Add(JsonHelper.ToLowerFirstChar("Archive"), fileName);
                }
            }
            return jsonElement;
        }

        /// <summary>
        /// Writes an optional Name and the item list under JsonHelper.SpaceSequence. A
        /// SequenceModel is itself a sequence item, so a nested sequence recurses here and produces
        /// the same shape.
        /// </summary>
        protected Dictionary<string, object> SerializeSequenceToJSON(SequenceModel refSequenceModel)
        {
            Dictionary<string, object> jsonElement = new Dictionary<string, object>();
            if (refSequenceModel.Name != null)
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Name"), refSequenceModel.Name);
            }
            ArrayList jsonSpaceSequence = new ArrayList();
            foreach (SequenceItemModel refSequenceItemModel in refSequenceModel.Items)
            {
                var jsonRes = SerializeSequenceItemToJSON(refSequenceItemModel);
                jsonSpaceSequence.Add(jsonRes);
            }
            jsonElement.Add(JsonHelper.SpaceSequence, jsonSpaceSequence);
            return jsonElement;
        }
        /// <summary>
        /// Accepts nested sequences and space items. Any other sequence item is logged and thrown.
        /// </summary>
        private Dictionary<string, object> SerializeSequenceItemToJSON(SequenceItemModel refSequenceItemModel)
        {
            if (refSequenceItemModel is SequenceModel)
            {
                return SerializeSequenceToJSON((SequenceModel)refSequenceItemModel);
            }
            else if (refSequenceItemModel is SpaceSequenceItemModel)
            {
                return SerializeSpaceSequenceItemToJSON((SpaceSequenceItemModel)refSequenceItemModel);
            }

            string strErrorMessage = "[Serializer.SerializeSequenceItem] " + refSequenceItemModel.GetType().Name + " item is unknown Sequence Item !";
            IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strErrorMessage, IFWLogPriority.High);
            throw new Exception(strErrorMessage);
        }
        /// <summary>
        /// Writes the parameter's ParamName and the argument's ArgumentName into one flat object.
        /// </summary>
        protected Dictionary<string, object> SerializeServiceArgumentParameterToJSON(ServiceParameterModel refServiceParameterModel)
        {
            var jsonActionParamArgument = new Dictionary<string, object>();
            FullfillServiceParameterInfosToJSON(refServiceParameterModel, jsonActionParamArgument);
            var refActionParamArgument = refServiceParameterModel.Parameter as ArgumentParameterModel;
            SerializeArgumentParameterAttributesToJSON(jsonActionParamArgument, refActionParamArgument);
            return jsonActionParamArgument;
        }
        /// <summary>
        /// Sorts a service parameter into one of three caller-owned lists according to the kind of
        /// its inner Parameter. A null entry is skipped without error. An unknown kind is logged
        /// and thrown, and the message names the outer parameter type.
        /// </summary>
        protected void SerializeServiceParameterToJSON(ServiceParameterModel refServiceParameterModel, ArrayList refServiceValueParams, ArrayList refServiceArgumentParams, ArrayList refServiceSourceParams)
        {
            if (refServiceParameterModel == null)
            {
                return;
            }
            if (refServiceParameterModel.Parameter is ValueParameterModel)
            {
                refServiceValueParams.Add(SerializeServiceValueParameterToJSON(refServiceParameterModel));
            }
            else if (refServiceParameterModel.Parameter is ArgumentParameterModel)
            {
                refServiceArgumentParams.Add(SerializeServiceArgumentParameterToJSON(refServiceParameterModel));
            }
            else if (refServiceParameterModel.Parameter is SourceParameterModel)
            {
                refServiceSourceParams.Add(SerializeServiceSourceParameterToJSON(refServiceParameterModel));
            }
            else
            {
                string strErrorMessage = "[Serializer.SerializeServiceParameter] " + refServiceParameterModel.GetType().Name
                    + " item is not a known service parameter !";
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strErrorMessage, IFWLogPriority.High);
                throw new Exception(strErrorMessage);
            }
        }
        protected void FullfillServiceParameterInfosToJSON(ServiceParameterModel refServiceParameterModel, Dictionary<string, object> jsonElement)
        {
            if (refServiceParameterModel.ParamName != null)
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("ParamName"), refServiceParameterModel.ParamName);
            }
        }
        /// <summary>
        /// A source parameter is written with only its ParamName. No source details are serialized.
        /// </summary>
        protected Dictionary<string, object> SerializeServiceSourceParameterToJSON(ServiceParameterModel refServiceParameterModel)
        {
            var jsonElementContent = new Dictionary<string, object>();
            FullfillServiceParameterInfosToJSON(refServiceParameterModel, jsonElementContent);
            return jsonElementContent;
        }
        /// <summary>
        /// Writes ParamName and the value under the Value key in one dictionary. A structured value
        /// merges its keys here instead.
        /// </summary>
        protected Dictionary<string, object> SerializeServiceValueParameterToJSON(ServiceParameterModel refServiceParameterModel)
        {
            Dictionary<string, object> jsonElementContent = new Dictionary<string, object>();
            FullfillServiceParameterInfosToJSON(refServiceParameterModel, jsonElementContent);
            var refActionParamValue = refServiceParameterModel.Parameter as ValueParameterModel;
            jsonElementContent = SerializeValueParameterAttributesToJSON(jsonElementContent, refActionParamValue);
            return jsonElementContent;
        }
        protected Dictionary<string, object> SerializeSlideTransitionToJSON(SlideTransitionModel refSlideTransitionModel)
        {
            Dictionary<string, object> jsonElementRoot = new Dictionary<string, object>();
            Dictionary<string, object> jsonElementContent = new Dictionary<string, object>();
            jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("SlideTransition"), jsonElementContent);

            FullfillTransitionInfosToJSON(refSlideTransitionModel, jsonElementContent);
            jsonElementContent.Add(JsonHelper.ToLowerFirstChar("Direction"), refSlideTransitionModel.Direction.ToString());
            return jsonElementRoot;
        }
        /// <summary>
        /// Formats a color as "#AARRGGBB" with two uppercase hex digits per channel, alpha first.
        /// For example, A=255, R=16, G=32, B=0 gives "#FF102000".
        /// </summary>
        private string IFWColorToString(IFWColor c)
        {
            return "#"+ c.A.ToString("X2") + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }
        /// <summary>
        /// Writes the visual fields, then AutoReset, the optional BackgroundColor, an inline
        /// background asset, and the layers in order. The Layers key is left out when the space has
        /// no layers.
        /// </summary>
        protected Dictionary<string, object> SerializeSpaceToJSON(SpaceModel refSpaceModel)
        {
            Dictionary<string, object> jsonSpace = new Dictionary<string, object>();
            FullfillVisualInfosToJSON(refSpaceModel, jsonSpace);
            jsonSpace.Add(JsonHelper.ToLowerFirstChar("AutoReset"), refSpaceModel.IsAutoResetEnabled);
            if(refSpaceModel.BackgroundColor != null)
                jsonSpace.Add(JsonHelper.ToLowerFirstChar("BackgroundColor"), IFWColorToString(refSpaceModel.BackgroundColor));
            
            if (refSpaceModel.BackgroundAsset != null)
            {
                var jsonSpaceBGAsset = SerializeAssetToJSON(refSpaceModel.BackgroundAsset, null);
                jsonSpace.Add(JsonHelper.ToLowerFirstChar("BackgroundAsset"), jsonSpaceBGAsset);
            }
            ArrayList jsonSpaceLayers = new ArrayList();
            foreach (LayerModel refSpaceLayerModel in refSpaceModel.Layers)
            {
                var jsonSpaceLayer = SerializeLayerToJSON(refSpaceLayerModel);
                jsonSpaceLayers.Add(jsonSpaceLayer);
            }
            if (jsonSpaceLayers.Count > 0)
                jsonSpace.Add(JsonHelper.ToLowerFirstChar("Layers"), jsonSpaceLayers);
            return jsonSpace;
        }
        /// <summary>
        /// Writes the space reference under SpaceRef. A null Space gives an empty object, but it
        /// keeps its place in the sequence.
        /// </summary>
        protected Dictionary<string, object> SerializeSpaceSequenceItemToJSON(SpaceSequenceItemModel refSpaceSequenceItemModel)
        {
            Dictionary<string, object> jsonElementContent = new Dictionary<string, object>();
            SerializePropertyValueToAttributeOrElementToJSON(refSpaceSequenceItemModel.Space, jsonElementContent, JsonHelper.ToLowerFirstChar("SpaceRef"));
            return jsonElementContent;
        }
        /// <summary>
        /// Wrapped shape under AssetTemplate, holding the containable-visual template fields.
        /// </summary>
        protected Dictionary<string, object> SerializeAssetTemplateToJSON(AssetTemplateModel refAssetTemplateModel)
        {
            Dictionary<string, object> jsonElementRoot = new Dictionary<string, object>();
            Dictionary<string, object> jsonElementContent = new Dictionary<string, object>();
            jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("AssetTemplate"), jsonElementContent);
            this.FullfillContainableVisualTemplateInfosToJSON(refAssetTemplateModel, jsonElementContent);
            return jsonElementRoot;
        }
        /// <summary>
        /// Writes the shared visual template fields, then Container and ContainerStyle. Here,
        /// unlike in the model serializers, empty strings are skipped as well as nulls.
        /// </summary>
        protected void FullfillContainableVisualTemplateInfosToJSON<T>(ContainableVisualTemplateModel<T> refVisualTemplateModel, Dictionary<string, object> jsonElement) where T : ContainableVisualModel
        {
            this.FullfillVisualTemplateInfosToJSON<T>(refVisualTemplateModel, jsonElement);           
            if (!string.IsNullOrEmpty(refVisualTemplateModel.Container))
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Container"), refVisualTemplateModel.Container);
            }
            if (!string.IsNullOrEmpty(refVisualTemplateModel.ContainerStyle))
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("ContainerStyle"), refVisualTemplateModel.ContainerStyle);
            }
        }
        /// <summary>
        /// Only set-property template actions are serialized, as a full property. Any other action
        /// gives null, and FullfillVisualTemplateInfosToJSON adds that null to its list.
        /// </summary>
        protected Dictionary<string, object> SerializeAssetTemplateActionToJSON<T>(TemplateActionModel<T> refAssetTemplateActionModel) where T : VisualModel
        {
            if (refAssetTemplateActionModel is TemplateSetPropertyActionModel<T>)
            {
                return SerializePropertyToJSON((refAssetTemplateActionModel 
                    as TemplateSetPropertyActionModel<T>).NestedProperty);
            }
            return null;
        }
        /// <summary>
        /// Writes the Templates array only when the collection is non-empty. Only asset templates
        /// are serialized, and any other template kind is skipped silently. A collection with no
        /// asset templates therefore gives an empty array.
        /// </summary>
        protected Dictionary<string, object> SerializeTemplatesCollectionToJSON(TemplatesCollectionModel refTemplatesCollectionModel, Dictionary<string, object> jsonElement)
        {
            if(jsonElement == null)
                jsonElement = new Dictionary<string, object>();
            if (refTemplatesCollectionModel.Templates.Count != 0)
            {

                var jsonTemplates = new ArrayList();
                foreach (VisualTemplateModel refVisualTemplateModel in refTemplatesCollectionModel.Templates)
                {
                    if (refVisualTemplateModel is AssetTemplateModel)
                    {
                        jsonTemplates.Add(SerializeAssetTemplateToJSON((refVisualTemplateModel
                            as AssetTemplateModel)));
                    }
                }
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Templates"), jsonTemplates);
            }
            return jsonElement;
        }
        /// <summary>
        /// An awaited-value condition becomes {PropertyPath, Value}. Any other condition type gives
        /// null, which is still added to the Conditions array.
        /// </summary>
        protected Dictionary<string, object> SerializeAssetTemplateConditionToJSON<T>(TemplateConditionModel<T> refTemplateConditionModel) where T : VisualModel
        {
            if ((refTemplateConditionModel) is AssetTemplatePropertyValueConditionModel)
            {
                var condition = refTemplateConditionModel as AssetTemplatePropertyValueConditionModel;
                return new Dictionary<string, object>
                {
                    { JsonHelper.ToLowerFirstChar("PropertyPath"), condition.PropertyPath },
                    { JsonHelper.ToLowerFirstChar("Value"), condition.AwaitedValue }
                };
            }
            return null;
        }
        /// <summary>
        /// Propagate is always written. Conditions are written whenever the list exists, even when
        /// it is empty. Template actions are written under the Properties key, because each one
        /// serializes as a property.
        /// </summary>
        protected void FullfillVisualTemplateInfosToJSON<T>(VisualTemplateModel<T> refVisualTemplateModel, Dictionary<string, object> jsonElement) where T : VisualModel
        {
            if (!string.IsNullOrEmpty(refVisualTemplateModel.Visual))
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Visual"), refVisualTemplateModel.Visual);
            }
            if (!string.IsNullOrEmpty(refVisualTemplateModel.Style))
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Style"), refVisualTemplateModel.Style);
            }
            jsonElement.Add(JsonHelper.ToLowerFirstChar("Propagate"), refVisualTemplateModel.PropagateTemplate);
            if (refVisualTemplateModel.Conditions != null)
            {
                var jsonConditions = new ArrayList();
                foreach (TemplateConditionModel<T> refTemplateConditionModel in refVisualTemplateModel.Conditions)
                {
                    jsonConditions.Add(this.SerializeAssetTemplateConditionToJSON(refTemplateConditionModel));
                }
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Conditions"), jsonConditions);
            }
            if (refVisualTemplateModel.Actions.Count != 0)
            {
                var jsonActions = new ArrayList();
                foreach (TemplateActionModel<T> refAssetTemplateActionModel in refVisualTemplateModel.Actions)
                {
                    var jsonTemplateAction = this.SerializeAssetTemplateActionToJSON(refAssetTemplateActionModel);
                    jsonActions.Add(jsonTemplateAction);
                }
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Properties"), jsonActions);
            }
        }
        /// <summary>
        /// Interval is written when set, and NumberOfTicks is always written.
        /// </summary>
        protected Dictionary<string, object> SerializeTimerTriggerToJSON(TimerTriggerModel refTimerTriggerModel)
        {
            Dictionary<string, object> jsonElementRoot = new Dictionary<string, object>();
            Dictionary<string, object> jsonElementContent = new Dictionary<string, object>();
            jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("TimerTrigger"), jsonElementContent);
            FullfillTriggerInfosToJSON(refTimerTriggerModel, jsonElementContent);
            SerializePropertyValueToAttributeOrElementToJSON(refTimerTriggerModel.Interval, jsonElementContent, JsonHelper.ToLowerFirstChar("Interval"));
            jsonElementContent.Add(JsonHelper.ToLowerFirstChar("NumberOfTicks"), refTimerTriggerModel.NumberOfTicks);
            return jsonElementRoot;
        }
        /// <summary>
        /// Chooses the serializer for each of the seven transition types, each giving a one-key
        /// wrapped object. Any other transition is logged and thrown.
        /// </summary>
        protected Dictionary<string, object> SerializeTransitionToJSON(TransitionModel refTransitionModel)
        {
            if (refTransitionModel is SlideTransitionModel)
            {
                return SerializeSlideTransitionToJSON((SlideTransitionModel)refTransitionModel);
            }
            if (refTransitionModel is CrossFadeTransitionModel)
            {
                return SerializeCrossFadeTransitionToJSON((CrossFadeTransitionModel)refTransitionModel);
            }
            if (refTransitionModel is BlackFadeTransitionModel)
            {
                return SerializeBlackFadeTransitionToJSON((BlackFadeTransitionModel)refTransitionModel);
            }
            if (refTransitionModel is ZoomInTransitionModel)
            {
                return SerializeZoomInTransitionToJSON((ZoomInTransitionModel)refTransitionModel);
            }
            if (refTransitionModel is ZoomOutTransitionModel)
            {
                return SerializeZoomOutTransitionToJSON((ZoomOutTransitionModel)refTransitionModel);
            }
            if (refTransitionModel is WipeTransitionModel)
            {
                return SerializeWipeTransitionToJSON((WipeTransitionModel)refTransitionModel);
            }
            if (refTransitionModel is CircularTransitionModel)
            {
                return SerializeCircularTransitionToJSON((CircularTransitionModel)refTransitionModel);
            }
            string strErrorMessage = "[Serializer.SerializeTransition] " + refTransitionModel.GetType().Name + " is not a known transition !";
            IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strErrorMessage, IFWLogPriority.High);
            throw new Exception(strErrorMessage);
        }
        /// <summary>
        /// Every transition writes Duration as invariant-culture text.
        /// </summary>
        protected void FullfillTransitionInfosToJSON(TransitionModel refTransitionModel, Dictionary<string, object> jsonElement)
        {
            jsonElement.Add(JsonHelper.ToLowerFirstChar("Duration"), refTransitionModel.Duration.ToString(null, CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// Actions are serialized first, and null results from deprecated actions are dropped. If
        /// no action remains, nothing is written, not even Name or Conditions. The event trigger
        /// serializer relies on this empty result to drop the trigger.
        /// </summary>
        protected void FullfillTriggerInfosToJSON(TriggerModel refTriggerModel, Dictionary<string, object> jsonElement)
        {
            var jsonActions = new ArrayList();
            foreach (ActionModel curAction in refTriggerModel.Actions)
            {
                var jsonAction = SerializeActionToJSON(curAction);
                if (jsonAction != null)
                {
                    jsonActions.Add(jsonAction);
                }
            }

            if (jsonActions.Count > 0)
            {
                if (!string.IsNullOrEmpty(refTriggerModel.Name))
                {
                    jsonElement.Add(JsonHelper.ToLowerFirstChar("Name"), refTriggerModel.Name);
                }
                // Conditions are written only when the conditions list produced something. An
                // empty list gives an empty dictionary and is left out.
                if (refTriggerModel.ConditionsList != null)
                {
                    Dictionary<string, object> jsonConditions = new Dictionary<string, object>();
                    SerializeConditionsToJSON(refTriggerModel.ConditionsList, jsonConditions);
                    if (jsonConditions.Count > 0)
                    {
                        jsonElement.Add(JsonHelper.ToLowerFirstChar("Conditions"), jsonConditions);
                    }
                }
                jsonElement.Add(JsonHelper.Actions, jsonActions);
            }
        }
        /// <summary>
        /// Turns a reference-like value into a URI string. Resources and CMS resources use their
        /// escaped key, contracts and visuals are resolved against fixed player roots, data and
        /// local paths are resolved the same way, bindings keep their original string, and explicit
        /// URIs are returned as text. A missing resource logs a warning and gives "". Unknown types
        /// are logged and thrown.
        /// </summary>
        private string SerializeUri(PropertyValueModel refPropertyValueModel)
        {
            if (refPropertyValueModel is ResourcePropertyValueModel)
            {
                ResourcePropertyValueModel resourcePropertyValue = (ResourcePropertyValueModel)refPropertyValueModel;
                if (resourcePropertyValue.Resource == null)
                {
                    IFWLoggerHelper.WriteWarningEntry(this.ServicesLocator, "No resource for " + resourcePropertyValue.ResourceName);
                    return string.Empty;
                }
                // The key is escaped as one data segment, so slashes and spaces in it are
                // percent-encoded instead of creating extra path segments.
                return "player://resources/" + Uri.EscapeDataString(resourcePropertyValue.Resource.Key);
            }
            else if (refPropertyValueModel is CMSResourcePropertyValueModel)
            {
                CMSResourcePropertyValueModel CMSPropertyValue = (CMSResourcePropertyValueModel)refPropertyValueModel;
                if (CMSPropertyValue.CMSResource == null)
                {
                    IFWLoggerHelper.WriteWarningEntry(this.ServicesLocator, "No resource for " + CMSPropertyValue.ResourceKey);
                    return string.Empty;
                }
                return "player://cms/" + Uri.EscapeDataString(CMSPropertyValue.CMSResource.Key);
            }
            else if (refPropertyValueModel is SharedContractPropertyValueModel)
            {
                var contract = (SharedContractPropertyValueModel)refPropertyValueModel;
                var uri = contract.Composite.Name + "/" + contract.PropertyPath;
                return new Uri(new Uri("player://contracts/"), uri).AbsoluteUri;
            }
            else if (refPropertyValueModel is ExternalAssetPropertyValueModel)
            {
                var externalAsset = (ExternalAssetPropertyValueModel)refPropertyValueModel;
                var uri = externalAsset.Composite.GetFullPath() + "/" + externalAsset.PropertyPath;
                // The full path joined with the property path must already form an absolute URI.
                // If it does not, the Uri constructor throws UriFormatException.
                return new Uri(uri).AbsoluteUri;
            }
            else if (refPropertyValueModel is VisualPropertyValueModel)
            {
                VisualPropertyValueModel visual = (VisualPropertyValueModel) refPropertyValueModel;
                if (visual.Composite != null)
                {
                    var visualPath = visual.Composite.GetFullPath();
                    var visualPathWithoutProtocol = visualPath;
                    if (visualPathWithoutProtocol.StartsWith("player://visuals/"))
                        visualPathWithoutProtocol = visualPathWithoutProtocol.Substring("player://visuals/".Length);
                    if (visualPathWithoutProtocol.StartsWith("visuals://"))
                        visualPathWithoutProtocol = visualPathWithoutProtocol.Substring("visuals://".Length);
                    var uri = visualPathWithoutProtocol + "/" + visual.PropertyPath;
                    return new Uri(new Uri("player://visuals/"), uri).AbsoluteUri;
                }
                // A visual value with no composite gives an empty string rather than an exception.
                return string.Empty;
            }
            else if (refPropertyValueModel is DataUriValueModel)
            {
                DataUriValueModel dataUri = (DataUriValueModel)refPropertyValueModel;
                return new Uri(new Uri("player://data/"), dataUri.DataRelativePath).AbsoluteUri;
            }
            else if (refPropertyValueModel is LocalUriValueModel)
            {
                LocalUriValueModel localUri = (LocalUriValueModel)refPropertyValueModel;
                return new Uri(new Uri("player://local/"), localUri.LocalRelativePath).AbsoluteUri;
            }
            else if (refPropertyValueModel is BindingPropertyValueModel)
            {
                // Bindings are written back exactly as the text they were parsed from, with no URI
                // handling.
                return ((BindingPropertyValueModel) refPropertyValueModel).BindingOriginalString;
            }
            else if (refPropertyValueModel is ExplicitUriValueModel)
            {
                ExplicitUriValueModel explicitUri = (ExplicitUriValueModel)refPropertyValueModel;
                return explicitUri.ExplicitUri.ToString();
            }

            string strErrorMessage = "[Serializer.SerializeUri] " + refPropertyValueModel.GetType().Name
                 + " is not a known PropertyValueModel !";
            IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strErrorMessage, IFWLogPriority.High);
            throw new Exception(strErrorMessage);
        }
        /// <summary>
        /// Resources expand into their full resource dictionary with size and date fields removed.
        /// Every other model is turned into a URI string by SerializeUri. A resource value whose
        /// resource is missing logs a warning and gives an empty string.
        /// </summary>
        private object SerializeUriToJSON(PropertyValueModel refPropertyValueModel)
        {
            if (refPropertyValueModel is ResourcePropertyValueModel)
            {
                ResourcePropertyValueModel resourcePropertyValue = (ResourcePropertyValueModel)refPropertyValueModel;
                if (resourcePropertyValue.Resource == null)
                {
                    IFWLoggerHelper.WriteWarningEntry(this.ServicesLocator, "No resource for " + resourcePropertyValue.ResourceName);
                    return string.Empty;
                }
                return SerializeResourceToJSON(resourcePropertyValue.Resource, true);
            }
            else
              return SerializeUri(refPropertyValueModel);
        }
        /// <summary>
        /// DelayInSeconds is written only when set. It goes through the property-value helper, so
        /// it may be a plain value or a binding.
        /// </summary>
        protected Dictionary<string, object> SerializeUserActivityTriggerToJSON(UserActivityTriggerModel refUserActivityTriggerModel)
        {
            Dictionary<string, object> jsonElementRoot = new Dictionary<string, object>();
            Dictionary<string, object> jsonElementContent = new Dictionary<string, object>();
            jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("UserActivityTrigger"), jsonElementContent);
            FullfillTriggerInfosToJSON(refUserActivityTriggerModel, jsonElementContent);
            SerializePropertyValueToAttributeOrElementToJSON(refUserActivityTriggerModel.DelayInSeconds, jsonElementContent, JsonHelper.ToLowerFirstChar("DelayInSeconds"));
            return jsonElementRoot;
        }
        /// <summary>
        /// Adds the value under the Value key of the given dictionary and returns that dictionary.
        /// A null parameter or a null value leaves it unchanged.
        /// </summary>
        protected Dictionary<string, object> SerializeValueParameterAttributesToJSON(Dictionary<string, object> jsonElement, ValueParameterModel refValueParameterModel)
        {
            if(refValueParameterModel!=null)
                if(refValueParameterModel.Value != null)
                {
                    SerializePropertyValueToJSON(refValueParameterModel.Value, jsonElement ,JsonHelper.ToLowerFirstChar("Value"));
                }
            return jsonElement;
        }
        /// <summary>
        /// Writes the composite fields and then the templates. A resource-backed template is
        /// written as a URI string under Templates. An inline template collection merges its own
        /// Templates array into this node. Visual and Style are written only when non-null.
        /// </summary>
        protected void FullfillVisualInfosToJSON(VisualModel refVisualModel, Dictionary<string, object> jsonElement)
        {
            FullfillCompositeInfosToJSON(refVisualModel, jsonElement);
            if (refVisualModel.Templates is ResourcePropertyValueModel)
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Templates"), SerializeUri(refVisualModel.Templates));
            }
            else if(refVisualModel.Templates != null)
            {
                if (refVisualModel.Templates.Data is TemplatesCollectionModel)
                {
                    SerializeTemplatesCollectionToJSON(refVisualModel.Templates.Data as TemplatesCollectionModel,
                        jsonElement);
                }
            }
            if (refVisualModel.Visual != null)
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Visual"), refVisualModel.Visual);
            }
            if (refVisualModel.Style != null)
            {
                jsonElement.Add(JsonHelper.ToLowerFirstChar("Style"), refVisualModel.Style);
            }
        }
        /// <summary>
        /// A visual provider must own a visual. That visual is serialized inline into a new
        /// dictionary as an asset or collection. A provider without one is logged and thrown.
        /// </summary>
        protected Dictionary<string, object> SerializeVisualCollectionItemProviderToJSON(VisualCollectionItemProviderModel refCollectionItemProviderModel)
        {
            if (refCollectionItemProviderModel.Visual != null)
            {
                return SerializeContainableVisualToJSON(refCollectionItemProviderModel.Visual, null);
            }

            string strErrorMessage = "[Serializer.SerializeVisualCollectionItemProvider] " + refCollectionItemProviderModel.GetType().Name
                 + " doesn't own any containable visual !";
            IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strErrorMessage, IFWLogPriority.High);
            throw new Exception(strErrorMessage);
        }
        /// <summary>
        /// Adds Direction, taken from the enum's ToString name, to the shared Duration. The slide
        /// and circular transitions use the same layout.
        /// </summary>
        protected Dictionary<string, object> SerializeWipeTransitionToJSON(WipeTransitionModel refWipeTransitionModel)
        {
            Dictionary<string, object> jsonElementRoot = new Dictionary<string, object>();
            Dictionary<string, object> jsonElementContent = new Dictionary<string, object>();
            jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("WipeTransition"), jsonElementContent);

            FullfillTransitionInfosToJSON(refWipeTransitionModel, jsonElementContent);
            jsonElementContent.Add(JsonHelper.ToLowerFirstChar("Direction"), refWipeTransitionModel.Direction.ToString());
            return jsonElementRoot;
        }
        protected Dictionary<string, object> SerializeZoomInTransitionToJSON(ZoomInTransitionModel refZoomInTransitionModel)
        {
            Dictionary<string, object> jsonElementRoot = new Dictionary<string, object>();
            Dictionary<string, object> jsonElementContent = new Dictionary<string, object>();
            jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("ZoomInTransition"), jsonElementContent);
            FullfillTransitionInfosToJSON(refZoomInTransitionModel, jsonElementContent);
            return jsonElementRoot;
        }
        protected Dictionary<string, object> SerializeZoomOutTransitionToJSON(ZoomOutTransitionModel refZoomOutTransitionModel)
        {
            Dictionary<string, object> jsonElementRoot = new Dictionary<string, object>();
            Dictionary<string, object> jsonElementContent = new Dictionary<string, object>();
            jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("ZoomOutTransition"), jsonElementContent);
            FullfillTransitionInfosToJSON(refZoomOutTransitionModel, jsonElementContent);
            return jsonElementRoot;
        }
        /// <summary>
        /// Wrapped under Contract. Writes the composite fields, then an optional Type and Domain,
        /// then Uri. A plain Uri goes under the Uri key, while a structured one merges into the
        /// contract content.
        /// </summary>
        protected Dictionary<string, object> SerializeContractToJSON(ContractModel refContractModel)
        {
            var jsonElementRoot = new Dictionary<string, object>();
            var jsonElementContent = new Dictionary<string, object>();
            jsonElementRoot.Add(JsonHelper.ToLowerFirstChar("Contract"), jsonElementContent);
            FullfillCompositeInfosToJSON(refContractModel, jsonElementContent);
            if (refContractModel.Type != null)
            {
                jsonElementContent.Add(JsonHelper.ToLowerFirstChar("Type"), refContractModel.Type);
            }
            if (refContractModel.Domain != null)
            {
                jsonElementContent.Add(JsonHelper.ToLowerFirstChar("Domain"), refContractModel.Domain);
            }
            SerializePropertyValueToAttributeOrElementToJSON(refContractModel.Uri, jsonElementContent, JsonHelper.ToLowerFirstChar("Uri"));
            return jsonElementRoot;
        }
    }
}
