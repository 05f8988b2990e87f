/*
 * Finishes, cancels and drives the view model's background transfers of experiences through an
 * ExperienceClient, and filters the My experiences list by its checkboxes. UploadExperience and
 * DownloadExperience build a fresh client, restart the shared watch, open the client in write or
 * read mode and start the transfer. The client's byte-count events are turned into worker progress
 * capped at 99. The upload completion handler or a Stop method then stops the watch, re-enables
 * every recent item, detaches and drops the shared client and raises the outcome events. Filter is
 * independent of the transfers and only changes IsHidden and the order of MyExperiencesItems.
 */
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.IO;
using SellaNex.MVVM.ViewModel;
using SellaNex.Network;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services.Logs;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using LandeRa;
using Microsoft.Surface.Presentation.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SellaNex.Maths;
using SellaNex.Presentation.Common.Services;
using ExperienceManagerException = LandeRa.ExperienceException;
using System.Windows.Threading;

namespace SellaNex.Presentation.Common.Services.Dialogs
{
    public partial class StartupPanelVM : IFWViewModel
    {
        #region private methods

        #region OnProgress Async Worker

        /// <summary>
        /// Handles the end of the upload worker, whether DoWork returned normally or threw. It
        /// first restores the UI state and releases the shared client, then splits on e.Error. The
        /// error path shows a message box, sends an error report and writes a log. The success path
        /// moves the project to LocalCloud, sends a report and unlocks the experience. Reports are
        /// named "MC_UPDATE_*" when the uploaded item sits in LastOpenedItems as NewLocalOldCloud,
        /// and "MC_UPLOAD_*" otherwise.
        /// </summary>
        private void OnUploadRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Progress is set to 100 before the outcome is known, so both the success path and the
            // error path start from a full bar.
            if (m_refExperienceToBeUploaded != null)
            {
                m_refExperienceToBeUploaded.Progress = 100;
            }
            // Makes WPF re-evaluate CanExecute on its commands, so commands that depend on the
            // upload state see the flags reset below.
            CommandManager.InvalidateRequerySuggested();
            // Stops the timing started in UploadExperience; the success path reads
            // ElapsedMilliseconds from it as the publish duration.
            watch.Stop();

            IsUploading = false;
            IsEnabled = true;

            // Stays false when LastOpenedItems is null or holds no NewLocalOldCloud item with the
            // uploaded ID, and the report names then use UPLOAD rather than UPDATE.
            bool bOldExperience = false;
            if (LastOpenedItems != null)
            {
                // Every recent item is re-enabled and its loading state cleared, whatever the
                // outcome of the upload.
                foreach (RecentProjectItem anExp in LastOpenedItems)
                {
                    anExp.IsEnabled = true;
                    anExp.IsLoading = false;

                    // this bool indicates if the experience to be published is an old one
                    // Tthat was just pulled from IFS (a Local/Cloud Experience)
                    if (m_refExperienceToBeUploaded != null &&
                        anExp.ExperienceID == m_refExperienceToBeUploaded.ExperienceID && 
                        anExp.ExperienceType == ExperienceType.NewLocalOldCloud)
                        bOldExperience = true;
                }
            }

