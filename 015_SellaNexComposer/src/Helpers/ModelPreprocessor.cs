/*
 * Rewrites template bindings whose path starts with "view/rootvisual" into direct references to
 * visuals, changing the given presentation model in place. The constructor stores the model and
 * then walks it: the presentation, its spaces and their layer collections, each collection's item
 * providers with the assets and collections they reach, and the external assets. For every
 * composite it visits properties and trigger attachments. Property values, comparison operands,
 * local invoke-service targets and value parameters all pass through ConsolidatePreProcessedValue,
 * and whatever it returns is written back. ProcessingResult only holds a list of action strings.
 */
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Conditions;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Visuals;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Model.Targets;

namespace SellaNex.Composer.Helpers
{
    /// <summary>
    /// All work runs from the constructor, and the objects inside the model it was given are
    /// changed directly; afterwards the instance only exposes that same model.
    /// </summary>
    public class ModelPreprocessor
    {
        private PresentationModel m_refPresentationModel;

        public PresentationModel PresentationModel
        {
            get { return m_refPresentationModel; }
            private set
            {
                if (m_refPresentationModel != value &&
                   value == null)
                    m_refPresentationModel = value;

                m_refPresentationModel = value;
            }
        }

        public ModelPreprocessor(PresentationModel refProcessedComposite)
        {
            // The model must be stored before the walk starts, because
            // ConsolidatePreProcessedValue looks visuals up through PresentationModel. In the
            // branch that checks it for null, a null model leaves bindings unchanged.
            PresentationModel = refProcessedComposite;
            PreProcessPresentation(refProcessedComposite);
        }

        protected void PreProcessPresentation(PresentationModel refPresentationModel)
        {
            // The presentation is itself a composite, so its own properties and attachments are
            // handled before its spaces.
            PreProcessComposite(refPresentationModel);

            foreach (SpaceModel refSpaceModel in refPresentationModel.Spaces)
            {
                PreProcessSpace(refSpaceModel);
            }

            foreach (var refExternalAssetModel in refPresentationModel.ExternalAssets)
            {
                PreProcessExternalAsset(refExternalAssetModel);
            }
        }

        protected void PreProcessSpace(SpaceModel refSpaceModel)
        {
            PreProcessComposite(refSpaceModel);

            foreach (var refLayerModel in refSpaceModel.Layers)
            {
                // Each layer is treated as a collection, so this recurses through providers into
                // nested assets and collections.
                PreProcessCollection(refLayerModel);
            }
        }

        #region Assets part
        protected void PreProcessAsset(AssetModel refAssetModel)
        {
            PreProcessComposite(refAssetModel);
        }

        protected void PreProcessCollection(CollectionModel refCollectionModel)
        {
            PreProcessComposite(refCollectionModel);

            foreach (CollectionItemProviderModel refCollectionItemProvider in refCollectionModel.Providers)
            {
                PreProcessProvider(refCollectionModel, refCollectionItemProvider);
            }
        }
        #endregion

        #region External assets part
        protected void PreProcessExternalAsset(ExternalAssetModel refExternalAssetModel)
        {
            PreProcessComposite(refExternalAssetModel);
        }
        #endregion

        protected void PreProcessComposite(CompositeModel refCompositeModel)
        {
            // Only visual models carry a context; other composites pass null, which makes
            // ConsolidatePreProcessedValue return every value unchanged for them.
            var refVisualContext = refCompositeModel is VisualModel ?
                (refCompositeModel as VisualModel).VisualContext : null;

            foreach (var refProperty in refCompositeModel.Properties)
            {
                PreProcessProperty(refVisualContext, refProperty);
            }

            foreach (AttachmentModel refAttachmentModel in refCompositeModel.Attachments)
            {
                PreProcessAttachment(refVisualContext, refAttachmentModel);
            }
        }

        protected void PreProcessProvider(CollectionModel refOwningCollection, CollectionItemProviderModel refProvider)
        {
            // A visual provider wraps one visual; only assets and collections are descended into,
            // and any other kind of visual is not processed here.
            if (refProvider is VisualCollectionItemProviderModel)
            {
                var refVisualItem = (refProvider as VisualCollectionItemProviderModel).Visual;

                if (refVisualItem is AssetModel)
                {
                    PreProcessAsset(refVisualItem as AssetModel);
                }
                else if (refVisualItem is CollectionModel)
                {
                    PreProcessCollection(refVisualItem as CollectionModel);
                }
            }

            // A data source provider whose master is a visual property value also has the
            // composite that value points at processed, so bindings inside that composite get
            // rewritten too.
            if (refProvider is DataSourceCollectionItemProviderModel &&
                (refProvider as DataSourceCollectionItemProviderModel).Master is VisualPropertyValueModel)
            {
                var refTargetComposite = ((refProvider as DataSourceCollectionItemProviderModel).Master as VisualPropertyValueModel).Composite;

                if (refTargetComposite is AssetModel)
                {
                    PreProcessAsset(refTargetComposite as AssetModel);
                }
                else if (refTargetComposite is CollectionModel)
                {
                    PreProcessCollection(refTargetComposite as CollectionModel);
                }
            }
        }

