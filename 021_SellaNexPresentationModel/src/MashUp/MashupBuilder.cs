using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Presentation.Model.Common;
using SellaNex.Assets.Bindings.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Dependencies;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Services.Bindings;
using SellaNex.Presentation.Model.Helpers;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Common.Services;

namespace SellaNex.Presentation.Model.MashUp
{
    /// <summary>
    /// This class creates a mashup presentation from a list of Presentation Model items
    /// </summary>
    /// <example>
    /// Usage :
    /// MashupBuilder builder = new MashupBuilder(refServicesLocator);
    /// ModelsMashupModel modelsMashup = builder.Generate(rootItems);
    /// </example>
    public class MashupBuilder
    {
        #region Members

        /// <summary>
        /// Reference to services locator
        /// </summary>
        protected IIFWServicesLocator m_refServicesLocator;

        #endregion // Members

        #region Properties

        /// <summary>
        /// Access to the current mashup processing context
        /// </summary>
        public static MashupBuilderProcessingContext Context
        {
            get;
            protected set;
        }

        /// <summary>
        /// Determines if we should add unreferenced item as dependencies in the mashup presentation
        /// </summary>
        /// <remarks>
        /// By default we replace references to models that were not retrieved by their clones
        /// </remarks>
        public bool AddDependenciesForUnreferencedItems
        {
            get;
            set;
        }

        /// <summary>
        /// Determines if we should mashup unreferenced resources by including them to the mashup roots
        /// </summary>
        /// <remarks>
        /// By default, unreferenced resources are replaced by their clone in mashup resources defined by references during binding comparison
        /// </remarks>
        public bool MashupUnreferencedResources
        {
            get;
            set;
        }

        /// <summary>
        /// Determines if we should mashup unreferenced external assets by including them to the mashup roots
        /// </summary>
        /// <remarks>
        /// By default, unreferenced external assets are replaced by their clone in mashup resources defined by references during binding comparison
        /// </remarks>
        public bool MashupUnreferencedExternalAssets
        {
            get;
            set;
        }

        /// <summary>
        /// Determines if we should mashup the unreferenced space of the current models
        /// </summary>
        /// <remarks>
        /// Enabling this flag allow the mashup presentation to have the same origin space as the current models
        /// </remarks>
        public bool MashupCurrentSpaceReference
        {
            get;
            set;
        }

        #endregion // Properties

        #region Implementation

        /// <summary>
        /// MashupBuilder constructor
        /// </summary>
        /// <param name="refServicesLocator">Reference to the local service locator</param>
        public MashupBuilder(IIFWServicesLocator refServicesLocator)
        {
            m_refServicesLocator = refServicesLocator;
        }

