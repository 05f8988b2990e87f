using System;
using System.Collections.Generic;
using SellaNex.SystemCore;
using SellaNex.Presentation.Model.Resources;
using SellaNex.ServicesLocator.Interfaces;


using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility.Librairies;

namespace SellaNex.Composer.Contracts.Services
{
    /// <summary>
    /// Obsolete and deprecated use IResourcesInfosManagerService instead
    /// </summary>
    public interface IResourcesLibraryService : IIFWService, IIFWServicesClient
    {
        /// <summary>
        /// Gets the resources.
        /// </summary>
        IFWObservableCollection<DesignResourceDefinition> Resources
        {
            // Live collection of library resources; bind to it rather than copy it, since
            // ResourcesChanged tells of changes.
            get;
        }

        #region Ajout de ressources à la library

        /// <summary>
        /// Adds the resource.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="strKey">a unique Id for the resource, if not supplied it is generated.</param>
        /// <returns></returns>
        ResourceModel AddResource(string path, string strKey = "");

        /// <summary>
        /// Adds the icon resource.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="strKey">a unique Id for the resource, if not supplied it is generated.</param>
        /// <returns></returns>
        ResourceModel AddIconResource(string path, string strKey = "");

        /// <summary>
        /// Adds the photoshop resources.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        List<ResourceModel> AddPhotoshopResources(string path);

        #endregion

        #region Update information on resources

        /// <summary>
        /// Refreshes this instance.
        /// </summary>
        void Refresh();

        #endregion

        #region Suppression

        /// <summary>
        /// Removes the resource.
        /// Resource removed from the list
        /// </summary>
        bool RemoveResource(DesignResourceDefinition resource);

        /// <summary>
        /// Gets the resource occurences.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <returns></returns>
        int GetResourceOccurences(DesignResourceDefinition resource);

        /// <summary>
        /// Marks the resource as removed.
        /// </summary>
        /// <param name="resource">The resource.</param>
        void MarkResourceRemoved(DesignResourceDefinition resource);

        /// <summary>
        /// Cleans the unused resources.
        /// </summary>
        void CleanUnusedResources();

        /// <summary>
        /// Deletes memorized unused resources
        /// </summary>
        /// <param name="bClosingPresentation">as</param>
        void DeleteUnusedResources(bool bClosingPresentation, string projectResourceFolder);

        /// <summary>
        /// Updates the removed resources list.
        /// </summary>
        /// <param name="strPath">The string path.</param>
        void UpdateRemovedResourcesList(string strPath);

        /// <summary>
        /// Gets the file path in resource lib
        /// </summary>
        /// <param name="strPath">path file</param>
        /// <returns></returns>
        DesignResourceDefinition IsResourceFileExists(string strPath);

        #endregion

        #region Get information on resources

        /// <summary>
        /// Chaine des ressources supportées par la lib pour OpenFile
        /// </summary>
        /// <returns></returns>
        string GetAllFiltersWithDescription();

        /// <summary>
        /// Retourne une chaine de caractère contenant toutes les extensions de tous les formats d'assets supportés
        /// </summary>
        /// <returns></returns>
        List<string> GetAllExtensions();

        /// <summary>
        /// Retourne les ressources associées à un type d'asset
        /// </summary>
        /// <param name="strFamilyName">Type d'asset requis</param>
        /// <returns>Liste de resources pour le type d'asset passé en paramètre </returns>
        List<DesignResourceDefinition> GetResourcesByFamilyName(string strFamilyName);

        /// <summary>
        /// Gets the resources authorized to be added based on the property definition supported file types
        /// </summary>
        /// <param name="refPropertyDefinition">The property definition</param>
        /// <returns>list of authorized resources</returns>
        List<DesignResourceDefinition> GetResources(IResourcePropertyDefinition refPropertyDefinition, bool bIncludeResources);

        /// <summary>
        /// Retourne les resources Icon associées à une propriété d'Icone
        /// </summary>
        /// <param name="refPropertyDefinition">Definition de la propriété renseignée sur cette ressource</param>
        /// <returns></returns>
        List<DesignResourceDefinition> GetIconResources(IResourcePropertyDefinition refPropertyDefinition);

        /// <summary>
        /// Retourne la resource qui représente un modèle de resource.
        /// </summary>
        /// <param name="valueModel">resource pour laquelle on souhaite récupérer l'élément qui la représente.</param>
        /// <returns>L'objet métier remplissant le rôle de resource.</returns>
        DesignResourceDefinition GetResourceByModel(ResourceModel valueModel);

        /// <summary>
        /// Retourne la chaine des ressources accepter par la propriété passée en paramètre
        /// </summary>
        /// <param name="refResourcePropertyDefinition">Definition de la propriété cible</param>
        /// <returns></returns>
        string GetFiltersWithDescription(IResourcePropertyDefinition refResourcePropertyDefinition);

        /// <summary>
        /// Gets the string filters with description for file type.
        /// </summary>
        /// <param name="strFamilyName">The family name.</param>
        /// <returns></returns>
        string GetFiltersWithDescriptionForFamilyName(string strFamilyName);

        /// <summary>
        /// Gets the filters with description for extension.
        /// </summary>
        /// <param name="strExtension">The <PROTECTED/>.</param>
        /// <returns></returns>
        string GetFiltersWithDescriptionForExtension(string strExtension);

        #endregion

        #region helpers

        /// <summary>
        /// Creates (if already exists) a id at the end of the file
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="isDirectory">if set to <c>true</c> [is directory].</param>
        /// <returns></returns>
        string MakeUniqueFilePath(string path, bool isDirectory = false);

        /// <summary>
        /// Creates (if already exists) a id at the end of the file
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="isDirectory">if set to <c>true</c> [is directory].</param>
        /// <returns></returns>
        string MakeTemporaryUniqueFilePath(string path, bool isDirectory = false);

        /// <summary>
        /// Moves the resource bookkeeping from the old absolute resource folder to the new one when
        /// the project moves. Both paths are absolute.
        /// </summary>
        void ChangeProjectLocation(string oldAbsoluteResourcesFolder, string newAbsoluteResourcesFolder);

        #endregion helpers

        #region events

        /// <summary>
        /// Evènement signalant que les ressources sont modifiées
        /// </summary>
        event EventHandler ResourcesChanged;

        /// <summary>
        /// Raises the copy failed.
        /// </summary>
        /// <param name="e">The exception.</param>
        void RaiseCopyFailed(Exception e);

        /// <summary>
        /// Evènement signalant que tous le contenu (ressources et fichiers stencils) inutilisé doit être supprimé.
        /// </summary>
        event EventHandler CleanUnusedContentEvent;

        /// <summary>
        /// Supprime le contenu (ressources et fichiers stencils) inutilisé.
        /// </summary>
        void RaiseCleanUnusedContent();

        /// <summary>
        /// Fake method to fake initialization.
        /// </summary>
        void Initialize();

        #endregion events
    }
}
