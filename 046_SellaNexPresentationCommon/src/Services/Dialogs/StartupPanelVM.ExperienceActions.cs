/*
 * Handles the startup panel's experience actions: sorting marketplace items, deleting local copies
 * after a confirmation dialog, dismissing a share, publishing, downloading, opening server pages
 * in the browser, and cancelling transfers. Publish and download paths first store their target
 * item in m_refExperienceToBeUploaded or m_refExperienceToBeDownloaded, then start a background
 * worker, so the field must be set before the worker starts. Deleting ends with
 * RefreshExperiencesPanel, which starts the retrieval worker. GetOnlineConnection updates IsOnline
 * before shared experiences are built and before download links are verified.
 */
using LandeRa;
using LandeRa.Log;
using CyleRex;
using SellaNex.Common;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.IO;
using SellaNex.MVVM.ViewModel;
using SellaNex.Network;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Presentation.Common.Services.Logs;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using Microsoft.WindowsAPICodePack.Shell;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Web;
using System.Windows;
using System.Windows.Input;

namespace SellaNex.Presentation.Common.Services.Dialogs
{
	public partial class StartupPanelVM : IFWViewModel
	{
		/// <summary>
		/// Builds a new sorted collection and assigns it to MarketPlaceItems instead of reordering
		/// the items in place. Name sorts ascending and Date puts the newest first. Any other
		/// option sorts by rank, highest first, with ties ordered by name: ranks 5 "B", 5 "A", 3
		/// "C" give A, B, C.
		/// </summary>
		private void SortMarketPlaceProjects(MarketPlaceSortingOption refMarketPlaceSortingOption)
		{
			// A null or empty collection leaves the property untouched.
			if (MarketPlaceItems != null && Enumerable.Count(MarketPlaceItems) > 0)
			{
				if (refMarketPlaceSortingOption == MarketPlaceSortingOption.Name)
				{
					MarketPlaceItems = new IFWObservableCollection<MarketPlaceItem>(from project in MarketPlaceItems
																					orderby project.Name
																					select project);
				}
				else if (refMarketPlaceSortingOption == MarketPlaceSortingOption.Date)
				{
					MarketPlaceItems = new IFWObservableCollection<MarketPlaceItem>(from project in MarketPlaceItems
																					orderby project.LastUpdateDate descending
																					select project);
				}
				else
				{
					// This default branch covers every option other than Name and Date.
					MarketPlaceItems = new IFWObservableCollection<MarketPlaceItem>(from project in MarketPlaceItems
																					orderby project.Rank descending, project.Name
																					select project);
				}
			}
		}

