/*
 * Partial view-model logic for a startup panel that lists recent, shared and marketplace
 * experiences. It hides items according to checked filter flags, chooses a first-run welcome
 * message and a default tab, and answers per-ID questions (shared, published, read-only,
 * marketplace) from LastOpenedItems. Where an ID is not in that list, it falls back to the
 * per-user ExperienceInfos kept in application settings under UserId. RegisterExperienceChanges
 * keeps the list and those settings in step when an experience's path changes, moves the older
 * flat settings list to the current user on first use, and saves afterwards. The welcome flow runs
 * in two steps: LaunchFirstRunPlayOnly starts a download and shows a message, and that message's
 * OK button runs AcknowledgePlayOnlyMessage, which opens a pending play-only path.
 */
#region Using Directives

using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Properties;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
#endregion // Using Directives

namespace SellaNex.Presentation.Common.Services.Dialogs
{
  public partial class StartupPanelVM : IFWViewModel
  {
    #region Static Fields

    public static DateTime s_datBetaExpirationDate = new DateTime(2011, 9, 30);
    /// <summary>
    /// Index constants for the panel's tabs; they are static fields, not const, so their values are
    /// read at run time.
    /// </summary>
    public static int NEWFILE_TAB = 0;
    public static int OPEN_TAB = 1;
    public static int SAMPLES_TAB = 2;

    #endregion // Static Fields

    #region Methods

    #region FilterShared

    /// <summary>
    /// Shows only the shared items that match every checked shared filter. Each checked filter gets
    /// one list in finalSort, either filled with the items it accepts or left empty when none
    /// match, and an item is hidden if any of those lists lacks it. Example: with On this computer
    /// and To be published checked, a Local item is in PrimaryList and PublishList and stays
    /// visible, while an OldLocalNewCloud item is missing from PublishList and is hidden.
    /// </summary>
    private void FilterShared()
    {
      var PrimaryList = new List<RecentProjectItem>();
      var ComputerList = new List<RecentProjectItem>();
      var CloudList = new List<RecentProjectItem>();
      var PublishList = new List<RecentProjectItem>();
      if (SharedWithMeItems != null)
      {
        foreach (RecentProjectItem item in SharedWithMeItems)
        {
          // Every item starts visible on each run, so hiding from an earlier filter state does not
          // carry over; only the loop further down sets IsHidden back to true.
          item.IsHidden = false;
          // This filter takes everything but Cloud, and the next one takes everything but Local,
          // so OldLocalNewCloud, NewLocalOldCloud and LocalCloud items are accepted by both.
          if (IsSharedFilterOnThisComputerChecked && item.ExperienceType != ExperienceType.Cloud)
          {
            PrimaryList.Add(item);
          }
          if (IsSharedFilterInTheCloudChecked && item.ExperienceType != ExperienceType.Local)
          {
            ComputerList.Add(item);
          }
          // The download and publish filters pick explicit types instead: Cloud or
          // OldLocalNewCloud here, Local or NewLocalOldCloud below.
          if (IsSharedFilterToBeDownloadedChecked)
          {
            if (item.ExperienceType == ExperienceType.Cloud || item.ExperienceType == ExperienceType.OldLocalNewCloud)
            {
              CloudList.Add(item);
            }
          }
          if (IsSharedFilterToBePublishedChecked)
          {
            if (item.ExperienceType == ExperienceType.Local || item.ExperienceType == ExperienceType.NewLocalOldCloud)
            {
              PublishList.Add(item);
            }
          }
        }

        var finalSort = new List<List<RecentProjectItem>>();
        if (PrimaryList != null && PrimaryList.Count() > 0)
        {
          finalSort.Add(PrimaryList);
        }
        else
        {
          // A checked filter that matched nothing still adds an empty list; an empty list contains
          // no item, so every item is then hidden rather than the filter being ignored.
          if (IsSharedFilterOnThisComputerChecked)
          {
            finalSort.Add(new List<RecentProjectItem>());
          }
        }
        if (ComputerList != null && ComputerList.Count() > 0)
        {
          finalSort.Add(ComputerList);
        }
        else
        {
          if (IsSharedFilterInTheCloudChecked)
          {
            finalSort.Add(new List<RecentProjectItem>());
          }
        }
        if (CloudList != null && CloudList.Count() > 0)
        {
          finalSort.Add(CloudList);
        }
        else
        {
          if (IsSharedFilterToBeDownloadedChecked)
          {
            finalSort.Add(new List<RecentProjectItem>());
          }
        }
        if (PublishList != null && PublishList.Count() > 0)
        {
          finalSort.Add(PublishList);
        }
        else
        {
          if (IsSharedFilterToBePublishedChecked)
          {
            finalSort.Add(new List<RecentProjectItem>());
          }
        }

        // finalSort holds exactly one list per checked filter, so this branch runs whenever at
        // least one filter is checked.
        if (finalSort != null && finalSort.Count() > 0)
        {
          foreach (RecentProjectItem item in SharedWithMeItems)
          {
            foreach (List<RecentProjectItem> list in finalSort)
            {
              // An item left out of any single list is hidden, which gives an AND across the
              // checked filters; the inner loop keeps going after hiding, which only writes the
              // same value again.
              if (!list.Contains(item))
              {
                item.IsHidden = true;
              }
            }
          }
        }
        else
        {
          if (IsSharedFilterOnThisComputerChecked || IsSharedFilterInTheCloudChecked || IsSharedFilterToBeDownloadedChecked || IsSharedFilterToBePublishedChecked)
          {
            foreach (RecentProjectItem item in SharedWithMeItems)
            {
              item.IsHidden = true;
            }
          }
          else
          {
            // With no shared filter checked, every item is shown.
            foreach (RecentProjectItem item in SharedWithMeItems)
            {
              item.IsHidden = false;
            }
          }
        }
      }
    }

