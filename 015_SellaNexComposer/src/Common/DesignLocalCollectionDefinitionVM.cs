#region Usings

using SellaNex.Composer.Common.Editors;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Common.Interfaces.Editors;
using SellaNex.Composer.Extensibility;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Linq;

#endregion

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// This class provides a default implementation for the 'VisualCollectionDefinition[VM]' classes.
    /// Design-contracts that extend the 'VisualCollectionDefinition' for the different kind of assets can
    /// derive from this class to share the code.
    /// 
    /// The model can be a 'IVisual2DCollectionModel', 'IVisual3DCollectionModel' or 'IVisualFXCollectionModel'
    /// </summary>
    public class DesignLocalCollectionDefinitionVM : DesignLocalContainableVisualDefinitionVM
    {
        #region Properties

        /// <summary>
        /// Gets a Boolean indicating if one can ungroup (group spread) this collection.
        /// </summary>
        public bool CanBeUnGrouped
        {
            get
            {
                // The collection's capabilities come from its PartCollection sub-definition. If
                // that part is missing or of another type, the answer is false.
                if (this.m_mapPartsDefinitions.ContainsKey(PartEnumType.PartCollection))
                {
                    var refSubDefinition = m_mapPartsDefinitions[PartEnumType.PartCollection];
                    if (refSubDefinition is DesignPartCollectionViewDefinitionVM)
                    {
                        return ((DesignPartCollectionViewDefinitionVM)refSubDefinition).CanBeUnGrouped;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a Boolean indicating if one can apply spreading or alignment to this collection
        /// </summary>
        public bool CanApplySpreadingOrAlignment
        {
            get
            {
                if (this.m_mapPartsDefinitions.ContainsKey(PartEnumType.PartCollection))
                {
                    var refSubDefinition = m_mapPartsDefinitions[PartEnumType.PartCollection];
                    if (refSubDefinition is DesignPartCollectionViewDefinitionVM)
                    {
                        return ((DesignPartCollectionViewDefinitionVM)refSubDefinition).CanApplySpreadingOrAlignment;
                    }
                }

                return false;
            }
        }

        #endregion

        #region Creation

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refServicesLocator">Reference to the composer services locator</param>
        /// <param name="refCollectionModel">Reference to the model from which is created the present viewModel</param>
        public DesignLocalCollectionDefinitionVM(IIFWServicesLocator refServicesLocator, CollectionModel refCollectionModel)
            : base(refServicesLocator, refCollectionModel)
        {

        }
        #endregion

        #region Composite Definition VM

        /// <summary>
        /// A LayerModel handled here bypasses the base readiness check and uses its own conditions
        /// below.
        /// </summary>
        protected override bool IsReadyForConsolidation()
        {
            if (Model != null)
            {
                // Always wait the Layer is loaded in the player to consolidate it
                // This allows to wait other associated visuals are instantiated in the player too
                // to update the parts lists
                if (Model is LayerModel)
                {
                    // A layer waits until its runtime instance exists and is ready in the player.
                    // A temporary model skips only the readiness check, not the instance id check,
                    // and the part view must match the current visual name.
                    return m_refRuntimeInstanceId != null &&
                        (this.IsModelTemporary || m_refPlayerPerspective.PlayerWrapper.IsRuntimeInstanceReady(m_refRuntimeInstanceId)) &&
                        PartViewDefinition != null &&
                        m_strLastUpdatedVisualName == VisualName;
                }
                else
                {
                    return base.IsReadyForConsolidation();
                }
            }
            return false;
        }


        /// <summary>
        /// Collections have one presentation-wide default style and do not depend on a domain.
        /// </summary>
        protected override string GetDefaultVisual()
        {
            var refDefaultVisualStyle = m_refPresentationDefinition.GetDefaultVisualStyleForCollection();
            if (refDefaultVisualStyle != null)
            {
                return (refDefaultVisualStyle).ViewName;
            }

            return null;
        }


        /// <summary>
        /// Consolidate only one 'LocalTriggerSpecifiersDefinition' model
        /// </summary>
        protected override void ConsolidateTriggerCategoryName(DesignTriggerDefinitionVM refTriggerDefinition)
        {
            base.ConsolidateTriggerCategoryName(refTriggerDefinition);
            // The generic "Collection" category is renamed to the part view's name so entries
            // group under the actual collection kind. It stays unchanged while no part view is
            // resolved.
            if (refTriggerDefinition.Category == "Collection" && PartViewDefinition != null)
            {
                refTriggerDefinition.Category = PartViewDefinition.Name;
            }
        }

        /// <summary>
        /// Consolidate only one 'LocalActionSpecifiersDefinition' model
        /// </summary>
        protected override void ConsolidateActionCategoryName(DesignActionDefinitionVM refActionDefinition)
        {
            base.ConsolidateActionCategoryName(refActionDefinition);
            if (refActionDefinition.Category == "Collection" && PartViewDefinition != null)
            {
                refActionDefinition.Category = PartViewDefinition.Name;
            }
        }

        #endregion

        public override string GetDefaultContainerForCollection(string strCollectionViewName)
        {
            // Unlike assets, a collection looks up its initializer by visual name alone, with no
            // domain. "Default" is the fallback when nothing is found.
            var refCollectionInitializerDesignInfo = m_refPlayerPerspective.DesignLibrary.GetCollectionDesignInfoProperties<IContainerInitializerDesignInfo>(VisualName, strCollectionViewName);

            if (refCollectionInitializerDesignInfo != null)
                return refCollectionInitializerDesignInfo.PropertiesSet.Container;

            return "Default";
        }
    }
}