        /// <summary>
        /// Mashup a set of presentation views to an model optimized to regroup sharable presentation items and
        /// include dependencies for unmatched resources or composites.
        /// </summary>
        /// <param name="lstRootModels">List of visuals to mashup</param>
        /// <remarks>
        /// This function is based on the assumption that the list of visuals shares a same presentation context.
        /// That means that neither external modifications nor services locators have to be replaced when manipunating them
        /// </remarks>
        public ModelsMashupModel Generate(List<AbstractModel> lstRootModels)
        {
            ModelsMashupModel result = new ModelsMashupModel();

            // Filter models to only keep Composites, Sequences and Resources
            lstRootModels = lstRootModels.Where(item => (item is CompositeModel || item is SequenceModel || item is ResourceModel)).ToList();

            // Registrer original presentation Experience Studio ID if possible
            if (m_refServicesLocator.HasService<IIFWRuntimeService>())
            {
                IIFWRuntimeService refService = m_refServicesLocator.Resolve<IIFWRuntimeService>();
                if (refService is IPlayerRuntimeStatusService)
                {
                    result.OriginalLocalPath = (refService as IPlayerRuntimeStatusService).GetAbsoluteRuntimeLocalPath();
                    result.OriginalDataPath = (refService as IPlayerRuntimeStatusService).GetAbsoluteRuntimeDataPath();
                }
            }
            if (m_refServicesLocator.HasService<IPresentationModelService>())
            {
                result.OriginalXpId = m_refServicesLocator.Resolve<IPresentationModelService>().PresentationModel.Id;
            }

            // Initialize builder context
            Context = new MashupBuilderProcessingContext(m_refServicesLocator);
            Context.AddDependenciesForUnreferencedItems = this.AddDependenciesForUnreferencedItems;
            Context.MashupUnreferencedResources = this.MashupUnreferencedResources;
            Context.MashupUnreferencedExternalAssets = this.MashupUnreferencedExternalAssets;

            // Work from a set clone of the models
            List<AbstractModel> contextList = lstRootModels.Select(item => (item.Clone(null) as AbstractModel)).ToList();
            Context.PendingMashupRootCandidates.AddRange(contextList);

            // Create mashup roots by cloning the root models
            int iRootId = 0;
            // Every root that gets an id is named mashup_root_ followed by a running counter, for
            // example mashup_root_0, mashup_root_1. External converters, external assets,
            // contracts, resources and sequences do not use the counter.
            string strRootIdBase = "mashup_root_";

            // Add a space reference only if the flag is raised and if there's a single space reference over all the models
            if(MashupCurrentSpaceReference)
            {
                // Items whose space ancestor is null still add a null entry to the distinct list.
                // A mix of spaces, or some items without a space, makes the count differ from one,
                // and then no reference is added.
                List<SpaceModel> references = lstRootModels.OfType<VisualModel>().Select(item => item.FindAncestor<SpaceModel>(true)).Distinct().ToList();
                if (references.Count() == 1 && references.First() != null)
                {
                    SpaceModel currentSpace = references.First();
                    // When the space itself is one of the roots, it is mashed up as a normal root,
                    // so a bare reference would duplicate it.
                    if (lstRootModels.Contains(currentSpace) == false)
                    {
                        SpaceModel reference = new SpaceModel()
                        {
                            Name = currentSpace.Name
                        };
                        // RegisterMashupCloneForModel stores only CompositeModel and ResourceModel
                        // keys. If SpaceModel did not pass that check, this registration would do
                        // nothing.
                        Context.RegisterMashupCloneForModel(currentSpace, reference);

                        result.Roots.Add(new MashupSpaceModel()
                        {
                            Name = strRootIdBase + (iRootId++).ToString(),
                            Composite = reference,
                            OriginalAbsolutePath = currentSpace.GetFullPath(),
                            ContextAlias = "CURRENT_SPACE"
                        });
                    }
                }
            }
            // Roots can enqueue more candidates while being built or finalized, through
            // ProcessPropertyValue adding unreferenced spaces, resources, external assets or
            // contracts. The loop therefore repeats until a pass adds nothing, so clones found
            // while processing one generation are mashed up in the next.
            while (Context.PendingMashupRootCandidates.Count() != 0)
            {
                // Taking a copy and clearing the shared list before processing means candidates
                // added during this pass go into a fresh list. They wait for the next iteration
                // and never change the collection being enumerated here.
                List<AbstractModel> pendingCandidates = Context.PendingMashupRootCandidates.ToList();
                Context.PendingMashupRootCandidates.Clear();

                // Create mashup objects
                foreach (AbstractModel item in pendingCandidates)
                {
                    // The order of these checks matters wherever the types inherit from each
                    // other: the first matching branch wins. A candidate that matches none of them
                    // gets no mashup object but is still finalized.
                    if (item is AssetModel)
                    {
                        string strId = strRootIdBase + (iRootId++).ToString();
                        MashupAssetModel mashupAsset = new MashupAssetModel(strId, Context, item as AssetModel);
                        result.Roots.Add(mashupAsset);
                    }
                    else if (item is CollectionModel)
                    {
                        string strId = strRootIdBase + (iRootId++).ToString();
                        MashupCollectionModel mashupCollection = new MashupCollectionModel(strId, Context, item as CollectionModel);
                        result.Roots.Add(mashupCollection);
                    }
                    else if (item is SpaceModel)
                    {
                        string strId = strRootIdBase + (iRootId++).ToString();
                        MashupSpaceModel mashupSpace = new MashupSpaceModel(strId, Context, item as SpaceModel);
                        result.Roots.Add(mashupSpace);
                    }
                    else if (item is ExternalConvertersModel)
                    {
                        MashupExternalConvertersModel mashupExternalConverters = new MashupExternalConvertersModel(item as ExternalConvertersModel);
                        result.Roots.Add(mashupExternalConverters);
                    }
                    else if (item is ExternalAssetModel)
                    {
                        MashupExternalAssetModel mashupExternalAsset = new MashupExternalAssetModel(item as ExternalAssetModel);
                        result.Roots.Add(mashupExternalAsset);
                    }
                    else if (item is ContractModel)
                    {
                        MashupSharedContractModel mashupSharedContract = new MashupSharedContractModel(item as ContractModel);
                        result.Roots.Add(mashupSharedContract);
                    }
                    else if (item is ResourceModel)
                    {
                        MashupResourceModel mashupResource = new MashupResourceModel(item as ResourceModel);
                        result.Roots.Add(mashupResource);
                    }
                    else if (item is SequenceModel)
                    {
                        MashupSequenceModel mashupSequence = new MashupSequenceModel(item as SequenceModel);
                        result.Roots.Add(mashupSequence);
                    }
                }

                // Finish processing
                foreach(AbstractModel item in pendingCandidates)
                {
                    item.FinalizeMashupBuilderProcessing(Context);
                }
            }

            // The context is static and reset only here. An exception before this point leaves it
            // set, and two Generate calls running at the same time would share and overwrite it.
            Context = null;
            return result;
        }