        protected void PreProcessProperty(VisualContext refVisualContext, PropertyModel refProperty)
        {
            // The result is always assigned back; when nothing matched it is the same value
            // object, so the property is left as it was.
            refProperty.Value = ConsolidatePreProcessedValue(refVisualContext, refProperty.Value);
        }

        protected void PreProcessAttachment(VisualContext refVisualContext, AttachmentModel refAttachmentModel)
        {
            if (refAttachmentModel is TriggerModel)
            {
                var refTrigger = refAttachmentModel as TriggerModel;

                // A trigger may have no conditions list, and only comparison conditions have
                // operands that are processed. The trigger's actions are visited in either case.
                if (refTrigger.ConditionsList != null)
                {
                    foreach (var refCondition in refTrigger.ConditionsList.Conditions)
                    {
                        if (refCondition is ComparisonConditionModel)
                        {
                            var refComparisonCondition = refCondition as ComparisonConditionModel;

                            PreProcessParameter(refVisualContext, refComparisonCondition.LeftOperand);
                            PreProcessParameter(refVisualContext, refComparisonCondition.RightOperand);
                        }
                    }
                }

                foreach (ActionModel refActionModel in refTrigger.Actions)
                {
                    PreProcessAction(refVisualContext, refActionModel);
                }
            }
        }

        protected void PreProcessAction(VisualContext refVisualContext, ActionModel refAction)
        {
            if (refAction is InvokeServiceModel)
            {
                var refInvokeService = refAction as InvokeServiceModel;

                // Only local target references are rewritten, by replacing the reference's Target
                // value; other target kinds and null targets are left alone.
                if (refInvokeService.Target != null &&
                    refInvokeService.Target is LocalTargetReferenceModel)
                    (refInvokeService.Target as LocalTargetReferenceModel).Target =
                            ConsolidatePreProcessedValue(refVisualContext, (refInvokeService.Target as LocalTargetReferenceModel).Target);

                foreach (var refParameterModel in refInvokeService.Parameters)
                {
                    PreProcessParameter(refVisualContext, refParameterModel.Parameter);
                }
            }
        }

        protected void PreProcessParameter(VisualContext refVisualContext, AbstractParameterModel refParameterModel)
        {
            // Only value parameters hold a property value to rewrite; null and other parameter
            // kinds are skipped.
            if (refParameterModel != null &&
                refParameterModel is ValueParameterModel)
                (refParameterModel as ValueParameterModel).Value =
                        ConsolidatePreProcessedValue(refVisualContext, (refParameterModel as ValueParameterModel).Value);
        }

