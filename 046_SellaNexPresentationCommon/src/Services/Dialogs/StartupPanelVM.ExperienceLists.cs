/*
 * Builds the start panel's experience lists by merging the user's saved history in the application
 * settings with the experiences the server reports in ExperiencesOnMC, then keeps both in step.
 * InsertMyExperiences reloads settings, moves older stored formats into a per-user dictionary
 * keyed by UserId, and classifies each stored entry by whether a local file exists and whether the
 * server also lists it. It fills LastOpenedItems, prunes stale entries, records server-only
 * experiences and saves. PopulateSettingsFromXPData and RetrieveXPDataFromSettings copy state
 * between a stored ExperienceInfos and a RecentProjectItem in the two directions. The item-added
 * and item-removed handlers wire each item's events and route it into the market, shared-with-me
 * or my-experiences collection on the UI thread.
 */
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using System.ServiceModel;
using System.Windows;
using SellaNex.Presentation.Common.Properties;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces.Logger;
using System.Web;
using LandeRa;

using Microsoft.WindowsAPICodePack;
using Microsoft.WindowsAPICodePack.Shell;

namespace SellaNex.Presentation.Common.Services.Dialogs
{
    public partial class StartupPanelVM : IFWViewModel
    {
        #region Methods

        /// <summary>
        /// First, insert the experiences my user opens into the lists.
        /// Then, complete the lists with the experiences of the user settings file that are not opened.
        /// </summary>
        private void InsertMyExperiences()
        {
            // Reload re-reads the persisted user settings before anything is read from them; if it
            // throws, the failure is only logged and the values already in memory are used.
            try
            {
                Properties.Settings.Default.Reload();
            }
            catch (Exception e)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Could not retrieve the latest version of the user.config file " + e, IFWLogPriority.High);
            }

            // Offline, the server list is replaced by an empty collection, so no stored entry
            // finds a server match and every entry goes through the local-file or offline branches
            // below.
            if (!IsOnline)
            {
                ExperiencesOnMC = new IFWObservableCollection<RecentProjectItem>();
            }

            // Make a copy of the experiences opened by the user so that the algorithm gets the state of the experiences
            // when the list was displayed initially.
            IFWObservableCollection<RecentProjectItem> copyExperiencesOnMC = new IFWObservableCollection<RecentProjectItem>(ExperiencesOnMC);

            // We use a temporary list, because we cannot modify the experiences list when we iterate on it
            List<ExperienceInfos> oldExperiencesToRemove = new List<ExperienceInfos>();

            #region Populate lists of experiences

            // Get the Settings file
            // If that user has never logged in and never opened an experience, initialize the Dictionary in the settings file
            if (Properties.Settings.Default.UpdateSettings)
            {
                // When UpdateSettings is set, UpgradeSettings runs and the result is saved before
                // the history is read.
                UpgradeSettings();
                SaveSettings();
            }

            // Ends up as the current user's stored history: taken from a legacy list, from the
            // per-user dictionary, or created empty.
            ExperienceInfosCollection experiencesList = null;

            // Import experiences history of the user into the main list
            if (Properties.Settings.Default.ExperienceInfosByUser == null)
            {
                // No per-user dictionary yet: one is created and the current user's history is
                // seeded from the older storage formats.
                Properties.Settings.Default.ExperienceInfosByUser = new ExperienceInfosDictionary();

                if (Properties.Settings.Default.ExperienceInfosList != null)
                {
                    // The older flat list becomes this user's history and is cleared in settings,
                    // so the move happens only once.
                    experiencesList = Properties.Settings.Default.ExperienceInfosList;
                    Properties.Settings.Default.ExperienceInfosList = null;
                }
                else // user has never logged in, has a brand new Settings file and never opened an experience
                {
                    experiencesList = new ExperienceInfosCollection();
                }

                // The collection is registered before the import, so entries that
                // ImportProjectsFromOldList appends land directly in the stored dictionary.
                Properties.Settings.Default.ExperienceInfosByUser[UserId] = experiencesList;
                ImportProjectsFromOldList(experiencesList);
            }
            // Get the experiences history into the main list
            else if (!Properties.Settings.Default.ExperienceInfosByUser.TryGetValue(UserId, out experiencesList))
            {
                experiencesList = new ExperienceInfosCollection();
                Properties.Settings.Default.ExperienceInfosByUser[UserId] = experiencesList;
            }            
            