        #endregion // Implementation
    }

    /// <summary>
    /// Defines a mashup processing context that contains information about models that are at the grain of the mashup (models that are referenced)
    /// </summary>
    public class MashupBuilderProcessingContext
    {
        #region Internals

        /// <summary>
        /// Maps a model to the mashup clone it is associated to
        /// </summary>
        public Dictionary<AbstractModel, AbstractModel> m_mapModelToClone = new Dictionary<AbstractModel, AbstractModel>();

        /// <summary>
        /// Maps a mashup model clone to its origin
        /// </summary>
        public Dictionary<AbstractModel, AbstractModel> m_mapCloneToModel = new Dictionary<AbstractModel, AbstractModel>();

        #endregion // Internals

        #region Members

        /// <summary>
        /// Reference to services locator
        /// </summary>
        protected IIFWServicesLocator m_refServicesLocator;

        #endregion // Members

        #region Properties

        /// <summary>
        /// Determines if we should add unreferenced item as dependencies in the mashup presentation
        /// </summary>
        /// <remarks>
        /// By default we replace references to models that were not retrieved by their clones
        /// </remarks>
        public bool AddDependenciesForUnreferencedItems
        {
            get;
            set;
        }

        /// <summary>
        /// Determines if we should mashup unreferenced resources by including them to the mashup roots
        /// </summary>
        /// <remarks>
        /// By default, unreferenced resources are replaced by their clone in mashup resources defined by references during binding comparison
        /// </remarks>
        public bool MashupUnreferencedResources
        {
            get;
            set;
        }

        /// <summary>
        /// Determines if we should mashup unreferenced external assets by including them to the mashup roots
        /// </summary>
        /// <remarks>
        /// By default, unreferenced external assets are replaced by their clone in mashup resources defined by references during binding comparison
        /// </remarks>
        public bool MashupUnreferencedExternalAssets
        {
            get;
            set;
        }

        /// <summary>
        /// List of pending mashup root candidates that are waiting to be processed
        /// </summary>
        public List<AbstractModel> PendingMashupRootCandidates
        {
            get;
            set;
        }

        #endregion // Properties

        #region Implementaion

