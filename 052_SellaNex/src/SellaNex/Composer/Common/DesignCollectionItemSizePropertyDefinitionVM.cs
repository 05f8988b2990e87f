using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Composer.Common.Editors;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Declares a new compositional model property.
    /// </summary>
    public class DesignCollectionItemSizePropertyDefinitionVM : DesignDotNetCustomModelPropertyDefinitionVM
    {
        #region Members
       
        /// <summary>
        /// Reference to the collection on wich we want to highlight items
        /// </summary>
        private CollectionModel m_refCollectionModel;
        #endregion
        #region Constructeur
        /// <summary>
        /// Initializes a new instance of the <see cref="DesignCollectionItemSizePropertyDefinitionVM" /> class.
        /// </summary>
        /// <param name="refServicesLocator">The services locator.</param>
        /// <param name="ePartEnumType">Specifies the target part in a model composite.</param>
        /// <param name="refPropertyInfos">The target property informations.</param>
        /// <param name="refCollectionModel">The collection</param>
        public DesignCollectionItemSizePropertyDefinitionVM(IIFWServicesLocator refServicesLocator, PartEnumType ePartEnumType, IFWPropertyInfo refPropertyInfos, CollectionModel refCollectionModel)
            : base(refServicesLocator, ePartEnumType, refPropertyInfos)
        {
            // Used only as the fallback collection to highlight when at most one collection is
            // selected.
            m_refCollectionModel = refCollectionModel;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets the visual children of the collection.
        /// </summary>
        /// <param name="refCollectionModel">The collection from wich we want to get the ContainableVisual items.</param>
        /// <returns></returns>
        private List<ContainableVisualModel> GetVisualChildren(CollectionModel refCollectionModel)
        {
            // Only providers that carry a visual count, so the result may be empty but is never
            // null.
            List<ContainableVisualModel> refVisualModels = new List<ContainableVisualModel>();
            foreach (CollectionItemProviderModel itemProvider in refCollectionModel.Providers)
            {
                if (itemProvider is VisualCollectionItemProviderModel && (itemProvider as VisualCollectionItemProviderModel).Visual != null)
                {
                    refVisualModels.Add((itemProvider as VisualCollectionItemProviderModel).Visual);
                }
            }
            return refVisualModels;
        }

        /// <summary>
        /// Highlight collection items.
        /// </summary>
        public void HighlightItemsFeedback()
        {
            // Highlighting goes through the shared visual configuration service, so
            // MaskItemsFeedback clears it afterwards.
            ISelectionService refSelectionService = ServicesLocator.Resolve<ISelectionService>();
            
            var refSelectedDLCs = refSelectionService.CreateSelectionView<DesignLocalCollectionVM>();

            List<ContainableVisualModel> refDlcVisualModels;
            // In case the selection is multiple we try to find the highlight on the asset grid or asset flow. 
            if (refSelectedDLCs != null && refSelectedDLCs.Count() > 1)
            {
                // With several collections selected, only those showing the "Asset Grid" or "Asset
                // Flow" icon set get highlighted; the rest are skipped.
                foreach (var refDLC in refSelectedDLCs)
                {
                    if (refDLC.Model is CollectionModel && refDLC.IconsSet != null)
                    {
                        if (refDLC.IconsSet.Name == "Asset Grid" || refDLC.IconsSet.Name == "Asset Flow")
                        {
                            refDlcVisualModels = GetVisualChildren(refDLC.Model as CollectionModel);
                            if (refDlcVisualModels != null)
                            {
                                foreach (var refVisualModel in refDlcVisualModels)
                                {
                                    // The null second argument is passed the same way in both
                                    // branches.
                                    ServicesLocator.Resolve<IVisualConfigurationService>().HighlightItem(refVisualModel, null);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // With one collection selected or none, the collection given at construction is
                // highlighted.
                var refDefaultCollectionVisualModels = GetVisualChildren(m_refCollectionModel);
                if (refDefaultCollectionVisualModels != null)
                {
                    foreach (ContainableVisualModel refDefaultCollectionVisualModel in refDefaultCollectionVisualModels)
                    {
                        ServicesLocator.Resolve<IVisualConfigurationService>().HighlightItem(refDefaultCollectionVisualModel, null);
                    }
                }
            }
        }

        /// <summary>
        /// Masks collection items.
        /// </summary>
        public void MaskItemsFeedback()
        {
            // Guards against masking after the services locator is gone.
            if (ServicesLocator != null)
            {
                ServicesLocator.Resolve<IVisualConfigurationService>().MaskAllItemsFeedback();
            }
        }
        #endregion
    }
}
