namespace SellaNex.Composer.Extensibility.Helpers
{
    using System;
    using System.Collections.Generic;
    using SellaNex.Composer.Contracts.Services;
    using Presentation.Model.Common;
    using Presentation.XmlModel.Interfaces;
    using ServicesLocator.Interfaces;

    /// <summary>
    /// Launches Undoable actions on PresentationModel
    /// </summary>
    public static class UndoHelper
    {
        /// <summary>
        /// Determines whether the undo manager is already recording or not.
        /// </summary>
        public static bool IsRecordingAction(IIFWServicesLocator refServicesLocator)
        {
            // Every helper follows one guard chain: a presentation service, an open presentation
            // model and an undo manager service must all exist; otherwise the call does nothing,
            // or returns false.
            if (refServicesLocator.HasService<IPresentationService>())
            {
                var refPresService = refServicesLocator.Resolve<IPresentationService>();
                if (refPresService.PresentationModel != null && refServicesLocator.HasService<IUndoManagerService>())
                {
                    // Recording state is asked for the currently open presentation only.
                    return refServicesLocator.Resolve<IUndoManagerService>().IsRecordingAction(refPresService.PresentationModel);
                }
            }
            // With no presentation or undo manager, this reports not recording.
            return false;
        }

        /// <summary>
        /// Determines whether the undo manager is performing an undo or a redo.
        /// </summary>
        public static bool IsPerformingUndoRedo(IIFWServicesLocator refServicesLocator)
        {
            // Takes a non-null locator; unlike the Try methods, null is not checked here.
            if (refServicesLocator.HasService<IPresentationService>())
            {
                var refPresService = refServicesLocator.Resolve<IPresentationService>();
                if (refPresService.PresentationModel != null && refServicesLocator.HasService<IUndoManagerService>())
                {
                    return refServicesLocator.Resolve<IUndoManagerService>().IsPerformingUndoRedo(refPresService.PresentationModel);
                }
            }
            // With no presentation or undo manager, this reports no undo or redo in progress.
            return false;
        }

        /// <summary>
        /// Starts the recording of the presentation model.
        /// </summary>
        /// <param name="refServicesLocator">The Services Locator.</param>
        /// <param name="strDescription">The label of the recording.</param>
        /// <param name="lstSelectionOnUndo">Optional global selection to restore on undo.</param>
        /// <param name="bAggregateToPreviousRecording">Optionally aggregate to previous recording.</param>
        /// <returns><code>True</code> if the recording has started, otherwise <code>false</code>.</returns>
        public static bool TryStartActionRecording(IIFWServicesLocator refServicesLocator, string strDescription, List<AbstractModel> lstSelectionOnUndo = null, bool bAggregateToPreviousRecording = false)
        {
            // A null locator is accepted and yields false instead of an exception.
            if (refServicesLocator != null && refServicesLocator.HasService<IPresentationService>())
            {
                var refPresService = refServicesLocator.Resolve<IPresentationService>();
                if (refPresService.PresentationModel != null && refServicesLocator.HasService<IUndoManagerService>())
                {
                    // The result comes straight from the undo manager; false can also mean the
                    // recording was refused there, not only that a service is missing.
                    return refServicesLocator.Resolve<IUndoManagerService>().StartPresentationModelActionsRecording(refPresService.PresentationModel, strDescription, lstSelectionOnUndo, bAggregateToPreviousRecording);
                }
            }
            return false;
        }

        /// <summary>
        /// Stops the recording of the presentation model.
        /// </summary>
        /// <param name="refServicesLocator">The Services Locator.</param>
        /// <returns><code>False</code> if no recordings could have been saved, otherwise <code>true</code>.</returns>
        public static bool TryStopActionRecording(IIFWServicesLocator refServicesLocator, INamedModel afterSelectedAsset = null)
        {
            // A null locator is accepted and yields false.
            if (refServicesLocator != null && refServicesLocator.HasService<IPresentationService>())
            {
                var refPresService = refServicesLocator.Resolve<IPresentationService>();
                if (refPresService.PresentationModel != null && refServicesLocator.HasService<IUndoManagerService>())
                {
                    // afterSelectedAsset is passed through to the undo manager; it may be null.
                    return refServicesLocator.Resolve<IUndoManagerService>().StopPresentationModelActionsRecording(refPresService.PresentationModel, afterSelectedAsset);
                }
            }
            // False here means nothing was recorded because a service or the presentation is
            // missing.
            return false;
        }

        /// <summary>
        /// Gets the Undo and Redo stacks empty.
        /// </summary>
        /// <param name="refServicesLocator">The Services Locator.</param>
        public static void ClearUndoRedoStacks(IIFWServicesLocator refServicesLocator)
        {
            // Takes a non-null locator; with no open presentation the stacks are left as they are.
            if (refServicesLocator.HasService<IPresentationService>())
            {
                var refPresService = refServicesLocator.Resolve<IPresentationService>();
                if (refPresService.PresentationModel != null && refServicesLocator.HasService<IUndoManagerService>())
                {
                    refServicesLocator.Resolve<IUndoManagerService>().ClearUndoRedoStacks(refPresService.PresentationModel);
                }
            }
        }

