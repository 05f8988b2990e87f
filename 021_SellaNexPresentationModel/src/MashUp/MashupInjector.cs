using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Resources;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.MashUp
{
    public class MashupInjector
    {
        /// <summary>
        /// Reference to the IIFWSservicesLocator this injector depends on.
        /// </summary>
        protected IIFWServicesLocator m_refServicesLocator;
        /// <summary>
        /// Processing context avaible ONLY from the beginning of injection until
        /// the end of it.
        /// <remarks>
        /// The purpose of this shared object is to expose the processing context 
        /// to others objects that needs to know it (but not made reference to the injector
        /// create the circular reference problem).
        /// This object MUST be used ONLY to access processing context, it CANNOT be used
        /// to modify anything...
        /// </remarks>
        /// </summary>
        public static MashupInjectorProcessingContext Context 
        { 
            get; 
            protected set; 
        }
        /// <summary>
        /// The mashup model that will be injected into a target model.
        /// </summary>
        public ModelsMashupModel ModelsMashup 
        { 
            get; 
            protected set; 
        }
        /// <summary>
        /// To replace root EXTERNAL ASSET mashups with their targets on injection...
        /// </summary>
        public bool ReplaceRootExternalAssetWithTargets
        { 
            get; 
            set; 
        }
        /// <summary>
        /// To replace root RESOURCE mashups with their targets on injection...
        /// </summary>
        public bool ReplaceRootResourceWithTargets
        { 
            get; 
            set; 
        }
        /// <summary>
        /// Injector option, object(s) can ignore the collection sibling option (collection
        /// object will always ignore this option).
        /// </summary>
        public bool IgnoreCollectionSibling
        { 
            get; 
            set; 
        }
        /// <summary>
        /// Callback to access the injected model...
        /// </summary>
        public FinalizeInjectedModel FinalizeInjectedModel
        {
            get;
            set;
        }
        /// <summary>
        /// Constructor of a mashup injector.
        /// </summary>
        /// <param name="refServicesLocator">
        /// Referencte to the IIFWServicesLocator this injector will depends on.
        /// </param>
        /// <param name="refModelsMashup">
        /// The mashup models this injector will injected into a target model.
        /// </param>
        public MashupInjector(IIFWServicesLocator refServicesLocator, ModelsMashupModel refModelsMashup)
        {
            this.m_refServicesLocator = refServicesLocator;
            this.ModelsMashup = refModelsMashup;
        }
        /// <summary>
        /// Method that inject the mashup in the given model (it's incidentally a context model...).
        /// <param name="refTarget">
        /// The target model concerned by the mashup page injection.
        /// </param>
        /// <param name="mapAliasesToReferences">
        /// Additionnal aliases>model mapping to give to the injector.
        /// </param>
        /// </summary>
        public List<AbstractModel> Inject(AbstractModel refTarget, Dictionary<String, AbstractModel> mapAliasesToReferences = null)
        {
            List<AbstractModel> listRootsInjected = new List<AbstractModel>();
            try
            {
                SpaceModel refCurrentSpace = refTarget.FindAncestor<SpaceModel>(true);
                if (refCurrentSpace != null)
                {
                    if (mapAliasesToReferences == null)
                        mapAliasesToReferences = new Dictionary<String, AbstractModel>();
                    // This overwrites any caller entry under "CURRENT_SPACE" and writes into the
                    // caller's own dictionary when one was passed in. No entry is added when the
                    // target has no SpaceModel ancestor.
                    mapAliasesToReferences["CURRENT_SPACE"] = refCurrentSpace;
                }

                // Context is static, so only one injection can safely run at a time. It keeps
                // pointing at the last injection after this method returns.
                Context = new MashupInjectorProcessingContext(this.ModelsMashup, refTarget, mapAliasesToReferences, 
                                this.ReplaceRootExternalAssetWithTargets, this.ReplaceRootResourceWithTargets);
                // Re-Organize "roots" mashup.
                // NOTE : Reorganize roots list in order to necessary mashup items for other mashup item is available.
                List<MashupItemModel> orderedRootList = (from item in this.ModelsMashup.Roots where item is MashupExternalConvertersModel 
                                                          select item).ToList();
                orderedRootList.AddRange(from item in this.ModelsMashup.Roots where item is MashupSharedContractModel 
                                          select item);
                orderedRootList.AddRange(from item in this.ModelsMashup.Roots where item is MashupExternalAssetModel 
                                          select item);
                orderedRootList.AddRange(from item in this.ModelsMashup.Roots where !(item is MashupExternalConvertersModel || 
                                                                                      item is MashupExternalAssetModel || 
                                                                                      item is MashupSharedContractModel)
                                                                               select item);

                // Finalize items to be merged or injected before processing them.
                foreach (MashupItemModel itemMashupRootModel in orderedRootList)
                {
                    //process the alias merge or injection 
                    if (Context.HasToBeMergedToAlias(itemMashupRootModel) ||
                            Context.HasToBeInject(itemMashupRootModel))
                    {
                        // ProcessedMashupItem is set only while a single root is being finalized
                        // and the callback runs. It is cleared afterwards so no later step sees a
                        // stale item.
                        Context.ProcessedMashupItem = itemMashupRootModel;
                        itemMashupRootModel.FinalizeMashupInjectorProcessing(Context);
                        if (this.FinalizeInjectedModel != null)
                            this.FinalizeInjectedModel(itemMashupRootModel);
                        Context.ProcessedMashupItem = null;
                    }
                }

                // This second pass runs only after every root has been finalized by the first
                // pass, so no root is merged or injected while another is still unfinalized.
                foreach (MashupItemModel itemMashupRootModel in orderedRootList)
                {
                    //process the alias merge.
                    if (Context.HasToBeMergedToAlias(itemMashupRootModel))
                    {
                        // The alias is looked up without a check. A missing key throws here, and
                        // the catch below then empties the whole result.
                        this.MergeMashupRootToAlias(itemMashupRootModel, mapAliasesToReferences[itemMashupRootModel.ContextAlias]);
                    }
                    // NOTE : Roots are *SPECIAL* case, they don't have/need any target informations
                    //        BUT they need an "injector logic" to be injected into the target.
                    else if (Context.HasToBeInject(itemMashupRootModel))
                    {
                        if (itemMashupRootModel is MashupContainableVisualModel)
                            listRootsInjected.Add(this.InjectContainableVisual(itemMashupRootModel as MashupContainableVisualModel, refTarget));

                        else if (itemMashupRootModel is MashupSpaceModel)
                            listRootsInjected.Add(this.InjectSpace(itemMashupRootModel as MashupSpaceModel, refTarget));

                        else if (itemMashupRootModel is MashupExternalConvertersModel)
                            listRootsInjected.Add(this.InjectExternalConverters(itemMashupRootModel as MashupExternalConvertersModel, refTarget));

                        else if (itemMashupRootModel is MashupExternalAssetModel)
                            listRootsInjected.Add(this.InjectExternalAsset(itemMashupRootModel as MashupExternalAssetModel, refTarget));

                        else if (itemMashupRootModel is MashupSharedContractModel)
                            listRootsInjected.Add(this.InjectSharedContract(itemMashupRootModel as MashupSharedContractModel, refTarget));

                        else if (itemMashupRootModel is MashupResourceModel)
                            listRootsInjected.Add(this.InjectResource(itemMashupRootModel as MashupResourceModel, refTarget));

                        else if (itemMashupRootModel is MashupSequenceModel)
                            listRootsInjected.Add(this.InjectSequence(itemMashupRootModel as MashupSequenceModel, refTarget));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure discards the list of injected roots and is logged, but it does not
                // undo roots already added to the target, so the model may be left partly changed
                // while the caller gets an empty list. Context is not reset here either.
                listRootsInjected.Clear();
                SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(m_refServicesLocator, "[MashupInjector.Inject] Error while injecting the mashup.", ex);
            }
            return listRootsInjected;
        }

        protected void MergeMashupRootToAlias(MashupItemModel refMashupItemModel, AbstractModel refItemModel)
        {
            // Only composite mashups are merged; any other root that is routed to an alias is
            // silently ignored. If the alias does not resolve to a CompositeModel, refTarget is
            // null and this throws.
            if (refMashupItemModel is MashupCompositeModel)
            {
                MashupCompositeModel refMashupCompositeModel = refMashupItemModel as MashupCompositeModel;
                CompositeModel refTarget = refItemModel as CompositeModel;
                CompositeModel refSource = refMashupCompositeModel.Composite;

                // A source property replaces the target property that has the same Name and Type.
                // If the name matches but the type differs, both are kept. Clones are made with
                // the target's services locator so the source composite is never shared.
                foreach (PropertyModel refProperty in refSource.Properties)
                {
                    PropertyModel refToRemove = refTarget.Properties.FirstOrDefault(item => item.Name == refProperty.Name && item.Type == refProperty.Type);
                    if (refToRemove != null)
                        refTarget.Properties.Remove(refToRemove);
                    refTarget.Properties.Add(refProperty.Clone(refTarget.ServicesLocator) as PropertyModel);
                }
                // Attachments are always appended, never matched against existing ones, so merging
                // the same mashup twice duplicates them.
                foreach (AttachmentModel refAttachmentModel in refSource.Attachments)
                {
                    refTarget.Attachments.Add(refAttachmentModel.Clone(refTarget.ServicesLocator) as AttachmentModel);
                }
            }
        }

        #region Mashup roots injector methods...
        /// <summary>
        /// Inject a containable visual into the target.
        /// </summary>
        protected ContainableVisualModel InjectContainableVisual(MashupContainableVisualModel refMashupContainableVisualModel, AbstractModel refTargetModel)
        {
            CollectionModel refTargetCollection = null;
            // A named layer in the enclosing space takes precedence over every target-type rule
            // below. The layer name is matched case-insensitively, for example "middle" matches
            // "Middle".
            if (!string.IsNullOrWhiteSpace(refMashupContainableVisualModel.TargetLayer) && refTargetModel != null)
            {
                //See in is the target layer is found in the space of the target.
                SpaceModel refTargetSpace = refTargetModel.FindAncestor<SpaceModel>(true);
                if (refTargetSpace != null)
                {
                    refTargetCollection = (from item in refTargetSpace.Layers where item.Name.ToLower() == refMashupContainableVisualModel.TargetLayer.ToLower() 
                                            select item).FirstOrDefault();
                }
            }
            if (refTargetCollection == null)
            {
                // A data-source provider does not take a collection entry. The visual becomes its
                // Master, wrapped in a non-binding property value.
                if (refTargetModel is DataSourceCollectionItemProviderModel)
                {
                    ContainableVisualModel refContainableVisualModel = refMashupContainableVisualModel.Composite as ContainableVisualModel;
                    // The mashup's Composite is cleared before the visual is reattached, so the
                    // mashup no longer owns the instance that now belongs to the target.
                    refMashupContainableVisualModel.Composite = null;

                    VisualPropertyValueModel refVisualPropertyValueModel = new VisualPropertyValueModel()
                    {
                        IsBinding = false,
                        ServicesLocator = m_refServicesLocator
                    };
                    (refTargetModel as DataSourceCollectionItemProviderModel).Master = refVisualPropertyValueModel;
                    refVisualPropertyValueModel.Composite = refContainableVisualModel;

                    return refContainableVisualModel;
                }
                else if (refTargetModel is CollectionModel)
                {
                    // When the option is set and not overridden by IgnoreCollectionSibling, the
                    // visual goes into the nearest enclosing collection instead of the target
                    // collection. If there is no such ancestor, the target collection itself is
                    // kept.
                    if (refMashupContainableVisualModel.CreateAsCollectionSibling && !this.IgnoreCollectionSibling)
                    {
                        // NOTE : Try to find a "collection"-ancestor of the current target, and update
                        //        it has current target if one found (if none found there is no update for refTargetModel).
                        CollectionModel refParent = refTargetModel.FindAncestor<CollectionModel>(false);
                        if (refParent != null)
                            refTargetModel = refParent;
                    }
                    refTargetCollection = refTargetModel as CollectionModel;
                }
                else if (refTargetModel is SpaceModel)
                {
                    // Here the layer name must be exactly "Middle", unlike the case-insensitive
                    // match above.
                    refTargetCollection = (refTargetModel as SpaceModel).Layers.Where(item => item.Name == "Middle").FirstOrDefault();
                }
                else if (refTargetModel is ContainableVisualModel)
                {
                    // The visual is added beside the target, in its nearest enclosing collection.
                    refTargetCollection = refTargetModel.FindAncestor<CollectionModel>(false);
                }
            }
            if (refTargetCollection != null)
            {
                VisualCollectionItemProviderModel refVisualCollectionItemProviderModel = new VisualCollectionItemProviderModel();
                ContainableVisualModel refContainableVisual = refMashupContainableVisualModel.Composite as ContainableVisualModel;
                refMashupContainableVisualModel.Composite = null;
                refVisualCollectionItemProviderModel.Visual = refContainableVisual;
                refTargetCollection.Providers.Add(refVisualCollectionItemProviderModel);

                return refContainableVisual;
            }
            else 
                throw new Exception("Cannot inject visual");
        }

        protected SpaceModel InjectSpace(MashupSpaceModel refMashupSpaceModel, AbstractModel refTargetModel)
        {
            // This assumes the target lies under a PresentationModel. With no such ancestor the
            // call throws and the injection fails as a whole. The same holds for the other root
            // injectors below.
            PresentationModel refPresentationModel = refTargetModel.FindAncestor<PresentationModel>(true);
            SpaceModel refSpaceModel = refMashupSpaceModel.Composite as SpaceModel;
            refMashupSpaceModel.Composite = null;

            refPresentationModel.Spaces.Add(refSpaceModel);
            // A space already referenced by an injected sequence is not queued again, which keeps
            // it from appearing twice in the presentation's sequence.
            if (!Context.IsSpaceInInjectedSequence(refSpaceModel))
                refPresentationModel.Sequence.Items.Add(new SpaceSequenceItemModel(this.m_refServicesLocator, refSpaceModel));
            
            return refSpaceModel;
        }

        protected ExternalConvertersModel InjectExternalConverters(MashupExternalConvertersModel refMashupExternalConvertersModel, AbstractModel refTargetModel)
        {
            PresentationModel refPresentationModel = refTargetModel.FindAncestor<PresentationModel>(true);
            ExternalConvertersModel refExternalConvertersModel = refMashupExternalConvertersModel.Composite as ExternalConvertersModel;
            refMashupExternalConvertersModel.Composite = null;

            refPresentationModel.Converters.Add(refExternalConvertersModel);
            
            return refExternalConvertersModel;
        }

        protected ExternalAssetModel InjectExternalAsset(MashupExternalAssetModel refMashupExternalAssetModel, AbstractModel refTargetModel)
        {
            PresentationModel refPresentationModel = refTargetModel.FindAncestor<PresentationModel>(true);
            ExternalAssetModel refExternalAssetModel = refMashupExternalAssetModel.Composite as ExternalAssetModel;
            refMashupExternalAssetModel.Composite = null;

            refPresentationModel.ExternalAssets.Add(refExternalAssetModel);
            
            return refExternalAssetModel;
        }

        protected ContractModel InjectSharedContract(MashupSharedContractModel refMashupSharedContractModel, AbstractModel refTargetModel)
        {
            PresentationModel refPresentationModel = refTargetModel.FindAncestor<PresentationModel>(true);
            ContractModel refSharedContractModel = refMashupSharedContractModel.Composite as ContractModel;
            refMashupSharedContractModel.Composite = null;

            refPresentationModel.Contracts.Add(refSharedContractModel);
            
            return refSharedContractModel;
        }

        protected ResourceModel InjectResource(MashupResourceModel refMashupResourceModel, AbstractModel refTargetModel)
        {
            PresentationModel refPresentationModel = refTargetModel.FindAncestor<PresentationModel>(true);
            // Resources and sequences are held in Resource and Sequence rather than Composite.
            // They are detached in the same way, so ownership passes to the presentation.
            ResourceModel refResourceModel = refMashupResourceModel.Resource;
            refMashupResourceModel.Resource = null;

            refPresentationModel.Resources.Add(refResourceModel);
            
            return refResourceModel;
        }

        protected SequenceModel InjectSequence(MashupSequenceModel refMashupSequenceModel, AbstractModel refTargetModel)
        {
            PresentationModel refPresentationModel = refTargetModel.FindAncestor<PresentationModel>(true);
            SequenceModel refSequenceModel = refMashupSequenceModel.Sequence;
            refMashupSequenceModel.Sequence = null;

            refPresentationModel.Sequence.Items.Add(refSequenceModel);

            return refSequenceModel;
        }
        #endregion
    }
}
