/*
 * Part of the scene panel view model: it keeps trigger thumbs in step with the panel's selected
 * trigger, moves the panel into a play-mode preview and back out again, and runs the
 * player-choice, scene-view, zoom and guideline commands. AttachSceneView registers a visual
 * configuration service, and CanExecuteRunPreviewCommand requires that service before a preview
 * can start. ExecuteRunPreviewCommand sets the running flag, builds Preview, saves the naming
 * service, the start space and the prior selection, and subscribes
 * PlayerPreviewWindow_CancelEvent. That handler reads this same state to tear the preview down,
 * restore services and selection, and clear the running flag.
 */
namespace Scene.Plugin.Composer
{
    using SellaNex.Animations;
    using SellaNex.Assets.ExternalAssets.Protocols.JavaScript;
    using SellaNex.Composer.Common;
    using SellaNex.Composer.Common.Helpers;
    using SellaNex.Composer.Common.Services.Optimizer;
    using SellaNex.Composer.Common.Workspace.Panels;
    using SellaNex.Composer.Contracts.Services;
    using SellaNex.Composer.Extensibility.Attributes;
    using SellaNex.Composer.Extensibility.Services;
    using SellaNex.Cryptography;
    using SellaNex.Events;
    using SellaNex.Extensions;
    using SellaNex.Helpers;
    using SellaNex.Licensing;
    using SellaNex.MVVM.ViewModel.Attributes;
    using SellaNex.Presentation.Common.Helpers;
    using SellaNex.Presentation.Common.Interfaces.Dialogs;
    using SellaNex.Presentation.Common.Services.Dialogs;
    using SellaNex.Presentation.Model;
    using SellaNex.Presentation.Model.Actions;
    using SellaNex.Presentation.Model.Common;
    using SellaNex.Presentation.Model.ComposerExtensions;
    using SellaNex.Presentation.Model.Services;
    using SellaNex.Presentation.Model.Visuals;
    using SellaNex.Presentation.XmlModel.Interfaces;
    using SellaNex.SystemCore;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// ScenePanel view model Class  
    /// </summary>
    public partial class ScenePanelVM : AbstractScenePanelVM
    {
        #region Trigger Thumb Collection Management
        /// <summary>
        /// Determines whether or not a trigger thumb must be created for a particular trigger.
        /// </summary>
        /// <param name="refCandidate"></param>
        /// <returns></returns>
        protected bool EvaluateTriggerThumbCreation(DesignTriggerVM refCandidate)
        {
            // Counts the trigger model's actions that are CreateAssetModel instances; any such
            // action makes bAnswer true.
            bool bAnswer = (refCandidate.Model.Actions.Where(item => item is CreateAssetModel).Count<ActionModel>()) != 0;

            // Inverted, so a thumb is wanted only when the trigger has no asset-creation action.
            // For example, actions [X, CreateAssetModel] give a count of 1, so bAnswer is true and
            // the method returns false.
            return !bAnswer;
        }

        /// <summary>
        /// Creates a TriggerThumb for a particular trigger. 
        /// </summary>
        /// <param name="refSource"></param>
        /// <returns></returns>
        protected TriggerThumb CreateTriggerThumb(DesignTriggerVM refSource)
        {
            // The thumb receives the panel's services locator and SpaceComposite along with the
            // trigger it represents.
            TriggerThumb refTriggerThumb = new TriggerThumb(ServicesLocator, SpaceComposite, refSource);
            // This subscription keeps SelectedTrigger in step with the thumb's own selection
            // state. FinalizeTriggerThumb must undo it before the thumb is dropped, or the thumb
            // keeps calling into this panel.
            refTriggerThumb.IsSelectedChanged += OnTriggerActionThumb_IsSelectedChanged;
            return refTriggerThumb;
        }

        /// <summary>
        /// Handles the TriggerThumb selection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnTriggerActionThumb_IsSelectedChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<bool> args)
        {
            // A sender that is not a TriggerThumb yields null here, so selecting it would set
            // SelectedTrigger to null.
            var item = sender as TriggerThumb;

            // Deselecting any thumb clears SelectedTrigger, whichever thumb was selected at the
            // time.
            if (args.NewValue) // IsSelected = true
            {
                SelectedTrigger = item;
            }
            else // IsSelected = false
            {
                SelectedTrigger = null;
            }
        }

