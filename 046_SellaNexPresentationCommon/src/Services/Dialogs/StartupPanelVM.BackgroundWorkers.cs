/*
 * Runs the start-up panel's long operations on BackgroundWorker instances: publishing an
 * experience, downloading one and fetching the experience list. An upload may first show a Dropbox
 * sync hint or a first-publish confirmation for the built-in cloud storage, then disables the
 * other list items and starts one reused worker whose work calls UploadExperience. Download and
 * upload progress flows into the Progress of the item held in m_refExperienceToBeDownloaded or
 * m_refExperienceToBeUploaded. The download completion handler closes the web client, reports
 * success or failure, and then opens, copies or registers the downloaded file. The retrieval
 * worker fetches shared experiences off the UI thread, and its completion merges local ones,
 * recounts cloud categories, restores the tab and reapplies filters.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using LandeRa;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.Network;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.SystemCore;

namespace SellaNex.Presentation.Common.Services.Dialogs
{
    public partial class StartupPanelVM : IFWViewModel
    {
        #region DropBox methods

        /// <summary>
        /// Starts publishing m_refExperienceToBeUploaded on the upload worker, after any
        /// storage-specific dialog for StorageForUpload. A storage name other than "dropbox" or
        /// "telvefencloud" (case-insensitive) goes straight to the UI update and worker start.
        /// </summary>
        private void StartUploadAsyncWorker()
        {
            // Captured by the No action's delegate below and read after the dialog call returns,
            // so it is true only if that delegate has run by then.
            bool bIsMCCloudConfirmationDenied = false;

            // Check the user has the compulsory storage
            if (StorageForUpload.Equals("dropbox", StringComparison.InvariantCultureIgnoreCase))
            {
                var dropboxDir = BoxStorageHelper.GetDropboxTelveFenApplicationsDirectory(ServicesLocator);
                // The hint is only shown when the Dropbox applications folder resolves to an
                // existing directory; it has just an OK action, so the upload always continues
                // afterwards.
                if (!string.IsNullOrEmpty(dropboxDir) && Directory.Exists(dropboxDir))
                {
                    ServicesLocator.Resolve<IDialogService>().ShowMessageBox(
                        "Publish notification",
                        "We recommend you disable Dropbox sync for the folder containing published TelveFen experiences as this will improve upload and download speeds. See [url=http://support.example/kb/publish-share-and-deploy-experiences/disabling-dropbox-sync-for-the-cloud-based-folder-used-by-telvefen]this article[/url] for instructions.",
                        "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/information.png",
                        null, MessageBoxAction.OK);
                }
            }
            else if (StorageForUpload.Equals("telvefencloud", StringComparison.InvariantCultureIgnoreCase))
            {
                // Looks up the storage entry by name with a case-insensitive match; entries with a
                // null or empty Name are skipped before comparing.
                if (MCConfiguration != null && MCConfiguration.Storages != null)
                {
                    // get  pack used space
                    var cloudStorage = MCConfiguration.Storages.Where(storage => !string.IsNullOrEmpty(storage.Name) && storage.Name.Equals("telvefencloud", StringComparison.InvariantCultureIgnoreCase))
                        .FirstOrDefault();

                    // A used space of exactly zero is taken as the first publish to this storage,
                    // so the confirmation only appears then. A missing "telvefencloud" entry or a
                    // null configuration skips it entirely.
                    if (cloudStorage != null && cloudStorage.UsedSpace == 0)
                    {
                        // The settings link is McUrl with "/experiences/Settings.aspx" appended
                        // directly, with no separator handling.
                        var baseUrl = IFWApplicationConfiguration.GetConfig().TelveFenServerConfiguration.McUrl;
                        string settingsURL = baseUrl;
                        settingsURL += "/experiences/Settings.aspx";

                        // When an IIFSClientService is registered, the plain settings URL is
                        // replaced by the auto-login URL it builds from it; otherwise the plain
                        // URL is kept.
                        if (ServicesLocator != null && ServicesLocator.HasService<IIFSClientService>())
                        {
                            settingsURL = ServicesLocator.Resolve<IIFSClientService>().GetMCAutoLoginUrl(settingsURL);
                        }

                        var msgBoxTitle = "Publication notification";
                        var msgBoxMessage = "Congrats: you are about to publish your first experience on TelveFen Cloud!";
                        var msgBoxImage = "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/information.png";
                        // The [url=...]...[/url] markup is the same link syntax as the Dropbox
                        // hint, so the dialog service renders the settings URL as a link.
                        var msgBoxGuidance = "Instead, want to use your own cloud storage? [url=" + settingsURL + "]Find out there![/url]";

                        // Two actions: "No" is the default and marks the publish as denied, while
                        // "Yes" does nothing besides returning true, so the upload proceeds.
                        MessageBoxAction[] msgBoxActions = new MessageBoxAction[2];
                        MessageBoxAction msgBoxNoAction = new MessageBoxAction() {
                            Name = "No",
                            DisplayName = "No, maybe later",
                            Action = () => { bIsMCCloudConfirmationDenied = true; return true; },
                            IsDefaultAction = true
                        };
                        msgBoxActions[0] = msgBoxNoAction;

                        MessageBoxAction msgBoxYesAction = new MessageBoxAction() {
                            Name = "Yes",
                            DisplayName = "Yes, I'm good",
                            Action = () => { return true; }
                        };
                        msgBoxActions[1] = msgBoxYesAction;

                        ServicesLocator.Resolve<IDialogService>().ShowMessageBoxWithGuidance(msgBoxTitle, msgBoxMessage, msgBoxImage, null, msgBoxGuidance, msgBoxActions);
                    }
                }
            }

            // A denied confirmation cancels the publish before IsUploading, IsEnabled or any list
            // item is touched and before the worker is created or started.
            if (bIsMCCloudConfirmationDenied)
            {
                RaisePublishCanceled();
                return;
            }

            IsUploading = true;
            IsEnabled = false;

            // Only the item whose ExperienceID matches the one being uploaded stays enabled and
            // shows loading; every other item is disabled and its loading state cleared.
            if (m_refExperienceToBeUploaded != null && LastOpenedItems != null)
            {
                foreach (var refItem in LastOpenedItems)
                {
                    // Disable experience other than the one being uploaded
                    if (refItem.ExperienceID != m_refExperienceToBeUploaded.ExperienceID)
                    {
                        refItem.IsEnabled = false;
                        refItem.IsLoading = false;
                    }
                    else
                    {
                        // Starts the bar at 1, the lowest value the progress handler ever writes,
                        // since it ignores a reported 0.
                        refItem.Progress = 1;
                        refItem.IsEnabled = true;
                        refItem.IsLoading = true;
                    }
                }
            }

            // The worker is built once and kept in the field, so the three handlers are attached
            // only once however many uploads are started.
            if (m_refUploadBackgroundWorker == null)
            {
                m_refUploadBackgroundWorker = new BackgroundWorker();
                m_refUploadBackgroundWorker.WorkerSupportsCancellation = true;
                m_refUploadBackgroundWorker.WorkerReportsProgress = true;
                m_refUploadBackgroundWorker.DoWork += OnUploadBackgroundWorkerDoWork;
                m_refUploadBackgroundWorker.ProgressChanged += OnUploadProgressChanged;
                m_refUploadBackgroundWorker.RunWorkerCompleted += OnUploadRunWorkerCompleted;
            }

            // A BackgroundWorker cannot run twice at once; when it is still busy the user gets a
            // generic error dialog instead of a second run.
            if (!m_refUploadBackgroundWorker.IsBusy)
            {
                m_refUploadBackgroundWorker.RunWorkerAsync();
            }
            else
            {
                // There should be only one run at a time.
                ServicesLocator.Resolve<IDialogService>().ShowMessageBox(
                    "Publishing Error", "An unknown error occurred while publishing this experience. Please try again.",
                    "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                    null, MessageBoxAction.OK);

                // The log entry needs the experience's file and storage names, so it is written
                // only when an experience is set.
                if (m_refExperienceToBeUploaded != null)
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Can't run the worker twice! Error while publishing " + m_refExperienceToBeUploaded.Filename + " to " + m_refExperienceToBeUploaded.StorageName + ". ");
            }
        }

        #endregion DropBox methods

        #region async worker : download + upload

        /// <summary>
        /// Downloads experience from shared folders or dropbox
        /// </summary>
        private void OnDownloadBackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread; an exception thrown by DoWork reaches
            // OnDownloadRunWorkerCompleted as e.Error rather than crashing the app.
            if(m_refExperienceToBeDownloaded != null)
                DownloadExperience(m_refExperienceToBeDownloaded);
        }

        /// <summary>
        /// This method uploads an experience to dropbox or shared folders
        /// </summary>
        private void OnUploadBackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // Like the download work, any exception from UploadExperience is surfaced to the
            // completion handler through e.Error.
            if (m_refExperienceToBeUploaded != null)
                UploadExperience(m_refExperienceToBeUploaded);
        }

        private void OnDownloadProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // A reported 0 is ignored entirely, including the command refresh, so the bar never
            // drops back to empty during a run.
            if (e.ProgressPercentage != 0)
            {
                //set up progress in the view
                if (m_refExperienceToBeDownloaded != null && e.ProgressPercentage >= 1)
                {
                    // Logs only when the value changes, with the stopwatch time: reporting 37
                    // twice while Progress is already 37 logs nothing the second time, while a
                    // step from 37 to 38 writes "38% - <ms> miliseconds".
                    if (m_refExperienceToBeDownloaded.Progress != e.ProgressPercentage && watch != null)
                    {
                        IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, e.ProgressPercentage + "% - " + watch.ElapsedMilliseconds + " miliseconds");
                    }

                    // Each progress step replaces the animated text with a fixed "Downloading
                    // "<name>"" label.
                    m_refExperienceToBeDownloaded.LoadingText = "Downloading \"" + m_refExperienceToBeDownloaded.Name + "\"";
                    m_refExperienceToBeDownloaded.IsAnimatedTextVisible = false;
                    m_refExperienceToBeDownloaded.Progress = e.ProgressPercentage;
                }

                // This will update the button
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private void OnUploadProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage != 0)
            {
                //set up progress in the view
                if (m_refExperienceToBeUploaded != null && e.ProgressPercentage >= 1)
                {
                    // Same change-only logging as the download handler; upload progress updates
                    // just the Progress value, with no label change.
                    if (m_refExperienceToBeUploaded.Progress != e.ProgressPercentage && watch != null)
                    {
                        IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, e.ProgressPercentage + "% - " + watch.ElapsedMilliseconds + " miliseconds");
                    }

                    m_refExperienceToBeUploaded.Progress = e.ProgressPercentage;
                }

                // This will update the button
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// This method is called when the download of an experience has been completed and may send an error message if 
        /// it has been raised by the download webclient
        /// </summary>
        private void OnDownloadRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Marks the item as complete and raises its change notification; the last step of this
            // handler then sets Progress back to 1.
            if (m_refExperienceToBeDownloaded != null)
            {
                m_refExperienceToBeDownloaded.Progress = 100;
                m_refExperienceToBeDownloaded.NotifyChanged();
            }

            // The stopwatch is stopped first so the success log and the report below use the
            // elapsed time of the download itself.
            watch.Stop();
            IsExperienceDownloading = false;
            IsEnabled = true;

            // Reset project item in view
            if (LastOpenedItems != null)
            {
                // Re-enables every list item and clears loading, undoing the per-item state set
                // while the download ran.
                foreach (var refItem in LastOpenedItems)
                {
                    refItem.IsEnabled = true;
                    refItem.IsLoading = false;
                }
            }

            // Close web client
            try
            {
                // Unsubscribes before closing so the client cannot raise more progress events into
                // this view model, then drops the reference; a failure to close is only logged so
                // completion handling continues.
                if (m_refWebExperienceClient != null)
                {
                    m_refWebExperienceClient.OnProgressDownload -= OnProgressDownload;
                    m_refWebExperienceClient.Close();
                    m_refWebExperienceClient = null;
                }
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Could not close WebClient " + ex.Message);
            }

            if (e.Error != null)
            {
                // An ExperienceException carries its own title, message and error code, which are
                // shown and reported as they are; any other exception gets a fixed title.
                if (e.Error is ExperienceException)
                {
                    // Use a localized generic error message to deal with http bad status codes.
                    var error = e.Error as ExperienceException;

                    ServicesLocator.Resolve<IDialogService>().ShowMessageBox(error.ErrorTitle, error.ErrorMessage,
                        "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png", null, MessageBoxAction.OK);

                    var actionName = "MC_DOWNLOAD_ERROR";
                    // Marketplace items are reported under the sample action names, all others
                    // under the MC ones; the same choice is made for the success report.
                    if (m_refExperienceToBeDownloaded is MarketPlaceItem)
                        actionName = "SAMPLE_DOWNLOAD_ERROR";

                    int codeValue;
                    // The report code is the parsed ErrorCode when it is an integer: "404" reports
                    // 404, while null or "abc" reports 0.
                    ServicesLocator.Resolve<IIFSClientService>().SendReport(
                        actionName,
                        int.TryParse(error.ErrorCode, out codeValue) ? codeValue : 0,
                         error.ErrorMessage);

                    if (m_refExperienceToBeDownloaded != null)
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "An error has occured while attempting to download an experience from MC: " + m_refExperienceToBeDownloaded.Filename + " from " + m_refExperienceToBeDownloaded.StorageName + ". " + error.ErrorMessage + " " + error.StackTrace);
                }
                else
                {
                    // Falls back to a generic message when the exception has an empty message.
                    var message = !string.IsNullOrEmpty(e.Error.Message) ? e.Error.Message : "An unknown error occurred while downloading this experience. Please try again.";

                    ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Experience Download Error", message,
                        "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png", null, MessageBoxAction.OK);

                    var actionName = "MC_DOWNLOAD_ERROR";
                    if (m_refExperienceToBeDownloaded is MarketPlaceItem)
                        actionName = "SAMPLE_DOWNLOAD_ERROR";

                    ServicesLocator.Resolve<IIFSClientService>().SendReport(
                        actionName,
                        0,
                        e.Error.Message);

                    // Passes the exception object to the logger instead of concatenating its
                    // message and stack trace as the ExperienceException branch does.
                    if (m_refExperienceToBeDownloaded != null)
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "An error has occured while attempting to download an experience from MC: " + m_refExperienceToBeDownloaded.Filename + " from " + m_refExperienceToBeDownloaded.StorageName + ". ", e.Error);
                }

                // StartUp panel has been closed but the experience opening has failed. We must warn the main app to resume wait
                if (IsWaitingForActions)
                {
                    RaiseWriteAccessProcessingFinished();
                }
            }
            else
            {
                if (m_refExperienceToBeDownloaded != null)
                {
                    // The matching list entry is found by ExperienceID; without one the handler
                    // returns here, which also skips the command refresh and the final Progress
                    // reset.
                    RecentProjectItem refDownloadetItem = LastOpenedItems.Where(proj => proj.ExperienceID == m_refExperienceToBeDownloaded.ExperienceID)
                                                                              .FirstOrDefault();

                    if (refDownloadetItem == null)
                        return;

                    // If the selected item (refDownloadetItem) is from Market Place, it is not supposed to be edited.
                    // The downloaded item (where ExperienceType = Cloud) cannot be found.
                    // MM5-689
                    if (refDownloadetItem.ExperienceType != ExperienceType.LocalCloud && !refDownloadetItem.IsPlayOnly)
                    {
                        // Converting the item to LocalCloud takes it out of its cloud category, so
                        // exactly one of the three cloud counters drops by one, chosen by
                        // marketplace first, then shared-by-user, else mine.
                        refDownloadetItem.ExperienceType = ExperienceType.LocalCloud;

                        // Decrease count
                        if (refDownloadetItem is MarketPlaceItem)
                        {
                            CloudMarketPlaceNumber--;
                        }
                        else if (refDownloadetItem.IsSharedByUser)
                        {
                            CloudSharedWithMeXPNumber--;
                        }
                        else
                        {
                            CloudMyXPNumber--;
                        }
                    }

                    // Success is logged with the stopwatch time, and the same milliseconds value
                    // becomes the report code below.
                    IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Download from MC finished successfully: "
                        + m_refExperienceToBeDownloaded.Filename + " in " + watch.ElapsedMilliseconds + " miliseconds, from " + m_refExperienceToBeDownloaded.StorageName + ".");

                    if (this.ServicesLocator != null)
                    {
                        var actionName = "MC_DOWNLOAD_OK";
                        if (m_refExperienceToBeDownloaded is MarketPlaceItem)
                            actionName = "SAMPLE_DOWNLOAD_OK";
                        
                        ServicesLocator.Resolve<IIFSClientService>().SendReport(
                            actionName,
                            (int)watch.ElapsedMilliseconds,
                            m_refExperienceToBeDownloaded.Filename);
                    }

                    // move folder before opening xp
                    var strExperienceShortId = IfxHelper.GetShortId(m_refExperienceToBeDownloaded.ExperienceID);
                    // The downloaded files are expected in a subfolder of the temporary directory
                    // named by the experience's short id; an empty result means the expected IFX
                    // file was not found there.
                    var strIfxFile = GetIFXFile(Path.Combine(strTemporaryDirectoryPath, strExperienceShortId), ExperienceNameToBeDownloaded);

                    if (!string.IsNullOrEmpty(strIfxFile))
                    {
                        if (m_refExperienceToBeDownloaded.IsPlayOnly)
                        {
                            // Play-only experiences are opened straight from the temporary folder
                            // without the post-download copy; while the welcome play-only message
                            // is visible the path is kept as pending instead.
                            if (!m_bIsWelcomePlayOnlyMessageShown)
                            {
                                RaiseFileOpen(strIfxFile, true, true);
                            }
                            else
                            {
                                m_bIsPlayOnlyPending = true;
                                m_strPendingPlayOnlyExperiencePath = strIfxFile; // play only XP must be opened just after the message hiding
                            }
                        }
                        else
                        {
                            // Editable experiences are first copied out of the temporary folder,
                            // and the returned path is what gets registered or opened.
                            var strIfxFilePath = ExecutePostDownloadProcessing(strIfxFile);

                            if (refDownloadetItem.HasWritingRights)
                            {
                                RegisterExperienceChanges(refDownloadetItem.ExperienceID, strIfxFilePath);
                                // !!! must be done after registed else we would loose link with the project
                                refDownloadetItem.RaiseForceXPSelectionEvent(null);

                                // StartUp panel has been closed but user has requests a write access. processing must be resumed
                                if (IsWaitingForActions)
                                {
                                    RaiseWriteAccessProcessingFinished();
                                }
                            }
                            else
                            {
                                // m_bShouldStayOnTheXPPanel is a one-shot flag: it is cleared
                                // here, and the experience is registered without being opened;
                                // otherwise the copied file is opened read-only-style via
                                // RaiseFileOpen with false.
                                if (m_bShouldStayOnTheXPPanel)
                                {
                                    m_bShouldStayOnTheXPPanel = false;
                                    RegisterExperienceChanges(refDownloadetItem.ExperienceID, strIfxFilePath);
                                }
                                else
                                {
                                    RaiseFileOpen(strIfxFilePath, false);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A missing IFX file is only logged; no dialog is shown and nothing is
                        // opened.
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "The experience could not be opened. Could not find " + ExperienceNameToBeDownloaded + " at the following location: " + strTemporaryDirectoryPath + " .");
                    }
                }

                // Refreshes command CanExecute states, since the download flags and item states
                // changed above.
                CommandManager.InvalidateRequerySuggested();
            }

            if (m_refExperienceToBeDownloaded != null)
            {
                // Leaves the item at the same starting value of 1 that the upload path uses, ready
                // for a later run.
                m_refExperienceToBeDownloaded.Progress = 1;
            }
        }

        /// <summary>
        /// Moves a downloaded experience out of the temporary folder into a per-user folder and
        /// returns the IFX path inside the copy; with no experience set it returns the input path
        /// unchanged. Being virtual, a derived view model can replace the target location or skip
        /// the copy.
        /// </summary>
        protected virtual string ExecutePostDownloadProcessing(string strTempIFXPath)
        {
            if (m_refExperienceToBeDownloaded != null)
            {
                // Example: for a temporary file ...\<short id>\Demo.ifx, the whole ...\<short id>
                // folder is copied and the default target folder is named Demo.
                var strTemporaryDirectory = Path.GetDirectoryName(strTempIFXPath);
                // The default target is Documents\TelveFen\<ifx file name without extension>.
                var strDefaultPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    "TelveFen",
                    Path.GetFileNameWithoutExtension(strTempIFXPath));

                // The target folder name is made unique for this ExperienceID before copying, so
                // an existing folder with the default name is not written into.
                var strTargetPath = GetUniqueFolderNameAndAttemptToDeleteOthers(strDefaultPath, m_refExperienceToBeDownloaded.ExperienceID);
                CopyFolder(strTemporaryDirectory, strTargetPath);
                // The IFX file is searched again in the copied folder, so the returned path points
                // at the copy, not the temporary file.
                return GetIFXFile(strTargetPath, ExperienceNameToBeDownloaded);
            }

            return strTempIFXPath;
        }
        #endregion

        #region Retreve experiences

        /// <summary>
        /// Rebuilds the experience list: the display is emptied at once, then the worker fills
        /// ExperiencesOnMC in the background and the completion handler repopulates the list.
        /// </summary>
        private void StartRetreveExperiencesAsyncWorker()
        {
            if (m_refRetreveExperiencesBackgroundWorker == null)
            {
                m_refRetreveExperiencesBackgroundWorker = new BackgroundWorker();
                m_refRetreveExperiencesBackgroundWorker.WorkerSupportsCancellation = false;
                m_refRetreveExperiencesBackgroundWorker.WorkerReportsProgress = false;
                m_refRetreveExperiencesBackgroundWorker.DoWork += OnRetreveExperiencesBackgroundWorkerDoWork;
                m_refRetreveExperiencesBackgroundWorker.RunWorkerCompleted += OnRetreveExperiencesRunWorkerCompleted;
            }

            //empty display
            LastOpenedItems = new IFWObservableCollection<RecentProjectItem>();

            // If a retrieval is still running, the list is emptied but no second run starts; that
            // run's completion handler repopulates the new collection.
            if (!m_refRetreveExperiencesBackgroundWorker.IsBusy)
            {
                // The wait cursor is set only when a run actually starts, and
                // OnRetreveExperiencesRunWorkerCompleted restores the arrow.
                CurrentCursor = Cursors.Wait;
                m_refRetreveExperiencesBackgroundWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// This method retreves project from local history, MC shared folder and MC
        /// </summary>
        private void OnRetreveExperiencesBackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // Only the remote fetch happens off the UI thread; local experiences are merged into
            // LastOpenedItems in the completion handler.
            ExperiencesOnMC = RetrieveSharedExperiences();
        }

        /// <summary>
        /// Runs on the thread that started the worker, after the shared list is stored, and
        /// finishes the list update in a fixed order: merge local items, recount categories, choose
        /// the tab, apply the tab's filter, then raise the completion event.
        /// </summary>
        protected virtual void OnRetreveExperiencesRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            InsertMyExperiences();

            //update the number of MarketPlace xp ...
            CloudMyXPNumber = 0;
            CloudSharedWithMeXPNumber = 0;
            CloudMarketPlaceNumber = 0;

            //Get number of xp by category Cloud
            foreach (var item in LastOpenedItems)
            {
                // Only Cloud and OldLocalNewCloud items are counted; every item, counted or not,
                // still gets a change notification so bindings refresh.
                if (item.ExperienceType == ExperienceType.Cloud || item.ExperienceType == ExperienceType.OldLocalNewCloud)
                {
                    if (item is MarketPlaceItem)
                    {
                        //Market place experience
                        CloudMarketPlaceNumber++;
                    }
                    else if (item.IsSharedByUser && !item.IsCreateMyXP)
                    {
                        //XP can be obtained by the user via invitation or mass sharing
                        CloudSharedWithMeXPNumber++;
                    }
                    else
                    {
                        //my xp.
                        CloudMyXPNumber++;
                    }
                }

                item.NotifyChanged();
            }

            // The tab is restored only on the first completion; after that IgnoreTab stays true
            // and later refreshes keep the user's current tab.
            if (!IgnoreTab)
            {
                IgnoreTab = true;
                //open last selected Tab
                if (Properties.Settings.Default.SelectedTabXPPanel == -1)
                {
                    // A stored tab index of -1 means no saved choice, so the default tab is used.
                    SelectedTab = GetDefaultSelectedTab();
                }
                else // return the last prefered tab
                {
                    SelectedTab = Properties.Settings.Default.SelectedTabXPPanel;
                }
            }

            CurrentCursor = Cursors.Arrow;

            // Tab index 3 shows marketplace experiences and needs only the marketplace filter; any
            // other tab reapplies both the local and the shared filters.
            if (SelectedTab == 3)
            {
                //Put xps from MarketPlace in the texbox
                FilterMarketPlace();
            }
            else
            {
                //Put xps localy and on My Shares in the text box IfD
                Filter();
                FilterShared();
            }

            // Raised last, after counts, tab and filters are in place, so listeners see the
            // finished list.
            RaiseRetrieveExperiencesCompleted(null);
        }
        #endregion
    }
}