            // Insert the experiences the user has opened
            foreach (var experienceInSettings in experiencesList)
            {
                // First server item with the same ExperienceID, or null when the server does not
                // list this experience.
                RecentProjectItem matchingOpenedProject =
                    copyExperiencesOnMC.Where(item => item.ExperienceID == experienceInSettings.ExperienceID).
                        FirstOrDefault();

                // The stored path must be a local path (not starting with "http") and the file
                // must exist on disk for the experience to be rebuilt from the local file.
                if (!experienceInSettings.ExperiencePath.StartsWith("http") &&
                    File.Exists(experienceInSettings.ExperiencePath))
                {
                    RecentProjectItem project = null;
                    // The item type follows the server match, so with no match, or a non-market
                    // match, a plain RecentProjectItem is built.
                    if (matchingOpenedProject is MarketPlaceItem)
                    {
                        project = new MarketPlaceItem(experienceInSettings.ExperienceID, experienceInSettings.ExperiencePath, IsOnline);
                    }
                    else
                    {
                        project = new RecentProjectItem(experienceInSettings.ExperienceID, experienceInSettings.ExperiencePath, IsOnline);
                    }
                    
                    // update project
                    if (matchingOpenedProject != null && !string.IsNullOrEmpty(matchingOpenedProject.ExperienceID))
                    {
                        // The local file's dates are kept aside because GetValuesFromProject
                        // copies the server item's values, which would otherwise replace them.
                        DateTime local = project.LastModified;
                        DateTime lastOpenedLocal = project.LastOpened;
                        project.GetValuesFromProject(matchingOpenedProject);
                        project.LastModified = local;
                        project.LastOpened = lastOpenedLocal;
                        project.StorageName = matchingOpenedProject.StorageName;
                        // Default state when the experience is both on disk and on the server; the
                        // checks below may change it.
                        project.ExperienceType = ExperienceType.LocalCloud;

                        // Positive means the server copy is newer. Example: server 10:00:30, local
                        // file 10:00:00 gives 30, so OldLocalNewCloud; the reverse gives -30. The
                        // int cast truncates, so differences under one second count as equal and
                        // keep LocalCloud.
                        int secondsBetweenLastModis = (int)(matchingOpenedProject.LastModified - local).TotalSeconds;

                        if (secondsBetweenLastModis > 0) 
                        {
                            project.ExperienceType = ExperienceType.OldLocalNewCloud;
                        } 
                        else if (secondsBetweenLastModis < 0) 
                        {
                            // A newer local copy is flagged NewLocalOldCloud only when the user
                            // owns the experience or has writing rights on it.
                            if (!project.IsSharedByUser || (project.IsSharedByUser && project.HasWritingRights))
                            {
                                project.ExperienceType = ExperienceType.NewLocalOldCloud;
                            }
                        }

                        // These two file checks run after the date comparison and override its
                        // result with Cloud when either the ifx2 format is met and the item is not
                        // play-only, or the format is not ifx2 and the item is play-only.
                        if (File.Exists(project.Filename) && IfxHelper.IsIfx2(project.Filename) && !project.IsPlayOnly)
                        {
                            project.ExperienceType = ExperienceType.Cloud;
                        }

                        if (File.Exists(project.Filename) && !IfxHelper.IsIfx2(project.Filename) && project.IsPlayOnly)
                        {
                            project.ExperienceType = ExperienceType.Cloud;
                        }

                        // The matched server item is consumed so the server-only pass after the
                        // loop does not add it a second time.
                        copyExperiencesOnMC.Remove(matchingOpenedProject);

                        // reset Window settings to what was saved in Settings
                        PopulateSettingsFromXPData(experienceInSettings, project);
                    }
                    else if (IsOnline)
                    {
                        // Online but not on the server: a local-only experience, except that an
                        // Unavailable state is kept.
                        if (project.ExperienceType != ExperienceType.Unavailable)
                        {
                            project.ExperienceType = ExperienceType.Local;
                        }

                        // Stored access rights map to flags: Play gives play-only and shared, Read
                        // gives shared, anything else gives writing rights.
                        if (experienceInSettings.AccessType == AccessRights.Play)
                        {
                            project.IsPlayOnly = true;
                            project.IsSharedByUser = true;
                        }
                        else if (experienceInSettings.AccessType == AccessRights.Read)
                        {
                            project.IsSharedByUser = true;
                        }
                        else
                        {
                            project.HasWritingRights = true;
                        }

                        project.HasToken = false;
                        project.SharedWithRights = SharedWithRights.None;
                        project.LockedByName = experienceInSettings.LockedByName;
                        // The stored owner flag sets IsSharedByUser last, after the access mapping
                        // above.
                        project.IsSharedByUser = !experienceInSettings.IsOwner;
                        
                        // reset Window settings to what was saved in Settings
                        project.LastOpened = experienceInSettings.LastOpened;
                        project.IsCreateMyXP = experienceInSettings.IsCreateMyXP;
                        PopulateSettingsFromXPData(experienceInSettings, project);
                    }
                    else // IsOffline
                    {
                        // retrieve project data from Settings only
                        project = RetrieveXPDataFromSettings(experienceInSettings);
                    }
                    // The local-file branches all reach this point, so each such stored entry
                    // yields exactly one item.
                    LastOpenedItems.Add(project);
                }
                else if (matchingOpenedProject != null && !string.IsNullOrEmpty(matchingOpenedProject.ExperienceID))
                {
                    // No usable local file but the server lists it: the server item is checked for
                    // availability and shown as it is.
                    SetAvailability(matchingOpenedProject);
                    
                    LastOpenedItems.Add(matchingOpenedProject);
                    copyExperiencesOnMC.Remove(matchingOpenedProject);

                    // reset experience Window settings to what was saved in Settings
                    PopulateSettingsFromXPData(experienceInSettings, matchingOpenedProject);
                }
                else if (IsOnline)
                {
                    // Online, with no local file and no server match, an entry is pruned only once
                    // the history holds 12 or more entries. Example: 12 entries and last opened 31
                    // days ago gives removal; with 11 entries nothing is pruned.
                    if (experiencesList.Count() >= 12)
                    {
                        int days = (DateTime.UtcNow - experienceInSettings.LastOpened).Days;

                        if (days > 30)
                        {
                            oldExperiencesToRemove.Add(experienceInSettings);
                        }	
                    }
                }
                else // IsOffline and XP is on cloud only and not opened
                {
                    // Offline, with no local file and no server copy, the item is still shown from
                    // stored data, with its modification date taken from the stored entry.
                    var project = new RecentProjectItem(experienceInSettings.ExperienceID, 
                        experienceInSettings.ExperiencePath, IsOnline);

                    // reset project Window settings to what was saved in Settings
                    project = RetrieveXPDataFromSettings(experienceInSettings);
                    project.LastModified = experienceInSettings.LastModificationDate;

                    LastOpenedItems.Add(project);
                }
            }