    #endregion FilterShared

    #region FilterMarketPlace

    /// <summary>
    /// Applies the same AND rule as FilterShared to MarketPlaceItems, over nine filters: three on
    /// price or purchase state and six on platform. Free takes IsFree items and Premium takes the
    /// rest, so checking both leaves no item in both lists and hides everything. Example: with Free
    /// and Windows checked, a free item whose Platform contains the all member's name is in
    /// FreeList and WindowsList and stays visible, while a non-free item is hidden.
    /// </summary>
    private void FilterMarketPlace()
    {
      var FreeList = new List<MarketPlaceItem>();
      var PurchasedList = new List<MarketPlaceItem>();
      var PremiumList = new List<MarketPlaceItem>();
      var WindowsList = new List<MarketPlaceItem>();
      var IpadList = new List<MarketPlaceItem>();
      var AndroidList = new List<MarketPlaceItem>();
      var ChromeList = new List<MarketPlaceItem>();
      var LGWebOSList = new List<MarketPlaceItem>();
      var SSSPList = new List<MarketPlaceItem>();

      if (MarketPlaceItems != null)
      {
        foreach (MarketPlaceItem item in MarketPlaceItems)
        {
          item.IsHidden = false;
          if (IsMarketPlaceFilterFreeChecked && item.IsFree)
          {
            FreeList.Add(item);
          }
          if (IsMarketPlaceFilterPurchasedChecked && item.IsPurchased)
          {
            PurchasedList.Add(item);
          }
          // Premium is defined only as not free, independent of IsPurchased, so a purchased
          // non-free item is accepted by both Premium and Purchased.
          if (IsMarketPlaceFilterPremiumChecked && !(item.IsFree))
          {
            PremiumList.Add(item);
          }
          if (IsMarketPlaceFilterWindowsChecked)
          {
            // Platform is matched by Contains against the enum member's name, and every platform
            // filter also accepts the all member, so an item tagged with it passes all six
            // platform filters.
            if ((item.Platform.Contains(TargetPlatform.windows.ToString())) || (item.Platform.Contains(TargetPlatform.all.ToString())))
            {
              WindowsList.Add(item);
            }
          }
          if (IsMarketPlaceFilterIpadChecked)
          {
            if ((item.Platform.Contains(TargetPlatform.ios.ToString())) || (item.Platform.Contains(TargetPlatform.all.ToString())))
            {
              IpadList.Add(item);
            }
          }
          if (IsMarketPlaceFilterAndroidChecked)
          {
            if ((item.Platform.Contains(TargetPlatform.android.ToString())) || (item.Platform.Contains(TargetPlatform.all.ToString())))
            {
              AndroidList.Add(item);
            }
          }
          if (IsMarketPlaceFilterChromeChecked)
          {
            if ((item.Platform.Contains(TargetPlatform.chromeos.ToString())) || (item.Platform.Contains(TargetPlatform.all.ToString())))
            {
              ChromeList.Add(item);
            }
          }
          if (IsMarketPlaceFilterLGWebOSChecked)
          {
            if ((item.Platform.Contains(TargetPlatform.webos.ToString())) || (item.Platform.Contains(TargetPlatform.all.ToString())))
            {
              LGWebOSList.Add(item);
            }
          }
          if (IsMarketPlaceFilterSSSPChecked)
          {
            if ((item.Platform.Contains(TargetPlatform.sssp.ToString())) || (item.Platform.Contains(TargetPlatform.all.ToString())))
            {
              SSSPList.Add(item);
            }
          }
        }

        // The order in which lists are added does not affect the result, because an item must be
        // in every list to stay visible.
        var finalSort = new List<List<MarketPlaceItem>>();
        if (FreeList != null && FreeList.Count() > 0)
        {
          finalSort.Add(FreeList);
        }
        else
        {
          // As in FilterShared, an empty list stands for a checked filter with no matches and
          // makes every item hidden.
          if (IsMarketPlaceFilterFreeChecked)
          {
            finalSort.Add(new List<MarketPlaceItem>());
          }
        }
        if (PremiumList != null && PremiumList.Count() > 0)
        {
          finalSort.Add(PremiumList);
        }
        else
        {
          if (IsMarketPlaceFilterPremiumChecked)
          {
            finalSort.Add(new List<MarketPlaceItem>());
          }
        }
        if (PurchasedList != null && PurchasedList.Count() > 0)
        {
          finalSort.Add(PurchasedList);
        }
        else
        {
          if (IsMarketPlaceFilterPurchasedChecked)
          {
            finalSort.Add(new List<MarketPlaceItem>());
          }
        }
        if (WindowsList != null && WindowsList.Count() > 0)
        {
          finalSort.Add(WindowsList);
        }
        else
        {
          if (IsMarketPlaceFilterWindowsChecked)
          {
            finalSort.Add(new List<MarketPlaceItem>());
          }
        }
        if (IpadList != null && IpadList.Count() > 0)
        {
          finalSort.Add(IpadList);
        }
        else
        {
          if (IsMarketPlaceFilterIpadChecked)
          {
            finalSort.Add(new List<MarketPlaceItem>());
          }
        }
        if (AndroidList != null && AndroidList.Count() > 0)
        {
          finalSort.Add(AndroidList);
        }
        else
        {
          if (IsMarketPlaceFilterAndroidChecked)
          {
            finalSort.Add(new List<MarketPlaceItem>());
          }
        }
        if (ChromeList != null && ChromeList.Count() > 0)
        {
          finalSort.Add(ChromeList);
        }
        else
        {
          if (IsMarketPlaceFilterChromeChecked)
          {
            finalSort.Add(new List<MarketPlaceItem>());
          }
        }
        if (LGWebOSList != null && LGWebOSList.Count() > 0)
        {
          finalSort.Add(LGWebOSList);
        }
        else
        {
          if (IsMarketPlaceFilterLGWebOSChecked)
          {
            finalSort.Add(new List<MarketPlaceItem>());
          }
        }
        if (SSSPList != null && SSSPList.Count() > 0)
        {
          finalSort.Add(SSSPList);
        }
        else
        {
          if (IsMarketPlaceFilterSSSPChecked)
          {
            finalSort.Add(new List<MarketPlaceItem>());
          }
        }

        if (finalSort != null && finalSort.Count() > 0)
        {
          foreach (MarketPlaceItem item in MarketPlaceItems)
          {
            foreach (List<MarketPlaceItem> list in finalSort)
            {
              if (!list.Contains(item))
              {
                item.IsHidden = true;
              }
            }
          }
        }
        else
        {
          if (IsMarketPlaceFilterWindowsChecked || IsMarketPlaceFilterIpadChecked || IsMarketPlaceFilterAndroidChecked || IsMarketPlaceFilterChromeChecked || IsMarketPlaceFilterLGWebOSChecked || IsMarketPlaceFilterSSSPChecked || IsMarketPlaceFilterFreeChecked || IsMarketPlaceFilterPurchasedChecked || IsMarketPlaceFilterPremiumChecked)
          {
            foreach (MarketPlaceItem item in MarketPlaceItems)
            {
              item.IsHidden = true;
            }
          }
          else
          {
            // With no marketplace filter checked, every item is shown.
            foreach (MarketPlaceItem item in MarketPlaceItems)
            {
              item.IsHidden = false;
            }
          }
        }
      }
    }
    #endregion

