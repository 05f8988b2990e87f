/*
 * Prepares a set of mash-up models for injection into a target model inside a presentation, and
 * rewrites their property values so they point at objects on the target side. The constructor
 * walks the mash-up roots once and fills lookup tables. Aliased roots map to models supplied by
 * the caller. When the replace flags are set, external converters, external assets, shared
 * contracts and resources map to matching objects already present in the target presentation.
 * HasToBeMergedToAlias and HasToBeInject read these tables to classify each root, and
 * ProcessPropertyValue uses them, plus name and path lookups in the target presentation, to
 * retarget references. Visual reference resolution also reads ProcessedMashupItem, and a separate
 * set records spaces registered as part of the injected sequence.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Interfaces;
using SellaNex.Presentation.Model.Dependencies;
using SellaNex.Presentation.Model.Uris;

namespace SellaNex.Presentation.Model.MashUp
{
    /// <summary>
    /// Holds the per-injection lookup tables built from one ModelsMashupModel and one target. The
    /// tables are filled only in the constructor; afterwards the public methods only read them,
    /// apart from the spaces set.
    /// </summary>
    public class MashupInjectorProcessingContext
    {
        /// <summary>
        /// Maps a mash-up root's Model to the caller-supplied model named by the root's
        /// ContextAlias. ProcessPropertyValue checks this map before any substitution map, so an
        /// alias always wins over a same-named target object.
        /// </summary>
        protected Dictionary<AbstractModel, AbstractModel> m_mapMashupModelToAliasModel = new Dictionary<AbstractModel, AbstractModel>();

        /// <summary>
        /// Filled only when ReplaceRootExternalAssetWithTargets is set and the target presentation
        /// has an asset with the same Name and ExternalAssetName; a present key means the target's
        /// asset replaces the mash-up one.
        /// </summary>
        protected Dictionary<ExternalAssetModel, ExternalAssetModel> m_mapMashupExternalAssetToSubstituedTargetExternalAsset = new Dictionary<ExternalAssetModel, ExternalAssetModel>();

        /// <summary>
        /// Filled under the same ReplaceRootExternalAssetWithTargets flag as assets; a target
        /// contract qualifies only when both Name and Domain match.
        /// </summary>
        protected Dictionary<ContractModel, ContractModel> m_mapMashupSharedContractToSubstituedTargetSharedContract = new Dictionary<ContractModel, ContractModel>();
        
        /// <summary>
        /// Also gated by ReplaceRootExternalAssetWithTargets; a target converter qualifies when its
        /// Name matches and its ExternalAssetName equals the mash-up converter's.
        /// </summary>
        protected Dictionary<ExternalConvertersModel, ExternalConvertersModel> m_mapMashupExternalConvertersToSubstituedTargetExternalConverters = new Dictionary<ExternalConvertersModel, ExternalConvertersModel>();

        /// <summary>
        /// Gated by ReplaceRootResourceWithTargets; a target resource qualifies when Key and Type
        /// both match.
        /// </summary>
        protected Dictionary<ResourceModel, ResourceModel> m_mapMashupResourceToSubstituedTargetResource = new Dictionary<ResourceModel, ResourceModel>();

        public ModelsMashupModel ModelsMashup
        {
            get;
            set;
        }

        public AbstractModel Target
        {
            get;
            set;
        }

        public MashupItemModel ProcessedMashupItem
        {
            get;
            set;
        }

        /// <summary>
        /// Read only while the constructor builds the converter, asset and contract maps; changing
        /// it later has no effect on them.
        /// </summary>
        public bool ReplaceRootExternalAssetWithTargets
        {
            get;
            set;
        }

        /// <summary>
        /// Read only while the constructor builds the resource map.
        /// </summary>
        public bool ReplaceRootResourceWithTargets
        {
            get;
            set;
        }

        /// <summary>
        /// The presentation that owns Target, resolved once in the constructor. All name and key
        /// lookups and fallback cloning go through it.
        /// </summary>
        protected PresentationModel m_refTargetPresentation;

        /// <summary>
        /// Used as a set: the stored value is always true and only key presence is tested.
        /// </summary>
        protected Dictionary<SpaceModel, bool> m_mapSpacesInSequence = new Dictionary<SpaceModel, bool>();

        /// <summary>
        /// Because the substitution lookups and later property processing dereference
        /// m_refTargetPresentation, the target needs a PresentationModel ancestor whenever a
        /// replace flag is set or a value needing the target presentation is processed.
        /// </summary>
        public MashupInjectorProcessingContext(ModelsMashupModel refModelsMashup, AbstractModel refTarget, Dictionary<string, AbstractModel> mapAliasesToReferences, bool bReplaceRootExternalAssetWithTargets, bool bReplaceRootResourceWithTargets)
        {
            ModelsMashup = refModelsMashup;
            ReplaceRootExternalAssetWithTargets = bReplaceRootExternalAssetWithTargets;
            ReplaceRootResourceWithTargets = bReplaceRootResourceWithTargets;

            // Resolved before the loop because every substitution lookup below queries this
            // presentation.
            m_refTargetPresentation = refTarget.FindAncestor<PresentationModel>(true);
            Target = refTarget;

            // The alias test comes first, so an aliased root of any kind never enters a
            // substitution map. Roots sharing a model or key overwrite earlier entries, so the
            // last one wins.
            foreach (MashupItemModel refMashupItemModel in refModelsMashup.Roots)
            {
                // A null alias map disables aliasing entirely, and a blank or whitespace-only
                // ContextAlias counts as no alias.
                if (mapAliasesToReferences != null && !String.IsNullOrWhiteSpace(refMashupItemModel.ContextAlias))
                {
                    if(mapAliasesToReferences.ContainsKey(refMashupItemModel.ContextAlias))
                    {
                        m_mapMashupModelToAliasModel[refMashupItemModel.Model] = mapAliasesToReferences[refMashupItemModel.ContextAlias];
                    }
                    else
                    {
                        // A non-blank alias without an entry in the caller's map aborts
                        // construction, leaving no partially built context.
                        throw new Exception("Mash-Up injection : An item is defined as an alias, but not alias reference is associated !");
                    }
                }
                else if (refMashupItemModel is MashupExternalConvertersModel)
                {
                    ExternalConvertersModel refExternalConvertersModel = (refMashupItemModel as MashupExternalConvertersModel).Composite as ExternalConvertersModel;

                    if (ReplaceRootExternalAssetWithTargets) {
                        // The 'as' cast yields null when the named converter is not an
                        // ExternalConvertersModel, which the null check treats as no match.
                        ExternalConvertersModel refTargetExternalConverters = m_refTargetPresentation.GetConverterByName(refExternalConvertersModel.Name) as ExternalConvertersModel;

                        // Both names must agree: a target converter with the same Name but a
                        // different ExternalAssetName is not substituted, so the mash-up copy
                        // keeps being injected.
                        if(refTargetExternalConverters !=null && refTargetExternalConverters.ExternalAssetName == refExternalConvertersModel.ExternalAssetName)
                        {
                            m_mapMashupExternalConvertersToSubstituedTargetExternalConverters[refExternalConvertersModel] = refTargetExternalConverters;
                        }
                    }
                }
                else if (refMashupItemModel is MashupExternalAssetModel)
                {
                    ExternalAssetModel refExternalAssetModel = (refMashupItemModel as MashupExternalAssetModel).Composite as ExternalAssetModel;

                    if (ReplaceRootExternalAssetWithTargets)
                    {
                        ExternalAssetModel refTargetExternalAsset = m_refTargetPresentation.GetExternalAssetByName(refExternalAssetModel.Name);

                        // Same two-part match as converters: Name finds the candidate and
                        // ExternalAssetName must also agree.
                        if (refTargetExternalAsset != null && refTargetExternalAsset.ExternalAssetName == refExternalAssetModel.ExternalAssetName)
                        {
                            m_mapMashupExternalAssetToSubstituedTargetExternalAsset[refExternalAssetModel] = refTargetExternalAsset;
                        }
                    }
                }
                else if (refMashupItemModel is MashupSharedContractModel)
                {
                    ContractModel refContractModel = (refMashupItemModel as MashupSharedContractModel).Composite as ContractModel;

                    if (ReplaceRootExternalAssetWithTargets)
                    {
                        ContractModel refTargetContract = m_refTargetPresentation.GetContractByName(refContractModel.Name);

                        // A contract with the same Name but another Domain is not treated as the
                        // same contract.
                        if (refTargetContract != null && refTargetContract.Domain == refContractModel.Domain)
                        {
                            m_mapMashupSharedContractToSubstituedTargetSharedContract[refContractModel] = refTargetContract;
                        }
                    }
                }
                else if (refMashupItemModel is MashupResourceModel)
                {
                    // Resource roots expose their model through Resource rather than Composite;
                    // the same object later serves as the map key.
                    ResourceModel refResourceModel = (refMashupItemModel as MashupResourceModel).Resource;

                    if (ReplaceRootResourceWithTargets)
                    {
                        ResourceModel refTargetResource = m_refTargetPresentation.GetResourceByKey(refResourceModel.Key);

                        // The key alone is not enough; the target resource must also have the same
                        // Type.
                        if (refTargetResource != null && refTargetResource.Type == refResourceModel.Type)
                        {
                            m_mapMashupResourceToSubstituedTargetResource[refResourceModel] = refTargetResource;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only for roots whose ContextAlias resolved in the constructor, looked up by the
        /// item's Model.
        /// </summary>
        public bool HasToBeMergedToAlias(MashupItemModel refMashupItemModel)
        {
            return m_mapMashupModelToAliasModel.ContainsKey(refMashupItemModel.Model);
        }

        /// <summary>
        /// Returns false when the constructor found a target-side substitute, meaning the existing
        /// target object stands in for this root. Every other item kind returns true. Aliased roots
        /// are never in these maps, so they also return true here.
        /// </summary>
        public bool HasToBeInject(MashupItemModel refMashupItemModel)
        {
            if(refMashupItemModel is MashupExternalConvertersModel)
            {
                ExternalConvertersModel refExternalConvertersModel = (refMashupItemModel as MashupExternalConvertersModel).Composite as ExternalConvertersModel;
                
                return !m_mapMashupExternalConvertersToSubstituedTargetExternalConverters.ContainsKey(refExternalConvertersModel);
            }
            else if (refMashupItemModel is MashupExternalAssetModel)
            {
                ExternalAssetModel refExternalAssetModel = (refMashupItemModel as MashupExternalAssetModel).Composite as ExternalAssetModel;
                
                return !m_mapMashupExternalAssetToSubstituedTargetExternalAsset.ContainsKey(refExternalAssetModel);
            }
            else if (refMashupItemModel is MashupSharedContractModel)
            {
                ContractModel refContractModel = (refMashupItemModel as MashupSharedContractModel).Composite as ContractModel;
                
                return !m_mapMashupSharedContractToSubstituedTargetSharedContract.ContainsKey(refContractModel);
            }
            else if (refMashupItemModel is MashupResourceModel)
            {
                ResourceModel refResourceModel = (refMashupItemModel as MashupResourceModel).Resource;

                return !m_mapMashupResourceToSubstituedTargetResource.ContainsKey(refResourceModel);
            }

            return true;
        }

        /// <summary>
        /// Either builds and returns a new value (local or data URIs, matched resource references,
        /// composite bindings), or rewrites the given value's reference in place and returns that
        /// same object. Callers must use the returned value, which can be null for a composite
        /// binding that neither resolves nor has a fallback.
        /// </summary>
        public PropertyValueModel ProcessPropertyValue(PropertyValueModel refPropertyValue)
        {
            if(refPropertyValue is LocalUriValueModel)
            {
                // Example: OriginalLocalPath "C:/mash" and LocalRelativePath "img/a.png" give
                // "C:/mash/img/a.png", wrapped as an explicit absolute Uri. A combined string that
                // is not an absolute URI makes the Uri constructor throw UriFormatException.
                string strAbsolutePath = ModelsMashup.OriginalLocalPath + "/" + (refPropertyValue as LocalUriValueModel).LocalRelativePath;
                return new ExplicitUriValueModel
                {
                    ExplicitUri = new Uri(strAbsolutePath)
                };
            }
            else if (refPropertyValue is DataUriValueModel)
            {
                // Paths under "DefaultAssets/" are left as they are and fall through to the final
                // return; every other data path is rebased onto OriginalDataPath.
                if(!(refPropertyValue as DataUriValueModel).DataRelativePath.StartsWith("DefaultAssets/"))
                {
                    string strAbsolutePath = ModelsMashup.OriginalDataPath + "/" + (refPropertyValue as DataUriValueModel).DataRelativePath;
                    return new ExplicitUriValueModel
                    {
                        ExplicitUri = new Uri(strAbsolutePath)
                    };
                }
            }
            else if(refPropertyValue is VisualPropertyValueModel)
            {
                VisualPropertyValueModel refVisualPropertyValueModel = (refPropertyValue as VisualPropertyValueModel);
                // Visuals are only redirected through the alias map; there is no substitution
                // table for visuals.
                if (m_mapMashupModelToAliasModel.ContainsKey(refVisualPropertyValueModel.Composite))
                {
                    refVisualPropertyValueModel.Composite = m_mapMashupModelToAliasModel[refVisualPropertyValueModel.Composite] as VisualModel;
                }
            }
            else if (refPropertyValue is ExternalConvertersPropertyValueModel)
            {
                ExternalConvertersPropertyValueModel refExternalConvertersPropertyValueModel = (refPropertyValue as ExternalConvertersPropertyValueModel);
                if (m_mapMashupModelToAliasModel.ContainsKey(refExternalConvertersPropertyValueModel.Composite))
                {
                    // The alias map is consulted before the substitution map, matching the
                    // constructor's rule that aliased roots never appear in the substitution maps.
                    refExternalConvertersPropertyValueModel.Composite = m_mapMashupModelToAliasModel[refExternalConvertersPropertyValueModel.Composite] as ExternalConvertersModel;
                }
                else if(m_mapMashupExternalConvertersToSubstituedTargetExternalConverters.ContainsKey(refExternalConvertersPropertyValueModel.Composite as ExternalConvertersModel))
                {
                    refExternalConvertersPropertyValueModel.Composite = m_mapMashupExternalConvertersToSubstituedTargetExternalConverters[refExternalConvertersPropertyValueModel.Composite as ExternalConvertersModel];
                }
            }
            else if (refPropertyValue is ExternalAssetPropertyValueModel)
            {
                ExternalAssetPropertyValueModel refExternalAssetPropertyValueModel = (refPropertyValue as ExternalAssetPropertyValueModel);
                if (m_mapMashupModelToAliasModel.ContainsKey(refExternalAssetPropertyValueModel.Composite))
                {
                    refExternalAssetPropertyValueModel.Composite = m_mapMashupModelToAliasModel[refExternalAssetPropertyValueModel.Composite] as ExternalAssetModel;
                }
                else if (m_mapMashupExternalAssetToSubstituedTargetExternalAsset.ContainsKey(refExternalAssetPropertyValueModel.Composite))
                {
                    refExternalAssetPropertyValueModel.Composite = m_mapMashupExternalAssetToSubstituedTargetExternalAsset[refExternalAssetPropertyValueModel.Composite];
                }
            }
            else if (refPropertyValue is SharedContractPropertyValueModel)
            {
                SharedContractPropertyValueModel refSharedContractPropertyValueModel = (refPropertyValue as SharedContractPropertyValueModel);
                if (m_mapMashupModelToAliasModel.ContainsKey(refSharedContractPropertyValueModel.Composite))
                {
                    refSharedContractPropertyValueModel.Composite = m_mapMashupModelToAliasModel[refSharedContractPropertyValueModel.Composite] as ContractModel;
                }
                else if (m_mapMashupSharedContractToSubstituedTargetSharedContract.ContainsKey(refSharedContractPropertyValueModel.Composite))
                {
                    refSharedContractPropertyValueModel.Composite = m_mapMashupSharedContractToSubstituedTargetSharedContract[refSharedContractPropertyValueModel.Composite];
                }
            }
            else if (refPropertyValue is ResourcePropertyValueModel)
            {
                ResourcePropertyValueModel refResourcePropertyValueModel = (refPropertyValue as ResourcePropertyValueModel);
                if (m_mapMashupModelToAliasModel.ContainsKey(refResourcePropertyValueModel.Resource))
                {
                    refResourcePropertyValueModel.Resource = m_mapMashupModelToAliasModel[refResourcePropertyValueModel.Resource] as ResourceModel;
                }
                else if (m_mapMashupResourceToSubstituedTargetResource.ContainsKey(refResourcePropertyValueModel.Resource))
                {
                    // The value object is modified in place, so any other holder of this
                    // ResourcePropertyValueModel sees the substituted resource too.
                    refResourcePropertyValueModel.Resource = m_mapMashupResourceToSubstituedTargetResource[refResourcePropertyValueModel.Resource];
                }
            }
            else if (refPropertyValue is ResourceReferencePropertyValueModel)
            {
                // Resolves the reference by key against the target presentation, not the mash-up.
                ResourceReferencePropertyValueModel refResourceReferencePropertyValueModel = (refPropertyValue as ResourceReferencePropertyValueModel);
                ResourceReferenceModel refResourceReferenceModel = refResourceReferencePropertyValueModel.Resource;
                ResourceModel refResourceModel = m_refTargetPresentation.GetResourceByKey(refResourceReferenceModel.Key);
                // On a Key and Type match the reference becomes a direct resource value. Otherwise
                // the original reference value is returned unchanged by the final return.
                if (refResourceModel != null && refResourceModel.Type == refResourceReferenceModel.Type)
                {
                    return new ResourcePropertyValueModel
                    {
                        Resource = refResourceModel
                    };
                }
            }
            else if (refPropertyValue is CompositeReferenceBindingPropertyValueModel)
            {
                // Dispatches on the reference kind to the overloads below. Any other reference
                // kind falls through and is returned unchanged.
                CompositeReferenceBindingPropertyValueModel refCompositeReferenceBindingPropertyValueModel = (refPropertyValue as CompositeReferenceBindingPropertyValueModel);
                CompositeReferenceModel refCompositeReferenceModel = refCompositeReferenceBindingPropertyValueModel.Composite;

                if (refCompositeReferenceModel is ExternalAssetReferenceModel)
                {
                    ExternalAssetReferenceModel refExternalAssetReferenceModel = (refCompositeReferenceModel as ExternalAssetReferenceModel);
                    return ProcessPropertyValue(refCompositeReferenceBindingPropertyValueModel, refExternalAssetReferenceModel);
                }
                else if (refCompositeReferenceModel is SharedContractReferenceModel)
                {
                    SharedContractReferenceModel refSharedContractReferenceModel = (refCompositeReferenceModel as SharedContractReferenceModel);
                    return ProcessPropertyValue(refCompositeReferenceBindingPropertyValueModel, refSharedContractReferenceModel);
                }
                else if (refCompositeReferenceModel is VisualReferenceModel)
                {
                    VisualReferenceModel refVisualReferenceModel = (refCompositeReferenceModel as VisualReferenceModel);
                    return ProcessPropertyValue(refCompositeReferenceBindingPropertyValueModel, refVisualReferenceModel);
                }
            }

            // Reached for value kinds with no handling and for cases that were handled in place or
            // had no match; the same instance is returned.
            return refPropertyValue;
        }

        /// <summary>
        /// Registering a space twice is harmless; the indexer assignment just overwrites the entry.
        /// </summary>
        public void RegisterSpaceInInjectedSequence(SpaceModel refSpaceModel)
        {
            m_mapSpacesInSequence[refSpaceModel] = true;
        }

        /// <summary>
        /// Reports only spaces passed to RegisterSpaceInInjectedSequence on this context.
        /// </summary>
        public bool IsSpaceInInjectedSequence(SpaceModel refSpaceModel)
        {
            return m_mapSpacesInSequence.ContainsKey(refSpaceModel);
        }

        #region Private Methods

        /// <summary>
        /// Binds to the target presentation's external asset when Name and ExternalAssetName both
        /// match, keeping the binding's PropertyPath. Otherwise it returns a clone of the fallback
        /// value, made with the target's services locator. With no fallback it returns null.
        /// </summary>
        protected PropertyValueModel ProcessPropertyValue(CompositeReferenceBindingPropertyValueModel refCompositeReferenceBindingPropertyValue, ExternalAssetReferenceModel refExternalAssetReferenceModel)
        {
            ExternalAssetModel refTargetExternalAssetModel = m_refTargetPresentation.GetExternalAssetByName(refExternalAssetReferenceModel.Name);
            if (refTargetExternalAssetModel != null && refTargetExternalAssetModel.ExternalAssetName == refExternalAssetReferenceModel.ExternalAssetName)
            {
                return new ExternalAssetPropertyValueModel()
                {
                    Composite = refTargetExternalAssetModel,
                    PropertyPath = refCompositeReferenceBindingPropertyValue.PropertyPath,
                };
            }
            else if (refCompositeReferenceBindingPropertyValue.FallbackValue != null)
            {
                // The clone is cast with 'as', so a clone that is not a ValuePropertyValueModel
                // also yields null.
                return refCompositeReferenceBindingPropertyValue.FallbackValue.Clone(m_refTargetPresentation.ServicesLocator) as ValuePropertyValueModel;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same resolution rule as the external asset overload, with Name and Domain as the match
        /// criteria.
        /// </summary>
        protected PropertyValueModel ProcessPropertyValue(CompositeReferenceBindingPropertyValueModel refCompositeReferenceBindingPropertyValue, SharedContractReferenceModel refSharedContractReferenceModel)
        {
            ContractModel refTargetContractModel = m_refTargetPresentation.GetContractByName(refSharedContractReferenceModel.Name);
            if (refTargetContractModel != null && refTargetContractModel.Domain == refSharedContractReferenceModel.Domain)
            {
                return new SharedContractPropertyValueModel()
                {
                    Composite = refTargetContractModel,
                    PropertyPath = refCompositeReferenceBindingPropertyValue.PropertyPath,
                };
            }
            else if (refCompositeReferenceBindingPropertyValue.FallbackValue != null)
            {
                return refCompositeReferenceBindingPropertyValue.FallbackValue.Clone(m_refTargetPresentation.ServicesLocator) as ValuePropertyValueModel;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Resolves in two stages. The first looks relative to the space that contains Target, and
        /// only when the item being processed is an unaliased visual. The second looks in the
        /// target presentation as a whole. The result is accepted only if its Name equals the name
        /// on the binding's reference, otherwise the fallback or null is returned.
        /// </summary>
        protected PropertyValueModel ProcessPropertyValue(CompositeReferenceBindingPropertyValueModel refCompositeReferenceBindingPropertyValue, VisualReferenceModel refVisualReferenceModel)
        {
            VisualModel refTargetVisualModel = null;

            // If ProcessedMashupItem is unset or is not an unaliased MashupVisualModel, this stage
            // is skipped and only the presentation-wide lookup below runs.
            if(ProcessedMashupItem is MashupVisualModel && String.IsNullOrWhiteSpace((ProcessedMashupItem as MashupVisualModel).ContextAlias)
                && (ProcessedMashupItem as MashupVisualModel).OriginalAbsolutePath.StartsWith("player://visuals/")
                && refVisualReferenceModel.AbsolutePath.StartsWith("player://visuals/"))
            {
                // Found a visual reference in a visual model
                string strTargetedModelAbsolutePath = (ProcessedMashupItem as MashupVisualModel).OriginalAbsolutePath.Substring("player://visuals/".Length);
                string[] refTargetedModelDirArray = strTargetedModelAbsolutePath.Split(new char[] { '/', '\\' });
                string strVisualReferenceAbsolutePath = refVisualReferenceModel.AbsolutePath.Substring("player://visuals/".Length); // Should be case sensitive !
                string[] refVisualReferenceDirArray = strVisualReferenceAbsolutePath.Split(new char[] { '/', '\\' });

                // Both paths need at least two segments, because index 1 is compared next.
                if (refTargetedModelDirArray.Count() > 1 && refVisualReferenceDirArray.Count() > 1)
                {
                    // Verify the presentation reference is the the same !
                    string strPresentationReference = refTargetedModelDirArray[1];
                    if (strPresentationReference == refVisualReferenceDirArray[1])
                    {
                        // The space is taken from the Target ancestors, not from the mash-up
                        // item's own location.
                        SpaceModel refParentSpace = Target.FindAncestor<SpaceModel>(true);
                        if(refParentSpace !=null)
                        {
                            // Continuing the example with a parent space named S: [B,P,Btn]
                            // becomes [B,S,Btn], and after dropping the first segment the space is
                            // searched with [S,Btn].
                            refVisualReferenceDirArray[1] = refParentSpace.Name; // Should be case sensitive !
                            List<string> lstPathNodeNames = (refVisualReferenceDirArray.ToList());
                            lstPathNodeNames.RemoveAt(0);
                            string strCompositePath = "";
                            refTargetVisualModel = PresentationModel.GetCompositeByPath(refParentSpace, lstPathNodeNames, out strCompositePath) as VisualModel;
                        }
                    }
                }
            }

            // Also runs when the first stage found nothing, which includes a path that did not
            // resolve to a VisualModel.
            if(refTargetVisualModel == null && refVisualReferenceModel.AbsolutePath.StartsWith("player://visuals/"))
            {
                // Did not found the visual reference dans son parent space, try to bind to the target presentation instead !
                string strVisualReferenceAbsolutePath = refVisualReferenceModel.AbsolutePath.Substring("player://visuals/".Length);
                string[] refVisualReferenceDirArray = strVisualReferenceAbsolutePath.Split(new char[] { '/', '\\' });
                // Split always returns at least one element, so index 0 exists. The first segment
                // is replaced with the target presentation's name, which reroots the path there.
                refVisualReferenceDirArray[0] = m_refTargetPresentation.Name; // Should be case sensitive !

                // Compute new virtual absolute path
                string strAbsolutePath = "player://visuals/";
                foreach (string strDir in refVisualReferenceDirArray)
                {
                    strAbsolutePath += strDir + "/";
                }
                
                // Use the base path resolution to bind to the visual relative to the targeted presentation instead !
                string strVirtualPath = "";

                refTargetVisualModel = m_refTargetPresentation.GetCompositeByPath(strAbsolutePath, out strVirtualPath) as VisualModel;
            }
                
            // The name check rejects a path that resolves to a different visual than the one the
            // binding referenced, sending it to the fallback instead.
            if (refTargetVisualModel != null && refTargetVisualModel.Name == refCompositeReferenceBindingPropertyValue.Composite.Name)
            {
                return new VisualPropertyValueModel()
                {
                    Composite = refTargetVisualModel,
                    PropertyPath = refCompositeReferenceBindingPropertyValue.PropertyPath,
                };
            }
            else if (refCompositeReferenceBindingPropertyValue.FallbackValue != null)
            {
                return refCompositeReferenceBindingPropertyValue.FallbackValue.Clone(m_refTargetPresentation.ServicesLocator) as ValuePropertyValueModel;
            }
            else
            {
                return null;
            }
        }

        #endregion
    }
}