            // Delete experiences that haven't been opened for 30 days
            foreach (var experience in oldExperiencesToRemove) 
            {
                // Pruning runs after the loop has finished iterating over experiencesList.
                experiencesList.Remove(experience);
            }

            // insert new cloud experiences
            foreach (var project in copyExperiencesOnMC)
            {
                // Server experiences with no stored entry are checked for availability, shown, and
                // recorded in the history below.
                SetAvailability(project);
                
                LastOpenedItems.Add(project);

                var matchingExperience = experiencesList.Where(infos => infos.ExperienceID == project.ExperienceID).
                    FirstOrDefault();
                // Only an ExperienceID not yet in the history gets a new entry.
                if (matchingExperience == null)
                {
                    if (project is MarketPlaceItem)
                    {
                        var marketProject = project as MarketPlaceItem;
                        // Market items also store their market fields (free, purchased, rank,
                        // dates, watermark, market, seller, price) so they can be rebuilt offline
                        // by RetrieveXPDataFromSettings.
                        experiencesList.Add(new ExperienceInfos(marketProject.ExperienceID, marketProject.Filename, marketProject.LastOpened,
                            marketProject.ExperienceType, GetAccessType(marketProject),
                            marketProject.HasToken, !marketProject.IsSharedByUser, marketProject.SharedWithRights, marketProject.SharedByNameText,
                            marketProject.SharedDescription, marketProject.LastModified, marketProject.LockedByName, marketProject.ExperienceStatus, 
                            marketProject.IsCreateMyXP, marketProject.Platform, marketProject.IsFree, marketProject.IsPurchased, marketProject.Rank,
                            marketProject.CreationDate, marketProject.LastUpdateDate, marketProject.Watermark, marketProject.MarketName,
                            marketProject.SellerName, marketProject.Price));
                    }
                    else
                    {
                        experiencesList.Add(new ExperienceInfos(project.ExperienceID, project.Filename, project.LastOpened,
                            project.ExperienceType, GetAccessType(project), project.HasToken, !project.IsSharedByUser, project.SharedWithRights, 
                            project.SharedByNameText, project.SharedDescription, project.LastModified, project.LockedByName, project.ExperienceStatus, 
                            project.IsCreateMyXP, project.Platform));
                    }
                }
            }

