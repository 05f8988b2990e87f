/*
 * Asset view model that initialises only from an AssetModel, passing it to the base initialisation
 * and throwing for any other model. Its available visual styles come from the current
 * presentation's definition, reached through the services locator and narrowed to the domain
 * component named in this asset's definition.
 */
using System.Collections.Generic;

using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Contracts.Services;

namespace SellaNex.Composer.Common
{
    public class DesignLocalAssetVM : DesignLocalContainableVisualVM
    {
        public DesignLocalAssetVM(IIFWServicesLocator refServicesLocator) : base(refServicesLocator) { }

        /// <summary>
        /// Load informations from the parent presentation if existing.
        /// </summary>
        public override void Initialise(CompositeModel refCompositeModel)
        {
            // The type check comes before base initialisation, so a model of the wrong type never
            // reaches the base state and raises a generic exception.
            if(refCompositeModel is AssetModel)
            {
                base.Initialise(refCompositeModel);
                return;
            }

            throw new System.Exception("Not an asset model !");
        }

        public override List<AbstractDesignVisualStyleDefinition> GetAvailableVisualStyleDefinitions(bool bIncludeNonBrowsable = false)
        {
            string domainComponent = (Definition as DesignLocalAssetDefinitionVM).DomainComponentName;
            if (domainComponent != null)
            {
                return (ServicesLocator.Resolve<IPresentationService>().Presentation.Definition as DesignLocalPresentationDefinitionVM).GetAvailableVisualStylesForDomainComponent(domainComponent, bIncludeNonBrowsable);
            }

            // Without a domain component name no styles apply, so callers get a new empty list
            // rather than null.
            return new List<AbstractDesignVisualStyleDefinition>();
        }
    }
}