    #region LaunchFirstRunPlayOnly

    /// <summary>
    /// Chooses a first-run welcome message from LastOpenedItems. With exactly two RecentProjectItem
    /// entries, it acts on a single experience that was shared, is play-only and is Available: it
    /// starts that experience's download and shows a message whose OK button runs
    /// AcknowledgePlayOnlyMessage. With more than two entries, it only shows a message that points
    /// the user to the Experiences panel.
    /// </summary>
    private void LaunchFirstRunPlayOnly()
    {

      if (LastOpenedItems.OfType<RecentProjectItem>().Count() == 2)
      {
        // OfType in the count above drops nulls; this query also drops OpenProjectItem entries, so
        // the candidate is the first remaining item in list order.
        var lastOppenedProject = LastOpenedItems.Where(item => item != null && !(item is OpenProjectItem)).FirstOrDefault();

        if (lastOppenedProject != null && lastOppenedProject.IsSharedByUser && lastOppenedProject.IsPlayOnly
            && lastOppenedProject.ExperienceStatus == ExperienceStatusType.Available)
        {
          StartExperienceDownload(lastOppenedProject);
          // Set before the dialog opens; AcknowledgePlayOnlyMessage clears it again when OK is
          // clicked.
          m_bIsWelcomePlayOnlyMessageShown = true;

          IDialogService dialogService = ServicesLocator.Resolve<IDialogService>();

          #region Show Dialog Welcome Message
          dialogService.ShowMessageBox("Welcome message", "Welcome to TelveFen! \nIt looks like someone shared an experience with you. " +
              "It is being downloaded right now and will be run as soon as the download is complete.",
              @"pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/information.png",
              null, new MessageBoxAction
              {
                Name = "OK",
                DisplayName = "OK",
                Action = () =>
                {
                  AcknowledgePlayOnlyMessage();
                  return true;
                }
              });
          #endregion
        }
      }
      else if (LastOpenedItems.OfType<RecentProjectItem>().Count() > 2)
      {
        int nPlayOnlyExperience = 0;
        int nSharedExperience = 0;

        foreach (var item in LastOpenedItems.OfType<RecentProjectItem>())
        {
          if (item.IsSharedByUser)
          {
            if (item.IsPlayOnly)
            {
              nPlayOnlyExperience += 1;
            }
            nSharedExperience += 1;
          }
        }

        // Example: three shared items with one play-only give nSharedExperience 3 and
        // nPlayOnlyExperience 1, so the message shows; a single shared play-only item gives
        // nSharedExperience 1 and no message. Play-only items are counted only when they are also
        // shared by a user.
        if (nSharedExperience > 1 && nPlayOnlyExperience != 0)
        {
          ServicesLocator.Resolve<IDialogService>()
          .ShowMessageBox("Welcome message", "Welcome to TelveFen! \nIt looks like a few experiences have been shared with you. " +
              "Look in the Experiences panel for the experience you want to play first. " +
              "Left-click that experience to start the download. When the download is complete, it will be run automatically.",
              @"pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/information.png",
              null, MessageBoxAction.OK);
        }
      }
    }
    #endregion