            #endregion

            // One save persists the migration, the pruning, the new entries and the write-backs
            // made in the loop.
            SaveSettings();

            // Once everything is in the list,
            // insert the "experience to open" button and
            // insert the My Experiences into the right list
            LastOpenedItems.Insert(0, new OpenProjectItem());
            // The "experience to open" tile is added last so it is not part of the merge above;
            // SortProjects then orders the lists by the current sort mode.
            SortProjects(IsAlphabeticallySorted);
        }

        /// <summary>
        /// Converts each legacy LastOpenedFiles string into a writable, owned, local
        /// ExperienceInfos appended to the given collection, then clears the legacy setting so the
        /// import is not repeated.
        /// </summary>
        private void ImportProjectsFromOldList(ExperienceInfosCollection newExperiencesList)
        {
            // import from the old list
            if (Properties.Settings.Default.LastOpenedFiles != null && 
                Properties.Settings.Default.LastOpenedFiles.Count > 0)
            {
                foreach (string experience in Properties.Settings.Default.LastOpenedFiles)
                {
                    // The ID is the text after the last '/', and the path is the text before it.
                    // Example: "C:/xp/demo.ifx/abc" gives id "abc" and path "C:/xp/demo.ifx".
                    string id = "";
                    string path = "";

                    if (!experience.EndsWith("/"))
                    {
                        // A string without '/' splits into a single part, so it is kept whole as
                        // the path and its ID stays empty.
                        string[] tab = experience.Split('/');
                        if (tab.Count() >= 2)
                        {
                            id = tab.Last();
                            path = experience.Replace("/" + tab.Last(), "");
                        }
                        else
                        {
                            path = experience;
                        }
                    }
                    else
                    {
                        // A trailing '/' means no ID: "C:/xp/demo.ifx/" gives path
                        // "C:/xp/demo.ifx" and an empty ID.
                        path = experience.Remove(experience.Length - 1);
                    }

                    // Imported entries have no known dates (DateTime.MinValue), no token, no
                    // sharing, an Available status and the "all" platform.
                    newExperiencesList.Add(new ExperienceInfos(id, path, DateTime.MinValue, ExperienceType.Local,
                        AccessRights.Write, false, true, SharedWithRights.None, string.Empty, string.Empty,
                        DateTime.MinValue, string.Empty, ExperienceStatusType.Available, false, TargetPlatform.all.ToString()));
                }

                Properties.Settings.Default.LastOpenedFiles = null;
            }
        }

        /// <summary>
        /// Synchronize experience info in settings with RecentProjectItem
        /// </summary>
        /// <param name="refProject"></param>
        public void ChangeStoredConfigFromProject(RecentProjectItem refProject)
        {
            // Writes the item's current state into the stored entry with the same ExperienceID in
            // the current user's history and saves. Nothing happens when there is no dictionary,
            // no history for UserId, or no matching entry.
            ExperienceInfosCollection experienceInfosCollection;
            if (Properties.Settings.Default.ExperienceInfosByUser != null &&
                Properties.Settings.Default.ExperienceInfosByUser.TryGetValue(UserId, out experienceInfosCollection))
            {
                // update the Window info of the XP
                var matchingExperience =
                    experienceInfosCollection.Where(info => info.ExperienceID == refProject.ExperienceID).FirstOrDefault();

                if (matchingExperience != null)
                {
                    PopulateSettingsFromXPData(matchingExperience, refProject);

                    SaveSettings();
                }
            }
        }

