using System;
using System.Collections.Generic;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common;

namespace SellaNex.Composer.Extensibility.Librairies
{
    /// <summary>
    /// Delegate for the filtering.
    /// </summary>
    /// <param name="resource">Candiate.</param>
    /// <returns>true if accepted by the filter; false otherwise.</returns>
    public delegate bool ResourceFilterDelegate(DesignResourceDefinition resource);

    /// <summary>
    /// Represents a resource to filter by a resource property.
    /// </summary>
    public interface IResourcePropertyDefinition
    {
        /// <summary>
        /// Gets the resource family name when the view must be filtered.
        /// Otherwise, gets null or empty string.
        /// </summary>
        String AssociatedResourceFamilyName { get; }

        /// <summary>
        /// Gets the filter delegate provider when the view must be filtered.
        /// Otherwise, gets null.
        /// </summary>
        ResourceFilterDelegate AssociatedResourceFilter { get; }
    }

    /// <summary>
    /// Represents the interface for the <see cref="AbstractResourceFamilyLibrary"/>
    /// </summary>
    public interface IResourceFamilyLibrary : IIFWService, IIFWServicesClient
    {
        /// <summary>
        /// List the available resource family.
        /// </summary>
        /// <returns>The resource family.</returns>
        List<DesignResourceFamily> ListAvailableResourceFamily();

        /// <summary>
        /// Returns, if it exists, the resource family for an URI.
        /// </summary>
        /// <param name="refUri">The URI.</param>
        /// <returns>The resource family if it exists; null otherwise.</returns>
        DesignResourceFamily GetResourceFamilyForUri(Uri refUri);

        /// <summary>
        /// Returns, if it exists, the resource family by its name.
        /// </summary>
        /// <param name="strResourceFamilyName">The resource family name.</param>
        /// <returns>The resource family if it exists; null otherwise.</returns>
        DesignResourceFamily GetResourceFamilyByName(String strResourceFamilyName);

        /// <summary>
        /// Returns, if it exists, the resource family having the
        /// filter extension.
        /// </summary>
        /// <param name="strExtension">The extension.</param>
        /// <returns>The resource family if it exists; null otherwise.</returns>
        DesignResourceFamily GetResourceFamilyByExtension(String strExtension);

        /// <summary>
        /// Returns, if it exists, the resource family associated with a definition
        /// </summary>
        /// <param name="refDefinition">Resource property definition.</param>
        /// <returns>The resource family if it exists; null otherwise.</returns>
        DesignResourceFamily GetResourceFamilyForDefinition(IResourcePropertyDefinition refDefinition);
    }
}