            try
            {
                // The progress handler is detached before Close so no late event reaches
                // OnProgressUpload. The reference is then dropped so the next transfer builds a
                // new client. A failure here is only logged, and the rest of the completion still
                // runs.
                if (m_refWebExperienceClient != null)
                {
                    m_refWebExperienceClient.OnProgressUpload -= OnProgressUpload;
                    m_refWebExperienceClient.Close();
                    m_refWebExperienceClient = null;
                }
            }
            catch (Exception x)
            {
                IFWLoggerHelper.WriteGeneralEntry(
                    ServicesLocator,
                    "Could not close WebClient " + x.Message,
                    SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
            }

            // e.Error holds the exception DoWork threw; null means the worker finished without
            // one.
            if (e.Error != null)
            {
                // Update the status of the experience to publish
                if (m_refExperienceToBeUploaded != null)
                {
                    m_refExperienceToBeUploaded.ExperienceStatus = ExperienceStatusType.Error;
                }

                // Exception in Experience Manager
                if (e.Error is ExperienceManagerException)
                {
                    var ifx_ex = e.Error as ExperienceManagerException;
                    // Error code "6307" with a List<Uri> as ErrorData goes to
                    // RaiseFileNotFoundWhenUploading. Any other code, or that code with other or
                    // null ErrorData, shows the exception's own title and message and raises the
                    // cancel event.
                    if (ifx_ex.ErrorCode.Equals("6307") && ifx_ex.ErrorData is List<Uri>)
                    {
                        RaiseFileNotFoundWhenUploading(ifx_ex);
                    }
                    else
                    {
                        ServicesLocator.Resolve<IDialogService>().ShowMessageBox(
                            ifx_ex.ErrorTitle,
                            ifx_ex.ErrorMessage,
                            "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                            null,
                            new MessageBoxAction[] { MessageBoxAction.OK});

                        // This event deactivates right animated teaser to show trash icon
                        RaisePublishCanceled();
                    }

                    // Send the error to BI
                    int code;
                    // TryParse falls back to 0 when the code is not numeric. For example, "6307"
                    // is reported as 6307, while a code such as "E12" is reported as 0.
                    if (bOldExperience)
                    {
                        ServicesLocator.Resolve<IIFSClientService>().SendReport(
                            "MC_UPDATE_ERROR",
                            Int32.TryParse(ifx_ex.ErrorCode, out code) ? code : 0,
                            ifx_ex.ErrorMessage);
                    }
                    else
                    {
                        ServicesLocator.Resolve<IIFSClientService>().SendReport(
                            "MC_UPLOAD_ERROR",
                            Int32.TryParse(ifx_ex.ErrorCode, out code) ? code : 0,
                            ifx_ex.ErrorMessage);
                    }
                    // write log
                    if (m_refExperienceToBeUploaded != null)
                    {
                        IFWLoggerHelper.WriteErrorEntry(
                            ServicesLocator,
                            "An error has occured while attempting to publish" +
                                              " an experience to MC: " + m_refExperienceToBeUploaded.Filename +
                                              " to " + m_refExperienceToBeUploaded.StorageName + ". " +
                                              ifx_ex.ErrorMessage + " " + ifx_ex.StackTrace,
                            SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                    }
                }
                // Unknown exceptions

                else 
                {
                    // Exceptions of any other type get fixed text, a report code of 0 and the
                    // exception's message as the report text.
                    ServicesLocator.Resolve<IDialogService>().ShowMessageBox(
                        "Publishing Error",
                        "An unknown error occurred while publishing this experience. Please try again.",
                        "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                        null,
                        new MessageBoxAction[] { MessageBoxAction.OK });
                    RaisePublishCanceled();
                    // Send the error to BI
                    if (bOldExperience)
                    {
                        ServicesLocator.Resolve<IIFSClientService>().SendReport(
                            "MC_UPDATE_ERROR",
                            0,
                            e.Error.Message);
                    }
                    else
                    {
                        ServicesLocator.Resolve<IIFSClientService>().SendReport(
                            "MC_UPLOAD_ERROR",
                            0,
                            e.Error.Message);
                    }
                    // write log
                    if (m_refExperienceToBeUploaded != null)
                    {
                        IFWLoggerHelper.WriteErrorEntry(
                            ServicesLocator,
                            "An error has occured while attempting to publish" +
                                              " an experience to MC: " + m_refExperienceToBeUploaded.Filename +
                                              " to " + m_refExperienceToBeUploaded.StorageName + ". " +
                                              e.Error.Message + " " + e.Error.StackTrace,
                                              SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                    }
                }
                // Publishing finished in error. Raise to send the animation to close experiences.
                if (IsWaitingForActions)
                    RaiseWriteAccessProcessingFinished();
            }
            // Publishing finished successfully. We send the item back to the My experiences pane.
            else
            {
                // Raised on every successful completion, including when there is no experience
                // reference to update.
                RaiseExperiencePublished();

                if (m_refExperienceToBeUploaded != null)
                {
                    // Updates the Project in RecentProjects as Local Cloud
                    RecentProjectItem project = LastOpenedItems.Where(
                            proj => proj.ExperienceID == m_refExperienceToBeUploaded.ExperienceID)
                            .FirstOrDefault();
                    // Only a matching item that is not yet LocalCloud is touched, and it always
                    // ends as LocalCloud. A second successful publish of the same item therefore
                    // skips both the page and the dialog.
                    if (project != null && project.ExperienceType != ExperienceType.LocalCloud)
                    {
                        // Items shared by the user get neither the page nor the dialog, only the
                        // type change below.
                        if (!project.IsSharedByUser)
                        {
                            // A Local item opens its page directly. Any other non-LocalCloud type,
                            // such as NewLocalOldCloud, gets a message box instead.
                            if (project.ExperienceType == ExperienceType.Local)
                            {
                                OpenExperienceMCPage(project.ExperienceID);
                            }
                            else
                            {
                                // The checkbox id is passed to the dialog service with the "Don't
                                // show again." text, so this box's checkbox is told apart from
                                // others.
                                MessageBoxCheckBoxInfos checkBoxInfos = new MessageBoxCheckBoxInfos()
                                {
                                    CheckBoxId = "PublishUpdateMessageBox",
                                    CheckBoxMessage = "Don't show again."
                                };

                                // The title and message come from ErrorRessourcesHelper for
                                // TelveFenErrorCode.Code_10003 in the Composer set. The Close
                                // action is marked as the default.
                                ServicesLocator.Resolve<IDialogService>().ShowMessageBoxWithCheckBox(
                                    checkBoxInfos,
                                    ErrorRessourcesHelper.GetTitle(
                                        TelveFenErrorCode.Code_10003,
                                        ErrorRessourcesHelper.ApplicationEnum.Composer),
                                     ErrorRessourcesHelper.GetMessage(
                                        TelveFenErrorCode.Code_10003,
                                        ErrorRessourcesHelper.ApplicationEnum.Composer),
                                    "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/information.png",
                                    null,
                                    true,
                                    new MessageBoxAction[] {
                                        new MessageBoxAction()
                                        {
                                            Name="OpenManagementConsole",
                                            DisplayName="Open Management Console",
                                            Action = () =>
                                            {
                                                // The lambda captures project, so the page opened is
                                                // the one for the item matched above, even when the
                                                // button is pressed after this handler has returned.
                                                OpenExperienceMCPage(project.ExperienceID);
                                                return true;
                                            }
                                        },
                                        new MessageBoxAction()
                                        {
                                            Name="Close",
                                            DisplayName="Close",
                                            Action = ()=>
                                            {
                                                return true;
                                            },
                                            IsDefaultAction=true
                                        }});
                            }
                        }
                        // Set after the dialog call for shared and unshared items alike, so the
                        // list reflects the published state whatever the user picks.
                        project.ExperienceType = ExperienceType.LocalCloud;
                    }

                    // Update the status of the experience to publish
                    if (m_refExperienceToBeUploaded != null)
                    {
                        m_refExperienceToBeUploaded.ExperienceStatus = ExperienceStatusType.Available;
                    }

                    // Write log
                    IFWLoggerHelper.WriteGeneralEntry(
                        ServicesLocator,
                        "Publish finished successfully: " + m_refExperienceToBeUploaded.Filename +
                        " in " + (int)watch.ElapsedMilliseconds + " miliseconds, to " + m_refExperienceToBeUploaded.StorageName + ".",
                        SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                    // Send report
                    if (ServicesLocator != null)
                    {
                        // Both branches send the watch's elapsed milliseconds, cast to int, as the
                        // report value, with the file name as text. A publish of 5.234 s, for
                        // example, is sent as 5234.
                        if (bOldExperience)
                        {
                            ServicesLocator.Resolve<IIFSClientService>().SendReport(
                                "MC_UPDATE_OK",
                                (int)watch.ElapsedMilliseconds,
                                m_refExperienceToBeUploaded.Filename);
                        }
                        else
                        {
                            ServicesLocator.Resolve<IIFSClientService>().SendReport(
                                "MC_UPLOAD_OK",
                                (int)watch.ElapsedMilliseconds,
                                m_refExperienceToBeUploaded.Filename);
                        }
                    }
                    // Raised for every successful publish with a known experience. The direct
                    // UnlockExperience call is added only when IsWaitingForActions is set, and
                    // RaiseWriteAccessProcessingFinished follows the unlock.
                    RaiseUnlockClosedExperience(m_refExperienceToBeUploaded.ExperienceID);
                    if (IsWaitingForActions)
                    {
                        // Unlock the experience before quiting so another user can access it
                        if (m_refExperienceToBeUploaded != null)
                            UnlockExperience(m_refExperienceToBeUploaded.ExperienceID);
                        RaiseWriteAccessProcessingFinished();
                    }
                }
                // A second requery, so commands see the LocalCloud type and the status set on the
                // success path.
                CommandManager.InvalidateRequerySuggested();
            }

            if (m_refExperienceToBeUploaded != null)
                m_refExperienceToBeUploaded.Progress = 1;
        }

        /// <summary>
        /// Aborts a download in progress. It resets the same UI flags as the upload completion,
        /// then cancels and detaches the download worker and the shared client.
        /// </summary>
        private void StopDownloadAsyncWorker()
        {
            watch.Stop();

            IsExperienceDownloading = false;
            IsEnabled = true;
            if (LastOpenedItems != null)
            {
                foreach (RecentProjectItem anExp in LastOpenedItems)
                {
                    anExp.IsEnabled = true;
                    anExp.IsLoading = false;
                }
            }

            // CancelAsync throws unless the worker supports cancellation, hence the check. It only
            // sets CancellationPending, and the handlers are detached right after.
            // OnDownloadProgressChanged and OnDownloadRunWorkerCompleted therefore no longer run
            // for this worker once it stops.
            if (m_refDownloadBackgroundWorker != null)
            {
                if (m_refDownloadBackgroundWorker.WorkerSupportsCancellation)
                {
                    m_refDownloadBackgroundWorker.CancelAsync();
                }
                m_refDownloadBackgroundWorker.DoWork -= OnDownloadBackgroundWorkerDoWork;
                m_refDownloadBackgroundWorker.ProgressChanged -= OnDownloadProgressChanged;
                m_refDownloadBackgroundWorker.RunWorkerCompleted -= OnDownloadRunWorkerCompleted;
            }

            m_refDownloadBackgroundWorker = null;

            // The client is cancelled rather than closed, its download handler is removed and the
            // reference is cleared. Exceptions are logged and swallowed, so the flags set above
            // stay reset.
            try
            {
                if (m_refWebExperienceClient != null)
                {
                    m_refWebExperienceClient.Cancel();
                    m_refWebExperienceClient.OnProgressDownload -= OnProgressDownload;
                    m_refWebExperienceClient = null;
                }
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteGeneralEntry(
                    ServicesLocator,
                    "Could not close WebClient " + ex.Message,
                    SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
            }
            // Lets a waiting close or write-access sequence go on even though the download was
            // abandoned.
            if (IsWaitingForActions)
                RaiseWriteAccessProcessingFinished();
        }

        /// <summary>
        /// Aborts an upload in progress. It mirrors StopDownloadAsyncWorker for the upload worker
        /// and handler, and also raises the publish-cancel event that the completion handler raises
        /// on errors.
        /// </summary>
        private void StopUploadAsyncWorker()
        {
            watch.Stop();
            IsUploading = false;
            IsEnabled = true;
            if (LastOpenedItems != null)
            {
                foreach (RecentProjectItem anExp in LastOpenedItems)
                {
                    anExp.IsEnabled = true;
                    anExp.IsLoading = false;
                }
            }

            // The same CancelAsync guard and handler removal as for downloads.
            // OnUploadRunWorkerCompleted is detached, so a stopped upload never reaches the
            // completion logic above.
            if (m_refUploadBackgroundWorker != null)
            {
                if (m_refUploadBackgroundWorker.WorkerSupportsCancellation)
                {
                    m_refUploadBackgroundWorker.CancelAsync();
                }
                m_refUploadBackgroundWorker.DoWork -= OnUploadBackgroundWorkerDoWork;
                m_refUploadBackgroundWorker.ProgressChanged -= OnUploadProgressChanged;
                m_refUploadBackgroundWorker.RunWorkerCompleted -= OnUploadRunWorkerCompleted;
            }

            m_refUploadBackgroundWorker = null;

            try
            {
                if (m_refWebExperienceClient != null)
                {
                    m_refWebExperienceClient.Cancel();
                    m_refWebExperienceClient.OnProgressUpload -= OnProgressUpload;
                    m_refWebExperienceClient = null;
                }
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteGeneralEntry(
                    ServicesLocator,
                    "Could not close WebClient " + ex.Message,
                    SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
            }

            // This event deactivates right animated teaser to show trash icon
            RaisePublishCanceled();

            if (IsWaitingForActions)
                RaiseWriteAccessProcessingFinished();
        }



        /// <summary>
        /// Starts a download of one recent item into its download directory. The shared client is
        /// stored in m_refWebExperienceClient, where StopDownloadAsyncWorker can cancel it.
        /// </summary>
        private void DownloadExperience(RecentProjectItem refRecentProjectItem)
        {
            // Runs before the target path is computed, so files from an earlier download under the
            // deprecated layout are moved into the new location before Download writes there.
            MigrateOldDownloadedExperience(refRecentProjectItem);

            strTemporaryDirectoryPath = GetDownloadDirectoryPath(refRecentProjectItem);

            // The directory is created when absent so Download always gets an existing target.
            if (!Directory.Exists(strTemporaryDirectoryPath))
            {
                Directory.CreateDirectory(strTemporaryDirectoryPath);
            }

            // A new client is built for each transfer, and OnProgressDownload is subscribed before
            // Open and Download so early progress events are not missed.
            m_refWebExperienceClient = new ExperienceClient(100);
            m_refWebExperienceClient.Logger = new IFSLogger(ServicesLocator);
            m_refWebExperienceClient.ServerUrl = IFWApplicationConfiguration.GetConfig()
                                                    .TelveFenServerConfiguration.SharingUrl;
            m_refWebExperienceClient.OnProgressDownload += OnProgressDownload;

            // Reset before Start so the elapsed time counts only this transfer and not an earlier
            // one.
            watch.Reset();
            watch.Start();

            IFWLoggerHelper.WriteGeneralEntry(
                ServicesLocator,
                "Downloading from MC started: " + refRecentProjectItem.Filename +
                " from " + refRecentProjectItem.StorageName + ".",
                SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);

            // Opened in Read mode for this item's ExperienceID. The upload path opens the same way
            // in Write mode.
            m_refWebExperienceClient.Open("00000000-0000-0000-0000-000000000000",
                                                DeviceId,
                                                UserId,
                                                TrueLicenseId,
                                                ApplicationName,
                                                Version,
                                                refRecentProjectItem.ExperienceID,
                                                -1,
                                                ExperienceClient.Mode.Read);

            // The item's Filename is downloaded into strTemporaryDirectoryPath. That field is
            // overwritten on every call, so it always names the latest download target.
            m_refWebExperienceClient.Download(
                refRecentProjectItem.Filename,
                strTemporaryDirectoryPath,
                m_bDownloadAlternate,
                true);
        }

        /// <summary>
        /// Play-only items go to a session temp "Download" directory, and other items to the root
        /// of the permanent temp directory. Subclasses can override this, and both the download
        /// target and the migration destination follow the override.
        /// </summary>
        protected virtual string GetDownloadDirectoryPath(RecentProjectItem refRecentProjectItem)
        {
            if (refRecentProjectItem.IsPlayOnly)
            {
                return IFWFileHelper.GetSessionTempDirectory("Download");
            }
            else
            {
                // Don't use "Experiences" subdirectory
                return IFWFileHelper.GetPermanentTempDirectory("");
            }
        }

        /// <summary>
        /// Returns the older layout: the same session directory for play-only items, and an
        /// "Experiences" subdirectory of the permanent temp directory otherwise.
        /// </summary>
        protected string GetDeprecatedDownloadDirectoryPath(RecentProjectItem refRecentProjectItem)
        {
            if (refRecentProjectItem.IsPlayOnly)
            {
                return IFWFileHelper.GetSessionTempDirectory("Download");
            }
            else
            {
                return IFWFileHelper.GetPermanentTempDirectory("Experiences");
            }
        }

        /// <summary>
        /// Moves a folder left by an earlier download from the deprecated layout into the current
        /// one, so the download can start from the files already present.
        /// </summary>
        protected void MigrateOldDownloadedExperience(RecentProjectItem refRecentProjectItem)
        {
            // For play-only items both layouts give the same session directory, so there is
            // nothing to move.
            if (refRecentProjectItem.IsPlayOnly)
            {
                return;
            }

            // The old folder is named by the full ExperienceID under the deprecated root; the new
            // one uses the short ID under the current root.
            var oldExpDirPath = Path.Combine(GetDeprecatedDownloadDirectoryPath(refRecentProjectItem), refRecentProjectItem.ExperienceID);
            if (Directory.Exists(oldExpDirPath))
            {
                // Convert 32 characters to 16 characters ID
                var shortId = IfxHelper.GetShortId(refRecentProjectItem.ExperienceID);
                var newExpDirPath = Path.Combine(GetDownloadDirectoryPath(refRecentProjectItem), shortId);
                // A failed move is not rethrown. It logs a warning and tries to send the old
                // folder to the recycle bin, and the download then goes on into the new location.
                try
                {
                    IFWFileHelper.MoveDirectory(oldExpDirPath, newExpDirPath);
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteWarningEntry(
                        ServicesLocator,
                        "Could not migrate old downloaded experience, " + ExperienceNameToBeDownloaded + ", from " +
                        oldExpDirPath + " to " + newExpDirPath + ". Download continues to the new location, but differential download is lost. " + ex.Message,
                        SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium);
                    // Success is logged only; if the recycle-bin move also fails, the old folder
                    // stays where it is without a further entry.
                    if (IFWFileHelper.MoveDirectoryToRecycleBin(oldExpDirPath))
                    {
                        IFWLoggerHelper.WriteGeneralEntry(
                        ServicesLocator,
                        "Old directory successfully moved to recycle bin: " + oldExpDirPath,
                        SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium);
                    }
                }
            }
        }

        /// <summary>
        /// Starts publishing one recent item. It builds the shared client like DownloadExperience
        /// but subscribes OnProgressUpload and needs no target directory.
        /// </summary>
        private void UploadExperience(RecentProjectItem refRecentProjectItem)
        {
            m_refWebExperienceClient = new ExperienceClient(100);
            m_refWebExperienceClient.OnProgressUpload += OnProgressUpload;
            m_refWebExperienceClient.Logger = new IFSLogger(ServicesLocator);
            m_refWebExperienceClient.ServerUrl = IFWApplicationConfiguration.GetConfig()
                                                                .TelveFenServerConfiguration.SharingUrl;
            watch.Reset();
            watch.Start();

            IFWLoggerHelper.WriteGeneralEntry(
               ServicesLocator,
                "Publishing started: " + refRecentProjectItem.Filename +
                " to " + refRecentProjectItem.StorageName + ".",
                SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
            
            // Write mode on the same ExperienceID, so the upload goes to this experience rather
            // than a new one.
            m_refWebExperienceClient.Open("00000000-0000-0000-0000-000000000000",
                                                DeviceId,
                                                UserId,
                                                TrueLicenseId,
                                                ApplicationName,
                                                Version,
                                                refRecentProjectItem.ExperienceID,
                                                -1,
                                                ExperienceClient.Mode.Write);

            // Only the file name is passed; the client is expected to resolve it.
            m_refWebExperienceClient.Upload(refRecentProjectItem.Filename);
        }

        /// <summary>
        /// Turns the client's byte counts into whole-percent worker progress that never passes 99.
        /// The final step to 100 is left to completion handling.
        /// </summary>
        private void OnProgressDownload(object sender, ProgressDownloadEventArgs e)
        {
            try
            {
                // Reaching or passing the total reports 99. A zero total with zero bytes
                // downloaded counts as finished here too.
                if (e.TotalBytesDownloaded >= e.TotalBytesToDownload)
                {
                    if (m_refDownloadBackgroundWorker != null)
                    {
                        // progress is at 99 because we don't want ProgressBar to conclude the
                        // download anim. Right now only the last chunk of the exp is unziped
                        m_refDownloadBackgroundWorker.ReportProgress(99);
                    }
                }
                else
                {
                    // Requires bytes received and a nonzero total, which keeps the division
                    // defined. For example, 300 of 1200 bytes gives 25.0 and reports 25, while
                    // 1190 of 1200 gives 99.16 and is capped to 99.
                    if (e.TotalBytesDownloaded > 0
                        && e.TotalBytesToDownload != 0
                        && IFWMathHelper.TryConvertToDouble(e.TotalBytesDownloaded, out double d, CultureInfo.InvariantCulture, NumberStyles.Any)
                        && IFWMathHelper.TryConvertToDouble(e.TotalBytesToDownload, out double d2, CultureInfo.InvariantCulture, NumberStyles.Any))
                    {
                        double p3 = (((d / d2) * 100));

                        // Convert to int for comparison

                        Int32 iProgress = (int)p3;
                        if (m_refDownloadBackgroundWorker != null)
                        {
                            // The cast truncates, so 98.9 reports 98, and anything from 99 up is
                            // clamped to 99.
                            if (iProgress < 99)
                            {
                                m_refDownloadBackgroundWorker.ReportProgress(iProgress);
                            }
                            else
                            {
                                m_refDownloadBackgroundWorker.ReportProgress(99);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including one from ReportProgress, are logged only when a download
                // item is set; otherwise they are dropped.
                if (m_refExperienceToBeDownloaded != null)
                {
                    IFWLoggerHelper.WriteErrorEntry(
                        ServicesLocator,
                        "An error has occured while attempting to " +
                                          "report downloaded progress of an experience from MC: " +
                                          m_refExperienceToBeDownloaded.Filename +
                                          " from " + m_refExperienceToBeDownloaded.StorageName + ". " +
                                          ex.StackTrace,
                                          SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                }
            }
        }

        /// <summary>
        /// Same mapping as OnProgressDownload for the upload worker. When 99 is reached, it also
        /// switches the item to a finalizing text.
        /// </summary>
        private void OnProgressUpload(object sender, ProgressUploadEventArgs e)
        {
            try
            {
                // Unlike the download path this needs a positive total. With 0 of 0 bytes the else
                // branch runs, its bytes-uploaded check fails and nothing is reported.
                if (e.TotalBytesUploaded >= e.TotalBytesToUpload && e.TotalBytesToUpload > 0)
                {
                    if (m_refUploadBackgroundWorker != null)
                    {
                        // progress is at 99 because we don't want ProgressBar to conclude the
                        // upload anim. Right now only the last chunk of the exp is unziped
                        m_refUploadBackgroundWorker.ReportProgress(99);
                        // Shows the finalizing text and animation while the last part of the
                        // transfer completes at 99.
                        if (m_refExperienceToBeUploaded != null)
                        {
                            m_refExperienceToBeUploaded.LoadingText = "Finalizing transfer. Hang in there...";
                            m_refExperienceToBeUploaded.IsAnimatedTextVisible = true;
                        }
                    }
                }
                else
                {
                    // The total is not checked for zero here, only the uploaded count. For
                    // example, 600 of 2400 bytes gives 25.0 and reports 25.
                    if (e.TotalBytesUploaded > 0
                        && IFWMathHelper.TryConvertToDouble(e.TotalBytesUploaded, out double d, CultureInfo.InvariantCulture, NumberStyles.Any)
                        && IFWMathHelper.TryConvertToDouble(e.TotalBytesToUpload, out double d2, CultureInfo.InvariantCulture, NumberStyles.Any))
                    {
                        double p3 = (((d / d2) * 100));

                        // Convert to int for comparison

                        Int32 iProgress = (int)p3;
                        if (m_refUploadBackgroundWorker != null)
                        {
                            if (iProgress < 99)
                            {
                                m_refUploadBackgroundWorker.ReportProgress(iProgress);
                            }
                            else
                            {
                                // Rounding can reach 99 before the byte counts meet, for example
                                // 2390 of 2400, so the finalizing text is set here as well.
                                m_refUploadBackgroundWorker.ReportProgress(99);
                                if (m_refExperienceToBeUploaded != null)
                                {
                                    m_refExperienceToBeUploaded.LoadingText = "Finalizing transfer. Hang in there...";
                                    m_refExperienceToBeUploaded.IsAnimatedTextVisible = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with message and stack only when an upload item is set, and
                // dropped otherwise.
                if (m_refExperienceToBeUploaded != null)
                {
                    IFWLoggerHelper.WriteErrorEntry(
                        ServicesLocator,
                        "An error has occured while attempting to " +
                                          "report publishing progress: " +
                                          m_refExperienceToBeUploaded.Filename +
                                          " to " + m_refExperienceToBeUploaded.StorageName +
                                          ". " + ex.Message + " . " + ex.StackTrace,
                        SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                }
            }
        }

        #endregion

        /// <summary>
        /// Sets IsHidden on MyExperiencesItems from the four filter checkboxes, keeping the first
        /// entry at index 0. It does nothing when the collection is null or empty.
        /// </summary>
        private void Filter()
        {
            var listCloud = new List<RecentProjectItem>();
            var listLocal = new List<RecentProjectItem>();
            var listToDl = new List<RecentProjectItem>();
            var listToPub = new List<RecentProjectItem>();

            if (MyExperiencesItems != null && MyExperiencesItems.Count > 0)
            {
                // We keep the My computer on the top
                RecentProjectItem saveMyComputer = MyExperiencesItems[0];
                // The first entry is taken out so the loops below neither sort nor test it. Every
                // branch that follows puts it back at index 0.
                MyExperiencesItems.RemoveAt(0);

                // An item can land in several lists. A NewLocalOldCloud item, for example, goes to
                // the local list because it is not Cloud, to the cloud list because it is not
                // Local, and to the publish list.
                foreach (RecentProjectItem aProj in MyExperiencesItems)
                {
                    // First we have to unhide every proj
                    aProj.IsHidden = false;

                    // Then we sort each of them in a list
                    if (IsFilterOnThisComputerChecked && aProj.ExperienceType != ExperienceType.Cloud)
                        listLocal.Add(aProj);
                    // Cloud excludes only Local and local excludes only Cloud, so mixed types
                    // count as both.
                    if (IsFilterInTheCloudChecked && aProj.ExperienceType != ExperienceType.Local)
                        listCloud.Add(aProj);
                    if (IsFilterToBeDownloadedChecked)
                    {
                        if (aProj.ExperienceType == ExperienceType.Cloud || aProj.ExperienceType == ExperienceType.OldLocalNewCloud)
                            listToDl.Add(aProj);
                    }
                    if (IsFilterToBePublishedChecked)
                    {
                        if (aProj.ExperienceType == ExperienceType.Local || aProj.ExperienceType == ExperienceType.NewLocalOldCloud)
                            listToPub.Add(aProj);
                    }
                }

                // Each checked filter adds exactly one list, empty when nothing matched, and each
                // unchecked filter adds none. The count of lists therefore equals the number of
                // checked boxes.
                List<List<RecentProjectItem>> list = new List<List<RecentProjectItem>>();
                // Add only lists which checkbox has been checked.
                // If one of the list to add is empty, but its corresponding 
                // checkbox is checked, we add an empty list into allList
                if (listLocal != null && listLocal.Count() > 0)
                {
                    list.Add(listLocal);
                }
                else if (IsFilterOnThisComputerChecked)
                {
                    list.Add(new List<RecentProjectItem>());
                }
                if (listCloud != null && listCloud.Count() > 0)
                {
                    list.Add(listCloud);
                }
                else if (IsFilterInTheCloudChecked)
                {
                    list.Add(new List<RecentProjectItem>());
                }
                if (listToDl != null && listToDl.Count() > 0)
                {
                    list.Add(listToDl);
                }
                else if (IsFilterToBeDownloadedChecked)
                {
                    list.Add(new List<RecentProjectItem>());
                }
                if (listToPub != null && listToPub.Count() > 0)
                {
                    list.Add(listToPub);
                }
                else if (IsFilterToBePublishedChecked)
                {
                    list.Add(new List<RecentProjectItem>());
                }
                if (list != null && list.Count() > 0)
                {
                    // Then we hide every exp that is not in any of the receipted list
                    foreach (RecentProjectItem aProj in MyExperiencesItems)
                    {
                        // An item is hidden as soon as one list lacks it, so it stays visible only
                        // when every checked filter holds it. With "this computer" and "to be
                        // published" checked, a Local item stays visible, a Cloud item is hidden,
                        // and any checked list that is empty hides everything.
                        foreach (List<RecentProjectItem> aList in list)
                        {
                            if (!aList.Contains(aProj))
                            {
                                aProj.IsHidden = true;
                            }
                        }
                    }
                    // We re-insert My Computer
                    saveMyComputer.IsHidden = true;
                    // While any filter is active, the first entry goes back at index 0 hidden.
                    MyExperiencesItems.Insert(0, saveMyComputer);
                }
                // If no checkbox were checked, we hide every experience in My experiences
                else
                {
                    if (IsFilterOnThisComputerChecked
                       || IsFilterInTheCloudChecked
                       || IsFilterToBeDownloadedChecked
                       || IsFilterToBePublishedChecked)
                    {
                        // We hide every experiences
                        foreach (RecentProjectItem aProj in MyExperiencesItems)
                        {
                            aProj.IsHidden = true;
                        }
                        // We re-insert My Computer
                        saveMyComputer.IsHidden = true;
                        MyExperiencesItems.Insert(0, saveMyComputer);
                    }
                    else
                    {
                        // We show every experiences
                        foreach (RecentProjectItem aProj in MyExperiencesItems)
                        {
                            // This branch runs when no list was built, meaning no checkbox is
                            // checked. Every item, including the first entry re-inserted below, is
                            // shown.
                            aProj.IsHidden = false;
                        }
                        // We re-insert My Computer
                        saveMyComputer.IsHidden = false;
                        MyExperiencesItems.Insert(0, saveMyComputer);
                    }
                }
            }
        }

        #endregion
    }
}