    #region AcknowledgePlayOnlyMessage

    /// <summary>
    /// Runs from the OK action of the welcome dialog. The shown flag is cleared first; then a
    /// play-only path stored as pending is opened, and both the pending flag and the path are reset
    /// so that path opens only once.
    /// </summary>
    private void AcknowledgePlayOnlyMessage()
    {
      m_bIsWelcomePlayOnlyMessageShown = false;

      if (m_bIsPlayOnlyPending &&
          false == string.IsNullOrEmpty(m_strPendingPlayOnlyExperiencePath))
      {
        m_bIsPlayOnlyPending = false;
        RaiseFileOpen(m_strPendingPlayOnlyExperiencePath, true, true, false);
        m_strPendingPlayOnlyExperiencePath = String.Empty;
      }
    }
    #endregion

    #region IsLastCloudExperienceShared

    /// <summary>
    /// Use this method to retrieve if the last cloud experience from the projectList is shared or an existing one
    /// </summary>
    /// <returns></returns>
    protected bool IsLastCloudExperienceShared()
    {
      RecentProjectItem lastModifiedExperience = null;
      var lastModificationDate = DateTime.MinValue;
      if (LastOpenedItems != null)
      {
        int date;
        foreach (var item in LastOpenedItems)
        {
          // Math.Sign of the tick difference is 1 only when the item is strictly later, so on
          // equal LastModified values the earlier item in list order is kept, and an item dated
          // DateTime.MinValue is never picked. Example: cloud items modified on day 3 and day 5
          // pick the day-5 one whatever their order.
          date = Math.Sign((item.LastModified - lastModificationDate).Ticks);
          // Local and LocalCloud items are skipped; every other experience type takes part in the
          // comparison.
          if (item.ExperienceType != ExperienceType.Local && item.ExperienceType != ExperienceType.LocalCloud && (date > 0))
          {
            lastModificationDate = item.LastModified;
            lastModifiedExperience = item;
          }
        }
      }

      // With no qualifying item, which includes a null or empty list, the result is false.
      if (lastModifiedExperience != null)
      {
        if (lastModifiedExperience.IsSharedByUser)
        {
          return true;
        }
        return false;
      }
      return false;
    }
    #endregion

