/*
 * Handles two flows of the startup panel: taking and releasing edit locks on shared experiences,
 * and downloading and opening template projects. Locking and unlocking go through
 * ExperienceClient. Each success sets HasToken on the matching RecentProjectItem and stores it
 * with SaveTokenToSettings, while each failure is reported and logged. A template download runs
 * from OnDownloadTemplateItemEvent through Download to an asynchronous WebClient, then to
 * OnDownloadDataCompleted, OpenTemplate, Decompress, GetIFXFile and RaiseFileOpen, and ends in
 * DisposeWebClient. Along the way these methods share m_refClient, IsDownloading, watch,
 * m_srtCurrentDownloadUrl and m_strTemplateProject. The remaining helpers build unique file and
 * folder names, read experience ids, save settings, refresh license bindings and sort the project
 * list.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Resources;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using LandeRa;
using LandeRa.Log;
using SellaNex.Common;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.IO;
using SellaNex.Licensing;
using SellaNex.MVVM.ViewModel;
using SellaNex.Network;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services.Logs;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using Microsoft.WindowsAPICodePack.Shell;

namespace SellaNex.Presentation.Common.Services.Dialogs
{
    public partial class StartupPanelVM : IFWViewModel
    {
        #region Methods

        /// <summary>
        /// Takes the edit lock for the given item; a null item does nothing. When bForceOpen is
        /// true the file is also opened after a successful lock, or after a failure with error code
        /// "4707". Any other failure only shows a dialog and leaves the file closed.
        /// </summary>
        private void LockExperience(RecentProjectItem refRecentProjectItem, bool bForceOpen = false)
        {
            if (refRecentProjectItem != null)
            {
                // A new client is built for each call and is given a logger and the sharing server
                // URL from the application configuration before it is used.
                var refExpMngr = new ExperienceClient(100);
                refExpMngr.Logger = new IFSLogger(ServicesLocator);
                refExpMngr.ServerUrl = IFWApplicationConfiguration.GetConfig().TelveFenServerConfiguration.SharingUrl;
                try
                {
                    // The final true asks for the lock. UnlockExperience makes the same call with
                    // false to release it.
                    refExpMngr.Lock("YOUR-EXPERIENCE-SERVICE-APP-ID",
                    DeviceId,
                    UserId,
                    TrueLicenseId,
                    ApplicationName,
                    Version,
                    refRecentProjectItem.ExperienceID,
                    true);
                    // The token flag is set and persisted only after Lock returns without
                    // throwing, so a failed lock leaves the stored token state unchanged.
                    refRecentProjectItem.HasToken = true;
                    SaveTokenToSettings(refRecentProjectItem, true);
                }
                catch (ExperienceException exp)
                {
                    int iErrorCode;
                    // The server error code is a string, so it is parsed for the report: "4707"
                    // reports 4707, while a non-numeric code such as "E12" reports 0.
                    ServicesLocator.Resolve<IIFSClientService>().SendReport("MC_LOCK_ERROR", int.TryParse(exp.ErrorCode, out iErrorCode) ? iErrorCode : 0, exp.ErrorMessage);
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Collaborative experience could not be locked: " + refRecentProjectItem.Filename + ". " + exp, IFWLogPriority.Low);

                    // Only error code "4707" gets the warning icon and may still open the file.
                    // Every other ExperienceException gets the error icon and no open.
                    if (exp.ErrorCode.Equals("4707"))
                    {
                        ServicesLocator.Resolve<IDialogService>().ShowMessageBox(exp.ErrorTitle,
                                                                                 exp.ErrorMessage,
                                                                                 "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/warning.png");
                        // An existing LockedDate is kept. Only an item without one gets
                        // DateTime.MinValue, so after this branch LockedDate always has a value.
                        if (!refRecentProjectItem.LockedDate.HasValue)
                        {
                            refRecentProjectItem.LockedDate = DateTime.MinValue;
                        }

                        // Here the second RaiseFileOpen argument is true, while the success path
                        // below passes false.
                        if (bForceOpen)
                        {
                            RaiseFileOpen(refRecentProjectItem.Filename, true, false, false);
                        }
                    }
                    else
                    {
                        ServicesLocator.Resolve<IDialogService>().ShowMessageBox(exp.ErrorTitle,
                                                                                 exp.ErrorMessage,
                                                                                 "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png");
                    }
                    // Returning here skips the success report, the success log entry and the
                    // forced open below.
                    return;
                }
                catch (Exception exp)
                {
                    // Any other exception gets a fixed generic message, and its report code is 0
                    // because no server error code exists.
                    ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Unable to edit project",
                                                                             "An unknown error occurred while trying to edit this experience. Please try again.",
                                                                             "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png");
                    ServicesLocator.Resolve<IIFSClientService>().SendReport("MC_LOCK_ERROR", 0, exp.Message);
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Collaborative experience could not be locked: " + refRecentProjectItem.Filename + ". " + exp, IFWLogPriority.Low);
                    return;
                }
                refExpMngr = null;
                ServicesLocator.Resolve<IIFSClientService>().SendReport("MC_LOCKED", 0, refRecentProjectItem.Filename + " by " + UserId);
                IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Collaborative experience successfully locked: " + refRecentProjectItem.Filename + ".", IFWLogPriority.Low);

                // The success path opens the file with the second argument false, unlike the
                // "4707" failure path above.
                if (bForceOpen)
                {
                    RaiseFileOpen(refRecentProjectItem.Filename, false, false, false);
                }
            }
        }

        /// <summary>
        /// Releases the lock for the first recent item with this ExperienceID, but only if the user
        /// has writing rights and the item is either shared to edit or shared by the user. The same
        /// test is in IsSharedExperienceWithWrittenAccess. Otherwise, or when the list is null or
        /// the id is empty, nothing happens.
        /// </summary>
        public void UnlockExperience(string strExperienceID)
        {
            if (LastOpenedItems != null && !string.IsNullOrEmpty(strExperienceID))
            {
                // Items with duplicate ids are not all unlocked; only the first match in
                // LastOpenedItems is used.
                var item = LastOpenedItems.Where(project => project.ExperienceID == strExperienceID).FirstOrDefault();
                if (item != null && item.HasWritingRights)
                {
                    if (item.SharedWithRights == SharedWithRights.SharedToEdit || item.IsSharedByUser)
                    {
                        var refExpMngr = new ExperienceClient(100);
                        refExpMngr.Logger = new IFSLogger(ServicesLocator);
                        refExpMngr.ServerUrl = IFWApplicationConfiguration.GetConfig().TelveFenServerConfiguration.SharingUrl;
                        try
                        {
                            // Passing false asks the server to release the lock that
                            // LockExperience took with true.
                            refExpMngr.Lock("YOUR-EXPERIENCE-SERVICE-APP-ID",
                            DeviceId,
                            UserId,
                            TrueLicenseId,
                            ApplicationName,
                            Version,
                            item.ExperienceID,
                            false);
                            item.HasToken = false;
                            SaveTokenToSettings(item, false);
                        }
                        catch (ExperienceException exp)
                        {
                            // Unlock failures are reported and logged but, unlike lock failures,
                            // show no dialog, so the caller is not told and HasToken stays
                            // unchanged.
                            int iErrorCode;
                            ServicesLocator.Resolve<IIFSClientService>().SendReport("MC_UNLOCK_ERROR", int.TryParse(exp.ErrorCode, out iErrorCode) ? iErrorCode : 0, exp.ErrorMessage);
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Collaborative experience could not be unlocked: " + item.Filename + ". " + exp, IFWLogPriority.Low);
                            return;
                        }
                        catch (Exception exp)
                        {
                            ServicesLocator.Resolve<IIFSClientService>().SendReport("MC_UNLOCK_ERROR", 0, exp.Message);
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Collaborative experience could not be unlocked: " + item.Filename + ". " + exp, IFWLogPriority.Low);
                            return;
                        }
                        refExpMngr = null;
                        ServicesLocator.Resolve<IIFSClientService>().SendReport("MC_UNLOCKED", 0, item.Filename + " by " + UserId);
                        IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Collaborative experience successfully unlocked: " + item.Filename + ".", IFWLogPriority.Low);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only for the first recent item with this id when it has writing rights and
        /// is shared by the user or shared to edit. A null list, an empty id or no match all return
        /// false.
        /// </summary>
        public bool IsSharedExperienceWithWrittenAccess(string strExperienceID)
        {
            if (LastOpenedItems != null && !string.IsNullOrEmpty(strExperienceID))
            {
                var item = LastOpenedItems.Where(project => project.ExperienceID == strExperienceID).FirstOrDefault();
                if (item != null && item.HasWritingRights)
                {
                    if (item.IsSharedByUser || item.SharedWithRights == SharedWithRights.SharedToEdit)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The method has side effects: it replaces LastOpenedItems with a new collection and
        /// refills it before the lookup. Bindings that hold the old collection instance keep the
        /// old one.
        /// </summary>
        public bool IsNewLocalOldCloud(string strExperienceID, string strFilePath)
        {
            // Shared experiences are fetched before InsertMyExperiences rebuilds the list, so the
            // lookup below sees fresh data.
            ExperiencesOnMC = RetrieveSharedExperiences();
            LastOpenedItems = new IFWObservableCollection<RecentProjectItem>();
            InsertMyExperiences();
            if (LastOpenedItems != null && !string.IsNullOrEmpty(strExperienceID))
            {
                var item = LastOpenedItems.Where(project => project.ExperienceID == strExperienceID).FirstOrDefault();
                if (item != null && item.ExperienceType == ExperienceType.NewLocalOldCloud)
                {
                    // A NewLocalOldCloud item returns false when the user has no token and either
                    // shares it with writing rights or owns the collaborative experience. Every
                    // other NewLocalOldCloud item returns true, and any other type or no match
                    // returns false.
                    if ((item.IsSharedByUser && item.HasWritingRights && !item.HasToken) ||
                        (item.IsOwnerOfCollaborativeXP && !item.HasToken))
                    {
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Starts a download for the clicked template unless one is already running. A second click
        /// during a download is ignored.
        /// </summary>
        protected void OnDownloadTemplateItemEvent(object sender, IFWGenericEventArgs<TemplateItem> e)
        {
            if (e.Param != null && !IsDownloading)
                Download(e.Param.Link);
            // The selection is cleared in every case, so the same template can be picked again
            // later.
            SelectedTemplateItem = null;
        }

        /// <summary>
        /// Cancels the running download, if any, and always returns the panel to its idle state.
        /// NotifyDownloadFinished is called with a null error, so a cancelled template shows no
        /// error message.
        /// </summary>
        protected void OnCancelDownloadEvent(object sender, IFWGenericEventArgs<string> e)
        {
            CurrentCursor = Cursors.Wait;

            // The elapsed time is read after DisposeWebClient has stopped the stopwatch, so the
            // report gets the duration up to the cancel.
            if (IsDownloading)
            {
                DisposeWebClient();
                ServicesLocator.Resolve<IIFSClientService>().SendReport("TMPLT_CANCELED", (int)watch.ElapsedMilliseconds, Path.GetFileName(m_srtCurrentDownloadUrl));
            }

            IsEnabled = true;
            NotifyDownloadFinished(m_srtCurrentDownloadUrl, null);

            CurrentCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Settings.Upgrade copies user settings from a previous application version. The
        /// UpdateSettings flag is cleared in memory only; SaveSettings must be called afterwards to
        /// persist both.
        /// </summary>
        private void UpgradeSettings()
        {
            try
            {
                Presentation.Common.Properties.Settings.Default.Upgrade();
                Presentation.Common.Properties.Settings.Default.UpdateSettings = false;
            }
            catch (Exception exp)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "An error has occured while trying to upgrade user settings" + exp.StackTrace, IFWLogPriority.Low);
            }
        }

        /// <summary>
        /// A failed save is only logged, with the stack trace appended to the message, and the
        /// settings stay unsaved without the caller being told.
        /// </summary>
        protected void SaveSettings()
        {
            try
            {
                Presentation.Common.Properties.Settings.Default.Save();
            }
            catch (Exception exp)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "An error has occured while trying to save user settings" + exp.StackTrace, IFWLogPriority.Low);
            }
        }

        /// <summary>
        /// Loads the template and samples.
        /// </summary>
        private void LoadTemplateAndSamples()
        {
            // The template list is read straight from TEMPLATES_URL and deserialized into
            // TemplateCollection. Any failure while reading or parsing leaves TemplateItems
            // unchanged and marks the panel offline.
            try
            {
                XmlDocument refXmlDocNotesMessages = new XmlDocument();
                // DTDs in the fetched document are ignored and not processed while it loads.
                XmlReaderSettings refReaderSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore };
                using (XmlReader refReader = XmlReader.Create(TEMPLATES_URL, refReaderSettings))
                {
                    refXmlDocNotesMessages.Load(refReader);
                }

                IFWXmlSerializer xmlSerializer = new IFWXmlSerializer();
                this.TemplateItems = xmlSerializer.Deserialize<TemplateCollection>(refXmlDocNotesMessages.InnerXml);
            }
            catch (Exception)
            {
                // Every exception, not just network errors, ends in this branch, so a malformed
                // document also sets IsOnline to false.
                IsOnline = false;
            }
        }

        /// <summary>
        /// Ends the current download: it stops timing, cancels the client and detaches both
        /// handlers, then drops the client. Callers must check IsDownloading first, because
        /// m_refClient is null once this has run.
        /// </summary>
        protected void DisposeWebClient()
        {
            watch.Stop();

            // Handlers are removed after CancelAsync, and the reference is nulled, so a later
            // Download builds a fresh WebClient.
            m_refClient.CancelAsync();
            m_refClient.DownloadProgressChanged -= OnDownloadProgressChanged;
            m_refClient.DownloadFileCompleted -= OnDownloadDataCompleted;
            m_refClient = null;

            IsDownloading = false;
        }

        /// <summary>
        /// Runs when WebClient finishes, fails or is cancelled. The tile is reset first, showing
        /// the error text when e.Error is set, and only then does the method branch.
        /// </summary>
        private void OnDownloadDataCompleted(object sender, AsyncCompletedEventArgs e)
        {
            watch.Stop();

            IsEnabled = true;
            NotifyDownloadFinished(m_srtCurrentDownloadUrl, e.Error);
            if (e.Error != null)
            {
                if (this.ServicesLocator != null)
                {
                    ServicesLocator.Resolve<IIFSClientService>().SendReport("TMPLT_ERROR", 0, e.Error.Message);
                }
                // After an error the client is disposed only if it still counts as running; a
                // cancel through OnCancelDownloadEvent may already have disposed it.
                if (IsDownloading)
                {
                    DisposeWebClient();
                }
            }
            else
            {
                // On success OpenTemplate extracts and opens the file and finally calls
                // DisposeWebClient, which stops the stopwatch; the report below then reads the
                // stopped elapsed time.
                OpenTemplate();

                if (this.ServicesLocator != null)
                {
                    ServicesLocator.Resolve<IIFSClientService>().SendReport("TMPLT_OK", (int)watch.ElapsedMilliseconds, Path.GetFileName(m_srtCurrentDownloadUrl));
                }
            }
            // Asks WPF to re-query the CanExecute state of commands, because IsDownloading and
            // IsEnabled may have changed.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Copies the percentage into the TemplateItem whose Link matches the current URL. Nothing
        /// is written and no command re-query happens when the value has not changed, so repeated
        /// events with the same percentage cost little.
        /// </summary>
        protected void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(m_srtCurrentDownloadUrl) && TemplateItems != null)
            {
                TemplateItem project = TemplateItems.Items.Where(item => item.Link == m_srtCurrentDownloadUrl).FirstOrDefault();
                if (project != null && project.Progress != e.ProgressPercentage)
                {
                    project.Progress = e.ProgressPercentage;
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        /// <summary>
        /// Starts an asynchronous download of one template file into the session temp folder under
        /// a unique name. The call returns at once, and completion arrives in
        /// OnDownloadDataCompleted.
        /// </summary>
        private void Download(string url)
        {
            try
            {
                // Only one download can run at a time; a call made while one is active does
                // nothing.
                if (!IsDownloading)
                {
                    this.IsEnabled = false;
                    NotifyDownloadStarted(url);
                    this.m_srtCurrentDownloadUrl = url;
                    // For a URL ending in "tpl.zip" the target is "<session
                    // temp>\Download\tpl.zip", or "tpl_1.zip", "tpl_2.zip" and so on if earlier
                    // downloads left files.
                    var tempFolder = Path.Combine(IFWFileHelper.GetSessionTempDirectory("Download"));
                    // create temp folder if it's not exist
                    if (!Directory.Exists(tempFolder))
                    {
                        Directory.CreateDirectory(tempFolder);
                    }

                    var tempFile = Path.Combine(tempFolder, Path.GetFileName(url));

                    // create a new file path each time user download a template
                    this.m_strTemplateProject = GetUniqueFileName(tempFile);

                    this.m_refClient = new WebClient();
                    m_refClient.DownloadProgressChanged += OnDownloadProgressChanged;
                    m_refClient.DownloadFileCompleted += OnDownloadDataCompleted;
                    m_refClient.DownloadFileAsync(new Uri(url), this.m_strTemplateProject);
                    // The downloading flag is set only after DownloadFileAsync returns. If the
                    // start throws, the flag stays false and the catch blocks re-enable the panel.
                    IsDownloading = true;
                    // Reset before Start, so the reported time covers only this download and not
                    // any earlier one.
                    watch.Reset();
                    watch.Start();
                }
            }
            catch (IOException exp)
            {
                // Every IOException gets the disk-space message, whatever its cause. Other
                // exceptions get the generic download error below.
                this.IsEnabled = true;
                NotifyDownloadFinished(url, exp);
                ServicesLocator.Resolve<IDialogService>().ShowMessageBox(this.m_strApllicationName,
                                                                         "There is not enough space on the disk, Please free up space on your hard drive and try again",
                                                                         "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png");
            }
            catch (Exception exp)
            {
                this.IsEnabled = true;
                NotifyDownloadFinished(url, exp);
                ServicesLocator.Resolve<IDialogService>().ShowMessageBox(this.m_strApllicationName,
                                                                         "Error occured while downloading. Please try again",
                                                                         "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png");
            }
        }

        /// <summary>
        /// Marks the template whose Link equals the URL as loading and disables every other tile,
        /// so only one can be acted on during a download. If no item matches, no tile changes.
        /// </summary>
        protected void NotifyDownloadStarted(string strUrl)
        {
            if (!string.IsNullOrEmpty(strUrl) && TemplateItems != null)
            {
                TemplateItem project = TemplateItems.Items.Where(item => item.Link == strUrl).FirstOrDefault();
                if (project != null)
                {
                    project.ErrorMessage = "";
                    project.IsEnabled = true;
                    project.IsLoading = true;
                    // Items are compared by reference, so only the matched instance stays enabled.
                    foreach (TemplateItem refItemProject in TemplateItems.Items)
                    {
                        if (refItemProject != project)
                        {
                            refItemProject.IsEnabled = false;
                            refItemProject.IsLoading = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets the tile for the URL: the error message is set or cleared according to whether an
        /// exception is given, loading stops and progress returns to 0. All tiles are then enabled
        /// again, but only if a matching item exists.
        /// </summary>
        protected void NotifyDownloadFinished(string strUrl, Exception refEexception)
        {
            if (!string.IsNullOrEmpty(strUrl) && TemplateItems != null)
            {
                TemplateItem project = TemplateItems.Items.Where(item => item.Link == strUrl).FirstOrDefault();
                if (project != null)
                {
                    if (refEexception != null)
                    {
                        project.ErrorMessage = DOWNLOAD_ERROR_MESSAGE;
                    }
                    else
                    {
                        project.ErrorMessage = "";
                    }
                    project.IsLoading = false;
                    project.Progress = 0;
                    foreach (TemplateItem refItemProject in TemplateItems.Items)
                    {
                        refItemProject.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the path unchanged when no file exists there. Otherwise it appends a counter to
        /// the name before the extension: "C:\d\a.zip" becomes "C:\d\a_1.zip", then "C:\d\a_2.zip",
        /// until a free name is found.
        /// </summary>
        protected string GetUniqueFileName(string path)
        {
            string folder = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path));
            string extension = Path.GetExtension(path);

            int counter = 1;

            // Only files are tested here; the counter keeps rising until File.Exists returns
            // false.
            while (File.Exists(path))
            {
                path = Path.Combine(folder + "_" + counter + extension);
                counter++;
            }
            return path;
        }

        /// <summary>
        /// Looks for a free folder name, starting with path itself and then trying path_1, path_2
        /// and so on. A taken folder is reused when it holds an .ifx file whose id equals
        /// strExperienceId and it can be moved to the recycle bin.
        /// </summary>
        protected string GetUniqueFolderNameAndAttemptToDeleteOthers(string path, string strExperienceId)
        {
            string folder = path;

            int counter = 1;
            string strIFX;
            while (Directory.Exists(path))
            {
                // The first .ifx file found in the folder, searching subfolders too, decides
                // whether this folder belongs to the same experience.
                strIFX = GetIFXFile(path, "");

                if (!string.IsNullOrEmpty(strExperienceId)
                    && File.Exists(strIFX)
                    && string.Equals(GetIFXId(strIFX), strExperienceId, StringComparison.InvariantCulture))
                {
                    try
                    {
                        // A whole folder moved to the recycle bin frees the name, so the loop ends
                        // and returns this path. If that move fails, moving the contents first is
                        // tried. If both fail or throw, the next counter name is tried.
                        if (IFWFileHelper.MoveDirectoryToRecycleBin(path))
                        {
                            break;
                        }
                        if (IFWFileHelper.MoveDirectoryContentsFirstToRecycleBin(path))
                        {
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Could not remove experience: " + path + " . " + ex.StackTrace, IFWLogPriority.Low);
                    }
                }
                // With the counter the name becomes "X_1", "X_2" and so on, where X is the
                // original path and not the previous candidate.
                path = Path.Combine(folder + "_" + counter);
                counter++;
            }
            return path;
        }

        /// <summary>
        /// Reads only the first three lines of the file and returns the value of the first Id="..."
        /// attribute found there. A missing file, no match, an empty value or any read error
        /// returns an empty string.
        /// </summary>
        protected string GetIFXId(string strFilePath)
        {
            if (File.Exists(strFilePath))
            {
                try
                {
                    using (var streamReader = new StreamReader(strFilePath))
                    {
                        string strLine1 = streamReader.ReadLine();
                        string strLine2 = streamReader.ReadLine();
                        string strLine3 = streamReader.ReadLine();

                        string strIdLine = string.Empty;
                        if (!string.IsNullOrEmpty(strLine1) && strLine1.Contains("Id=\""))
                        {
                            strIdLine = strLine1;
                        }
                        else if (!string.IsNullOrEmpty(strLine2) && strLine2.Contains("Id=\""))
                        {
                            strIdLine = strLine2;
                        }
                        else if (!string.IsNullOrEmpty(strLine3) && strLine3.Contains("Id=\""))
                        {
                            strIdLine = strLine3;
                        }

                        if (!string.IsNullOrEmpty(strIdLine))
                        {
                            // Starting from the match, splitting on quotes puts the value at index
                            // 1. For example, Id="abc" Name="n"> splits into Id=, abc, Name=, n, >
                            // and yields "abc".
                            var strFromId = strIdLine.Substring(strIdLine.IndexOf("Id=\""));
                            var idParts = strFromId.Split('\"');

                            string strExpId = string.Empty;
                            // For Id="" the part at index 1 is empty, so an empty string is
                            // returned.
                            if (!string.IsNullOrEmpty(idParts[1]))
                            {
                                strExpId = idParts[1];
                            }
                            return strExpId;
                        }
                        else
                            return string.Empty;
                    }
                }
                catch
                {
                    return string.Empty;
                }
            }
            else
                return string.Empty;
        }

        #region Compression

        /// <summary>
        /// Extracts every zip entry into TargetPath. Before each extraction it checks that the
        /// entry's full path resolves inside the target folder, and throws InvalidDataException
        /// otherwise.
        /// </summary>
        private void Decompress(string ZipFilePath, string TargetPath)
        {
            string strBasePath = Path.GetFullPath(TargetPath);
            // The trailing separator makes the prefix test exact: with target "C:\t\a", an entry
            // resolving to "C:\t\ab\x" does not start with "C:\t\a\" and is rejected.
            string strBasePrefix = strBasePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? strBasePath : strBasePath + Path.DirectorySeparatorChar;
            using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(ZipFilePath))
            {
                foreach (Ionic.Zip.ZipEntry e in zip)
                {
                    string strEntryPath = Path.GetFullPath(Path.Combine(strBasePath, e.FileName));
                    // An entry named "..\x.txt" under "C:\t\a" resolves to "C:\t\x.txt" and
                    // throws. Entries extracted before it stay on disk, because the check runs
                    // entry by entry.
                    if (!strEntryPath.StartsWith(strBasePrefix, StringComparison.OrdinalIgnoreCase)
                        && !string.Equals(strEntryPath, strBasePath, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new InvalidDataException("Archive entry is outside of the target folder: " + e.FileName);
                    }
                    e.Extract(TargetPath);
                }
            }
        }

        #endregion

        /// <summary>
        /// Finds an .ifx file under sourceFolder. With no name given, the first .ifx in the folder
        /// itself is returned; with a name, the file name must match exactly. Subfolders are
        /// searched only when the folder itself has no match. Errors are logged and give an empty
        /// string.
        /// </summary>
        private string GetIFXFile(string sourceFolder, string strIFXName = "")
        {
            try
            {
                string[] files = Directory.GetFiles(sourceFolder);
                foreach (string file in files)
                {
                    // The extension comparison is case-sensitive, so a file ending in ".IFX" is
                    // not found.
                    if (Path.GetExtension(file) == ".ifx")
                    {
                        if (!string.IsNullOrEmpty(strIFXName))
                        {
                            if (Path.GetFileName(file) == strIFXName)
                            {
                                return file;
                            }
                        }
                        else
                        {
                            return file;
                        }
                    }
                }
                string strIFXFolder = "";
                string[] folders = Directory.GetDirectories(sourceFolder);
                // The loop does not stop at the first hit, so when several subfolders contain a
                // match, the result from the last one in enumeration order is returned.
                foreach (string folder in folders)
                {
                    if (!string.IsNullOrEmpty(GetIFXFile(folder, strIFXName)))
                    {
                        strIFXFolder = GetIFXFile(folder, strIFXName);
                    }
                }
                return strIFXFolder;
            }
            catch (Exception e)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, e.Message, e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Copies the folder tree recursively, creating folders as needed. An access error shows
        /// the Error_725 dialog and returns normally, so a parent call carries on with its
        /// remaining subfolders; other exceptions are not caught here.
        /// </summary>
        public void CopyFolder(string sourceFolder, string destFolder)
        {
            try
            {
                if (!Directory.Exists(destFolder))
                    Directory.CreateDirectory(destFolder);

                string[] files = Directory.GetFiles(sourceFolder);
                foreach (string file in files)
                {
                    string name = Path.GetFileName(file);
                    string dest = Path.Combine(destFolder, name);
                    // File.Copy does not overwrite, so a file that already exists at the
                    // destination throws IOException, which this method does not catch.
                    File.Copy(file, dest);
                }

                string[] folders = Directory.GetDirectories(sourceFolder);
                foreach (string folder in folders)
                {
                    string name = Path.GetFileName(folder);
                    string dest = Path.Combine(destFolder, name);
                    CopyFolder(folder, dest);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                ServicesLocator.Resolve<IDialogService>().ShowMessageBox(ErrorRessourcesHelper.GetTitle(OpenProjectReturnCode.Error_725, ErrorRessourcesHelper.ApplicationEnum.Composer),
                                                                         ErrorRessourcesHelper.GetMessage(OpenProjectReturnCode.Error_725, ErrorRessourcesHelper.ApplicationEnum.Composer),
                                                                         "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                                                                         new MessageBoxDetails() { ErrorCode = OpenProjectReturnCode.Error_725.ToString(), Exception = ex, ProjectFilePath = null, ProjectEditionLevel = null });
            }
        }

        /// <summary>
        /// Extracts the downloaded zip next to it and opens the first .ifx inside. The web client
        /// is disposed at the end whether opening succeeded or failed.
        /// </summary>
        private void OpenTemplate()
        {
            string to = System.IO.Path.GetDirectoryName(m_strTemplateProject);
            string dir = System.IO.Path.GetFileNameWithoutExtension(m_strTemplateProject);
            // For "C:\tmp\Download\tpl.zip" the target becomes "C:\tmp\Download\tpl", and
            // GetUniqueFileName adds "_1" and so on if a file of that name exists.
            string targetPath = this.GetUniqueFileName(System.IO.Path.Combine(to, dir));
            try
            {
                this.Decompress(m_strTemplateProject, targetPath);
                if (System.IO.Directory.Exists(targetPath))
                {
                    // The fourth RaiseFileOpen argument is true only on this template path, while
                    // the lock paths pass false. The completion event is raised after the open
                    // request.
                    this.RaiseFileOpen(GetIFXFile(targetPath), false, false, true);
                    this.RaiseTemplateSampleDownloadCompleted(null);
                }
                else
                {
                    ServicesLocator.Resolve<IDialogService>().ShowMessageBox(this.m_strApllicationName,
                                                                        DOWNLOAD_ERROR_MESSAGE,
                                                                        "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png");
                }
            }
            catch (Exception exp)
            {
                ServicesLocator.Resolve<IDialogService>().ShowMessageBox(this.m_strApllicationName,
                                                                        DECOMPRESS_ERROR_MESSAGE,
                                                                        "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png");
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, exp.Message, exp);
            }
            // This runs on success, on extraction failure and when the target folder is missing,
            // so IsDownloading is always false when the method returns.
            DisposeWebClient();
        }

        /// <summary>
        /// Queues RefreshLicense on the application dispatcher so that the property-change
        /// notifications run on the UI thread. If there is no current application or dispatcher, no
        /// refresh happens.
        /// </summary>
        protected void OnLicenseInfosChanged(object sender, EventArgs e)
        {
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(this.RefreshLicense));
            }
        }

        /// <summary>
        /// Raises change notifications for the eight license-related properties, so bindings read
        /// them again, and then raises the license-changed event. Overrides can add more
        /// properties.
        /// </summary>
        protected virtual void RefreshLicense()
        {
            NotifyPropertyChanged("LicenseId");
            NotifyPropertyChanged("LicenseStatus");
            NotifyPropertyChanged("LicenseErrorCode");
            NotifyPropertyChanged("LicenseErrorTitle");
            NotifyPropertyChanged("LicenseErrorCodeDescription");
            NotifyPropertyChanged("RemainingTrial");
            NotifyPropertyChanged("CustomerEmail");
            NotifyPropertyChanged("EditionLevel");

            RaiseLicenseChanged(null);
        }

        /// <summary>
        /// The first element of LastOpenedItems is always treated as the plus button. It is taken
        /// out, the rest is sorted into a new collection, and it is put back at index 0. For
        /// example, [Plus, C newest, A oldest] sorts by name to [Plus, A, C] and by date to [Plus,
        /// C, A].
        /// </summary>
        private void SortProjects(bool isAlphabeticallySorted)
        {
            if (LastOpenedItems != null && LastOpenedItems.Count() > 0)
            {
                // Get the first element (the Plus Button) for reinserting it at the end
                RecentProjectItem plusButtonProject = LastOpenedItems[0];

                LastOpenedItems.RemoveAt(0);

                if (isAlphabeticallySorted)
                    LastOpenedItems = new IFWObservableCollection<RecentProjectItem>(LastOpenedItems.OrderBy(project => project.Name));
                else
                    LastOpenedItems = new IFWObservableCollection<RecentProjectItem>(LastOpenedItems.OrderByDescending(project => project.LastModified));

                //reinserting the plus Button
                LastOpenedItems.Insert(0, plusButtonProject);
            }

            // Marketplace projects are sorted every time, even when LastOpenedItems is null or
            // empty.
            SortMarketPlaceProjects(this.MarketPlaceSorting);
        }

        #endregion
    }

}