        /// <summary>
        /// Finalizes the trigger thumb in order to destroy the TriggerThumb.
        /// </summary>
        /// <param name="refItem"></param>
        protected void FinalizeTriggerThumb(TriggerThumb refItem)
        {
            // Counterpart of the subscription made in CreateTriggerThumb; call it for every thumb
            // leaving the collection.
            refItem.IsSelectedChanged -= OnTriggerActionThumb_IsSelectedChanged;
        }


        /// <summary>
        /// Handles the Trigger Thumb's selection from the Content TreeView (when Trigger/Action is in the focus of user) 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="refArgs"></param>
        private void OnSelectionChanged(object sender, EventArgs refArgs)
        {
            // The selection service is asked for the most recently selected DesignTriggerVM; null
            // means no trigger is part of the current selection.
            var selectedItem = ServicesLocator.Resolve<ISelectionService>().GetLastSelectedItem<DesignTriggerVM>();

            if (selectedItem != null)
            {
                // Matches on the thumb's Trigger reference. If no thumb wraps the selected
                // trigger, FirstOrDefault gives null and nothing is highlighted.
                var trigger = TriggerThumbs.Where(thumb => thumb.Trigger == selectedItem).FirstOrDefault();
                SelectedTrigger = trigger;
            }
            else
            {
                SelectedTrigger = null;
            }

            // Recomputed on every selection change, so the toolbox is shown while either the
            // align-left or the spread-centers command can run for the current selection.
            IsAlignmentToolboxVisible = CopyPasteService.AlignLeft.CanExecute(null) || CopyPasteService.HorizontalSpreadCenters.CanExecute(null);
        }
        #endregion Trigger Thumb Collection Management

        private void OnContainerChanged_ContainableVisualModel(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<string> args)
        {
            // Reacts when a containable visual model changes container, by reselecting it so the
            // selection reflects its new place.
            INamedModel model = sender as INamedModel;
            if (model != null)
            {
                // The cast gives null when the named model is not a CompositeModel.
                refSelectionService.Select(model as CompositeModel);
            }
        }