    #region GetAccessType

    /// <summary>
    /// Maps sharing state to rights. For a shared item, play-only takes precedence over writing
    /// rights, so a shared play-only item with HasWritingRights still gets Play; any item not
    /// shared by a user gets Write.
    /// </summary>
    private AccessRights GetAccessType(RecentProjectItem refExperience)
    {
      if (refExperience.IsSharedByUser)
      {
        if (refExperience.IsPlayOnly)
        {
          return AccessRights.Play;
        }

        if (refExperience.HasWritingRights)
        {
          return AccessRights.Write;
        }

        return AccessRights.Read;
      }
      return AccessRights.Write;
    }
    #endregion

    #region SaveTokenToSettings

    /// <summary>
    /// Updates HasToken on the current user's stored entry for this experience. Nothing happens
    /// when there are no per-user settings or no entry for UserId; when the user has a collection,
    /// settings are saved even if no experience ID matched.
    /// </summary>
    private void SaveTokenToSettings(RecentProjectItem refExperience, bool bHasToken)
    {
      if (Properties.Settings.Default.ExperienceInfosByUser != null)
      {
        ExperienceInfosCollection userExperiences = null;
        if (Properties.Settings.Default.ExperienceInfosByUser.TryGetValue(UserId, out userExperiences))
        {
          var experience = userExperiences.Where(info => info.ExperienceID == refExperience.ExperienceID).FirstOrDefault();
          if (experience != null) experience.HasToken = bHasToken;
          SaveSettings();
        }
      }
    }
    #endregion

    #region RegisterExperienceChanges

    #region RegisterExperienceChanges

