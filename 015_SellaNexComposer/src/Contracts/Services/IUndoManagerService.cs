using System;
using System.Collections.Generic;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.Events;

namespace SellaNex.Composer.Contracts.Services
{
    /// <summary>
    /// Undo and redo service, keyed by presentation model: each call acts only on the stacks of the
    /// model passed in.
    /// </summary>
    public interface IUndoManagerService : IIFWService, IIFWServicesClient
    {
        #region Recording on/off methods

        /// <summary>
        /// Registers the specified model to Undo/Redo management.
        /// </summary>
        /// <param name="refPresentation">The ref presentation.</param>
        /// <returns></returns>
        bool RegisterPresentationModel(PresentationModel refPresentation);

        /// <summary>
        /// Unregisters a previously registered model from the Undo/Redo management system
        /// </summary>
        /// <param name="refPresentation">presentation to unregister</param>
        /// <returns>true if unregistering succeeds, false otherwise</returns>
        bool UnregisterPresentationModel(PresentationModel refPresentation);

        /// <summary>
        /// Commence l'enregisrement des actions appliquées au modèle du document passé en paramètre.
        /// </summary>
        /// <param name="refPresentation">référence du modèle de document pour lequel enregistrer les actions.</param>
        /// <param name="strDescription">Nom de l'opération (ex 'Display triangle'), utilisé ensuite pour l'affichage du nom de l'action à Undo ou Redo</param>
        /// <param name="lstSelectionOnUndo">Liste de sélection à positionner lors de l'annulation d'une composition d'opérations</param>
        /// <param name="bAggregateToPreviousRecording">Indique si la composition d'opération en cours doit être parallèle avec la précédente et non à la suite</param>
        /// <returns>le résultat de l'opération</returns>
        bool StartPresentationModelActionsRecording(PresentationModel refPresentation, string strDescription, List<AbstractModel> lstSelectionOnUndo = null, bool bAggregateToPreviousRecording = false);

        /// <summary>
        /// Arrête l'enregistrement des actions et enregistre la composite action correspondante dans la pile.
        /// </summary>
        /// <param name="refPresentation">référence du modèle de document pour lequel stopper l'enregistrement</param>
        /// <returns>le résultat de l'opération</returns>
        bool StopPresentationModelActionsRecording(PresentationModel refPresentation, INamedModel afterSelectedAsset = null);

        #endregion

        #region Undo manager info methods

        /// <summary>
        /// Récupère la description de la dernière action à annuler d'un document.
        /// </summary>
        /// <param name="refPresentation">référence du modèle de document</param>
        /// <param name="strDescription">description à récupérer</param>
        /// <returns>le résultat de l'opération</returns>
        bool GetUndoDescription(PresentationModel refPresentation, out string strDescription);

        /// <summary>
        /// Récupère la description de la dernière action à refaire d'un document.
        /// </summary>
        /// <param name="refPresentation">référence du modèle de document</param>
        /// <param name="strDescription">description à récupérer</param>
        /// <returns>le résultat de l'opération</returns>
        bool GetRedoDescription(PresentationModel refPresentation, out string strDescription);

        /// <summary>
        /// Récupère la description de la pile des actions à annuler d'un document.
        /// </summary>
        /// <param name="refPresentation">référence du modèle de document</param>
        /// <returns>la description récupérée</returns>
        string GetUndoStackDescription(PresentationModel refPresentation);

        /// <summary>
        /// Récupère la description de la pile des actions à refaire d'un document.
        /// </summary>
        /// <param name="refPresentation">référence du modèle de document</param>
        /// <returns>la description récupérée</returns>
        string GetRedoStackDescription(PresentationModel refPresentation);

        #endregion

        #region Perform Undo/Redo

        /// <summary>
        /// Annule la dernière action effectuée sur le modèle du document passé en paramètre.
        /// </summary>
        /// <param name="refPresentation">référence du modèle du document sur lequel effacer la dernière action.</param>
        /// <returns>le résultat de l'opération</returns>
        bool Undo(PresentationModel refPresentation);

        /// <summary>
        /// Refait la dernière action effectuée sur le modèle du document passé en paramètre.
        /// </summary>
        /// <param name="refPresentation">référence du modèle du document sur lequel refaire la dernière action.</param>
        /// <returns>le résultat de l'opération</returns>
        bool Redo(PresentationModel refPresentation);

        #endregion

        #region Query methods

        /// <summary>
        /// Occurs when presentation undo stack is modified.
        /// </summary>
        event EventHandler<IFWGenericEventArgs<PresentationModel>> UndoStackModified;

        /// <summary>
        /// Efface les piles Undo et Redo.
        /// </summary>
        /// <param name="refPresentation">The ref presentation.</param>
        void ClearUndoRedoStacks(PresentationModel refPresentation);
        /// <summary>
        /// Reactives model undo/redo management
        /// </summary>
        /// <param name="refPresentationModel">model</param>
        void EnableUndoManagement(PresentationModel refPresentationModel);
        /// <summary>
        /// Deactivate model undo/redo management
        /// </summary>
        /// <param name="refPresentationModel">model</param>
        void DisableUndoManagement(PresentationModel refPresentationModel);

        /// <summary>
        /// Gathers the following actions into one undo entry under globalDescription until
        /// DisableOneRecordMode is called.
        /// </summary>
        void EnableOneRecordMode(PresentationModel refPresentationModel, string globalDescription);
        /// <summary>
        /// Ends one-record mode; afterSelectedAsset is the model to select once the entry is
        /// closed.
        /// </summary>
        void DisableOneRecordMode(PresentationModel refPresentationModel, INamedModel afterSelectedAsset);

        /// <summary>
        /// Drops the last recorded action of the given presentation.
        /// </summary>
        void CancelLastAction(PresentationModel presentationModel);

        /// <summary>
        /// if <c>true</c> some Undo/Redo operations are currently performed and no more record should be done.
        /// </summary>
        /// <param name="pModel">The model.</param>
        /// <returns></returns>
        bool IsPerformingUndoRedo(PresentationModel pModel);

        /// <summary>
        /// Gets a value indicating if UndoManager is recording current operation.
        /// </summary>
        /// <param name="pModel">The data model.</param>
        /// <returns></returns>
        bool IsRecordingAction(PresentationModel pModel);
        #endregion


    }
}
