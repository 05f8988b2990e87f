using System;
using System.Reflection;
using System.Windows;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.PlugIns;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.ExternalAssets;

namespace SellaNex.Composer.Extensibility
{
    #region IMPORTANT NOTE on Part Definitions

    // 1) The formation of ID for views and containers:
    //      - if the DesignPartXXXDefinition is created manually
    //          - You should call a StringHelpers.FormatStructureString on a structure string for "part name" (e.g "Image") to follow
    //            the convention "Type\Image" 
    //          - A view-id and a domain-id should be computed to contain the part type and part name 
    //              - the domain id should give "Domain\Type\Image"
    //              - the view id should give "View\Type\Image"
    //          - Container id as well "Container\Carousel"
    //      - if the DesignPartXXXDefinition is created by reflection
    //          - You should compute the part-name using DesignDefinition.GetPartNameFromType
    //          - You should call a StringHelpers.FormatStructureString on the result
    //          - the rest should internally perform all the formatting if the IDs are not supplied
    //
    // 2) __The part name cannot have two underscores__

    #endregion

    /// <summary>
    /// Internal components that provide informations about domains, asset views, collection views, screen views and external assets.
    /// </summary>
    public interface IDesignPartsLibrary
    {
        #region Parts Info Class Accessors

        /// <summary>
        /// Return domain information for the specified domain component name.
        /// </summary>
        /// <param name="strDomainComponentName">The name of the domain component name.</param>
        DesignPartDomainDefinitionVM GetDomainInfos(string strDomainComponentName);

        /// <summary>
        /// Get information about an asset view and its editor views.
        /// </summary>
        /// <param name="strViewName">the supposed Name of the view component</param>
        DesignPartAssetViewDefinitionVM GetAssetViewInfos(string strViewName);

        /// <summary>
        /// Gets the collection view infos.
        /// </summary>
        /// <param name="strViewName">Name of the string view.</param>
        DesignPartCollectionViewDefinitionVM GetCollectionViewInfos(string strViewName);

        /// <summary>
        /// Gets the screen view infos.
        /// </summary>
        /// <param name="strViewName">Name of the string view.</param>
        DesignPartScreenViewDefinitionVM GetScreenViewInfos(string strViewName);

        /// <summary>
        /// Gets the container infos.
        /// </summary>
        /// <param name="strParentCollectionViewName">Name of the string parent collection view.</param>
        /// <param name="strContainerName">Name of the string container.</param>
        DesignPartContainerDefinitionVM GetContainerInfos(string strParentCollectionViewName, string strContainerName);

        /// <summary>
        /// Gets external asset information for the specified external asset domain.
        /// </summary>
        /// <param name="strExternalAssetName">Name of the external asset.</param>
        DesignPartExternalAssetDefinitionVM GetExternalAssetInfos(string strExternalAssetName);

        #endregion

        /// <summary>
        /// Gets the design native converter definition.
        /// </summary>
        /// <param name="strName">Name of the converter.</param>
        /// <param name="refMethodInfos">The ref method info.</param>
        /// <returns></returns>
        DesignNativeConverterDefinitionVM GetDesignNativeConverterDefinition(string strName, IFWMethodInfo refMethodInfos);

        /// <summary>
        /// Gets the external asset converter definition.
        /// </summary>
        /// <param name="refExternalAssetDescriptor">The ref external asset descriptor.</param>
        /// <param name="strName">Name of the string name.</param>
        /// <param name="refMethodInfos">The ref method infos.</param>
        /// <returns></returns>
        DesignExternalAssetConverterDefinitionVM GetDesignExternalAssetConverterDefinition(ComposerExternalAssetDescriptor refExternalAssetDescriptor, string strName, IFWMethodInfo refMethodInfos);
    }

    /// <summary>
    /// Plug-in interface for design parts library
    /// </summary>
    public interface IDesignPartsLibraryPlugIn : IIFWPlugIn, IIFWServicesClient
    {
        /// <summary>
        /// Plug-ins initialiser for an assembly.
        /// - Loads ressources for the library
        /// - Prepare internal cache for views.
        /// </summary>
        /// <param name="refServicesLocator">The ref services locator.</param>
        /// <param name="refAssembly">The ref assembly.</param>
        void InitializePlugInRessources(IIFWServicesLocator refServicesLocator, Assembly refAssembly);

        /// <summary>
        /// Return the domain information for the specified domain component name.
        /// </summary>
        /// <param name="strDomainComponentName">The name of the domain component name.</param>
        DesignPartDomainDefinitionVM GetDomainInfos(string strDomainComponentName);

        /// <summary>
        /// Get information about an asset view.
        /// </summary>
        /// <param name="strViewName">the supposed Name of the view component</param>
        DesignPartAssetViewDefinitionVM GetAssetViewInfos(string strViewName);

        /// <summary>
        /// Gets the collection view infos.
        /// </summary>
        /// <param name="strViewName">Name of the string view.</param>
        DesignPartCollectionViewDefinitionVM GetCollectionViewInfos(string strViewName);

        /// <summary>
        /// Gets the screen view infos.
        /// </summary>
        /// <param name="strViewName">Name of the string view.</param>
        DesignPartScreenViewDefinitionVM GetScreenViewInfos(string strViewName);

        /// <summary>
        /// Gets the container infos.
        /// </summary>
        /// <param name="strParentCollectionViewName">Name of the parent collection view.</param>
        /// <param name="strContainerName">Name of the string container.</param>
        DesignPartContainerDefinitionVM GetContainerInfos(string strParentCollectionViewName, string strContainerName);

        /// <summary>
        /// Gets the external asset infos.
        /// </summary>
        /// <param name="strExternalAssetName">The string external asset name.</param>
        DesignPartExternalAssetDefinitionVM GetExternalAssetInfos(string strExternalAssetName);

        /// <summary>
        /// Gets the design native converter definition.
        /// </summary>
        /// <param name="strName">The string name.</param>
        /// <param name="refMethodInfos">The ref method info.</param>
        DesignNativeConverterDefinitionVM GetDesignNativeConverterDefinition(string strName, IFWMethodInfo refMethodInfos);

        /// <summary>
        /// Gets the external asset converter definition.
        /// </summary>
        /// <param name="refExternalAssetDescriptor">The ref external asset descriptor.</param>
        /// <param name="strName">The string name.</param>
        /// <param name="refMethodInfos">The ref method informations.</param>
        DesignExternalAssetConverterDefinitionVM GetDesignExternalAssetConverterDefinition(ComposerExternalAssetDescriptor refExternalAssetDescriptor, string strName, IFWMethodInfo refMethodInfos);
    }
}