    /// <summary>
    /// Register new changes for an experience (which path changed)
    /// </summary>
    /// <param name="strPresentationID">Experience ID</param>
    /// <param name="newfile">New experience location on the disk</param>
    public void RegisterExperienceChanges(string strPresentationID, string newfile)
    {
      // Both the ID and the path must be non-empty; otherwise the call does nothing and nothing is
      // saved.
      if (string.IsNullOrEmpty(strPresentationID) == false && string.IsNullOrEmpty(newfile) == false)
      {
        // Paths containing the session marker are ignored, so they never reach LastOpenedItems or
        // the settings.
        if (newfile.Contains(@"TelveFen_Session_"))
        {
          return;
        }

        // Raised for the whole update and lowered only after sorting, so it brackets every remove
        // and add on LastOpenedItems below.
        m_bLastOpenedItemsListChanging = true;

        RecentProjectItem refNewEntryItem = null;

        // The lookup uses the experience ID only; the old path is not compared.
        var refOldEntryItem = LastOpenedItems.Where(x => x.ExperienceID == strPresentationID).FirstOrDefault();

        if (refOldEntryItem != null && string.IsNullOrEmpty(refOldEntryItem.ExperienceID) == false)
        {
          // The replacement keeps the old item's kind, so a marketplace entry stays a
          // MarketPlaceItem, and GetValuesFromProject carries its other data over to the new path.
          if (refOldEntryItem is MarketPlaceItem)
          {
            refNewEntryItem = new MarketPlaceItem(strPresentationID, newfile, IsOnline);
            refNewEntryItem.GetValuesFromProject(refOldEntryItem);
          }
          else if (refOldEntryItem != null)
          {
            refNewEntryItem = new RecentProjectItem(strPresentationID, newfile, IsOnline);
            refNewEntryItem.GetValuesFromProject(refOldEntryItem);
          }

          // Because the old item is removed and the new one added, the entry moves to the end of
          // the list until SortProjects reorders it.
          LastOpenedItems.Remove(refOldEntryItem);
        }
        else
        {
          // An ID not yet in the list is treated as a new local experience.
          refNewEntryItem = new RecentProjectItem(strPresentationID, newfile, IsOnline);
          refNewEntryItem.SetValuesForNewLocalExperience();
        }
        LastOpenedItems.Add(refNewEntryItem);

        ExperienceInfosCollection refUserExperiences = null;

        // Starting from here, we work on finding the matching information in dedicated XP settings

        if (Properties.Settings.Default.ExperienceInfosByUser == null)
        {
          // First use of per-user settings: the older flat ExperienceInfosList, if present,
          // becomes this user's collection and is then cleared so the move happens once;
          // ImportProjectsFromOldList runs with that collection.
          Properties.Settings.Default.ExperienceInfosByUser = new ExperienceInfosDictionary();

          if (Properties.Settings.Default.ExperienceInfosList != null)
          {
            refUserExperiences = Properties.Settings.Default.ExperienceInfosList;
            Properties.Settings.Default.ExperienceInfosList = null;
          }
          else
          {
            refUserExperiences = new ExperienceInfosCollection();
          }

          Properties.Settings.Default.ExperienceInfosByUser[UserId] = refUserExperiences;
          ImportProjectsFromOldList(refUserExperiences);
        }
        else
        {
          // A user with no stored collection yet gets an empty one, stored under UserId.
          if (Properties.Settings.Default.ExperienceInfosByUser.TryGetValue(UserId, out refUserExperiences) == false)
          {
            refUserExperiences = new ExperienceInfosCollection();
            Properties.Settings.Default.ExperienceInfosByUser[UserId] = refUserExperiences;
          }
        }

        // Regular case : retrieve only the information about the matching experience ID

        ExperienceInfos refMatchingUserExperienceById = refUserExperiences.Where(info => info.ExperienceID == refNewEntryItem.ExperienceID).FirstOrDefault();

        // Special case : path has changed but may also match with a matching path

        IEnumerable<ExperienceInfos> refMatchingUserExperienceByPaths = refUserExperiences.Where(info => info.ExperiencePath == refNewEntryItem.Filename);
        // The path query is lazy; copying its hits into this list before removing them keeps the
        // collection from changing while the query is still enumerating it.
        var matchingExperiencesToBeDeleted = new List<ExperienceInfos>();

        if (refMatchingUserExperienceByPaths != null)
        {
          foreach (var item in refMatchingUserExperienceByPaths)
          {
            // Entries pointing at the new path are dropped unless they are the entry for this ID,
            // so afterwards only one stored entry points at that path. Example: registering ID B
            // at path P while A's stored entry also points at P removes A's entry.
            if (refMatchingUserExperienceById == null || (refMatchingUserExperienceById != null && item != refMatchingUserExperienceById))
            {
              matchingExperiencesToBeDeleted.Add(item);
            }
          }
        }

        // Delete any experience for which the path was the same, but has nothing to do with the experienceID being changed through Duplicate

        foreach (var item in matchingExperiencesToBeDeleted)
        {
          refUserExperiences.Remove(item);
        }

        if (refMatchingUserExperienceById != null)
        {
          // If the item was already in the list, its data is written into settings. If it is new,
          // the stored settings are the source instead: only the path is updated, and the item is
          // rebuilt from what was stored and takes the new item's place in the list.
          if (refOldEntryItem != null && string.IsNullOrEmpty(refOldEntryItem.ExperienceID) == false)
          {
            PopulateSettingsFromXPData(refMatchingUserExperienceById, refNewEntryItem);
          }
          else
          {
            if (refMatchingUserExperienceById.ExperiencePath != refNewEntryItem.Filename)
            {
              refMatchingUserExperienceById.ExperiencePath = refNewEntryItem.Filename;
            }

            LastOpenedItems.Remove(refNewEntryItem);
            refNewEntryItem = RetrieveXPDataFromSettings(refMatchingUserExperienceById);
            LastOpenedItems.Add(refNewEntryItem);
          }
        }
        else
        {
          // With no stored entry for this ID, one is added from the new item, taking its rights
          // from GetAccessType; marketplace items also store their price, seller, rank and related
          // market fields.
          if (refNewEntryItem is MarketPlaceItem)
          {
            var refMarketItem = refNewEntryItem as MarketPlaceItem;

            refUserExperiences.Add(new ExperienceInfos(strPresentationID, newfile,
             refMarketItem.LastOpened, refMarketItem.ExperienceType, GetAccessType(refMarketItem), refMarketItem.HasToken, !refMarketItem.IsSharedByUser, refMarketItem.SharedWithRights, refMarketItem.SharedByNameText, refMarketItem.SharedDescription, refMarketItem.LastModified, refMarketItem.LockedByName, refMarketItem.ExperienceStatus, refMarketItem.IsCreateMyXP, refMarketItem.Platform,
              refMarketItem.IsFree, refMarketItem.IsPurchased, refMarketItem.Rank, refMarketItem.CreationDate, refMarketItem.LastUpdateDate, refMarketItem.Watermark, refMarketItem.MarketName, refMarketItem.SellerName, refMarketItem.Price));
          }
          else
          {
            refUserExperiences.Add(new ExperienceInfos(strPresentationID, newfile, refNewEntryItem.LastOpened,
             refNewEntryItem.ExperienceType, GetAccessType(refNewEntryItem), refNewEntryItem.HasToken, !refNewEntryItem.IsSharedByUser, refNewEntryItem.SharedWithRights, refNewEntryItem.SharedByNameText, refNewEntryItem.SharedDescription, refNewEntryItem.LastModified, refNewEntryItem.LockedByName, refNewEntryItem.ExperienceStatus, refNewEntryItem.IsCreateMyXP, refNewEntryItem.Platform));
          }
        }

        // Settings are saved and the list sorted by the current alphabetical setting before the
        // changing flag is lowered.
        SaveSettings();
        SortProjects(IsAlphabeticallySorted);
        m_bLastOpenedItemsListChanging = false;
      }
    }
    #endregion
    #endregion RegisterExperienceChanges