        /// <summary>
        /// Basic constructor
        /// </summary>
        /// <param name="refServicesLocator">Reference to services locator</param>
        public MashupBuilderProcessingContext(IIFWServicesLocator refServicesLocator)
        {
            m_refServicesLocator = refServicesLocator;
            PendingMashupRootCandidates = new List<AbstractModel>();
        }

        /// <summary>
        /// Associate a mashup to a model
        /// </summary>
        /// <param name="refModel">Model to associate the mashup item to</param>
        /// <param name="refClone">Associated mashup item</param>
        public void RegisterMashupCloneForModel(AbstractModel refModel, AbstractModel refClone)
        {
            // Only composite and resource models are mapped. Lookups for any other model always
            // return null, so bindings to them are never redirected to a clone.
            if (refModel is CompositeModel || refModel is ResourceModel)
            {
                // Indexer assignment replaces an earlier clone for the same model instead of
                // throwing. Both maps are written together so lookups in either direction stay
                // consistent.
                m_mapModelToClone[refModel] = refClone;
                m_mapCloneToModel[refClone] = refModel;
            }
        }

        /// <summary>
        /// Returns the mashup clone that is associated to the required model
        /// </summary>
        /// <param name="refModel">Model to retrieve associated mashup item for</param>
        /// <returns>Returns a mashup item if there is one, else null</returns>
        public AbstractModel GetMashupCloneForModel(AbstractModel refModel)
        {
            // A null key makes ContainsKey throw, so callers must not pass an unset binding
            // target.
            if (m_mapModelToClone.ContainsKey(refModel))
            {
                return m_mapModelToClone[refModel];
            }
            return null;
        }

        /// <summary>
        /// Returns the original model associated to a mashup clone
        /// </summary>
        /// <param name="refModel">Mashup clone to return original model from</param>
        /// <returns>Returns a model if there is one, else null</returns>
        public AbstractModel GetMashupModelForClone(AbstractModel refModel)
        {
            if (m_mapCloneToModel.ContainsKey(refModel))
            {
                return m_mapCloneToModel[refModel];
            }
            return null;
        }

