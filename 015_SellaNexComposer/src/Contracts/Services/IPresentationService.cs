using System;
using System.Collections.Generic;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.ExternalAssets.Repository;
using SellaNex.Extensibility.Libraries;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Extensions;
using SellaNex.Presentation.Model.Helpers;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.ServicesLocator.Interfaces;

using SellaNex.Composer.Common;
using System.Windows;

namespace SellaNex.Composer.Contracts.Services
{
    #region Delegates

    /// <summary>
    /// Delegate in charge of resolving a popUpMenuItem
    /// </summary>
    /// <param name="objArgument">the object which has published its pop-up menu content to the service.</param>
    /// <returns>the list of popUpMenuItems the object has to display</returns>
    public delegate List<PopUpMenuItemInfos> ItemsProviderDelegate(object objArgument);

    #endregion Delegates

    /// <summary>
    /// Interface de service gérant les créations des modèle de présentation.
    /// </summary>
    public interface IPresentationService : IIFWService, IIFWServicesClient
    {
        #region Properties

        /// <summary>
        /// Gets a value indicating whether this conversion is presentation converted.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this conversion is presentation converted; otherwise, <c>false</c>.
        /// </value>
        bool IsPresentationConverted
        {
            // Reports whether the open presentation went through conversion during loading; the
            // contract gives this read-only, so only the service itself can set it.
            get;
        }

        /// <summary>
        /// Gets the presentation folders definition.
        /// </summary>
        FoldersDefinition PresentationFolders
        {
            // Folder layout of the open presentation, read-only here, so callers cannot swap the
            // layout out from under the service.
            get;
        }

        /// <summary>
        /// Gets or sets the external assets repository.
        /// </summary>
        /// <value>
        /// The external assets repository.
        /// </value>
        ExternalAssetsRepository ExternalAssetsRepository
        {
            // Repository of external assets for the presentation; unlike most members here it can
            // be replaced from outside, so callers should read it again rather than keep a copy.
            get;
            set;
        }

        /// <summary>
        /// Gets the presentation model.
        /// </summary>
        PresentationModel PresentationModel
        {
            // The model being authored; replaced on open, create or clear, and
            // PresentationModelChanged reports each replacement with old and new values.
            get;
        }

        /// <summary>
        /// Occurs when presentation model is changed.
        /// </summary>
        event IFWPropertyChangedEventHandler<PresentationModel> PresentationModelChanged;

        /// <summary>
        /// Gets the presentation definition.
        /// </summary>
        DesignLocalPresentationDefinitionVM PresentationDefinition
        {
            // View-model definition that goes with the open presentation, read-only through this
            // contract.
            get;
        }

        /// <summary>
        /// Gets the presentation.
        /// </summary>
        DesignLocalPresentationVM Presentation
        {
            // View-model of the presentation; PresentationChanged reports when this instance is
            // replaced.
            get;
        }

        /// <summary>
        /// Gets the presentation file name.
        /// </summary>
        /// <value>The file name.</value>
        string FileName
        {
            // Path of the presentation file; it can be set, for example before saving to a new
            // location.
            get;
            set;
        }

        /// <summary>
        /// Gets le chemin du dossier de la présentation en cours.
        /// </summary>
        string Folder
        {
            // Folder of the presentation currently open, read-only.
            get;
        }

        /// <summary>
        /// Gets the package resource folder.
        /// </summary>
        string ResourceFolder
        {
            // Folder that holds the package resources of the presentation, read-only.
            get;
        }

        /// <summary>
        /// Gets the loaders.
        /// </summary>
        IFWPlugInsLibrary<IPresentationLoaderPlugin> Loaders
        {
            // Plug-in library of presentation loaders, exposed so callers can look up the
            // available loaders.
            get;
        }