		/// <summary>
		/// Picks a three-button or a two-button confirmation. The third button, replace with cloud
		/// version, appears only when the local and cloud copies differ (NewLocalOldCloud or
		/// OldLocalNewCloud) and the user may write. That means either an item that is neither
		/// shared nor a marketplace item, or a shared item with writing rights.
		/// </summary>
		private void OnDeleteLocalExperienceEvent(object sender, IFWGenericEventArgs<RecentProjectItem> e)
		{
			if (e.Param != null && e.Param != null)
			{
				RecentProjectItem param = e.Param;
				if ((param.ExperienceType == ExperienceType.NewLocalOldCloud || param.ExperienceType == ExperienceType.OldLocalNewCloud)
					&& ((!param.IsSharedByUser && !(param is MarketPlaceItem)) || (param.IsSharedByUser && param.HasWritingRights)))
				{
					string strChosenAction = ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Delete Confirmation", "Are you sure you want to delete the local version of this experience?", "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/question.png", null, new MessageBoxAction
					{
						Name = "Delete",
						DisplayName = "Delete",
						Action = () => true
					}, new MessageBoxAction
					{
						Name = "ReplaceWithCloudVersion",
						DisplayName = "Replace with cloud version",
						Action = () => true
					}, new MessageBoxAction
					{
						Name = "Cancel",
						DisplayName = "Cancel",
						Action = () => true,
						IsDefaultAction = true
					});
					// The dialog returns the Name of the chosen action, not its DisplayName.
					// Cancel, or any other returned value, matches no branch, so nothing happens.
					if (strChosenAction == "Delete")
					{
						DeleteLocalExperience(param);
					}
					else if (strChosenAction == "ReplaceWithCloudVersion")
					{
						// Replacing does not delete the local folder here. It unlocks the
						// experience, sets the flag, then downloads by ID through the public
						// overload, which looks the item up in LastOpenedItems.
						UnlockExperience(param.ExperienceID);
						m_bShouldStayOnTheXPPanel = true;
						StartExperienceDownload(param.ExperienceID);
					}
				}
				else
				{
					// All other types and permission cases get only Delete and Cancel.
					string strChosenAction = ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Delete Confirmation", "Are you sure you want to delete the local version of this experience?", "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/question.png", null, new MessageBoxAction
					{
						Name = "Delete",
						DisplayName = "Delete",
						Action = () => true
					}, new MessageBoxAction
					{
						Name = "Cancel",
						DisplayName = "Cancel",
						Action = () => true,
						IsDefaultAction = true
					});
					if (strChosenAction == "Delete")
					{
						DeleteLocalExperience(param);
					}
				}
			}
		}

		/// <summary>
		/// Returns at once for Cloud or Unavailable items, which have no local folder. It first
		/// tries to move the whole folder to the recycle bin, then falls back to moving its
		/// contents first. After either succeeds, Local items leave LastOpenedItems,
		/// local-plus-cloud items become Cloud, writable items are unlocked, and the panel is
		/// refreshed. A plain failure warns only when bShowErrors is true.
		/// </summary>
		private void DeleteLocalExperience(RecentProjectItem refProjectToBeDeleted, bool bShowErrors = true)
		{
			if (refProjectToBeDeleted.ExperienceType == ExperienceType.Cloud || refProjectToBeDeleted.ExperienceType == ExperienceType.Unavailable)
			{
				return;
			}
			// The entire folder that holds the experience file is removed, not only the file. For
			// example, C:\XP\Demo\Demo.xp removes C:\XP\Demo.
			string folderPath = Path.GetDirectoryName(refProjectToBeDeleted.Filename);
			IWaitingDialogService waitingDialogService = null;
			// The waiting dialog is optional. Every exit path below closes it when it was shown.
			if (ServicesLocator.HasService<IWaitingDialogService>())
			{
				waitingDialogService = ServicesLocator.Resolve<IWaitingDialogService>();
				waitingDialogService.Show();
				waitingDialogService.SetTopMost(isTopMost: true);
				waitingDialogService.SetState("Deleting experience...");
			}
			try
			{
				if (IFWFileHelper.MoveDirectoryToRecycleBin(folderPath))
				{
					if (waitingDialogService != null)
					{
						waitingDialogService.Close();
					}
					if (refProjectToBeDeleted.ExperienceType == ExperienceType.Local)
					{
						if (LastOpenedItems.Contains(refProjectToBeDeleted))
						{
							LastOpenedItems.Remove(refProjectToBeDeleted);
						}
					}
					else if (refProjectToBeDeleted.ExperienceType == ExperienceType.LocalCloud || refProjectToBeDeleted.ExperienceType == ExperienceType.NewLocalOldCloud || refProjectToBeDeleted.ExperienceType == ExperienceType.OldLocalNewCloud)
					{
						// The item stays in the list but is now shown as cloud-only.
						refProjectToBeDeleted.ExperienceType = ExperienceType.Cloud;
					}
					if (refProjectToBeDeleted.HasWritingRights)
					{
						UnlockExperience(refProjectToBeDeleted.ExperienceID);
					}
					RefreshExperiencesPanel();
				}
				else if (IFWFileHelper.MoveDirectoryContentsFirstToRecycleBin(folderPath))
				{
					if (waitingDialogService != null)
					{
						waitingDialogService.Close();
					}
					if (refProjectToBeDeleted.ExperienceType == ExperienceType.Local)
					{
						if (LastOpenedItems.Contains(refProjectToBeDeleted))
						{
							LastOpenedItems.Remove(refProjectToBeDeleted);
						}
					}
					else if (refProjectToBeDeleted.ExperienceType == ExperienceType.LocalCloud || refProjectToBeDeleted.ExperienceType == ExperienceType.NewLocalOldCloud || refProjectToBeDeleted.ExperienceType == ExperienceType.OldLocalNewCloud)
					{
						refProjectToBeDeleted.ExperienceType = ExperienceType.Cloud;
					}
					if (refProjectToBeDeleted.HasWritingRights)
					{
						UnlockExperience(refProjectToBeDeleted.ExperienceID);
					}
					RefreshExperiencesPanel();
				}
				else
				{
					if (waitingDialogService != null)
					{
						waitingDialogService.Close();
					}
					// With bShowErrors false, the failure is silent.
					if (bShowErrors)
					{
						ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Experience cannot be deleted", "This experience cannot be deleted. Make sure it is not currently being used, and then try again.", "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/warning.png", null, MessageBoxAction.OK);
					}
				}
			}
			catch (Exception ex)
			{
				// An exception closes the dialog and is only logged. No message appears regardless
				// of bShowErrors, and the panel is not refreshed.
				if (waitingDialogService != null)
				{
					waitingDialogService.Close();
				}
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Can't move folder to recycle bin='" + folderPath + "') ", ex, IFWLogPriority.High);
			}
		}

		/// <summary>
		/// Probes connectivity by opening a stream on a fixed public page. The stream is disposed
		/// without being read. Any exception counts as offline. The call blocks the calling thread
		/// until the request finishes or fails.
		/// </summary>
		private bool GetOnlineConnection()
		{
			try
			{
				using (WebClient webClient = new WebClient())
				{
					using (webClient.OpenRead("http://www.google.com"))
					{
						return true;
					}
				}
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// A null item does nothing. Each call builds its own client against the configured sharing
		/// URL. Both failure paths report, log and return early, so the success report and log run
		/// only after Dismiss returns normally. Error dialogs appear only when bShowErrors is true.
		/// </summary>
		private void DismissShare(RecentProjectItem refRecentProjectItem, bool bShowErrors)
		{
			if (refRecentProjectItem == null)
			{
				return;
			}
			ExperienceClient experienceClient = new ExperienceClient(100);
			experienceClient.Logger = new IFSLogger(ServicesLocator);
			experienceClient.ServerUrl = IFWApplicationConfiguration.GetConfig().TelveFenServerConfiguration.SharingUrl;
			try
			{
				experienceClient.Dismiss("YOUR-APPLICATION-ID", DeviceId, UserId, TrueLicenseId, ApplicationName, Version, refRecentProjectItem.ExperienceID);
			}
			catch (ExperienceException ex)
			{
				int result;
				// The server error code is a string, parsed for the report: "404" reports 404,
				// while a non-numeric code such as "E12" reports 0.
				ServicesLocator.Resolve<IIFSClientService>().SendReport("MC_DISMISS_SHARE_ERROR", int.TryParse(ex.ErrorCode, out result) ? result : 0, ex.ErrorMessage);
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Sharing of the project " + refRecentProjectItem.Filename + " could not be dismissed. " + ex, IFWLogPriority.High);
				if (bShowErrors)
				{
					ServicesLocator.Resolve<IDialogService>().ShowMessageBox(ex.ErrorTitle, ex.ErrorMessage, "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png", null, MessageBoxAction.OK);
				}
				return;
			}
			catch (Exception ex2)
			{
				ServicesLocator.Resolve<IIFSClientService>().SendReport("MC_DISMISS_SHARE_ERROR", 0, ex2.Message);
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Sharing of the project " + refRecentProjectItem.Filename + "could not be dismissed. " + ex2, IFWLogPriority.High);
				if (bShowErrors)
				{
					ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Unable to dismiss sharing", "An unknown error occurred while trying to dismiss the sharing of this experience. Please try again.", "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png", null, MessageBoxAction.OK);
				}
				return;
			}
			experienceClient = null;
			ServicesLocator.Resolve<IIFSClientService>().SendReport("MC_SHARING_DISSMISSED", 0, refRecentProjectItem.Filename);
			IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Sharing successfully dismissed for: " + refRecentProjectItem.Filename + ".", IFWLogPriority.High);
		}

		/// <summary>
		/// Reloads the MC configuration with force, then looks the experience up by ID in
		/// LastOpenedItems. When the condition below holds and the item is found, it scrolls to the
		/// item and starts the upload worker. An unknown ID starts nothing. When the condition
		/// fails, the settings page opens in the browser instead.
		/// </summary>
		public void PublishCurrentExperience(string strID)
		{
			MCConfiguration = TelveFenMCHelper.GetMCConfiguration(ServicesLocator, force: true);
			MCBox = TelveFenMCHelper.DefaultBoxName;
			m_refExperienceToBeUploaded = (from project in LastOpenedItems
										   where project.ExperienceID == strID
										   select project).FirstOrDefault();
			// With storage configured, it uploads. With storage not configured and no
			// configuration returned, it also uploads. With storage not configured but a
			// configuration present, only items shared by the user with writing rights upload.
			if (TelveFenMCHelper.IsStorageConfigured || (!TelveFenMCHelper.IsStorageConfigured && MCConfiguration == null) || (m_refExperienceToBeUploaded != null && m_refExperienceToBeUploaded.IsSharedByUser && m_refExperienceToBeUploaded.HasWritingRights))
			{
				if (m_refExperienceToBeUploaded != null)
				{
					RaiseScrollToXPEvent(m_refExperienceToBeUploaded);
					ExperienceNameToBeUploaded = m_refExperienceToBeUploaded.Name;
					// An existing storage name is kept. Otherwise the default box is used and
					// written back onto the item, which the cancel handler later clears for first
					// uploads.
					if (!string.IsNullOrEmpty(m_refExperienceToBeUploaded.StorageName))
					{
						StorageForUpload = m_refExperienceToBeUploaded.StorageName;
					}
					else
					{
						StorageForUpload = MCBox;
						m_refExperienceToBeUploaded.StorageName = MCBox;
					}
					m_refExperienceToBeUploaded.LoadingText = "Publishing on " + StorageForUpload;
					m_refExperienceToBeUploaded.IsAnimatedTextVisible = false;
					StartUploadAsyncWorker();
				}
				return;
			}
			// The settings URL is wrapped for auto-login when the client service exists. Failures,
			// including a missing configuration, are only logged.
			try
			{
				string strUrl = IFWApplicationConfiguration.GetConfig().TelveFenServerConfiguration.McUrl;
				strUrl += "/experiences/Settings.aspx";
				if (ServicesLocator != null && ServicesLocator.HasService<IIFSClientService>())
				{
					strUrl = ServicesLocator.Resolve<IIFSClientService>().GetMCAutoLoginUrl(strUrl);
				}
				Process.Start(strUrl);
			}
			catch (Exception ex)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, ex.Message, IFWLogPriority.High);
			}
		}

		public virtual void RefreshExperiencesPanel()
		{
			IFWApplicationConfiguration config = IFWApplicationConfiguration.GetConfig();
			if (config != null && config.TelveFenServerConfiguration != null && !string.IsNullOrEmpty(config.TelveFenServerConfiguration.McUrl))
			{
				string strMcUrl = config.TelveFenServerConfiguration.McUrl.ToLowerInvariant();
				IsIntegrationServer = strMcUrl.Contains("//integration.");
			}
			StartRetreveExperiencesAsyncWorker();
		}

		/// <summary>
		/// Refreshes IsOnline, then asks the client service for own, shared-with-me and market
		/// experiences in one call. Items whose Kind is MARKET become MarketPlaceItem and all
		/// others RecentProjectItem, each given the online state. Without the service or on
		/// failure, it returns an empty collection, never null.
		/// </summary>
		private IFWObservableCollection<RecentProjectItem> RetrieveSharedExperiences()
		{
			IsOnline = GetOnlineConnection();
			IFWObservableCollection<RecentProjectItem> iFWObservableCollection = new IFWObservableCollection<RecentProjectItem>();
			IIFSClientService iFSClientService = null;
			if (ServicesLocator.HasService<IIFSClientService>())
			{
				iFSClientService = ServicesLocator.Resolve<IIFSClientService>();
				List<NetExperienceV4> list = new List<NetExperienceV4>();
				try
				{
					list = iFSClientService.GetSharedExperiences("MINE | SHAREDWITHME | MARKET");
				}
				catch (EndpointNotFoundException)
				{
					// An unreachable endpoint is logged as information only. Other errors are also
					// reported to the service.
					IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "INFO : Unable to retrieve the experiences from MC.", IFWLogPriority.Medium);
				}
				catch (Exception ex)
				{
					ServicesLocator.Resolve<IIFSClientService>().SendReport("MC_STATUS_ERROR", 0, ex.Message);
					IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error while attempting to retrieve the shared experiences.", ex, IFWLogPriority.Medium);
				}
				// The service's result may be null, so the list is checked before iterating.
				if (list != null)
				{
					foreach (NetExperienceV4 item in list)
					{
						if (item.Kind == "MARKET")
						{
							iFWObservableCollection.Add(new MarketPlaceItem(item, IsOnline));
						}
						else
						{
							iFWObservableCollection.Add(new RecentProjectItem(item, IsOnline));
						}
					}
				}
			}
			return iFWObservableCollection;
		}

		private void OnDownloadSharedExperienceEvent(object sender, IFWGenericEventArgs<RecentProjectItem> e)
		{
			StartExperienceDownload(e.Param);
		}

		/// <summary>
		/// Refuses a second download while the worker is busy. Otherwise it stores the item in the
		/// field read by the worker. A null item clears the field and starts nothing.
		/// VerifyDownloadLink runs before the display name is computed, so the name comes from the
		/// refreshed Filename.
		/// </summary>
		private void StartExperienceDownload(RecentProjectItem refExperience)
		{
			if (refExperience != null && m_refDownloadBackgroundWorker != null && m_refDownloadBackgroundWorker.IsBusy)
			{
				ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Experience Download Error", "A download is already in progress. Please try again later.", "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png", null, MessageBoxAction.OK);
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Can't run the worker twice! Error while downloading " + refExperience.Filename + " from " + refExperience.StorageName + ". ", IFWLogPriority.High);
				return;
			}
			m_refExperienceToBeDownloaded = refExperience;
			if (m_refExperienceToBeDownloaded != null)
			{
				VerifyDownloadLink();
				// The name is the URL-decoded last path segment: ".../My%20Demo.xp" becomes "My
				// Demo.xp".
				ExperienceNameToBeDownloaded = HttpUtility.UrlDecode(System.IO.Path.GetFileName(m_refExperienceToBeDownloaded.Filename));
				m_refExperienceToBeDownloaded.LoadingText = "Starting download. Hang in there...";
				m_refExperienceToBeDownloaded.IsAnimatedTextVisible = true;
				StartDownloadAsyncWorker();
			}
		}

		/// <summary>
		/// Looks the ID up in LastOpenedItems. An unknown ID passes null on, so the download
		/// silently does not start. Only an empty ID or a null list logs an error.
		/// </summary>
		public void StartExperienceDownload(string strID)
		{
			if (!string.IsNullOrEmpty(strID) && LastOpenedItems != null)
			{
				RecentProjectItem recentProjectItem = (from item in LastOpenedItems
													   where item.ExperienceID == strID
													   select item).FirstOrDefault();
				StartExperienceDownload(recentProjectItem);
			}
			else
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Experience download failed. The ID: \"" + strID + "\" could not be found. ", IFWLogPriority.High);
			}
		}

		/// <summary>
		/// Requires m_refExperienceToBeDownloaded to be set. When online and the item has an ID, it
		/// copies Filename from the entry with the same ID in ExperiencesOnMC, so the download uses
		/// the server's current file name. Offline, no ID, or no match leaves Filename as it was.
		/// </summary>
		private void VerifyDownloadLink()
		{
			IsOnline = GetOnlineConnection();
			if (!IsOnline || string.IsNullOrEmpty(m_refExperienceToBeDownloaded.ExperienceID))
			{
				return;
			}
			RecentProjectItem recentProjectItem = (from item in ExperiencesOnMC
												   where item.ExperienceID == m_refExperienceToBeDownloaded.ExperienceID
												   select item).FirstOrDefault();
			if (recentProjectItem != null)
			{
				m_refExperienceToBeDownloaded.Filename = recentProjectItem.Filename;
			}
		}

		/// <summary>
		/// Uses the same decision as PublishCurrentExperience, but takes the item from the event
		/// and does not scroll. It also starts the upload worker when the item is null.
		/// </summary>
		private void OnPublishExperienceEvent(object sender, IFWGenericEventArgs<RecentProjectItem> e)
		{
			MCConfiguration = TelveFenMCHelper.GetMCConfiguration(ServicesLocator, force: true);
			MCBox = TelveFenMCHelper.DefaultBoxName;
			m_refExperienceToBeUploaded = e.Param;
			if (TelveFenMCHelper.IsStorageConfigured || (!TelveFenMCHelper.IsStorageConfigured && MCConfiguration == null) || (m_refExperienceToBeUploaded != null && m_refExperienceToBeUploaded.IsSharedByUser && m_refExperienceToBeUploaded.HasWritingRights))
			{
				if (m_refExperienceToBeUploaded != null)
				{
					ExperienceNameToBeUploaded = m_refExperienceToBeUploaded.Name;
					if (!string.IsNullOrEmpty(m_refExperienceToBeUploaded.StorageName))
					{
						StorageForUpload = m_refExperienceToBeUploaded.StorageName;
					}
					else
					{
						StorageForUpload = MCBox;
						m_refExperienceToBeUploaded.StorageName = MCBox;
					}
					m_refExperienceToBeUploaded.LoadingText = "Publishing on " + StorageForUpload;
					m_refExperienceToBeUploaded.IsAnimatedTextVisible = false;
				}
				StartUploadAsyncWorker();
				return;
			}
			try
			{
				string strUrl = IFWApplicationConfiguration.GetConfig().TelveFenServerConfiguration.McUrl;
				strUrl += "/experiences/Settings.aspx";
				if (ServicesLocator != null && ServicesLocator.HasService<IIFSClientService>())
				{
					strUrl = ServicesLocator.Resolve<IIFSClientService>().GetMCAutoLoginUrl(strUrl);
				}
				Process.Start(strUrl);
			}
			catch (Exception ex)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, ex.Message, IFWLogPriority.High);
			}
		}

		private void OnManageMCExperienceEvent(object sender, IFWGenericEventArgs<string> e)
		{
			OpenExperienceMCPage(e.Param);
		}

		/// <summary>
		/// Builds the page URL, adds xpid when an ID is given, then adds uid with "?" or "&amp;"
		/// depending on whether a query already exists. ID "42" and user "u7" give
		/// ".../my-experiences.aspx?xpid=42&amp;uid=u7"; with no ID it gives "...?uid=u7". Failures
		/// are logged as general entries.
		/// </summary>
		private void OpenExperienceMCPage(string strID)
		{
			try
			{
				string strUrl = IFWApplicationConfiguration.GetConfig().TelveFenServerConfiguration.McUrl;
				strUrl += "/experiences/my-experiences.aspx";
				if (!string.IsNullOrEmpty(strID))
				{
					strUrl = strUrl + "?xpid=" + strID;
				}
				if (!string.IsNullOrEmpty(UserId))
				{
					strUrl = strUrl + (strUrl.Contains("?") ? "&uid=" : "?uid=") + UserId;
				}
				if (ServicesLocator != null && ServicesLocator.HasService<IIFSClientService>())
				{
					strUrl = ServicesLocator.Resolve<IIFSClientService>().GetMCAutoLoginUrl(strUrl);
				}
				Process.Start(strUrl);
			}
			catch (Exception ex)
			{
				IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Could not reach experience on MC: " + ex.Message, IFWLogPriority.High);
			}
		}

		/// <summary>
		/// Uses the same URL scheme as OpenExperienceMCPage, but targets the marketplace page.
		/// </summary>
		private void OnOpenMarketPlaceExperienceEvent(object sender, IFWGenericEventArgs<string> e)
		{
			try
			{
				string strUrl = IFWApplicationConfiguration.GetConfig().TelveFenServerConfiguration.McUrl;
				strUrl += "/marketplace/";
				if (!string.IsNullOrEmpty(e.Param))
				{
					strUrl = strUrl + "?xpid=" + e.Param;
				}
				if (!string.IsNullOrEmpty(UserId))
				{
					strUrl = strUrl + (strUrl.Contains("?") ? "&uid=" : "?uid=") + UserId;
				}
				if (ServicesLocator != null && ServicesLocator.HasService<IIFSClientService>())
				{
					strUrl = ServicesLocator.Resolve<IIFSClientService>().GetMCAutoLoginUrl(strUrl);
				}
				Process.Start(strUrl);
			}
			catch (Exception ex)
			{
				IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Could not reach experience on Market Place: " + ex.Message, IFWLogPriority.High);
			}
		}

		/// <summary>
		/// Shows the wait cursor while stopping whichever transfers are active, both if both are.
		/// Reports carry the shared stopwatch's elapsed milliseconds cast to int. Marketplace
		/// downloads use their own report name.
		/// </summary>
		private void OnCancelExperienceEvent(object sender, IFWGenericEventArgs<string> e)
		{
			CurrentCursor = Cursors.Wait;
			if (IsExperienceDownloading)
			{
				StopDownloadAsyncWorker();
				if (m_refExperienceToBeDownloaded != null)
				{
					IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Download from MC has been canceled: " + m_refExperienceToBeDownloaded.Filename + " from " + m_refExperienceToBeDownloaded.StorageName + ".", IFWLogPriority.High);
					string strReportAction = "MC_DOWNLOAD_CANCELED";
					if (m_refExperienceToBeDownloaded is MarketPlaceItem)
					{
						strReportAction = "SAMPLE_DOWNLOAD_CANCELED";
					}
					ServicesLocator.Resolve<IIFSClientService>().SendReport(strReportAction, (int)watch.ElapsedMilliseconds, m_refExperienceToBeDownloaded.Filename);
				}
			}
			if (IsUploading)
			{
				StopUploadAsyncWorker();
				if (m_refExperienceToBeUploaded != null)
				{
					IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Publish has been canceled: " + m_refExperienceToBeUploaded.Filename + " to " + m_refExperienceToBeUploaded.StorageName + ".", IFWLogPriority.High);
					RecentProjectItem recentProjectItem = (from proj in LastOpenedItems
														   where proj.ExperienceID == m_refExperienceToBeUploaded.ExperienceID
														   select proj).FirstOrDefault();
					// A listed NewLocalOldCloud item was an update, so its storage name is kept.
					if (recentProjectItem != null && recentProjectItem.ExperienceType == ExperienceType.NewLocalOldCloud)
					{
						ServicesLocator.Resolve<IIFSClientService>().SendReport("MC_UPDATE_CANCELED", (int)watch.ElapsedMilliseconds, m_refExperienceToBeUploaded.Filename);
					}
					else
					{
						// For a first upload, clearing the storage name undoes the default box
						// assigned at publish time, so the next publish chooses again.
						m_refExperienceToBeUploaded.StorageName = null;
						ServicesLocator.Resolve<IIFSClientService>().SendReport("MC_UPLOAD_CANCELED", (int)watch.ElapsedMilliseconds, m_refExperienceToBeUploaded.Filename);
					}
				}
			}
			CurrentCursor = Cursors.Arrow;
		}

		private void StartDownloadAsyncWorker()
		{
			// StartExperienceDownload refuses a second download before it gets here, so these
			// flags and the items below are only set for the download that starts.
			IsExperienceDownloading = true;
			IsEnabled = false;
			// The target is matched by ExperienceID, not by reference, so the listed entry with
			// that ID is marked even when the download item is a different object. Its progress
			// starts at 1.
			if (m_refExperienceToBeDownloaded != null && LastOpenedItems != null)
			{
				foreach (RecentProjectItem lastOpenedItem in LastOpenedItems)
				{
					if (lastOpenedItem.ExperienceID != m_refExperienceToBeDownloaded.ExperienceID)
					{
						lastOpenedItem.IsEnabled = false;
						lastOpenedItem.IsLoading = false;
					}
					else
					{
						lastOpenedItem.Progress = 1;
						lastOpenedItem.IsEnabled = true;
						lastOpenedItem.IsLoading = true;
					}
				}
			}
			// The worker is created once and reused. Handlers are attached only at creation, so
			// they are never attached twice.
			if (m_refDownloadBackgroundWorker == null)
			{
				m_refDownloadBackgroundWorker = new BackgroundWorker();
				m_refDownloadBackgroundWorker.WorkerSupportsCancellation = true;
				m_refDownloadBackgroundWorker.WorkerReportsProgress = true;
				m_refDownloadBackgroundWorker.DoWork += OnDownloadBackgroundWorkerDoWork;
				m_refDownloadBackgroundWorker.ProgressChanged += OnDownloadProgressChanged;
				m_refDownloadBackgroundWorker.RunWorkerCompleted += OnDownloadRunWorkerCompleted;
			}
			if (!m_refDownloadBackgroundWorker.IsBusy)
			{
				m_refDownloadBackgroundWorker.RunWorkerAsync();
				return;
			}
			// This branch shows the same busy message as StartExperienceDownload and starts
			// nothing.
			ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Experience Download Error", "A download is already in progress. Please try again later.", "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png", null, MessageBoxAction.OK);
			if (m_refExperienceToBeDownloaded != null)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Can't run the worker twice! Error while downloading " + m_refExperienceToBeDownloaded.Filename + " from " + m_refExperienceToBeDownloaded.StorageName + ". ", IFWLogPriority.High);
			}
		}
	}
}