        /// <summary>
        /// Enables the pres model undo manager.
        /// </summary>
        /// <param name="refServicesLocator">The Services Locator.</param>
        public static IDisposable EnableUndoManager(IIFWServicesLocator refServicesLocator)
        {
            // Takes a non-null locator; DisableUndoManager also accepts null.
            if (refServicesLocator.HasService<IPresentationService>())
            {
                var refPresService = refServicesLocator.Resolve<IPresentationService>();
                if (refPresService.PresentationModel != null && refServicesLocator.HasService<IUndoManagerService>())
                {
                    refServicesLocator.Resolve<IUndoManagerService>().EnableUndoManagement(refPresService.PresentationModel);
                }
            }

            // Disposing the returned scope disables the undo manager again.
            return new UndoManagerScope(() => DisableUndoManager(refServicesLocator));
        }

        /// <summary>
        /// Disables the pres model undo manager.
        /// </summary>
        /// <param name="refServicesLocator">The Services Locator.</param>
        public static IDisposable DisableUndoManager(IIFWServicesLocator refServicesLocator)
        {
            // A null locator is accepted and nothing happens.
            if (refServicesLocator != null && refServicesLocator.HasService<IPresentationService>())
            {
                var refPresService = refServicesLocator.Resolve<IPresentationService>();
                if (refPresService.PresentationModel != null && refServicesLocator.HasService<IUndoManagerService>())
                {
                    refServicesLocator.Resolve<IUndoManagerService>().DisableUndoManagement(refPresService.PresentationModel);
                }
            }

            // Disposing the returned scope enables the undo manager again.
            return new UndoManagerScope(() => { if (refServicesLocator != null) EnableUndoManager(refServicesLocator); });
        }

        /// <summary>
        /// Runs its action once, when disposed.
        /// </summary>
        private sealed class UndoManagerScope : IDisposable
        {
            private Action m_refOnDispose;

            public UndoManagerScope(Action refOnDispose)
            {
                m_refOnDispose = refOnDispose;
            }

            public void Dispose()
            {
                Action refOnDispose = m_refOnDispose;
                m_refOnDispose = null;
                if (refOnDispose != null)
                    refOnDispose();
            }
        }

        /// <summary>
        /// Stops the undo manager from listening to user actions, in order to start one record mode
        /// </summary>
        /// <param name="refServicesLocator">The Services Locator.</param>
        /// <param name="globalMessage">Main label for restored undo actions.</param>
        public static void EnableOneRecordMode(IIFWServicesLocator refServicesLocator, string globalMessage)
        {
            // globalMessage is passed to the undo manager as the main label for actions recorded
            // in this mode.
            if (refServicesLocator != null && refServicesLocator.HasService<IPresentationService>())
            {
                var refPresService = refServicesLocator.Resolve<IPresentationService>();
                if (refPresService.PresentationModel != null && refServicesLocator.HasService<IUndoManagerService>())
                {
                    refServicesLocator.Resolve<IUndoManagerService>().EnableOneRecordMode(refPresService.PresentationModel, globalMessage);
                }
            }
        }

        /// <summary>
        /// One record mode case classic diable undo.
        /// </summary>
        /// <param name="refServicesLocator">The Services Locator.</param>
        /// <param name="afterSelectedAsset">The cuurent selected asset.</param>
        public static void DisableOneRecordMode(IIFWServicesLocator refServicesLocator, INamedModel afterSelectedAsset = null)
        {
            // Pairs with EnableOneRecordMode; afterSelectedAsset may be null and is passed through
            // to the undo manager.
            if (refServicesLocator != null && refServicesLocator.HasService<IPresentationService>())
            {
                var refPresService = refServicesLocator.Resolve<IPresentationService>();
                if (refPresService.PresentationModel != null && refServicesLocator.HasService<IUndoManagerService>())
                {
                    refServicesLocator.Resolve<IUndoManagerService>().DisableOneRecordMode(refPresService.PresentationModel, afterSelectedAsset);
                }
            }
        }

        /// <summary>
        /// Cancel of last user action.
        /// </summary>
        /// <param name="refServicesLocator">The Services Locator.</param>
        public static void CancelLastAction(IIFWServicesLocator refServicesLocator)
        {
            // Takes a non-null locator; with no open presentation or undo manager nothing is
            // cancelled.
            if (refServicesLocator.HasService<IPresentationService>())
            {
                var refPresService = refServicesLocator.Resolve<IPresentationService>();
                if (refPresService.PresentationModel != null && refServicesLocator.HasService<IUndoManagerService>())
                {
                    refServicesLocator.Resolve<IUndoManagerService>().CancelLastAction(refPresService.PresentationModel);
                }
            }
        }
    }
}
