using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility.Librairies;

namespace SellaNex.Composer.Extensibility
{
    /// <summary>
    /// A component that can create a view user interface mounted on top of a collection definition and refresh with internal data.
    /// </summary>
    public interface IDesignPartCollectionViewInstanceManager
    {
        /// <summary>
        /// Prepares a view user interface of a collection.
        /// Refreshes with internal data.
        /// Assigns event handlers.
        /// </summary>
        /// <param name="refServicesLocator">The service locator.</param>
        /// <param name="refCollectionDefinition">The collection definition.</param>
        void Initialize(IIFWServicesLocator refServicesLocator , DesignLocalCollectionDefinitionVM refCollectionDefinition);

        /// <summary>
        /// Frees an initialized collection definition.
        /// </summary>
        /// <param name="refCollectionDefinition">Collection definition previously initialized.</param>
        void Release(DesignLocalCollectionDefinitionVM refCollectionDefinition);
    }
}