        /// <summary>
        /// Populates ExperienceInfos used in Settings to save experience data with data retrieved from the server
        /// </summary>
        /// <param name="refInfos"></param>
        /// <param name="refProject"></param>
        private void PopulateSettingsFromXPData(ExperienceInfos refInfos, RecentProjectItem refProject)
        {
			// Either argument null leaves the stored entry untouched.
			if(refProject == null || refInfos == null) {
				return;
			}
            // These fields are overwritten unconditionally with the item's current values.
            refInfos.ExperiencePath = refProject.Filename;
            refInfos.ExperienceState = refProject.ExperienceType;
            refInfos.AccessType = GetAccessType(refProject);
            refInfos.HasToken = refProject.HasToken;
            // Ownership is stored as the inverse of IsSharedByUser.
            refInfos.IsOwner = !refProject.IsSharedByUser;
            refInfos.SharedWithOthers = refProject.SharedWithRights;
            refInfos.SharedByName = refProject.SharedByNameText;
            refInfos.SharedByDescription = refProject.SharedDescription;
            refInfos.LockedByName = refProject.LockedByName;
            refInfos.ExperienceStatus = refProject.ExperienceStatus;
            refInfos.IsCreateMyXP = refProject.IsCreateMyXP;
            refInfos.Platform = refProject.Platform;
            
            // Stored dates only move forward. The difference is truncated to whole seconds, so an
            // item date 0.5 s newer gives 0 and is not copied.
            double secondsBetweenLastOpen = Math.Truncate((refProject.LastModified - refInfos.LastModificationDate).TotalSeconds);
            if (secondsBetweenLastOpen > 0)
            {
                refInfos.LastModificationDate = refProject.LastModified;
            }

            // Same forward-only rule applied to the last-opened date.
            secondsBetweenLastOpen = Math.Truncate((refProject.LastOpened - refInfos.LastOpened).TotalSeconds);
            if (secondsBetweenLastOpen > 0)
            {
                refInfos.LastOpened = refProject.LastOpened;
            }

			refInfos.IsCreateMyXP = refProject.IsCreateMyXP;

            //Store market experience properties
            if (refProject is MarketPlaceItem)
            {
                // Market fields are written only for MarketPlaceItem instances; for other items
                // the stored market values are left as they were.
                refInfos.IsMarketFree = (refProject as MarketPlaceItem).IsFree;
                refInfos.IsMarketPurchased = (refProject as MarketPlaceItem).IsPurchased;
                refInfos.MarketRank = (refProject as MarketPlaceItem).Rank;
                refInfos.MarketCreationDate = (refProject as MarketPlaceItem).CreationDate;
                refInfos.MarketLastUpdateDate = (refProject as MarketPlaceItem).LastUpdateDate;
                refInfos.MarketWatermark = (refProject as MarketPlaceItem).Watermark;
                refInfos.MarketName = (refProject as MarketPlaceItem).MarketName;
                refInfos.MarketSellerName = (refProject as MarketPlaceItem).SellerName;
                refInfos.MarketPrice = (refProject as MarketPlaceItem).Price;
            }
        }

