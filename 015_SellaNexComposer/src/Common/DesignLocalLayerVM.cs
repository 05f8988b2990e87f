/*
 * Layer view model that initialises only from a LayerModel, throwing for any other model, and
 * takes its available visual styles from the collection styles of the current presentation
 * definition.
 */
using System.Collections.Generic;

using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Contracts.Services;

namespace SellaNex.Composer.Common
{
	public class  DesignLocalLayerVM : DesignLocalVisualVM
	{
        public DesignLocalLayerVM(IIFWServicesLocator refServicesLocator) : base(refServicesLocator){}

        /// <summary>
        /// Load informations from the parent presentation if existing.
        /// </summary>
        public override void Initialise(CompositeModel refCompositeModel)
        {
            // Other model types are rejected before base initialisation runs.
            if(refCompositeModel is LayerModel)
            {
                base.Initialise(refCompositeModel);
                return;
            }

            throw new System.Exception("Not a layer model !");
        }

        public override List<AbstractDesignVisualStyleDefinition> GetAvailableVisualStyleDefinitions(bool bIncludeNonBrowsable = false)
        {
            // Unlike assets, layers are not filtered by a domain component; the flag decides
            // whether non-browsable styles are included.
            return (ServicesLocator.Resolve<IPresentationService>().Presentation.Definition as DesignLocalPresentationDefinitionVM).GetAvailableVisualStylesForCollections(bIncludeNonBrowsable);
        }
	}
}
