/*
 * Removes references that point to deprecated models from a composite model tree, deleting
 * whatever becomes unbound and recording one readable message per deletion. A caller first
 * registers the models being removed with RegisterDeprecatedModel, which also walks their
 * children, and then calls Process once. Process branches on the runtime type of the root
 * composite and descends through layers, spaces, external assets and collection providers. On each
 * composite it validates properties and attachments through the IsXxxValid family, which ends in
 * IsValueValid, the deprecated-model map and definition lookups on the design composite manager.
 * Every reference taken from that manager with a string tag is released with the same tag once the
 * check is done.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Model.Properties;
using SellaNex.Presentation.Model.Model.Targets;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Windows.Controls;
using System.Windows;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Conditions;

namespace SellaNex.Composer.Helpers
{
    /// <summary>
    /// Keeps state for one cleaning pass: the root to clean, the set of deprecated models and the
    /// messages gathered so far.
    /// </summary>
    public class ModelCleaner
    {
        /// <summary>
        /// Used only to resolve IDesignCompositeManager, for definition caching, design composites
        /// and property definition lookups.
        /// </summary>
        protected SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator m_refServicesLocator;
        /// <summary>
        /// The runtime type of this root selects the branch in Process; if it matches none of the
        /// five handled kinds, Process validates nothing and returns an empty result.
        /// </summary>
        protected CompositeModel m_refProcessedComposite;
        /// <summary>
        /// Used as a set, since every stored value is true; a model counts as deprecated exactly
        /// when it is a key here, and the lookup uses the dictionary's default comparer for
        /// AbstractModel.
        /// </summary>
        protected Dictionary<AbstractModel, bool> m_mapDeprecatedModels = new Dictionary<AbstractModel, bool>();
        /// <summary>
        /// Created once per instance and never cleared, so calling Process twice on the same
        /// cleaner appends a second round of messages to the same list.
        /// </summary>
        protected ProcessingResult m_refProcessingResult;

        /// <summary>
        /// Only stores references; nothing is validated until Process runs, so
        /// RegisterDeprecatedModel calls made in between still count.
        /// </summary>
        public ModelCleaner(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator, CompositeModel refProcessedComposite)
        {
            m_refServicesLocator = refServicesLocator;
            m_refProcessedComposite = refProcessedComposite;
            m_refProcessingResult = new ProcessingResult();
        }

        /// <summary>
        /// Adds the model and, recursively, its children to the deprecated set: a presentation adds
        /// its layers, spaces and external assets; a space adds its layers; a collection (layers
        /// included) adds the visuals of its providers and the composites behind visual masters.
        /// Registering a model twice just sets the same key again.
        /// </summary>
        public void RegisterDeprecatedModel(AbstractModel refDeprecatedModel)
        {
            if (refDeprecatedModel != null)
            {
                // Guards against the protected field having been set to null by a derived class.
                if (m_mapDeprecatedModels == null)
                {
                    m_mapDeprecatedModels = new Dictionary<AbstractModel, bool>();
                }

                m_mapDeprecatedModels[refDeprecatedModel] = true;
            }

            // A null argument fails every type test below, so null is simply ignored.
            if (refDeprecatedModel is PresentationModel)
            {
                PresentationModel refPresentation = refDeprecatedModel as PresentationModel;

                foreach (LayerModel refLayer in refPresentation.Layers)
                {
                    RegisterDeprecatedModel(refLayer);
                }

                foreach (SpaceModel refSpace in refPresentation.Spaces)
                {
                    RegisterDeprecatedModel(refSpace);
                }

                foreach (ExternalAssetModel refExternalAsset in refPresentation.ExternalAssets)
                {
                    RegisterDeprecatedModel(refExternalAsset);
                }
            }
            else if (refDeprecatedModel is SpaceModel)
            {
                SpaceModel refSpace = refDeprecatedModel as SpaceModel;

                foreach (LayerModel refLayer in refSpace.Layers)
                {
                    RegisterDeprecatedModel(refLayer);
                }
            }
            else if (refDeprecatedModel is CollectionModel)
            {
                CollectionModel refCollection = refDeprecatedModel as CollectionModel;

                foreach (CollectionItemProviderModel refProvider in refCollection.Providers)
                {
                    if (refProvider is VisualCollectionItemProviderModel)
                    {
                        // A provider without a visual passes null here, which the recursive call
                        // ignores.
                        RegisterDeprecatedModel((refProvider as VisualCollectionItemProviderModel).Visual);
                    }
                    else if (refProvider is DataSourceCollectionItemProviderModel)
                    {
                        // Only masters that are visual property values lead to a composite; any
                        // other master adds nothing.
                        if (((refProvider as DataSourceCollectionItemProviderModel).Master != null) &&
                             ((refProvider as DataSourceCollectionItemProviderModel).Master is VisualPropertyValueModel))
                        {
                            VisualModel refAsset = (((refProvider as DataSourceCollectionItemProviderModel).Master as VisualPropertyValueModel)).Composite;
                            if (refAsset != null)
                            {
                                RegisterDeprecatedModel(refAsset);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the whole pass and returns the gathered messages. With the default silent mode no
        /// dialog is shown; when silent mode is off and at least one action was recorded, all
        /// messages are listed in one dialog.
        /// </summary>
        public ProcessingResult Process(bool bSilentProcessing = true)
        {
            // Definition caching is switched on for the pass because the validity checks look up
            // composite definitions many times; the flag is cleared again at the end.
            m_refServicesLocator.Resolve<IDesignCompositeManager>().ForceDefinitionsCaching = true;

            if (m_refProcessedComposite is PresentationModel)
            {
                ProcessPresentation(m_refProcessedComposite as PresentationModel);
            }
            else if (m_refProcessedComposite is SpaceModel)
            {
                ProcessSpace(m_refProcessedComposite as SpaceModel);
            }
            else if (m_refProcessedComposite is AssetModel)
            {
                ProcessAsset(m_refProcessedComposite as AssetModel);
            }
            else if (m_refProcessedComposite is CollectionModel)
            {
                ProcessCollection(m_refProcessedComposite as CollectionModel);
            }
            else if (m_refProcessedComposite is ExternalAssetModel)
            {
                ProcessExternalAsset(m_refProcessedComposite as ExternalAssetModel);
            }

            // Builds the dialog text from a fixed header and one message per line; for example,
            // two recorded actions give the header plus two lines, each ending in a newline.
            if (!bSilentProcessing && (m_refProcessingResult.ProcessingActions.Count() != 0))
            {
                string strInformation = "Due to your last action, your presentation has been modified :\n";

                foreach (string strAction in m_refProcessingResult.ProcessingActions)
                {
                    strInformation += strAction + "\n";
                }

                Microsoft.Windows.Controls.MessageBox.Show(strInformation, "Warning", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            m_refServicesLocator.Resolve<IDesignCompositeManager>().ForceDefinitionsCaching = false;

            return m_refProcessingResult;
        }

        #region PROCESSING 

        /// <summary>
        /// A deprecated presentation is skipped entirely, children included. Otherwise its own
        /// properties and attachments are cleaned first, then each layer, space and external asset
        /// in turn.
        /// </summary>
        protected void ProcessPresentation(PresentationModel refPresentationModel)
        {
            if (CheckModelStillExists(refPresentationModel))
            {
                // COMPOSITE PROCESSING
                ProcessComposite(refPresentationModel);

                // LAYERS PROCESSING
                foreach (LayerModel refLayerModel in refPresentationModel.Layers)
                {
                    // Layers are handled as collections, so their providers and the visuals inside
                    // them are cleaned too.
                    ProcessCollection(refLayerModel);
                }

                // SPACES PROCESSING
                foreach (SpaceModel refSpace in refPresentationModel.Spaces)
                {
                    ProcessSpace(refSpace);
                }

                // EXTERNAL ASSETS PROCESSING
                foreach (ExternalAssetModel refExternalAsset in refPresentationModel.ExternalAssets)
                {
                    ProcessExternalAsset(refExternalAsset);
                }
            }
        }

        /// <summary>
        /// Cleans the space's own composite data, then each of its layers as a collection; a
        /// deprecated space is left untouched.
        /// </summary>
        protected void ProcessSpace(SpaceModel refSpaceModel)
        {
            if (CheckModelStillExists(refSpaceModel))
            {
                // COMPOSITE PROCESSING
                ProcessComposite(refSpaceModel);

                // LAYERS PROCESSING
                foreach (LayerModel refLayerModel in refSpaceModel.Layers)
                {
                    ProcessCollection(refLayerModel);
                }
            }
        }

        /// <summary>
        /// An asset has no children to descend into, so only its properties and attachments are
        /// checked.
        /// </summary>
        protected void ProcessAsset(AssetModel refAssetModel)
        {
            if (CheckModelStillExists(refAssetModel))
            {
                // COMPOSITE PROCESSING
                ProcessComposite(refAssetModel);
            }
        }

        /// <summary>
        /// Cleans the collection's own properties and attachments, then its providers. Invalid
        /// providers are collected first and removed after the loop, because removing them while
        /// enumerating Providers would break the enumeration. The surviving providers are visited
        /// last.
        /// </summary>
        protected void ProcessCollection(CollectionModel refCollectionModel)
        {
            if (CheckModelStillExists(refCollectionModel))
            {
                string strProviderError = "";

                ProcessComposite(refCollectionModel);

                List<CollectionItemProviderModel> refListProvidersToDelete = null;

                // PROVIDERS PROCESSING
                foreach (CollectionItemProviderModel refProvider in refCollectionModel.Providers)
                {
                    // The out message is overwritten on every call, so each invalid provider
                    // reports only its own reason.
                    if (!IsProviderValid(refProvider, out strProviderError))
                    {
                        if (refListProvidersToDelete == null)
                            refListProvidersToDelete = new List<CollectionItemProviderModel>();

                        refListProvidersToDelete.Add(refProvider);

                        // Unlike properties and triggers, no "deleted" phrase is inserted; for
                        // example, a collection named List1 whose source resource is gone gives
                        // "[List1] It is bound to a Resource that does not exists anymore. ".
                        strProviderError = c_strCompositeName.Replace("%NAME%", refCollectionModel.Name) + strProviderError;
                        m_refProcessingResult.ProcessingActions.Add(strProviderError);
                    }
                }

                if (refListProvidersToDelete != null)
                {
                    foreach (CollectionItemProviderModel refProviderToDelete in refListProvidersToDelete)
                    {
                        // Before a data-source provider is removed, its source link is cut: the
                        // composite of an external-asset URI value is cleared first, then the URI
                        // itself.
                        if (refProviderToDelete is DataSourceCollectionItemProviderModel)
                        {
                            if (((refProviderToDelete as DataSourceCollectionItemProviderModel).DataSource != null) &&
                                ((refProviderToDelete as DataSourceCollectionItemProviderModel).DataSource.Uri != null))
                            {
                                if (((refProviderToDelete as DataSourceCollectionItemProviderModel).DataSource.Uri) is ExternalAssetPropertyValueModel)
                                {
                                    ((((refProviderToDelete as DataSourceCollectionItemProviderModel).DataSource.Uri) as ExternalAssetPropertyValueModel)).Composite = null;
                                }

                                (refProviderToDelete as DataSourceCollectionItemProviderModel).DataSource.Uri = null;
                            }
                        }

                        refCollectionModel.Providers.Remove(refProviderToDelete);
                    }
                }

                // Runs only after the removals, so nested visuals and masters are cleaned only for
                // providers that were kept.
                foreach (CollectionItemProviderModel refProvider in refCollectionModel.Providers)
                {
                    ProcessProvider(refCollectionModel, refProvider);
                }
            }
        }

        /// <summary>
        /// Only the external asset's own properties and attachments are checked; a deprecated one
        /// is skipped.
        /// </summary>
        protected void ProcessExternalAsset(ExternalAssetModel refExternalAssetModel)
        {
            if (CheckModelStillExists(refExternalAssetModel))
            {
                // COMPOSITE PROCESSING
                ProcessComposite(refExternalAssetModel);
            }
        }

        /// <summary>
        /// Validates and removes properties, then attachments, of one composite. Only visual models
        /// carry a visual context; for any other composite it is null, and IsValueValid then treats
        /// every binding value as invalid because a null context is not a template context.
        /// </summary>
        protected void ProcessComposite(CompositeModel refCompositeModel)
        {
            string strPropertyError = "";
            VisualContext refVisualContext = (refCompositeModel is VisualModel) ? (refCompositeModel as VisualModel).VisualContext : null;

            // PROPERTIES PROCESSING
            List<PropertyModel> refListPropertiesToDelete = null;

            foreach (PropertyModel refProperty in refCompositeModel.Properties)
            {
                // A property with a null value also fails here, because IsValueValid returns false
                // for null.
                if (!IsPropertyValid(refVisualContext, refProperty, out strPropertyError))
                {
                    if (refListPropertiesToDelete == null)
                        refListPropertiesToDelete = new List<PropertyModel>();

                    refListPropertiesToDelete.Add(refProperty);

                    // Message layout is prefix, then deletion phrase, then reason; for example,
                    // "[Button1] A property is no more bound. It is bound to the Asset Logo that
                    // does not exists anymore. ".
                    strPropertyError = c_strCompositeName.Replace("%NAME%", refCompositeModel.Name) + c_strPropertyDeleted + strPropertyError; ;
                    m_refProcessingResult.ProcessingActions.Add(strPropertyError);
                }
            }

            if (refListPropertiesToDelete != null)
            {
                // The design-side view of the composite is fetched under the tag "MCl_PC" and
                // released under the same tag after all deletions.
                var refMCVM_Composite = m_refServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refCompositeModel, "MCl_PC");
                if (refMCVM_Composite != null)
                {
                    foreach (PropertyModel refPropertyToDelete in refListPropertiesToDelete)
                    {
                        string strKind = "";
                        // Maps the property type to the first binding path segment: Domain to
                        // "DomainComponent", Container to "ContainerInterface", Visual to "View".
                        // Any other type leaves the segment empty, so the path starts with "/"; a
                        // Visual property "Text" gives "View/Text".
                        if (refPropertyToDelete.Type == PartEnumType.Domain) strKind = "DomainComponent";
                        else if (refPropertyToDelete.Type == PartEnumType.Container) strKind = "ContainerInterface";
                        else if (refPropertyToDelete.Type == PartEnumType.Visual) strKind = "View";

                        var refMCVM_Binding = refMCVM_Composite.GetPropertyForBindingPath(strKind + "/" + refPropertyToDelete.Name, "MCl_PC_2");

                        // When the design side knows the binding, the value is reset to a default
                        // value through it rather than the model being edited directly, and the
                        // property is not removed from the list here. The temporary reference is
                        // then released.
                        if (refMCVM_Binding != null)
                        {
                            refMCVM_Binding.SetValue(new DesignDefaultValueVM());
                            refMCVM_Binding.RemoveReference("MCl_PC_2");
                        }
                        else
                        {
                            // Clear property value (for externalAssets for example)
                            refPropertyToDelete.Value = null;
                            refCompositeModel.Properties.Remove(refPropertyToDelete);
                        }
                    }

                    refMCVM_Composite.RemoveReference("MCl_PC");
                }
                else
                {
                    // Without a design composite the invalid properties are cleared and removed
                    // from the model directly.
                    foreach (PropertyModel refPropertyToDelete in refListPropertiesToDelete)
                    {
                        // Clear property value (for externalAssets for example)
                        refPropertyToDelete.Value = null;
                        refCompositeModel.Properties.Remove(refPropertyToDelete);
                    }
                }
            }

            // ATTACHMENTS PROCESSING
            List<AttachmentModel> refListATtachmentToDelete = null;

            // Each attachment is checked twice. Attachments that fail the first check are deleted
            // as they are. The rest have their invalid actions removed and are checked again, so a
            // trigger left with no actions is deleted too. Any attachment that is not a trigger
            // fails the first check and is deleted.
            foreach (AttachmentModel refAttachment in refCompositeModel.Attachments)
            {
                if (!IsAttachmentValid(refVisualContext, refAttachment, out strPropertyError))
                {
                    if (refListATtachmentToDelete == null)
                        refListATtachmentToDelete = new List<AttachmentModel>();

                    refListATtachmentToDelete.Add(refAttachment);

                    strPropertyError = c_strCompositeName.Replace("%NAME%", refCompositeModel.Name) + c_strTriggerDeleted + strPropertyError;
                    m_refProcessingResult.ProcessingActions.Add(strPropertyError);
                }
                else
                {
                    // Must run before the second check, since removing actions is what can leave a
                    // trigger empty.
                    ProcessAttachment(refVisualContext, refCompositeModel, refAttachment);

                    if (!IsAttachmentValidAfterProcessing(refAttachment, out strPropertyError))
                    {
                        if (refListATtachmentToDelete == null)
                            refListATtachmentToDelete = new List<AttachmentModel>();

                        refListATtachmentToDelete.Add(refAttachment);

                        strPropertyError = c_strCompositeName.Replace("%NAME%", refCompositeModel.Name) + c_strTriggerDeleted + strPropertyError;
                        m_refProcessingResult.ProcessingActions.Add(strPropertyError);
                    }
                }
            }

            // Removal is deferred until after the loop so that the Attachments enumeration is not
            // modified while it is in use.
            if (refListATtachmentToDelete != null)
            {
                foreach (AttachmentModel refAttachmentToDelete in refListATtachmentToDelete)
                {
                    refCompositeModel.Attachments.Remove(refAttachmentToDelete);
                }
                refListATtachmentToDelete = null;
            }
        }

        /// <summary>
        /// Cleans the models reachable from one provider. A visual provider's asset or collection
        /// is processed directly; for a data-source provider, the composite behind its master is
        /// processed.
        /// </summary>
        protected void ProcessProvider(CollectionModel refOwningCollection, CollectionItemProviderModel refProvider)
        {
            if (refProvider is VisualCollectionItemProviderModel)
            {
                ContainableVisualModel refVisual = (refProvider as VisualCollectionItemProviderModel).Visual;
                if (refVisual is AssetModel)
                {
                    ProcessAsset(refVisual as AssetModel);
                }
                else if (refVisual is CollectionModel)
                {
                    ProcessCollection(refVisual as CollectionModel);
                }
            }

            // The master is processed only when it is a visual property value; any other master
            // is skipped. After an asset is processed the method returns
            // early; after a collection it falls through to the end anyway.
            if ((refProvider is DataSourceCollectionItemProviderModel) &&
                ((refProvider as DataSourceCollectionItemProviderModel).Master is VisualPropertyValueModel))
            {
                VisualModel refVisual = ((refProvider as DataSourceCollectionItemProviderModel).Master as VisualPropertyValueModel).Composite;
                if (refVisual is AssetModel)
                {
                    ProcessAsset(refVisual as AssetModel);
                    return;
                }
                else if (refVisual is CollectionModel)
                {
                    ProcessCollection(refVisual as CollectionModel);
                }
            }
        }

        /// <summary>
        /// Only triggers with a non-null action list are handled; invalid actions are collected and
        /// then removed through RemoveAction after the loop. Other attachment kinds are left
        /// unchanged.
        /// </summary>
        protected void ProcessAttachment(VisualContext refVisualContext, CompositeModel refOwningComposite, AttachmentModel refAttachmentModel)
        {
            string strActionError = "";

            if ((refAttachmentModel != null) &&
                (refAttachmentModel is TriggerModel))
            {
                TriggerModel refTriggerModel = refAttachmentModel as TriggerModel;

                if (refTriggerModel.Actions != null)
                {
                    List<ActionModel> refListActionsToDelete = null;

                    foreach (ActionModel refAction in refTriggerModel.Actions)
                    {
                        if (!IsActionValid(refVisualContext, refAction, out strActionError))
                        {
                            if (refListActionsToDelete == null)
                                refListActionsToDelete = new List<ActionModel>();

                            refListActionsToDelete.Add(refAction);

                            // Uses the owning composite's name, so the message points to the asset
                            // holding the trigger, not to the action's target.
                            strActionError = c_strCompositeName.Replace("%NAME%", refOwningComposite.Name) + c_strActionDeleted + strActionError;
                            m_refProcessingResult.ProcessingActions.Add(strActionError);
                        }
                    }

                    // REMOVE INVALID ACTIONS  
                    if (refListActionsToDelete != null)
                    {
                        foreach (ActionModel refActionToDelete in refListActionsToDelete)
                        {
                            refTriggerModel.RemoveAction(refActionToDelete);
                        }
                    }
                }
            }
        }
        #endregion

        #region VALIDITY CHECKING

        /// <summary>
        /// A null provider is invalid. A data-source provider is judged by its URI value, but only
        /// when a source and a URI are present; a provider with no URI and every other provider
        /// kind pass.
        /// </summary>
        protected bool IsProviderValid(CollectionItemProviderModel refProviderModel, out string strErrorMessage)
        {
            strErrorMessage = "";

            if (refProviderModel != null)
            {
                // CHECK IF THE PROVIDER DATASOURCE IS STILL BOUND
                if (refProviderModel is DataSourceCollectionItemProviderModel)
                {
                    DataSourceCollectionItemProviderModel refDatasourceProviderModel = refProviderModel as DataSourceCollectionItemProviderModel;
                    if ((refDatasourceProviderModel.DataSource != null) && (refDatasourceProviderModel.DataSource.Uri != null))
                    {
                        return IsValueValid(refProviderModel.VisualContext, refDatasourceProviderModel.DataSource.Uri,
                                            out strErrorMessage);
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// A null property is invalid; otherwise the result and message come entirely from its
        /// value.
        /// </summary>
        protected bool IsPropertyValid(VisualContext refVisualContext, PropertyModel refPropertyModel, out string strErrorMessage)
        {
            strErrorMessage = "";

            return refPropertyModel != null ? IsValueValid(refVisualContext, refPropertyModel.Value, out strErrorMessage) : false;
        }

        /// <summary>
        /// A null action is invalid. Create-asset actions check only a non-null target; normal
        /// navigations need a target space that is still present; service invocations need every
        /// parameter and any local target to be valid. Every other action kind passes.
        /// </summary>
        protected bool IsActionValid(VisualContext refVisualContext, ActionModel refActionModel, out string strErrorMessage)
        {
            strErrorMessage = "";

            if (refActionModel != null)
            {
                // CHECK CREATE_ASSET ACTION TARGET
                if (refActionModel is CreateAssetModel)
                {
                    CreateAssetModel refCreateAssetModel = refActionModel as CreateAssetModel;

                    if (refCreateAssetModel.Target != null)
                    {
                        if (!IsValueValid(refVisualContext, refCreateAssetModel.Target, out strErrorMessage))
                        {
                            strErrorMessage = c_strInvalidActionTarget + strErrorMessage;
                            return false;
                        }

                        return true;
                    }

                    return true;
                }
                // CHECK NAVIGATE ACTION NAVIGATION TYPE
                else if (refActionModel is NavigateModel)
                {
                    NavigateModel refNavigateModel = refActionModel as NavigateModel;

                    if (refNavigateModel.Type == NavigationType.Normal)
                    {
                        SpaceModel refTargetSpace = refNavigateModel.GetTargetSpace();
                        // Returns false for a null space as well, which the branch below reports
                        // with the generic target message.
                        bool bTargetSpaceIsValid = CheckModelStillExists(refTargetSpace);

                        if (!bTargetSpaceIsValid)
                        {
                            if (refTargetSpace != null)
                            {
                                // For example, navigating to a deprecated space named Home gives
                                // "It is bound to the Asset Home that does not exists anymore. ".
                                strErrorMessage = c_strInvalidValueVisualWithName.Replace("%NAME%", refTargetSpace.Name);
                            }
                            else
                            {
                                strErrorMessage = c_strInvalidActionTarget;
                            }

                            return false;
                        }

                        return true;
                    }

                    return true;
                }
                // CHECK INVOKE SERVICE ACTION TARGET
                else if (refActionModel is InvokeServiceModel)
                {
                    InvokeServiceModel refInvokeServiceAction = refActionModel as InvokeServiceModel;

                    // Stops at the first invalid parameter, so the message names only that one.
                    foreach (ServiceParameterModel refParameter in refInvokeServiceAction.Parameters)
                    {
                        if (!IsParameterValid(refVisualContext, refParameter.Parameter, out strErrorMessage))
                        {
                            strErrorMessage = c_strInvalidActionParameter + strErrorMessage;
                            return false;
                        }
                    }

                    // Only local target references are checked. A local reference whose inner
                    // target is null fails, because IsValueValid rejects null.
                    if ((refInvokeServiceAction.Target != null) && (refInvokeServiceAction.Target is LocalTargetReferenceModel))
                    {
                        if (!IsValueValid(refVisualContext, (refInvokeServiceAction.Target as LocalTargetReferenceModel).Target, out strErrorMessage))
                        {
                            strErrorMessage = c_strInvalidActionTarget + strErrorMessage;
                            return false;
                        }
                    }

                    return true;
                }

                return true;
            }

            return false;
        }


        /// <summary>
        /// Only triggers can be valid; null and any other attachment kind return false. Of the
        /// trigger's conditions, only comparison conditions are checked, and both operands must be
        /// valid.
        /// </summary>
        protected bool IsAttachmentValid(VisualContext refVisualContext, AttachmentModel refAttachmentModel, out string strErrorMessage)
        {
            strErrorMessage = "";

            if (refAttachmentModel != null)
            {
                if (refAttachmentModel is TriggerModel)
                {
                    TriggerModel refTriggerModel = refAttachmentModel as TriggerModel;

                    // CHECK COMPARISON CONDITION MODEL
                    if (refTriggerModel.ConditionsList != null)
                    {
                        foreach (ConditionModel refCondition in refTriggerModel.ConditionsList.Conditions)
                        {
                            if (refCondition is ComparisonConditionModel)
                            {
                                ComparisonConditionModel refComparisonConditionModel = refCondition as ComparisonConditionModel;

                                // Because of the short-circuit, the right operand is not checked
                                // once the left one fails, and the message comes from whichever
                                // operand failed.
                                if (!IsParameterValid(refVisualContext, refComparisonConditionModel.LeftOperand, out strErrorMessage) ||
                                     !IsParameterValid(refVisualContext, refComparisonConditionModel.RightOperand, out strErrorMessage))
                                {
                                    strErrorMessage = c_strInvalidTriggerParameter + strErrorMessage;
                                    return false;
                                }
                            }
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Run after invalid actions have been removed; a trigger whose action list is null or
        /// empty fails. Non-trigger attachments fail here too.
        /// </summary>
        protected bool IsAttachmentValidAfterProcessing(AttachmentModel refAttachmentModel, out string strErrorMessage)
        {
            strErrorMessage = "";

            if (refAttachmentModel != null)
            {
                if (refAttachmentModel is TriggerModel)
                {
                    TriggerModel refTriggerModel = refAttachmentModel as TriggerModel;

                    if ((refTriggerModel.Actions == null) || (refTriggerModel.Actions.Count() == 0))
                    {
                        strErrorMessage = c_strTriggerWithoutActions;
                        return false;
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A null parameter is invalid. Only value parameters carry a value to check; any other
        /// parameter kind passes.
        /// </summary>
        protected bool IsParameterValid(VisualContext refVisualContext, AbstractParameterModel refParameterModel, out string strErrorMessage)
        {
            strErrorMessage = "";

            if (refParameterModel != null)
            {
                if ((refParameterModel is ValueParameterModel) &&
                    !IsValueValid(refVisualContext, (refParameterModel as ValueParameterModel).Value, out strErrorMessage))
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Central value check that every other validator relies on. Null is invalid. Values
        /// pointing at a composite or resource must reference a model outside the deprecated set,
        /// and in some cases a property the model's definition still declares. Value kinds not
        /// listed here pass.
        /// </summary>
        protected bool IsValueValid(VisualContext refVisualContext, PropertyValueModel refPropertyValueModel, out string strErrorMessage)
        {
            strErrorMessage = "";

            if (refPropertyValueModel != null)
            {
                // CHECK VISUAL PROPERTY VALUE
                if (refPropertyValueModel is VisualPropertyValueModel)
                {
                    // An asset that is still present must also declare the property path; a null
                    // or empty path passes as long as a definition can be found.
                    if (CheckModelStillExists((refPropertyValueModel as VisualPropertyValueModel).Composite))
                    {
                        if (!CheckCompositeDefinesProperty((refPropertyValueModel as VisualPropertyValueModel).Composite, (refPropertyValueModel as VisualPropertyValueModel).PropertyPath))
                        {
                            strErrorMessage = c_strInvalidValueVisualProperty.Replace("%NAME%", (refPropertyValueModel as VisualPropertyValueModel).Composite.Name);
                            return false;
                        }

                        return true;
                    }
                    else
                    {
                        // A value pointing at no composite at all gets the generic message, since
                        // there is no name to insert.
                        if ((refPropertyValueModel as VisualPropertyValueModel).Composite != null)
                        {
                            strErrorMessage = c_strInvalidValueVisualWithName.Replace("%NAME%", (refPropertyValueModel as VisualPropertyValueModel).Composite.Name);
                        }
                        else
                        {
                            strErrorMessage = c_strInvalidValueVisual;
                        }

                        return false;
                    }
                }
                // CHECK INTERFACE ASSET PROPERTY VALUE
                else if (refPropertyValueModel is ExternalAssetPropertyValueModel)
                {
                    if (CheckModelStillExists((refPropertyValueModel as ExternalAssetPropertyValueModel).Composite))
                    {
                        string strPropertyPath = (refPropertyValueModel as ExternalAssetPropertyValueModel).PropertyPath;
                        // The path "Name" is accepted without a definition lookup. Other paths are
                        // prefixed, so "Price" becomes "DomainComponent/Price", while an empty or
                        // blank path stays empty and passes when the definition exists.
                        if (strPropertyPath != "Name")
                        {
                            string strEffectivePropertyPath = String.IsNullOrWhiteSpace(strPropertyPath) ? "" : "DomainComponent/" + strPropertyPath;

                            if (!CheckCompositeDefinesProperty((refPropertyValueModel as ExternalAssetPropertyValueModel).Composite, strEffectivePropertyPath))
                            {
                                strErrorMessage = c_strInvalidValueInterfaceAssetProperty.Replace("%NAME%", (refPropertyValueModel as ExternalAssetPropertyValueModel).Composite.Name);
                                return false;
                            }
                        }

                        return true;
                    }
                    else
                    {
                        if ((refPropertyValueModel as ExternalAssetPropertyValueModel).Composite != null)
                        {
                            strErrorMessage = c_strInvalidValueInterfaceAssetWithName.Replace("%NAME%", (refPropertyValueModel as ExternalAssetPropertyValueModel).Composite.Name);
                        }
                        else
                        {
                            strErrorMessage = c_strInvalidValueInterfaceAsset;
                        }

                        return false;
                    }
                }
                else if (refPropertyValueModel is BindingPropertyValueModel)
                {
                    string strBindingPath = (refPropertyValueModel as BindingPropertyValueModel).PropertyPath;
                    // Outside a template context a binding value is always invalid. Inside one,
                    // only paths starting with "DomainComponent" are resolved against an external
                    // asset, and other paths, including a missing one, pass.
                    if (refVisualContext is TemplateContext)
                    {
                        if ((strBindingPath != null) && strBindingPath.StartsWith("DomainComponent"))
                        {
                            ExternalAssetModel refExternalAssetUsed = null;

                            // Resolves the binding path against the template context. The returned
                            // property reference is released under its tag; the out parameter
                            // names the external asset the path was resolved through, if any.
                            var refProperty = m_refServicesLocator.Resolve<IDesignCompositeManager>().GetExternalAssetProperty("MoCl_IVV", refVisualContext as TemplateContext, out refExternalAssetUsed, strBindingPath);
                            if (refProperty != null)
                            {
                                refProperty.RemoveReference("MoCl_IVV");

                                if (refExternalAssetUsed != null)
                                {
                                    if (!CheckModelStillExists(refExternalAssetUsed))
                                    {
                                        strErrorMessage = c_strInvalidValueInterfaceAssetWithName.Replace("%NAME%", refExternalAssetUsed.Name);
                                        return false;
                                    }

                                    return true;
                                }
                                else
                                {
                                    strErrorMessage = c_strInvalidValueInterfaceAsset;
                                    return false;
                                }
                            }
                            else if (refExternalAssetUsed != null)
                            {
                                strErrorMessage = c_strInvalidValueInterfaceAssetProperty.Replace("%NAME%", refExternalAssetUsed.Name);
                                return false;
                            }
                            else
                            {
                                // Neither a property nor an asset was found; the value is invalid
                                // with an empty reason, so the final message holds only the prefix
                                // and the deletion phrase.
                                return false;
                            }
                        }

                        return true;
                    }

                    return false;
                }
                else if (refPropertyValueModel is ResourcePropertyValueModel)
                {
                    // Resource and CMS resource values both report the same message when their
                    // target is deprecated or null.
                    if (!CheckModelStillExists((refPropertyValueModel as ResourcePropertyValueModel).Resource))
                    {
                        strErrorMessage = c_strInvalidValueResource;
                        return false;
                    }

                    return true;
                }
                else if (refPropertyValueModel is CMSResourcePropertyValueModel)
                {
                    if (!CheckModelStillExists((refPropertyValueModel as CMSResourcePropertyValueModel).CMSResource))
                    {
                        strErrorMessage = c_strInvalidValueResource;
                        return false;
                    }

                    return true;
                }
                else if (refPropertyValueModel is ConvertedPropertyValueModel)
                {
                    ConvertedPropertyValueModel refConvertedPropertyValueModel = refPropertyValueModel as ConvertedPropertyValueModel;

                    // A converted value passes only if every converter parameter passes; the first
                    // failure decides the message.
                    foreach (ServiceParameterModel refParameter in refConvertedPropertyValueModel.Parameters)
                    {
                        if (!IsParameterValid(refVisualContext, refParameter.Parameter, out strErrorMessage))
                        {
                            strErrorMessage = c_strInvalidConverterParameter + strErrorMessage;
                            return false;
                        }
                    }

                    return true;
                }

                return true;
            }

            return false;
        }
        #endregion

        #region UTILS
        /// <summary>
        /// True only for a non-null model that is not in the deprecated set, so null always counts
        /// as no longer present.
        /// </summary>
        private bool CheckModelStillExists(AbstractModel refModel)
        {
            if (refModel != null)
            {
                if ((m_mapDeprecatedModels == null) || !m_mapDeprecatedModels.ContainsKey(refModel))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Checks through the composite's definition whether a binding path is declared. The
        /// definition is fetched under the tag "MoCl_CCoDP" and released under the same tag. An
        /// empty path is valid whenever a definition exists, and a missing definition makes the
        /// check fail.
        /// </summary>
        private bool CheckCompositeDefinesProperty(CompositeModel refCompositeModel, string strPropertyName)
        {
            try
            {
                // GET DEFINITION VM
                bool bIsValid = false;
                var refMCVM_CompositeDef = m_refServicesLocator.Resolve<IDesignCompositeManager>().GetDesignCompositeDefinition(refCompositeModel, "MoCl_CCoDP");

                if (refMCVM_CompositeDef != null)
                {
                    if (String.IsNullOrEmpty(strPropertyName))
                    {
                        bIsValid = true;
                    }
                    else
                    {
                        // CHECK PROPERTY PATH BINDING
                        var refMCVM_Property = refMCVM_CompositeDef.GetPropertyDefinitionForBindingPath(strPropertyName, "MoCl_CCoDP_2");

                        if (refMCVM_Property != null)
                        {
                            bIsValid = true;
                            // The definition found for the path is needed only to confirm it
                            // exists, so its reference is released straight away.
                            refMCVM_Property.RemoveReference("MoCl_CCoDP_2");
                        }
                    }

                    refMCVM_CompositeDef.RemoveReference("MoCl_CCoDP");
                }

                return bIsValid;
            }
            catch (Exception refE)
            {
                SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(null, "Error getting definition from model : " + refCompositeModel.Name, refE, ServicesLocator.Interfaces.Logger.IFWLogPriority.High);

                return refCompositeModel is ExternalAssetModel;
            }
        }

        #endregion

        #region STRINGS
        /// <summary>
        /// Message parts joined in the order prefix, deletion phrase, reason; "%NAME%" is replaced
        /// with a composite or model name before use.
        /// </summary>
        protected static string c_strCompositeName = "[%NAME%] ";
        protected static string c_strPropertyDeleted = "A property is no more bound. ";
        protected static string c_strActionDeleted = "An action has been deleted. ";
        protected static string c_strTriggerDeleted = "A trigger has been deleted. ";
        protected static string c_strInvalidActionTarget = "The action target is invalid. ";
        protected static string c_strInvalidActionParameter = "An action parameter is invalid. ";
        protected static string c_strInvalidConverterParameter = "A converter parameter is invalid. ";
        protected static string c_strInvalidTriggerParameter = "A trigger parameter is invalid. ";
        protected static string c_strTriggerWithoutActions = "The trigger doesn't define any action. ";
        protected static string c_strInvalidValueVisual = "It is bound to an Asset that does not exists anymore. ";
        protected static string c_strInvalidValueVisualWithName = "It is bound to the Asset %NAME% that does not exists anymore. ";
        protected static string c_strInvalidValueInterfaceAsset = "It is bound to an Interface asset that does not exists anymore. ";
        protected static string c_strInvalidValueInterfaceAssetWithName = "It is bound to the Interface asset %NAME% that does not exists anymore. ";
        protected static string c_strInvalidValueResource = "It is bound to a Resource that does not exists anymore. ";
        protected static string c_strInvalidValueVisualProperty = "It is bound to property of Asset %NAME% that does not exist anymore. ";
        protected static string c_strInvalidValueInterfaceAssetProperty = "It is bound to property of Interface asset %NAME% that does not exist anymore. ";

        #endregion
    }
}