        /// <summary>
        /// Retrieves data from ExperienceInfos used in Settings and makes a RecentProjectItem to save it
        /// </summary>
        /// <param name="refExperienceInfos"></param>
        private RecentProjectItem RetrieveXPDataFromSettings(ExperienceInfos refExperienceInfos)
        {
            // A null entry yields null.
            if (refExperienceInfos == null)
            {
                return null;
            }

            RecentProjectItem project = null;

            // The stored market flag decides whether a MarketPlaceItem or a plain
            // RecentProjectItem is built.
            if (refExperienceInfos.IsMarketExperience)
            {
                project = new MarketPlaceItem(refExperienceInfos.ExperienceID, refExperienceInfos.ExperiencePath, IsOnline);
            }
            else
            {
                project = new RecentProjectItem(refExperienceInfos.ExperienceID, refExperienceInfos.ExperiencePath, IsOnline);
            }

            project.LastOpened = refExperienceInfos.LastOpened;
            project.ExperienceType = refExperienceInfos.ExperienceState;
            // The owner flag is applied first; the Play and Read branches then force
            // IsSharedByUser to true.
            project.IsSharedByUser = !refExperienceInfos.IsOwner;
            if (refExperienceInfos.AccessType == AccessRights.Play)
            {
                project.IsPlayOnly = true;
                project.IsSharedByUser = true;
            }
            else if (refExperienceInfos.AccessType == AccessRights.Read)
            {
                project.IsSharedByUser = true;
            }
            else
            {
                project.HasWritingRights = true;
            }

            // IsSharedWithUser is true for any SharedWithOthers value other than None.
            project.IsSharedWithUser = (refExperienceInfos.SharedWithOthers != SharedWithRights.None);
            project.SharedWithRights = refExperienceInfos.SharedWithOthers;
            project.ExperienceStatus = refExperienceInfos.ExperienceStatus;
            project.IsCreateMyXP = refExperienceInfos.IsCreateMyXP;
            // Only an owner whose experience is shared to edit is marked as owner of a
            // collaborative experience.
            if (refExperienceInfos.IsOwner && refExperienceInfos.SharedWithOthers == SharedWithRights.SharedToEdit)
            {
                project.IsOwnerOfCollaborativeXP = true;
            }
            project.SharedByNameText = refExperienceInfos.SharedByName;
            project.SharedDescription = refExperienceInfos.SharedByDescription;

            // The stored modification date replaces the item's date only when it is at least one
            // whole second later.
            int secondsBetweenLastModis = (int) (refExperienceInfos.LastModificationDate - project.LastModified).TotalSeconds;
            if (secondsBetweenLastModis > 0)
            {
                project.LastModified = refExperienceInfos.LastModificationDate;
            }

            // A stored token means the lock is held by the current customer, so the lock email is
            // set to CustomerEmail.
            if (refExperienceInfos.HasToken)
            {
                project.LockedDate = DateTime.MinValue;
                project.LockedByEmail = project.CustomerEmail;
                project.HasToken = true;
            }
            else if (!refExperienceInfos.IsOwner && refExperienceInfos.AccessType == AccessRights.Write ||
                    refExperienceInfos.IsOwner && refExperienceInfos.SharedWithOthers == SharedWithRights.SharedToEdit)
            {
                project.LockedDate = DateTime.MinValue;
            }

            project.LockedByName = refExperienceInfos.LockedByName;
            project.IsCreateMyXP = refExperienceInfos.IsCreateMyXP;

            //Retrieve market experience properties
            if (project is MarketPlaceItem)
            {
                (project as MarketPlaceItem).IsFree = refExperienceInfos.IsMarketFree;
                (project as MarketPlaceItem).IsPurchased = refExperienceInfos.IsMarketPurchased;
                (project as MarketPlaceItem).Rank = refExperienceInfos.MarketRank;
                (project as MarketPlaceItem).CreationDate = refExperienceInfos.MarketCreationDate;
                (project as MarketPlaceItem).LastUpdateDate = refExperienceInfos.MarketLastUpdateDate;
                (project as MarketPlaceItem).Watermark = refExperienceInfos.MarketWatermark;
                (project as MarketPlaceItem).MarketName = refExperienceInfos.MarketName;
                (project as MarketPlaceItem).SellerName = refExperienceInfos.MarketSellerName;
                (project as MarketPlaceItem).Price = refExperienceInfos.MarketPrice;
            }

            // Market fields are copied only onto MarketPlaceItem instances; the platform is set
            // for every item.
            project.Platform = refExperienceInfos.Platform;

            return project;
        }