        /// <summary>
        /// Gets a value indicating whether [delete pending].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [delete pending]; otherwise, <c>false</c>.
        /// </value>
        bool DeletePending
        {
            // Read-only flag the service raises when a delete is waiting; callers can read it but
            // cannot set it.
            get;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is model changed.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is model changed; otherwise, <c>false</c>.
        /// </value>
        bool IsModelChanged
        {
            // True when the model has changed, as ModelChangedEvent reports; callers read it, for
            // example to ask about unsaved work.
            get;
        }

        /// <summary>
        /// Gets a value indicating whether the presentation is in edition mode
        /// </summary>
        bool EditionMode
        {
            // Switching this is expected to raise EditionModeChangedEvent with old and new values.
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether the model in edition is valid (not corrupted)
        /// return true if the model is valid or if it is not in edition.
        /// </summary>
        bool ModelInEditionIsValid
        {
            // Per its summary this stays true when not in edition; changes are reported by
            // ModelInEditionIsValidChangedEvent.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is in play mode or not.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is in play mode; otherwise, <c>false</c>.
        /// </value>
        bool IsInPlayMode
        {
            // Play mode flag; it can be set as well as read, so callers switching to preview can
            // set it.
            get;
            set;
        }

        #endregion Properties

        #region Load/store methods

        /// <summary>
        /// Ouvre une présentation.
        /// </summary>
        /// <param name="strFileName">Chemin du fichier de présentation.</param>
        /// <returns></returns>
        OpenProjectResult Parse(string strFileName, PresentationBeforeParsingDelegate beforeParsingDelegate = null);

        /// <summary>
        /// Ouvre une présentation à partir d'un document XML.
        /// </summary>
        /// <param name="document">Document à charger.</param>
        /// <returns></returns>
        bool Deserialize(string document);

        /// <summary>
        /// Generates the presentation runtime instance.
        /// </summary>
        /// <returns></returns>
        OpenProjectResult GeneratePresentationRuntimeInstance();

        /// <summary>
        /// Sauve une présentation en cours.
        /// </summary>
        bool Serialize();

        /// <summary>
        /// Sauve sous une présentation en cours.
        /// </summary>
        /// <param name="path">Chemin de destination.</param>
        /// <returns>le résultat de l'opération</returns>
        bool Serialize(string path);

        /// <summary>
        /// Clears the file name.
        /// </summary>
        void Clear();

        /// <summary>
        /// Clars the presentation runtime instance.
        /// </summary>
        void ClearPresentationRuntimeInstance();

        /// <summary>
        /// Cree une nouvelle presentation.
        /// </summary>
        /// <param name="strFile">The STR file.</param>
        void CreateNewPresentation(string strFile);

        /// <summary>
        /// Changes the composition id by the product id.
        /// </summary>
        void ChangePresentationId();

        /// <summary>
        /// On stocke l'id de la présentation en cours
        /// </summary>
        void StoreOriginalPresentationId();

        #endregion

        #region Settings

        /// <summary>
        /// Change la taille de la présentation
        /// </summary>
        /// <param name="dWidth">nouvelle largeur</param>
        /// <param name="dHeight">Nouvelle hauteur</param>
        void ChangePresentationSize(int dWidth, int dHeight);

        /// <summary>
        /// Change the platform of the presentation
        /// </summary>
        /// <param name="platform">nouvelle platforme (ex: PKTouch/PKWall)</param>
        void ChangePresentationPlatform(Platform platform);

        /// <summary>
        /// Change les settings de la présentation
        /// </summary>
        /// <param name="name"> Nom de la présentation.</param>
        /// <param name="strLoadingIndicatorStyle">Style de l'indicateur de chargement.</param>
        /// <param name="dWidth">Nouvelle largeur.</param>
        /// <param name="dHeight">Nouvelle hauteur.</param>
        /// <param name="startupSpace">The startup space.</param>
        /// <param name="navigateWithKeyboard">if set to <c>true</c> [navigate with keyboard].</param>
        /// <param name="platform">Nouvelle platforme.</param>
        /// <param name="AllowRemoteControl">if set to <c>true</c> [allow remote control] [pixel sense only].</param>
        void ChangePresentationSettings(string name, string strLoadingIndicatorStyle, int dWidth, int dHeight, SpaceModel startupSpace = null, bool navigateWithKeyboard = true, bool AllowRemoteControl = false, Platform platform = Platform.windows);

        /// <summary>
        /// Met à jour l'asset de démarrage
        /// </summary>
        /// <param name="strFile">nom de l'asset</param>
        void UpdateDefaultAsset(string strFile);

        #endregion

        #region Events

        /// <summary>
        /// Evénement signallant que le modèle de la présentation vient d'être parsé.
        /// </summary>
        event EventHandler ParsedEvent;

        /// <summary>
        /// Evénement signallant que le modèle de la présentation vient d'être désérialisé.
        /// </summary>
        event EventHandler DeserializedEvent;

        /// <summary>
        /// Evenement envoyé avant la sérialisation de la présentation.
        /// </summary>
        event EventHandler PreSerializeEvent;

        /// <summary>
        /// Occurs when the presentation is deserialized and the associates runtime instance is initialized ( VMs, Views )
        /// </summary>
        event EventHandler DeserializedAndInitializedEvent;

        /// <summary>
        /// Evénement signallant qu'on vient de nettoyer le contenu d'une présentation.
        /// </summary>
        event EventHandler ClearedEvent;

        /// <summary>
        /// Evénement signallant qu'on vient de nettoyer le contenu d'une présentation runtime.
        /// </summary>
        event EventHandler PresentationRuntimeInstanceClearedEvent;

        /// <summary>
        /// Evènement signalant le demarrage de la presentation en preview
        /// </summary>
        event EventHandler RunPreviewEvent;

        /// <summary>
        /// Evènement signalant la sortie de la presentation de preview
        /// </summary>
        event EventHandler ExitPreviewEvent;

        /// <summary>
        /// Demande l'affichage du panel associé au StartupSpace
        /// </summary>
        event EventHandler ShowStartupPanelEvent;

        /// <summary>
        /// Demande l'affichage de la fenêtre de preview
        /// </summary>
        event EventHandler ShowPreviewPainWindowEvent;

        /// <summary>
        /// Event fired when presentation model is changed.
        /// </summary>
        event EventHandler ModelChangedEvent;

        /// <summary>
        /// Evénement signalant que la présentation est passée en mode Modification ou bien inversement
        /// </summary>
        event EventHandler<IFWPropertyChangedEventArgs<bool>> EditionModeChangedEvent;

        /// <summary>
        /// Event fired when the edition mode is validated/unvalidated
        /// </summary>
        event EventHandler<IFWPropertyChangedEventArgs<bool>> ModelInEditionIsValidChangedEvent;

        /// <summary>
        /// Occurs when [presentation changed].
        /// </summary>
        event IFWPropertyChangedEventHandler<DesignLocalPresentationVM> PresentationChanged;

        #endregion

        #region External game driver commands

        /// <summary>
        /// Lance le preview
        /// </summary>
        void RaiseRunPreviewEvent();

        /// <summary>
        /// stoppe le preview
        /// </summary>
        void RaiseExitPreviewEvent();

        /// <summary>
        /// Demande l'affichage du panel associé au StartupSpace
        /// </summary>
        void RaiseShowStartupPanelEvent();

        /// <summary>
        /// Demande l'affichage de la fenêtre de preview
        /// </summary>
        void RaiseShowPreviewPainWindowEvent();

        #endregion

        #region Object being edited

        /// <summary>
        /// Raised when the object being edited is changing
        /// </summary>
        event EventHandler ResetSpaceViewportEvent;

        /// <summary>
        /// Raises the reset space viewport event.
        /// </summary>
        void RaiseResetSpaceViewportEvent();

        #endregion

        #region model modification related service methods

        /// <summary>
        /// Adds the resource
        /// </summary>
        /// <param name="path"> Resource path</param>
        void AddResource(ResourceModel path);

        /// <summary>
        /// Removes the resource
        /// </summary>
        /// <param name="element">Resource being removed</param>
        /// <returns></returns>
        bool RemoveResource(ResourceModel element);

        /// <summary>
        /// Gets the start up space.
        /// </summary>
        SpaceModel GetStartupSpace();

        /// <summary>
        /// Sets the start up space.
        /// </summary>
        /// <param name="space">The space.</param>
        void SetStartupSpace(SpaceModel space);

        /// <summary>
        /// Gets the screen by its name
        /// </summary>
        /// <param name="strScreenName">Screen name</param>
        /// <returns>Screen requested</returns>
        SpaceModel GetScreenByName(string strScreenName);

        /// <summary>
        /// Gets the sequence by its name
        /// </summary>
        /// <param name="strSequenceName">sequence name</param>
        /// <returns>sequence requested</returns>
        SequenceModel GetSequenceModelByName(string strSequenceName);

        /// <summary>
        /// Gets the sequence model by name.
        /// </summary>
        /// <param name="strModelItemName">Name of the model item.</param>
        /// <param name="root">The root.</param>
        /// <returns></returns>
        SequenceModel FindSequenceModelByName(string strModelItemName, SequenceModel root = null);

        /// <summary>
        /// Gets a layer from its name and the screen where it is located
        /// </summary>
        /// <param name="strLayerName">Layer name</param>
        /// <param name="refFromScreen">Screen where the layer is located</param>
        /// <returns>Layer requested</returns>
        LayerModel GetLayerFromScreenByName(string strLayerName, SpaceModel refFromScreen);

        /// <summary>
        /// Creates a space and add it to the treeview
        /// </summary>
        /// <param name="strSpaceName">the space's name</param>
        /// <param name="parent">the parent sequence that will contain the new space</param>
        /// <param name="position">the position index number where the new space will be added</param>
        /// <returns>the new space </returns>
        SpaceModel AddNewSpace(string strSpaceName = "New Scene", SequenceModel parent = null, int position = Int32.MaxValue);

        /// <summary>
        /// Creates a space and add it to the treeview
        /// </summary>
        /// <param name="newSpace">the new space being added to the list</param>
        /// <param name="parent">the parent sequence that will contain the new space</param>
        /// <param name="position">the position index number where the new space will be added</param>
        /// <returns>the new space </returns>
        SpaceModel AddNewSpace(SpaceModel newSpace, SequenceModel parent = null, int position = Int32.MaxValue);

        /// <summary>
        /// Creates a sequence for the parent and add it to the treeview
        /// </summary>
        /// <param name="strSequenceName">the sequence's name</param>
        /// <param name="parent">the parent sequence that will contain the new space</param>
        /// <param name="position">the position index number where the new sequence will be added</param>
        /// <returns>the new sequence</returns>
        SequenceModel AddNewSequence(string strSequenceName = "Sequence", SequenceModel parent = null, int position = Int32.MaxValue);

        /// <summary>
        /// Adds the new sequence to the treeview.
        /// </summary>
        /// <param name="newSequence">The new sequence.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="position">The position.</param>
        /// <param name="bAddSpace">Indicates, when a sequence is added, whether a new space is added in cascade or not.</param>
        void AddNewSequence(SequenceModel newSequence, SequenceModel parent = null, int position = Int32.MaxValue, bool bAddSpace = true);

        /// <summary>
        /// Finds the item in presentation tree model.
        /// </summary>
        /// <param name="modelItem">The ref model item.</param>
        /// <param name="IsParentContainerReturned">if set to <c>true</c> [return direct parent container].</param>
        /// <param name="root">The root.</param>
        /// <returns></returns>
        SequenceItemModel FindItemInPresentationTreeModel(INamedModel modelItem, bool IsParentContainerReturned = false, SequenceModel root = null);

        /// <summary>
        /// Moves a sequence or space to another sequence or space.
        /// In the later case, the moved item is added to the parent of the space's sequence.
        /// </summary>
        /// <param name="refSequenceItemToMove">The sequence or space to move</param>
        /// <param name="refCurrentParent">The current parent node (space or sequence) of item to move</param>
        /// <param name="refFutureParent">The future parent sequence</param>
        /// <param name="nFutureIndex">The future index of the move</param>
        void MoveSequenceOrSpace(SequenceItemModel refSequenceItemToMove, INamedModel refCurrentParent, INamedModel refFutureParent, int nFutureIndex);

        /// <summary>
        /// Adds the attachment to space.
        /// </summary>
        /// <param name="refAttachment">The attachment.</param>
        /// <param name="refSpaceModel">The space model.</param>
        /// <param name="bSelectionDisabled">if set to <c>true</c> [receive selection].</param>
        void AddAttachmentToSpace(AttachmentModel refAttachment, SpaceModel refSpaceModel, bool bSelectionDisabled = false);

        /// <summary>
        /// Adds the asset from resource.
        /// </summary>
        /// <param name="refContainer">The ref container.</param>
        /// <param name="refResourceModel">The ref resource model.</param>
        /// <param name="strName">The name.</param>
        /// <param name="bSelectAsset">if set to <c>true</c> [select asset].</param>
        /// <param name="position">The position.</param>
        /// <returns></returns>
        ContainableVisualModel AddAssetFromResource(AbstractModel refContainer, ResourceModel refResourceModel, string strName, bool bSelectAsset = true, int position = -1);

        /// <summary>
        /// Adds the asset with position.
        /// </summary>
        /// <param name="refModel">The ref model.</param>
        /// <param name="refResourceModel">The ref resource model.</param>
        /// <param name="strName">The name.</param>
        /// <param name="ptPosition">The position.</param>
        /// <param name="dOffsetX">The offset X.</param>
        /// <param name="dOffsetY">The offset Y.</param>
        /// <returns></returns>
        ContainableVisualModel AddAssetFromResourceWithPosition(INamedModel refModel, ResourceModel refResourceModel, string strName, Point ptPosition, double dOffsetX = 0, double dOffsetY = 0);

        /// <summary>
        /// Adds the asset with position.
        /// </summary>
        /// <param name="refAssetModel">The model item.</param>
        /// <param name="refModel">The ref model.</param>
        /// <param name="dPositionX">The position X.</param>
        /// <param name="dPositionY">The position Y.</param>
        /// <param name="dOffsetX">The offset X.</param>
        /// <param name="dOffsetY">The offset Y.</param>
        /// <returns></returns>
        AssetModel AddAssetWithPosition(AssetModel refAssetModel, AbstractModel refModel, double? dPositionX, double? dPositionY, double dOffsetX = 0, double dOffsetY = 0);

        /// <summary>
        /// Sets the property value.
        /// </summary>
        /// <param name="refModel">The ref model.</param>
        /// <param name="strPropertyName">Name of the string property.</param>
        /// <param name="strPropertyValue">The string property value.</param>
        /// <param name="bUndoable">if set to <c>true</c> [undoable].</param>
        PropertyModel SetContainerProperty(VisualModel refModel, string strPropertyName, string strPropertyValue, bool bUndoable);

        /// <summary>
        /// Sets the property value to "None"
        /// </summary>
        /// <param name="refModel"></param>
        /// <param name="strPropertyName"></param>
        /// <param name="strPropertyValue"></param>
        /// <param name="bUndoable"></param>
        /// <returns></returns>
        PropertyModel SetVisualProperty(VisualModel refModel, string strPropertyName, string strPropertyValue, bool bUndoable);

        /// <summary>
        /// Sets the property value.
        /// </summary>
        /// <param name="refModel">The ref model.</param>
        /// <param name="strPropertyName">Name of the string property.</param>
        /// <param name="strPropertyValue">The string property value.</param>
        /// <param name="bUndoable">if set to <c>true</c> [undoable].</param>
        PropertyModel SetDomainProperty(VisualModel refModel, string strPropertyName, string strPropertyValue, bool bUndoable);

        /// <param name="refAssetModel"></param>
        /// <param name="refContainer"></param>
        /// <param name="position"></param>
        ContainableVisualModel AddAsset(ContainableVisualModel refAssetModel, INamedModel refContainer, int position = -1);

        /// <summary>
        /// Adds the ref collection model to INamedModel.
        /// </summary>
        /// <param name="refCollectionModel">The ref collection model.</param>
        /// <param name="container">The ref container.</param>
        /// <param name="position">The position of the collectionModel inside the container</param>
        /// <returns></returns>
        CollectionModel AddCollectionModelToINamedModel(CollectionModel refCollectionModel, INamedModel container, int position = -1);

        /// <summary>
        /// Adds the collection model to INamedModel with position.
        /// </summary>
        /// <param name="refCollectionModel">The ref collection model.</param>
        /// <param name="container">The container.</param>
        /// <param name="ptPosition">The pt position.</param>
        /// <param name="dOffsetX">The d offset X.</param>
        /// <param name="dOffsetY">The d offset Y.</param>
        /// <returns></returns>
        CollectionModel AddCollectionModelToINamedModelWithPosition(CollectionModel refCollectionModel, INamedModel container, Point ptPosition, double dOffsetX = 0, double dOffsetY = 0);

        /// <summary>
        /// Adds a group to an INamedModel given multiple resources usually images)
        /// </summary>
        /// <param name="refContainer">The container to which to add the group</param>
        /// <param name="resources">The resources to add</param>
        /// <param name="position">The desired position of the group once added</param>
        /// <param name="index">The index (if position not given)</param>
        /// <returns>The created collection containing all the visuals instances</returns>
        CollectionModel AddGroupFromMultipleResources(INamedModel refContainer, IList<DesignResourceDefinition> resources, Point? position, int index = -1);

        /// <summary>
        /// Configures the ContainableVisualModel's position
        /// </summary>
        /// <param name="refVisual">Visual to configure</param>
        /// <param name="ptPosition">New position</param>
        void ConfigureContainableAtPosition(ContainableVisualModel refVisual, Point ptPosition);

        /// <summary>
        /// Configures the ContainableVisualModel's position
        /// </summary>
        /// <param name="refVisual">Visual to configure</param>
        /// <param name="nIndex">New index</param>
        void ConfigureContainableAtIndex(ContainableVisualModel refVisual, int nIndex);

        #endregion

        /// <summary>
        /// Sets a property of the model by its name with an untyped value, so the name and the
        /// value type are only checked when the call runs.
        /// </summary>
        void SetModelPropertyValueByName(AbstractModel model, string propName, object objValue);

        /// <summary>
        /// Checks the disposables unassignments.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="refPredicate">The ref predicate.</param>
        void CheckDisposablesUnassignments<T>(Predicate<T> refPredicate = null) where T : IFWViewModel;
    }
}
