using System;
using SellaNex.Composer.Common;

namespace SellaNex.Composer.Extensibility.Services
{
    /// <summary>
    /// Defines the contract of a service library to handle the several design and use cases of the composer.
    /// </summary>
    public interface IComposerDesignLibrary
    {
        /// <summary>
        /// Gets the interface design infos properties.
        /// </summary>
        /// <typeparam name="T">The design info type.</typeparam>
        /// <param name="refCompositeDefinition">The current interface design definition.</param>
        /// <returns>The design info if existing; null otherwise.</returns>
        T GetCompositeDesignInfoProperties<T>(DesignCompositeDefinitionVM refCompositeDefinition)
            where T : class;

        /// <summary>
        /// Gets the interface asset design infos properties.
        /// </summary>
        /// <typeparam name="T">The design info type.</typeparam>
        /// <param name="strfDomainComponentName">The component factory name.</param>
        /// <param name="strfViewName">The view factory name.</param>
        /// <param name="strParentCollectionViewName">The parent collection design view name.</param>
        /// <param name="strContainerName">The container property name of the item to design.</param>
        /// <returns>The design info if existing; null otherwise.</returns>
        T GetAssetDesignInfoProperties<T>(String strfDomainComponentName, String strfViewName, String strParentCollectionViewName, String strContainerName = null)
            where T : class;

        /// <summary>
        /// Gets the collection design infos properties.
        /// </summary>
        /// <param name="strViewName">The view factory name.</param>
        /// <param name="strParentCollectionViewName">The parent collection design view name.</param>
        /// <param name="strContainerName">The container property name of the item to design.</param>
        /// <returns>The design info if existing; null otherwise.</returns>
        T GetCollectionDesignInfoProperties<T>(String strViewName, String strParentCollectionViewName, String strContainerName = null)
            where T : class;

        /// <summary>
        /// Gets the space design infos properties.
        /// </summary>
        /// <param name="strViewName">The view factory name.</param>
        /// <returns>The design info if existing; null otherwise.</returns>
        T GetSpaceDesignInfoProperties<T>(String strViewName)
            where T : class;

        /// <summary>
        /// Gets restricted containable visual design infos properties.
        /// </summary>
        /// <typeparam name="T">The design info type.</typeparam>
        /// <param name="refContainableVisualDefinition">The interaction surface or interface design definition.</param>
        /// <returns>The design info if existing; null otherwise.</returns>
        T GetRestrictedContainableVisualDesignInfoProperties<T>(DesignLocalContainableVisualDefinitionVM refContainableVisualDefinition)
            where T : class;
    }
}