        /// <summary>
        /// A value is returned unchanged unless it is non-null, the context is a TemplateContext,
        /// and it is a binding whose path starts with "view/rootvisual", compared
        /// case-insensitively. Otherwise a new VisualPropertyValueModel is built that points at a
        /// visual found from the template's root visual.
        /// </summary>
        protected PropertyValueModel ConsolidatePreProcessedValue(VisualContext refVisualContext, PropertyValueModel refValue)
        {
            if (refValue != null &&
                refVisualContext != null &&
                refVisualContext is TemplateContext)
            {
                var refTemplateContext = refVisualContext as TemplateContext;

                if (refValue is BindingPropertyValueModel &&
                    (refValue as BindingPropertyValueModel).PropertyPath != null &&
                    (refValue as BindingPropertyValueModel).PropertyPath.ToLower(CultureInfo.InvariantCulture).StartsWith("view/rootvisual"))
                {
                    var refCurrentModel = refTemplateContext.RootVisual;
                    VisualModel refModelTarget = null;
                    string strModelPropertyPath = null;

                    var strBindingPath = (refValue as BindingPropertyValueModel).PropertyPath;

                    // binding path points directly to the root visual instance reference
                    if (strBindingPath.ToLower(CultureInfo.InvariantCulture) == "view/rootvisual")
                    {
                        // Because the comparison ignores case, "View/RootVisual" also lands here.
                        // A null property path means the reference is to the visual itself.
                        var refPropertyValueModel = new VisualPropertyValueModel();
                        refPropertyValueModel.Composite = refCurrentModel;
                        refPropertyValueModel.PropertyPath = null;

                        return refPropertyValueModel;
                    }
                    else
                    {
                        // binding path needs to find a relative target
                        var strRootName = "view/rootvisual/";
                        // The 16-character prefix is cut from the original string, so visual names
                        // keep their case. For example "view/rootvisual/Panel/Button/" becomes
                        // "Panel/Button" after the trailing separators are trimmed, and splitting
                        // on either slash gives ["Panel", "Button"].
                        strBindingPath = strBindingPath.Substring(strRootName.Length);
                        strBindingPath = strBindingPath.TrimEnd(new char[] { '/', '\\' });
                        var strRelativePath = strBindingPath.Split(new char[] { '/', '\\' });

                        // if target is a target reference model
                        if (refValue.Parent != null &&
                            refValue.Parent is TargetReferenceModel)
                        {
                            // relative path. Look in the parent visual model tree
                            if (!string.IsNullOrWhiteSpace(strBindingPath))
                            {
                                // Here every step is a visual name. Each lookup starts from the
                                // visual found by the previous step, and a name that is not found
                                // leaves refModelTarget null and stops the loop, so the result
                                // then has a null Composite.
                                var refRelativePathStepsList = strRelativePath.ToList();
                                refModelTarget = refCurrentModel;

                                // try to advance in the presentation visual tree
                                while (refRelativePathStepsList.Count() != 0)
                                {
                                    // A new empty list is passed on every lookup, and only the
                                    // first match is used when several visuals share a name.
                                    var refPreviousModel = PresentationModel.GetVisualByName(refModelTarget, refRelativePathStepsList.First(), new List<VisualModel>());

                                    refModelTarget = refPreviousModel.Select(item => item).FirstOrDefault();

                                    if (refModelTarget == null)
                                        break;

                                    refRelativePathStepsList.RemoveAt(0);
                                }

                                // A target reference points to a visual rather than a property, so
                                // this branch always returns a null property path.
                                strModelPropertyPath = null;

                                var refPropertyValueModel = new VisualPropertyValueModel();
                                refPropertyValueModel.Composite = refModelTarget;
                                refPropertyValueModel.PropertyPath = strModelPropertyPath;

                                return refPropertyValueModel;
                            }
                            else
                            {
                                // Reached when only separators follow the prefix, e.g.
                                // "view/rootvisual//", which trims to an empty path and so refers
                                // to the root visual.
                                var refPropertyValueModel = new VisualPropertyValueModel();
                                refPropertyValueModel.Composite = refCurrentModel;
                                refPropertyValueModel.PropertyPath = null;

                                return refPropertyValueModel;
                            }
                        }
                        else
                        {
                            // With no model to search, this branch falls through and the original
                            // binding is returned.
                            if (PresentationModel != null)
                            {
                                // the last two steps form the property path on the target visual
                                var refRelativePathStepsList = strRelativePath.ToList();
                                // For "view/rootvisual/Panel/Button/Fill/Color" the steps are
                                // [Panel, Button, Fill, Color]. The loop looks up Panel under the
                                // root and then Button under Panel, and stops once two steps are
                                // left, giving Button as the target and "Fill/Color" as the path.
                                refModelTarget = refCurrentModel;

                                // try to advance in the presentation visual tree
                                while (refRelativePathStepsList.Count() > 2)
                                {
                                    var refPreviousModel = PresentationModel.GetVisualByName(refModelTarget, refRelativePathStepsList.First(), new List<VisualModel>());

                                    refModelTarget = refPreviousModel.Select(item => item).FirstOrDefault();

                                    if (refModelTarget == null)
                                        break;

                                    refRelativePathStepsList.RemoveAt(0);
                                }


                                // A path is set only when exactly two steps remain. If a lookup
                                // failed with more than two left, or the path had fewer than two
                                // steps, the path stays null; e.g. "view/rootvisual/Width" gives
                                // the root visual with a null path.
                                if (refRelativePathStepsList.Count == 2)
                                {
                                    strModelPropertyPath = refRelativePathStepsList[0] + "/" + refRelativePathStepsList[1];
                                }

                                var refPropertyValueModel = new VisualPropertyValueModel();
                                refPropertyValueModel.Composite = refModelTarget;
                                refPropertyValueModel.PropertyPath = strModelPropertyPath;

                                return refPropertyValueModel;
                            }
                        }
                    }
                }
            }

            // Values that do not meet every condition above come back as the same reference that
            // was passed in.
            return refValue;
        }
    }

    /// <summary>
    /// The list is created in the constructor, so it starts empty and not null.
    /// </summary>
    public class ProcessingResult
    {
        public List<string> ProcessingActions { get; set; }

        public ProcessingResult()
        {
            ProcessingActions = new List<string>();
        }
    }
}