        /// <summary>
        /// Sets availability for the experience
        /// </summary>
        /// <param name="refCloudExperience"></param>
        private void SetAvailability(RecentProjectItem refCloudExperience)
        {
            // Only changes ExperienceType and UnavailableMessage, and only in three cases;
            // otherwise the item is left unchanged.
            if (refCloudExperience != null)
            {
                // The edition comparison is case-insensitive through ToUpper, so "pro" and "Pro"
                // both match.
                if (refCloudExperience.IsSharedByUser &&
                (EditionLevel.ToUpper() == "ENTERPRISE" || EditionLevel.ToUpper() == "PRO"))
                {
                    // Shared files ending in ".free.ifx" are unavailable in the ENTERPRISE and PRO
                    // editions.
                    if (refCloudExperience.Filename.EndsWith(".free.ifx"))
                    {
                        refCloudExperience.ExperienceType = ExperienceType.Unavailable;
                        refCloudExperience.UnavailableMessage = FREE_UNAVAILABLE_MESSAGE;
                    }
                }
                // The same ".free.ifx" rule applies to shared items when this panel is a
                // PlayerStartupPanelVM, whatever the edition.
                if (refCloudExperience.IsSharedByUser && (this is PlayerStartupPanelVM) && refCloudExperience.Filename.EndsWith(".free.ifx"))
                {
                    refCloudExperience.ExperienceType = ExperienceType.Unavailable;
                    refCloudExperience.UnavailableMessage = FREE_UNAVAILABLE_MESSAGE;
                }

                // An ApiNumber of -1 on the dialog service turns this check off. Example: service
                // ApiNumber 3 and item ApiNumber 4 gives Unavailable with the superior-version
                // message.
                if (ServicesLocator.HasService<IDialogService>() && ServicesLocator.Resolve<IDialogService>().ApiNumber != -1 &&
                    refCloudExperience.ApiNumber > ServicesLocator.Resolve<IDialogService>().ApiNumber)
                {
                    refCloudExperience.ExperienceType = ExperienceType.Unavailable;
                    refCloudExperience.UnavailableMessage = SUPERIOR_VERSION_UNAVAILABLE_MESSAGE;
                }
            }
        }

        #region Events