        /// <summary>
        /// Executes the run preview command.
        /// </summary>
        /// <param name="objArguments">Command arguments.</param>
        protected override void ExecuteRunPreviewCommand(object objArguments)
        {
            // Without a loaded presentation model there is nothing to preview, so the command ends
            // silently.
            if (refPresentationService.PresentationModel == null)
            {
                return;
            }

            // An invalid model is reported in a message box and play mode is not entered.
            if (!refPresentationService.ModelInEditionIsValid)
            {
                ServicesLocator.Resolve<IDialogService>().ShowMessageBox("TelveFen Composer",
                    "Unable to run project, invalid XML document", ApplicationImages.Error, null, MessageBoxAction.OK);
                return;
            }

            // Stays false unless the command argument parses as a boolean true, for example the
            // string "True". TryParse also leaves it false for any other text.
            var bPlayAnyway = false;

            if (objArguments != null)
            {
                bool.TryParse(objArguments.ToString(), out bPlayAnyway);
            }

            // With edition level "FREE" and no play-anyway argument, only the preview window event
            // is raised, and the rest of the start-up is skipped.
            if (!bPlayAnyway && IFWLicenseService.Instance.EditionLevel == "FREE")
            {
                refPresentationService.RaiseShowPreviewPainWindowEvent();
                return;
            }

            // The project file on disk, not the in-memory model, is what gets opened below as a
            // signed document for the edition check.
            string strPathToProjectFile = ServicesLocator.Resolve<IPresentationService>().FileName;

            IFWSignedXml refDocument = null;
            IFWSignatureData refVerificationResult = null;
            #region MLC Checks

            // Loading and verifying the signed document happens inside try so that any failure is
            // logged and shown as a play-mode error instead of escaping the command.
            try
            {
                refDocument = new IFWSignedXml(strPathToProjectFile);
                if (refDocument != null)
                {
                    // Returns whether the document passes for the current edition and outputs the
                    // verification data used in the test below.
                    var edition = IFWLicenseService.Instance.CheckSignedDocument(refDocument, out refVerificationResult);

                    // Play mode is refused when there is no verification data, when the edition
                    // check fails, or when the data says the project must be saved again.
                    if (refVerificationResult == null || !edition || refVerificationResult.IsSaveRequired)
                    {
                        ServicesLocator.Resolve<IDialogService>().ShowMessageBox(
                                ErrorRessourcesHelper.GetTitle(OpenProjectReturnCode.FreeEditionTryRetry),
                                ErrorRessourcesHelper.GetMessage(OpenProjectReturnCode.FreeEditionTryRetry),
                                ApplicationImages.Warning,
                                new MessageBoxDetails
                                {
                                    ErrorCode = OpenProjectReturnCode.FreeEditionTryRetry.ToString(),
                                    ProjectFilePath = refDocument.FilePath,
                                    ProjectEditionLevel = refVerificationResult != null ? refVerificationResult.LicenseEdition : null
                                }, MessageBoxAction.OK);
                        // The finally block below still disposes the document on this early
                        // return.
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error while checking before switching to Play mode", e, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                ServicesLocator.Resolve<IDialogService>().ShowMessageBox(ErrorRessourcesHelper.GetTitle(20053 /*Unable to play project*/),
                    ErrorRessourcesHelper.GetMessage(20053 /*Unable to switch to Play Mode*/), ApplicationImages.Error, null, MessageBoxAction.OK);
                return;
            }
            finally
            {
                // Runs on success, on refusal and on exception, so the signed document is always
                // disposed once it has been created.
                if (refDocument != null)
                {
                    refDocument.Dispose();
                }
            }

            // The online license check runs only when the license service says it is mandatory,
            // after the document check has passed.
            if (IFWLicenseService.Instance.IsServerCheckMandatory)
            {
                var result = IFWLicenseService.Instance.CheckLicense();

                if (result.ReturnCode != LicenseCheckCodes.OK)
                {
                    // Choosing this action keeps the panel in edit mode; its delegate simply
                    // reports success so the dialog can close.
                    var actionBack = new MessageBoxAction
                    {
                        Name = "Back",
                        DisplayName = "Back to Edit Mode",
                        IsDefaultAction = true,
                        Action = () => { return true; }
                    };

                    // The retry delegate re-runs the license check; see
                    // RetryLicenseCheckForSwitching.
                    var actionRetry = new MessageBoxAction
                    {
                        Name = "Retry",
                        DisplayName = "Retry",
                        Action = RetryLicenseCheckForSwitching
                    };

                    string ans = ServicesLocator.Resolve<IDialogService>().ShowMessageBox(
                                ErrorRessourcesHelper.GetTitle(LicenseCheckCodes.Error_Other),
                                ErrorRessourcesHelper.GetMessage(LicenseCheckCodes.Error_Other),
                                ApplicationImages.Warning, null, actionBack, actionRetry);

                    // Only the Back answer aborts. Any other answer falls through and play mode
                    // starts.
                    if (ans == actionBack.Name)
                    {
                        return;
                    }
                }
            }

            #endregion MLC Checks

            // If check has succeeded, we can switch to play view mode
            InitPreviewWindowServicesLocator();

            // An empty name is passed to the preview provider when the current selection is not a
            // space.
            string startSpaceName = "";

            // Set before launching; CanExecuteRunPreviewCommand reads it to block a second run,
            // and only the deferred callback in the cancel handler clears it again.
            m_bIsPreviewRunning = true;

            // Signayl another module it is about to be launched
            refPresentationService.RaiseRunPreviewEvent();

            // Take the keyboard focus
            if (ServicesLocator.HasService<IPresentationService>())
            {
                // Marks the shared presentation service as playing; the cancel handler resets it
                // to false.
                ServicesLocator.Resolve<IPresentationService>().IsInPlayMode = true;
            }

            IsFocused = true;

            // ..we should remove all naming services if there are any..
            if (ServicesLocator.HasService<IPlayerNamingService>())
            {
                // The naming service is stashed in a field before removal, so the cancel handler
                // can register the same instance again.
                m_refPlayerNamingService = ServicesLocator.Resolve<IPlayerNamingService>();
                ServicesLocator.Remove<IPlayerNamingService>();
            }

            // Preparations made, display a progress dialog while we're waiting for this to finish
            var waitingDialogSvc = ServicesLocator.Resolve<IWaitingDialogService>();
            // The dialog is closed at the end of this method through a Background-priority
            // dispatcher call, after the preview has started.
            waitingDialogSvc.Show();
            waitingDialogSvc.SetState("Starting Play Mode");
            waitingDialogSvc.SetTopMost(true);

            // When a space (rather than a sequence) is selected, the preview starts on that space.
            // Otherwise PreviewStartupSpace keeps any value set by an earlier exit from play mode.
            if (refSelectionService.GetSelectedSequenceOrSpace() is SpaceModel) // Select the first space present ?
            {
                PreviewStartupSpace = refSelectionService.GetSelectedSequenceOrSpace() as SpaceModel;
                if (PreviewStartupSpace != null)
                    startSpaceName = PreviewStartupSpace.Name;
            }

            // Remembered so the edit-mode exit path can reselect it. When no visual model is
            // selected, the startup space is used instead, which may itself be null.
            SelectedItemBeforePreview = refSelectionService.GetLastSelectedModel<VisualModel>();
            if (SelectedItemBeforePreview == null)
                SelectedItemBeforePreview = PreviewStartupSpace;

            // The whole selection is cleared before the preview runs; the exit path restores it
            // from SelectedItemBeforePreview.
            refSelectionService.UnselectAll(true);

            var pBindServ = ServicesLocator.Resolve<IBindingPickerService>();
            if (pBindServ != null) pBindServ.CancelAnyPickingOrBinding();

            // A full blocking collection across every generation runs just before the preview
            // objects are created.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);

            // Optimise the project for IFS usage.
            if (!UsePlayerWindows && ServicesLocator.HasService<IPresentationOptimizerService>())
            {
                var refPresentationOptimizerService = ServicesLocator.Resolve<IPresentationOptimizerService>();

                refPresentationOptimizerService.OptimizePresentation(refPresentationService.PresentationModel);
            }
            // The provider carries the preview's own services locator, initialised above, plus the
            // model, the start space name and the presentation's play-only flag.
            var refPreviewServiceProvider = new PreviewServiceProvider(PreviewWindowServicesLocator, refPresentationService.PresentationModel, startSpaceName, refPresentationService.Presentation.PlayOnly);

            // UsePlayerWindows, set by ExecuteChangePlayerCommand, picks the preview kind. The
            // optimizer above runs only for the HTML5 path.
            if (UsePlayerWindows)
            {
                Preview = new DotNetPreview(refPreviewServiceProvider);
                PlayerPreviewWindow = ((DotNetPreview)Preview).GetPlayerPreviewWindow();
                // Both preview kinds route cancellation to the same handler. PlayerPreviewWindow
                // is set only in this branch, and the handler uses it to tell the two kinds apart.
                PlayerPreviewWindow.CancelEvent += PlayerPreviewWindow_CancelEvent;
            }
            else
            {
                Preview = new HTML5Preview(refPreviewServiceProvider);
                ((HTML5Preview)Preview).CancelEvent += PlayerPreviewWindow_CancelEvent;
            }

            // The stopwatch restarts once the preview is running. The edit-mode exit path stops it
            // and reports the elapsed time.
            Preview.Run();
            m_refPlayModeWatch.Restart();
            if (null != ServicesLocator &&
                        ServicesLocator.HasService<SellaNex.Monitoring.IIFWMonitoringService>())
                ServicesLocator.Resolve<SellaNex.Monitoring.IIFWMonitoringService>().SendIFSReport("PLAY_MODE_STARTED", 0, Preview is DotNetPreview ? "Win" : "HTML", true);

            // Posted at Background priority, so the waiting dialog closes only after the
            // dispatcher has handled higher-priority work queued by the preview start.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                waitingDialogSvc.Close();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        protected override void ExecuteChangePlayerCommand(object objArguments)
        {
            // The menu service is resolved before the argument is inspected; the argument is
            // expected to be the clicked MainMenuItemInfos.
            var menuSvc = ServicesLocator.Resolve<IMainMenuService>();

            var item = objArguments as MainMenuItemInfos;

            // An unchecked item means the user picked the player that is not active.
            if (!item.IsChecked)
            {
                // In this branch IsChecked is false, so the result is true exactly when the
                // clicked header is the Windows player header. For example, clicking the unchecked
                // tablets item gives false.
                UsePlayerWindows = (item.Header == m_sPlayerWindowsHeader && !item.IsChecked)
                                   || (item.Header == m_sPlayerTabletsHeader && item.IsChecked);
                menuSvc.ChangeMenuItemCheck(m_sPlayerWindowsHeader, UsePlayerWindows);
                menuSvc.ChangeMenuItemCheck(m_sPlayerTabletsHeader, !UsePlayerWindows);

                string sAnswer = UsePlayerWindows ? "windows" : "tablets";

                // The choice is stored in the presentation model as a composer extension named
                // "PreviewMode", with the value "windows" or "tablets".
                var refExtensionModel = refPresentationService.Presentation.Model.ComposerExtensions.Where(extension => extension.Name == "PreviewMode").FirstOrDefault();

                // Adds the extension the first time a choice is made; afterwards the existing
                // entry is updated, so there is at most one such entry from this code.
                if (refExtensionModel == null) // Add the Extension Model
                {
                    refPresentationService.Presentation.Model.ComposerExtensions.Add(new ComposerExtensionModel() { Name = "PreviewMode", Value = sAnswer });
                }
                else
                {
                    refExtensionModel.Value = sAnswer;
                }
            }
            else
            {
                // Clicking the already-checked item changes nothing; the check marks are set again
                // from the current UsePlayerWindows value.
                menuSvc.ChangeMenuItemCheck(m_sPlayerWindowsHeader, UsePlayerWindows);
                menuSvc.ChangeMenuItemCheck(m_sPlayerTabletsHeader, !UsePlayerWindows);
            }
        }

        private bool AreDisplaySettingsOk()
        {
            // The main window's presentation source provides the device transform. Without a
            // source or target, the method returns true.
            PresentationSource source = PresentationSource.FromVisual(Application.Current.MainWindow);

            if (source != null && source.CompositionTarget != null)
            {
                // The WPF TransformToDevice scale factors are 1 at 96 DPI; at 144 DPI M11 and M22
                // are 1.5.
                System.Windows.Media.Matrix m = source.CompositionTarget.TransformToDevice;
                double dpiSettingX = m.M11;
                double dpiSettingY = m.M22;
                // True only at exactly 100% scaling on both axes, so a 1.5 factor returns false.
                return dpiSettingX == 1 && dpiSettingY == 1;
            }
            return true;
        }

        private bool RetryLicenseCheckForSwitching()
        {
            // The waiting dialog is optional; every later use is guarded by the null check.
            IWaitingDialogService waitingDialog = null;
            if (ServicesLocator.HasService<IWaitingDialogService>())
            {
                waitingDialog = ServicesLocator.Resolve<IWaitingDialogService>();
                waitingDialog.Show();
                waitingDialog.SetTopMost(true);
                waitingDialog.SetState("Retry connection...");
            }

            // This is the same license check used by ExecuteRunPreviewCommand, run again on the
            // user's request.
            var result = IFWLicenseService.Instance.CheckLicense();
            if (result.ReturnCode != LicenseCheckCodes.OK)
            {
                if (waitingDialog != null)
                    waitingDialog.Close();
                // On failure the dialog is closed and false goes back to the message box action
                // that called this method.
                return false;
            }
            return true;
        }



        /// <summary>
        /// Makes the panel's scene view its visual configuration service, and gives the panel the
        /// manipulation manager the view works with.
        /// </summary>
        public void AttachSceneView(IVisualConfigurationService refSceneView)
        {
            // The manipulation manager is created once and reused on later attachments.
            if (SceneManipulationManager == null)
            {
                SceneManipulationManager = new SceneManipulationManagerVM(ServicesLocator, this);
            }
            // The latest view shown for the panel is the scene's service.
            if (ServicesLocator.HasService<IVisualConfigurationService>())
            {
                // The registration is replaced, so the locator resolves this view rather than an
                // earlier one.
                ServicesLocator.Remove<IVisualConfigurationService>();
            }
            ServicesLocator.Add<IVisualConfigurationService>(refSceneView);
            // Makes WPF re-query CanExecute; CanExecuteRunPreviewCommand depends on this service
            // being present.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Unregisters the scene view when it stops showing this panel.
        /// </summary>
        public void DetachSceneView(IVisualConfigurationService refSceneView)
        {
            // Removes the registration only when it still points to this view, so a view detaching
            // late cannot remove one attached after it.
            if (ServicesLocator.HasService<IVisualConfigurationService>() && ServicesLocator.Resolve<IVisualConfigurationService>() == refSceneView)
            {
                ServicesLocator.Remove<IVisualConfigurationService>();
            }
        }

        /// <summary>
        /// Determines whether the specified command parameter can be executed.
        /// </summary>
        /// <param name="objArguments">Command arguments.</param>
        protected override bool CanExecuteRunPreviewCommand(object objArguments)
        {
            // Each check below disables run preview: no presentation service, no attached scene
            // view, an active edition overlay, an unsaved project (null file name), or a preview
            // already running.
            if (refPresentationService == null)
            {
                return false;
            }
            // The service is registered by AttachSceneView and removed by DetachSceneView.
            if (!ServicesLocator.HasService<IVisualConfigurationService>())
            {
                return false;
            }
            // An edition overlay in the scene view blocks starting play mode.
            if (ServicesLocator.HasService<IVisualConfigurationService>() && ServicesLocator.Resolve<IVisualConfigurationService>().GetEditionOverlay() != null)
            {
                return false;
            }
            // m_bIsPreviewRunning is set in ExecuteRunPreviewCommand and cleared by the cancel
            // handler's deferred callback.
            return refPresentationService.FileName != null && !m_bIsPreviewRunning;
        }

        /// <summary>
        /// Determines whether the specified command parameter can be executed.
        /// </summary>
        /// <param name="objArguments">Command arguments.</param>
        protected override bool CanExecuteChangePlayerCommand(object objArguments)
        {
            // The player switch is enabled purely by this flag; the current player choice plays no
            // part.
            return m_bCanUsePlayerHTML;
        }

        /// <summary>
        /// Determines whether the specified command parameter can be executed.
        /// </summary>
        /// <param name="objArguments">Command arguments.</param>
        protected override bool CanExecuteDeleteAllGuidesCommand(object objArguments)
        {
            // Any argument that is not a GuideLineOrientation disables the command.
            if (objArguments is GuideLineOrientation)
            {
                GuideLineOrientation orientation = (GuideLineOrientation)objArguments;
                if (orientation == GuideLineOrientation.Horizontal)
                {
                    if (HorizontalLines == null || HorizontalLines.Any() == false)
                    {
                        return false;
                    }
                }
                if (orientation == GuideLineOrientation.Vertical)
                {
                    if (VerticalLines == null || VerticalLines.Any() == false)
                    {
                        return false;
                    }
                }
                // Reached when the list matching the orientation has at least one guide.
                return true;
            }
            else
            {
                return false;
            }
        }

        void PlayerPreviewWindow_CancelEvent(object sender, IFWGenericEventArgs<object> e)
        {
            // Picks between two exit paths. When the project file exists and passes the helper's
            // check, the panel returns to the startup panel; otherwise it returns to edit mode
            // with the last shown screen and selection restored.
            if (System.IO.File.Exists(refPresentationService.FileName) && LandeRa.IfxHelper.IsIfx2(refPresentationService.FileName))
            {
                // The player window is hidden first, so it is not on screen while teardown runs.
                if (PlayerPreviewWindow != null)
                    PlayerPreviewWindow.Showing = false;
                var waitingDialogSvc = ServicesLocator.Resolve<IWaitingDialogService>();
                waitingDialogSvc.Show();
                waitingDialogSvc.SetState("Returning to Start");
                waitingDialogSvc.SetTopMost(true);
                // A non-null PlayerPreviewWindow means the Windows player was used; otherwise
                // Preview is the HTML5 preview and the handler is detached from it.
                if (PlayerPreviewWindow != null)
                {
                    PlayerPreviewWindow.CancelEvent -= PlayerPreviewWindow_CancelEvent;
                    PlayerPreviewWindow = null;
                }
                else
                {
                    ((HTML5Preview)Preview).CancelEvent -= PlayerPreviewWindow_CancelEvent;
                }
                // The preview is disposed and cleared before its services are released.
                Preview.Dispose();
                Preview = null;

                // The task scheduler in the preview's locator is disposed and unregistered, so
                // that locator does not keep it after play mode ends.
                if (PreviewWindowServicesLocator.HasService<IIFWTasksSchedulerService>())
                {
                    PreviewWindowServicesLocator.Resolve<IIFWTasksSchedulerService>().Dispose();
                    PreviewWindowServicesLocator.Remove<IIFWTasksSchedulerService>();
                }

                // The JavaScript context and remote control tied to the preview are released next.
                IFWJavaScriptContext.DisposeContext(PreviewWindowServicesLocator);
                StopPreviewRemoteControl();

                // Registers again the naming service saved and removed by
                // ExecuteRunPreviewCommand.
                if (m_refPlayerNamingService != null)
                {
                    ServicesLocator.Add<IPlayerNamingService>(m_refPlayerNamingService);
                }

                // At Background priority the deferred work collects garbage, closes the dialog,
                // raises the startup panel event and clears the running and play-mode flags.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                        waitingDialogSvc.Close();

                        refPresentationService.RaiseShowStartupPanelEvent();
                        m_bIsPreviewRunning = false;

                        //Signal the composition panel it has finished playing
                        if (ServicesLocator.HasService<IPresentationService>())
                        {
                            ServicesLocator.Resolve<IPresentationService>().IsInPlayMode = false;
                        }
                    }), System.Windows.Threading.DispatcherPriority.Background);

                // ContextIdle sits below Background, so command re-query and window activation run
                // after the deferred block above.
                if (Application.Current != null && Application.Current.MainWindow != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        CommandManager.InvalidateRequerySuggested();
                        Application.Current.MainWindow.Activate();
                    }), System.Windows.Threading.DispatcherPriority.ContextIdle);
                }
            }
            else
            {
                // The screen shown when the preview stopped becomes PreviewStartupSpace when a
                // space has that name, so the next run can start there.
                var space = Preview.GetDisplayedScreenName();

                if (refPresentationService.PresentationModel != null)
                {
                    foreach (SpaceModel iSpace in refPresentationService.PresentationModel.Spaces)
                    {
                        if (iSpace.Name == space)
                        {
                            PreviewStartupSpace = iSpace;
                            break;
                        }
                    }
                }

                // The remaining steps mirror the startup path, except for the stopwatch report,
                // the exit event and the selection restore.
                if (PlayerPreviewWindow != null)
                    PlayerPreviewWindow.Showing = false;

                var waitingDialogSvc = ServicesLocator.Resolve<IWaitingDialogService>();
                waitingDialogSvc.Show();
                waitingDialogSvc.SetState("Returning to Edit Mode");
                waitingDialogSvc.SetTopMost(true);

                //Stop timer
                m_refPlayModeWatch.Stop();
                //Send Play Stop Report
                if (null != ServicesLocator && ServicesLocator.HasService<SellaNex.Monitoring.IIFWMonitoringService>())
                    ServicesLocator.Resolve<SellaNex.Monitoring.IIFWMonitoringService>().SendIFSReport("PLAY_MODE_EXITED", (int)(m_refPlayModeWatch.Elapsed.TotalSeconds - 0), "", true);

                // Reached after the stopwatch report, which sends whole seconds of play time; the
                // int cast truncates, so 12.7 seconds is sent as 12.
                if (PlayerPreviewWindow != null)
                {
                    PlayerPreviewWindow.CancelEvent -= PlayerPreviewWindow_CancelEvent;
                    PlayerPreviewWindow = null;
                }
                else
                {
                    ((HTML5Preview)Preview).CancelEvent -= PlayerPreviewWindow_CancelEvent;
                }
                Preview.Dispose();
                Preview = null;

                if (PreviewWindowServicesLocator.HasService<IIFWTasksSchedulerService>())
                {
                    PreviewWindowServicesLocator.Resolve<IIFWTasksSchedulerService>().Dispose();
                    PreviewWindowServicesLocator.Remove<IIFWTasksSchedulerService>();
                }
                IFWJavaScriptContext.DisposeContext(PreviewWindowServicesLocator);
                StopPreviewRemoteControl();

                if (m_refPlayerNamingService != null)
                {
                    ServicesLocator.Add<IPlayerNamingService>(m_refPlayerNamingService);
                }

                // Deferred at Background priority, like the start-up path, so this cleanup runs
                // after the preview teardown above.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                        waitingDialogSvc.Close();

                        refPresentationService.RaiseExitPreviewEvent();
                        m_bIsPreviewRunning = false;

                        //Signal the composition panel it has finished playing
                        if (ServicesLocator.HasService<IPresentationService>())
                        {
                            ServicesLocator.Resolve<IPresentationService>().IsInPlayMode = false;
                        }

                        // The selection cleared on entry is restored here, inside the deferred
                        // block, after play mode has been reset.
                        if (SelectedItemBeforePreview != null)
                        {
                            // The enclosing space is selected first so the selected item's space
                            // is shown.
                            var currentSpace = (SelectedItemBeforePreview as AbstractModel).FindAncestor<SpaceModel>(true);
                            if (currentSpace != null)
                                refSelectionService.Select(currentSpace);

                            // Only composite models are reselected themselves; any other visual
                            // model leaves just its space selected.
                            if (SelectedItemBeforePreview is CompositeModel)
                            {
                                refSelectionService.Select(SelectedItemBeforePreview as CompositeModel);
                            }
                        }

                        // Cleared so that a later exit cannot restore a selection from an older
                        // session.
                        SelectedItemBeforePreview = null;
                    }), System.Windows.Threading.DispatcherPriority.Background);

                if (Application.Current != null && Application.Current.MainWindow != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        CommandManager.InvalidateRequerySuggested();
                        Application.Current.MainWindow.Activate();
                    }), System.Windows.Threading.DispatcherPriority.ContextIdle);
                }
            }
        }

        protected override void ExecuteZoomInCommand(object objArguments)
        {
            // Zoom requests are raised with a null argument. Each zoom command is disabled while a
            // sequence is selected.
            RaiseZoomIn(null);
        }

        protected override bool CanExecuteZoomInCommand(object objArguments)
        {
            // The same rule, no sequence selected, enables zoom in, zoom out, zoom to fill and
            // zoom to original.
            return !IsSequenceSelected;
        }

        protected override void ExecuteZoomOutCommand(object objArguments)
        {
            RaiseZoomOut(null);
        }

        protected override bool CanExecuteZoomOutCommand(object objArguments)
        {
            return ! IsSequenceSelected;
        }

        protected override void ExecuteZoomToFillCommand(object objArguments)
        {
            RaiseZoomToFill(null);
        }

        protected override bool CanExecuteZoomToFillCommand(object objArguments)
        {
            return !IsSequenceSelected;
        }


        protected override void ExecuteZoomToOriginalCommand(object objArguments)
        {
            RaiseZoomToOriginal(null);
        }

        protected override bool CanExecuteZoomToOriginalCommand(object objArguments)
        {
            return !IsSequenceSelected;
        }


        protected override void ExecuteDeleteGuidelineCommand(object objArguments)
        {
            if (objArguments is GuideLineVM)
            {
                GuideLineVM guideline = objArguments as GuideLineVM;
                // The guide is removed only from the list matching its orientation, and only when
                // that list holds it.
                if (guideline.Orientation == GuideLineOrientation.Horizontal && HorizontalLines.Contains(guideline))
                {
                    HorizontalLines.Remove(guideline);
                }
                else if (guideline.Orientation == GuideLineOrientation.Vertical && VerticalLines.Contains(guideline))
                {
                    VerticalLines.Remove(guideline);
                }
            }
        }

        protected override void ExecuteDeleteAllGuidesCommand(object objArguments)
        {
            if (objArguments is GuideLineOrientation)
            {
                GuideLineOrientation orientation = (GuideLineOrientation)objArguments;
                // Clears just the list for the given orientation; a non-orientation argument does
                // nothing.
                if (orientation == GuideLineOrientation.Horizontal)
                {
                    HorizontalLines.Clear();
                }
                else if (orientation == GuideLineOrientation.Vertical)
                {
                    VerticalLines.Clear();
                }
            }
        }
    }
}