    #region GetReadOnlyState

    /// <summary>
    /// Get the ReadOnly state for an Experience looking into datas in the last opened items list or in the user setting file
    /// Method for the player, do not use it anywhere
    /// <param name="strPresentationID">Experience ID</param>
    /// </summary>
    /// <returns>True if Read-Only, False in other cases</returns>
    public bool GetReadOnlyState(string strPresentationID)
    {
      // The in-memory list takes precedence: once an item with this ID is found there, the
      // settings below are never consulted.
      if (LastOpenedItems != null)
      {
        var item = LastOpenedItems.Where(item1 => item1.ExperienceID == strPresentationID).FirstOrDefault();

        if (item != null)
        {
          if (item.IsSharedByUser)
          {
            if (item.HasWritingRights)
            {
              // A shared, writable item is read-only only when it is locked (LockedDate set) by
              // someone whose LockedByEmail differs from CustomerEmail, compared
              // case-insensitively; unlocked items and items locked by this customer are writable.
              if (item.LockedDate != null && !CustomerEmail.Equals(item.LockedByEmail, StringComparison.InvariantCultureIgnoreCase))
              {
                return true;
              }

              return false;
            }

            return true;
          }

          // Items not shared by a user are writable unless they are marketplace items.
          if (item is MarketPlaceItem)
          {
            return true;
          }

          return false;
        }
      }

      if (Properties.Settings.Default.ExperienceInfosByUser != null)
      {
        ExperienceInfosCollection refUserExperiences = null;
        if (Properties.Settings.Default.ExperienceInfosByUser.TryGetValue(UserId, out refUserExperiences))
        {
          var tmpExperience = refUserExperiences.Where(info => info.ExperienceID == strPresentationID).FirstOrDefault();

          if (tmpExperience != null)
          {
            // Fallback when the ID is not in the list: only Read counts as read-only, so entries
            // stored with Play or Write access return false.
            return (tmpExperience.AccessType == AccessRights.Read);
          }
        }
      }

      return false;
    }
    #endregion GetReadOnlyState

    #region GetDefaultSelectedTab

    /// <summary>
    /// Use this method to retrieve which tab will be open by default in the Startup Panel
    /// </summary>
    /// <returns></returns>
    public virtual int GetDefaultSelectedTab()
    {
      // Returns 1 for own cloud experiences and 2 for shared ones; when both kinds exist, the most
      // recently modified cloud item decides through IsLastCloudExperienceShared. Example:
      // CloudMyXPNumber 3 and CloudSharedWithMeXPNumber 0 give 1, and both zero give 0.
      if (CloudMyXPNumber > 0 && CloudSharedWithMeXPNumber > 0)
      {
        if (IsLastCloudExperienceShared())
        {
          return 2;
        }
        else
        {
          return 1;
        }
      }
      else if (CloudMyXPNumber > 0 && CloudSharedWithMeXPNumber <= 0)
      {
        return 1;
      }
      else if (CloudMyXPNumber <= 0 && CloudSharedWithMeXPNumber > 0)
      {
        return 2;
      }

      return 0;
    }
    #endregion

    #region GetMyExperiencesTab