        /// <summary>
        /// Process a property value regarding the mashup builder context
        /// </summary>
        /// <param name="refPropertyValue">Property value to proceed</param>
        /// <returns>Returns the processed property value</returns>
        public PropertyValueModel ProcessPropertyValue(PropertyValueModel refPropertyValue)
        {
            // A null value is returned unchanged. In every other branch the value is either
            // changed in place and returned, or swapped for a new reference value that the caller
            // has to store.
            if (refPropertyValue != null)
            {
                if (refPropertyValue is VisualPropertyValueModel)
                {
                    VisualPropertyValueModel bindingPropertyValue = refPropertyValue as VisualPropertyValueModel;

                    if (bindingPropertyValue.IsBinding)
                    {
                        // Try to find associated cloned model to replace in the binding
                        AbstractModel model = GetMashupCloneForModel(bindingPropertyValue.Composite);
                        if (model != null)
                        {
                            bindingPropertyValue.Composite = model as VisualModel;
                        }
                        else if (refPropertyValue.Parent is SpaceSequenceItemModel)
                        {
                            // If we are dealing with a SpaceSequenceItemModel we should always mashup referenced space
                            model = bindingPropertyValue.Composite.Clone(null) as AbstractModel;
                            PendingMashupRootCandidates.Add(model);
                            bindingPropertyValue.Composite = model as VisualModel;
                        }
                        else
                        {
                            // Otherwise, replace the binding by a dependency reference
                            if (AddDependenciesForUnreferencedItems)
                            {
                                // If there is a fallback value, create an explicit value from the current fallback value runtime evaluation
                                CompositeReferenceModel dependency = ReferenceModel.CreateDependencyFromModel(bindingPropertyValue.Composite) as CompositeReferenceModel;
                                CompositeReferenceBindingPropertyValueModel value = new CompositeReferenceBindingPropertyValueModel()
                                {
                                    Composite = dependency,
                                    PropertyPath = bindingPropertyValue.PropertyPath,
                                    FallbackValue = GetBindingReferenceFallbackValue(bindingPropertyValue)
                                };
                                return value;
                            }
                        }
                    }
                }
                else if (refPropertyValue is ExternalConvertersPropertyValueModel)
                {
                    ExternalConvertersPropertyValueModel bindingPropertyValue = refPropertyValue as ExternalConvertersPropertyValueModel;

                    if (bindingPropertyValue.IsBinding)
                    {
                        // Try to find associated cloned model to replace in the binding
                        AbstractModel model = GetMashupCloneForModel(bindingPropertyValue.Composite);
                        if (model != null)
                        {
                            bindingPropertyValue.Composite = model as ExternalConvertersModel;
                        }
                        else
                        {
                            // Converters and contracts are also controlled by the external assets
                            // flag, which takes priority over adding a dependency.
                            if (MashupUnreferencedExternalAssets)
                            {
                                // If mashup mode, add a clone in the list of roots
                                model = bindingPropertyValue.Composite.Clone(null) as AbstractModel;
                                PendingMashupRootCandidates.Add(model);
                                bindingPropertyValue.Composite = model as ExternalConvertersModel;
                            }
                            else if (AddDependenciesForUnreferencedItems)
                            {
                                // If there is a fallback value, create an explicit value from the current fallback value runtime evaluation
                                CompositeReferenceModel dependency = ReferenceModel.CreateDependencyFromModel(bindingPropertyValue.Composite) as CompositeReferenceModel;
                                CompositeReferenceBindingPropertyValueModel value = new CompositeReferenceBindingPropertyValueModel()
                                {
                                    Composite = dependency,
                                    PropertyPath = bindingPropertyValue.PropertyPath,
                                    FallbackValue = GetBindingReferenceFallbackValue(bindingPropertyValue)
                                };
                                return value;
                            }
                        }
                    }
                }
                else if (refPropertyValue is ExternalAssetPropertyValueModel)
                {
                    ExternalAssetPropertyValueModel bindingPropertyValue = refPropertyValue as ExternalAssetPropertyValueModel;

                    if (bindingPropertyValue.IsBinding)
                    {
                        // Try to find associated cloned model to replace in the binding
                        AbstractModel model = GetMashupCloneForModel(bindingPropertyValue.Composite);
                        if (model != null)
                        {
                            bindingPropertyValue.Composite = model as ExternalAssetModel;
                        }
                        else
                        {
                            if (MashupUnreferencedExternalAssets)
                            {
                                // If mashup mode, add a clone in the list of roots
                                model = bindingPropertyValue.Composite.Clone(null) as AbstractModel;
                                PendingMashupRootCandidates.Add(model);
                                bindingPropertyValue.Composite = model as ExternalAssetModel;
                            }
                            else if (AddDependenciesForUnreferencedItems)
                            {
                                // If there is a fallback value, create an explicit value from the current fallback value runtime evaluation
                                CompositeReferenceModel dependency = ReferenceModel.CreateDependencyFromModel(bindingPropertyValue.Composite) as CompositeReferenceModel;
                                CompositeReferenceBindingPropertyValueModel value = new CompositeReferenceBindingPropertyValueModel()
                                {
                                    Composite = dependency,
                                    PropertyPath = bindingPropertyValue.PropertyPath,
                                    FallbackValue = GetBindingReferenceFallbackValue(bindingPropertyValue)
                                };
                                return value;
                            }
                        }
                    }
                }
                else if (refPropertyValue is SharedContractPropertyValueModel)
                {
                    SharedContractPropertyValueModel bindingPropertyValue = refPropertyValue as SharedContractPropertyValueModel;

                    if (bindingPropertyValue.IsBinding)
                    {
                        // Try to find associated cloned model to replace in the binding
                        AbstractModel model = GetMashupCloneForModel(bindingPropertyValue.Composite);
                        if (model != null)
                        {
                            bindingPropertyValue.Composite = model as ContractModel;
                        }
                        else
                        {
                            if (MashupUnreferencedExternalAssets)
                            {
                                // If mashup mode, add a clone in the list of roots
                                model = bindingPropertyValue.Composite.Clone(null) as AbstractModel;
                                PendingMashupRootCandidates.Add(model);
                                bindingPropertyValue.Composite = model as ContractModel;
                            }
                            else if (AddDependenciesForUnreferencedItems)
                            {
                                // If there is a fallback value, create an explicit value from the current fallback value runtime evaluation
                                CompositeReferenceModel dependency = ReferenceModel.CreateDependencyFromModel(bindingPropertyValue.Composite) as CompositeReferenceModel;
                                CompositeReferenceBindingPropertyValueModel value = new CompositeReferenceBindingPropertyValueModel()
                                {
                                    Composite = dependency,
                                    PropertyPath = bindingPropertyValue.PropertyPath,
                                    FallbackValue = GetBindingReferenceFallbackValue(bindingPropertyValue)
                                };
                                return value;
                            }
                        }
                    }
                }
                else if (refPropertyValue is ResourcePropertyValueModel)
                {
                    ResourcePropertyValueModel bindingPropertyValue = refPropertyValue as ResourcePropertyValueModel;

                    // Try to find associated cloned model to replace in the binding
                    AbstractModel model = GetMashupCloneForModel(bindingPropertyValue.Resource);
                    if (model != null)
                    {
                        bindingPropertyValue.Resource = model as ResourceModel;
                    }
                    else
                    {
                        if (MashupUnreferencedResources)
                        {
                            // If mashup mode, add a clone in the list of roots
                            model = bindingPropertyValue.Resource.Clone(null) as ResourceModel;
                            PendingMashupRootCandidates.Add(model);
                            bindingPropertyValue.Resource = model as ResourceModel;
                        }
                        else if (AddDependenciesForUnreferencedItems)
                        {
                            // Resource dependencies carry no property path or fallback value.
                            ResourceReferenceModel dependency = ReferenceModel.CreateDependencyFromModel(bindingPropertyValue.Resource) as ResourceReferenceModel;
                            ResourceReferencePropertyValueModel value = new ResourceReferencePropertyValueModel()
                            {
                                Resource = dependency,
                            };
                            return value;
                        }
                    }
                }
            }

            return refPropertyValue;
        }