        // when a new XP is added to the observable collection,
        // update the item size
        // and connect the menu events to the item menu
        private void LastOpenedItems_ItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            // Items that are not RecentProjectItem are ignored. Each added item gets every menu
            // handler subscribed, is sized, and goes into exactly one display collection.
            if (e.Param is RecentProjectItem)
            {
                (e.Param as RecentProjectItem).OpenRecentProjectEvent += OnOpenRecentProjectEvent;
                (e.Param as RecentProjectItem).DownloadSharedExperienceEvent += OnDownloadSharedExperienceEvent;
                (e.Param as RecentProjectItem).PublishExperienceEvent += OnPublishExperienceEvent;
                (e.Param as RecentProjectItem).ManageMCExperienceEvent += OnManageMCExperienceEvent;
                (e.Param as RecentProjectItem).CancelExperienceEvent += OnCancelExperienceEvent;
                (e.Param as RecentProjectItem).DeleteLocalExperienceEvent += OnDeleteLocalExperienceEvent;
                (e.Param as RecentProjectItem).PlayRecentProjectEvent += OnPlayRecentProjectEvent;
                (e.Param as RecentProjectItem).LockSharedExperienceEvent += OnLockRecentProjectEvent;

                (e.Param as RecentProjectItem).Width = (int)(XP_INITIAL_WIDTH * (Size / 100));
                (e.Param as RecentProjectItem).Height = (int)(XP_INITIAL_HEIGHT * (Size / 100));
                (e.Param as RecentProjectItem).ButtonMargin = ComputeButtonMargin(Size);

                // Branch order sets the priority: a market item goes to the market list even if it
                // is shared, and a shared item marked IsCreateMyXP falls through to my
                // experiences.
                if (e.Param is MarketPlaceItem)
                {
                    (e.Param as MarketPlaceItem).OpenMarketPlaceExperienceEvent += OnOpenMarketPlaceExperienceEvent;
                    // Collection changes are marshalled synchronously to the UI thread and skipped
                    // when there is no running Application or dispatcher.
                    if (Application.Current != null && Application.Current.Dispatcher != null)
                    {
                        Application.Current.Dispatcher.Invoke(() => MarketPlaceItems.Add(e.Param as MarketPlaceItem));
                    }
                }
                else if ((e.Param as RecentProjectItem).IsSharedByUser && !(e.Param as RecentProjectItem).IsCreateMyXP)
                {
                    if (Application.Current != null && Application.Current.Dispatcher != null)
                    {
                        Application.Current.Dispatcher.Invoke(() => SharedWithMeItems.Add(e.Param as RecentProjectItem));
                    }
                }
                else if (e.Param is OpenProjectItem) // "File to open" item
                {
                    if (Application.Current != null && Application.Current.Dispatcher != null)
                    {
                        // The "experience to open" tile is always placed first in
                        // MyExperiencesItems.
                        Application.Current.Dispatcher.Invoke(() => MyExperiencesItems.Insert(0, e.Param as OpenProjectItem));
                    }
                }
                else
                {
                    if (Application.Current != null && Application.Current.Dispatcher != null)
                    {
                        Application.Current.Dispatcher.Invoke(() => MyExperiencesItems.Add(e.Param as RecentProjectItem));
                    }
                }
            }
        }

        // when a new experience is removed from the observable collection
        // delete the connections to the item menu events
        private void LastOpenedItems_ItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            // Undoes LastOpenedItems_ItemAdded: unsubscribes the same handlers and removes the
            // item from the collection chosen by the same rules, using the item's current flags.
            if (e.Param is RecentProjectItem)
            {
                (e.Param as RecentProjectItem).OpenRecentProjectEvent -= OnOpenRecentProjectEvent;
                (e.Param as RecentProjectItem).DownloadSharedExperienceEvent -= OnDownloadSharedExperienceEvent;
                (e.Param as RecentProjectItem).PublishExperienceEvent -= OnPublishExperienceEvent;
                (e.Param as RecentProjectItem).ManageMCExperienceEvent -= OnManageMCExperienceEvent;
                (e.Param as RecentProjectItem).CancelExperienceEvent -= OnCancelExperienceEvent;
                (e.Param as RecentProjectItem).DeleteLocalExperienceEvent -= OnDeleteLocalExperienceEvent;
                (e.Param as RecentProjectItem).PlayRecentProjectEvent -= OnPlayRecentProjectEvent;
                (e.Param as RecentProjectItem).LockSharedExperienceEvent -= OnLockRecentProjectEvent;

                if (e.Param is MarketPlaceItem)
                {
                    (e.Param as MarketPlaceItem).OpenMarketPlaceExperienceEvent -= OnOpenMarketPlaceExperienceEvent;
                    // The Contains checks make removal a no-op when the item is not in the
                    // expected collection.
                    if (MarketPlaceItems.Contains(e.Param as MarketPlaceItem))
                    {
                        if (Application.Current != null && Application.Current.Dispatcher != null)
                        {
                            Application.Current.Dispatcher.Invoke(() => MarketPlaceItems.Remove(e.Param as MarketPlaceItem));
                        }
                    }
                }
                else if ((e.Param as RecentProjectItem).IsSharedByUser && !(e.Param as RecentProjectItem).IsCreateMyXP)
                {
                    if (SharedWithMeItems.Contains(e.Param as RecentProjectItem))
                    {
                        if (Application.Current != null && Application.Current.Dispatcher != null)
                        {
                            Application.Current.Dispatcher.Invoke(() => SharedWithMeItems.Remove(e.Param as RecentProjectItem));
                        }
                    }
                }
                else
                {
                    if (MyExperiencesItems.Contains(e.Param as RecentProjectItem))
                    {
                        if (Application.Current != null && Application.Current.Dispatcher != null)
                        {
                            Application.Current.Dispatcher.Invoke(() => MyExperiencesItems.Remove(e.Param as RecentProjectItem));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes the file name and flag from the item's event to RaiseFileOpen, with the last two
        /// arguments false.
        /// </summary>
        private void OnOpenRecentProjectEvent(object sender, IFWGenericEventArgs<string, bool> e)
        {
            RaiseFileOpen(e.FirstParam, e.SecondParam, false, false);
        }

        private void OnPlayRecentProjectEvent(object sender, IFWGenericEventArgs<RecentProjectItem> e)
        {
            if (e.Param != null)
            {
                RecentProjectItem project = e.Param;

                // Online, an experience only on the cloud, or one with a newer available cloud
                // copy, is downloaded instead of opened, and the method returns.
                if (IsOnline)
                {
                    if (project.ExperienceType == ExperienceType.Cloud || // new XP online
                        (project.ExperienceType == ExperienceType.OldLocalNewCloud && // updated XP received, must download it
                        project.ExperienceStatus == ExperienceStatusType.Available))
                    {
                        StartExperienceDownload(e.Param);
                        return;
                    }
                }

                // All other cases, including every offline case, open the local file through
                // RaiseFileOpen.
                RaiseFileOpen(project.Filename, true, true, false);
            }
        }
        #endregion

        /// <summary>
        /// Passes the item and flag from the lock event straight to LockExperience.
        /// </summary>
        private void OnLockRecentProjectEvent(object sender, IFWGenericEventArgs<RecentProjectItem, bool> e)
        {
            LockExperience(e.FirstParam, e.SecondParam);
        }
        #endregion
    }
}