    /// <summary>
    /// Use this method to retrieve which tab is the MyExperiences tab in the Startup Panel
    /// </summary>
    /// <returns></returns>
    public virtual int GetMyExperiencesTab()
    {
      // Matches the value GetDefaultSelectedTab returns for own cloud experiences; both methods
      // are virtual, so an override of one may need a matching override of the other.
      return 1;
    }
    #endregion

    #region IsExperienceShared

    /// <summary>
    /// Method to retrieve information about the experience, if this is an shared Experience or a local one
    /// </summary>
    /// <param name="strExperienceID">Experience ID</param>
    /// <returns>True if this is a shared experienec, false if not</returns>
    public bool IsExperienceShared(string strExperienceID)
    {
      // A null list, an empty ID, an ID with no item, or an item not shared by a user all give
      // false.
      if (LastOpenedItems != null && !String.IsNullOrEmpty(strExperienceID))
      {
        var item = LastOpenedItems.Where(item1 => item1.ExperienceID == strExperienceID).FirstOrDefault();

        if (item != null && item.IsSharedByUser)
        {
          return true;
        }
      }
      return false;
    }
    #endregion

    #region IsExperiencePublished

    /// <summary>
    /// Method to retrieve information about the experience, if the experience is a Cloud Experience
    /// </summary>
    /// <param name="strExperienceID">Experience ID</param>
    /// <returns>True if this is a Cloud experience, false if not</returns>
    public bool IsExperiencePublished(string strExperienceID)
    {
      if (LastOpenedItems != null && !String.IsNullOrEmpty(strExperienceID))
      {
        var item = LastOpenedItems.Where(item1 => item1.ExperienceID == strExperienceID).FirstOrDefault();

        // Any type other than Local counts as published, including LocalCloud, NewLocalOldCloud
        // and OldLocalNewCloud.
        if (item != null && item.ExperienceType != ExperienceType.Local)
        {
          return true;
        }
      }
      return false;
    }
    #endregion

    #region IsMarketPlaceExperience

    /// <summary>
    /// Method to retrieve information about the experience, if this is a MarketPlace Experience
    /// </summary>
    /// <param name="strExperienceID">Experience ID</param>
    /// <returns>True if this is a MarketPlace experience, false if not</returns>
    public bool IsMarketPlaceExperience(string strExperienceID)
    {
      if (LastOpenedItems == null)
      {
        return false;
      }

      // The answer depends only on the run-time type of the first item with this ID.
      var item = LastOpenedItems.Where(item1 => item1.ExperienceID == strExperienceID).FirstOrDefault();

      return (item != null && (item is MarketPlaceItem));
    }
    #endregion

    #region LockExperienceID

    /// <summary>
    /// Launch a LockExperience method on the RecentProjectItem matching the ID given, if this project exist in the last opened items list
    /// </summary>
    /// <param name="strID">Experience ID</param>
    /// <param name="bForceOpen">Force the LockExperience method if you want.</param>
    public void LockExperienceID(string strID, bool bForceOpen = false)
    {
      if (LastOpenedItems != null && !string.IsNullOrEmpty(strID))
      {
        var item = LastOpenedItems.Where(item1 => item1.ExperienceID == strID).FirstOrDefault();

        if (item != null)
        {
          // Locking needs writing rights and, in addition, either SharedToEdit rights or
          // IsSharedByUser; bForceOpen is passed through to LockExperience unchanged.
          if (item.HasWritingRights)
          {
            if (item.SharedWithRights == SharedWithRights.SharedToEdit || item.IsSharedByUser)
            {
              LockExperience(item, bForceOpen);
            }
          }
        }
      }
    }
    #endregion

    #region RemoveFromXPPanel

    /// <summary>
    /// Delete or Dismiss a project on the RecentProjectItem matching the ID given, if this project exist in the last opened items list
    /// </summary>
    /// <param name="refProjectToBeRemoved">Experience to be removed</param>
    public void RemoveFromXPPanel(RecentProjectItem refProjectToBeRemoved)
    {
      // Both calls run for every item, deletion first, and each is passed false as its second
      // argument.
      DeleteLocalExperience(refProjectToBeRemoved, false);
      DismissShare(refProjectToBeRemoved, false);
    }
    #endregion

    #region Dispose

    public override void Dispose()
    {
      // The locator is cleared before the base disposal; after that, code here that resolves
      // services through it, such as LaunchFirstRunPlayOnly, no longer has a locator to use.
      ServicesLocator = null;

      base.Dispose();
    }
    #endregion

    #endregion
  }
}