        /// <summary>
        /// Runtime evaluate a binding model to evaluates its current fallback value for mashup conversion
        /// </summary>
        /// <param name="refBindingPropertyValueModel"></param>
        /// <returns></returns>
        protected ValuePropertyValueModel GetBindingReferenceFallbackValue(PropertyValueModel refBindingPropertyValueModel)
        {
            ValuePropertyValueModel result = null;
            if (refBindingPropertyValueModel != null && m_refServicesLocator.HasServiceForInterface<IIFWBindingService>())
            {
                IPlayerBindingService refService = m_refServicesLocator.Resolve<IIFWBindingService>() as IPlayerBindingService;
                if (refService != null)
                {
                    try
                    {
                        // Force binding model to refer to the required services locator in case its not referencing a runtime service locator (if we are doing mashup in editor)
                        refBindingPropertyValueModel.ServicesLocator = m_refServicesLocator;

                        ValuePropertyValueFormats format;
                        object refRuntimeValue = refService.GetPropertyRuntimeValue(m_refServicesLocator, refBindingPropertyValueModel, null);
                        string strUpdatedRuntimeValue = PresentationModelHelper.ConvertValueToString(refRuntimeValue, out format);

                        if (strUpdatedRuntimeValue != null)
                        {
                            result = new ValuePropertyValueModel();
                            result.ValueFormat = format;
                            // The value is stored as its string form, together with the format
                            // that the conversion reported.
                            result.ExplicitValue = strUpdatedRuntimeValue;
                        }
                    }

                    catch (Exception)
                    {

                    }
                }
            }
            return result;
        }

        #endregion // Implementaion
    }
}
