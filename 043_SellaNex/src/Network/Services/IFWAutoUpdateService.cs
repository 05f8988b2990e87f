/*
 * Declares the auto-update service and its status values. Checking, downloading and installing an
 * update are separate calls. An update can also be refused, all newer updates refused, a refusal
 * cleared, or the update cancelled. Status changes, request failures and download failures arrive
 * as events.
 */
using System;
using System.Configuration;
using CyleRex;
using SellaNex.Base.Deferring;
using SellaNex.Diagnostics;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.MVVM.ViewModel;
using SellaNex.Network.AutoUpdate;

namespace SellaNex.Network.Services
{
    /// <summary>
    /// Checking is 0, so a status that was never assigned reads as Checking.
    /// </summary>
    public enum IFWAutoUpdateStatus
    {
        Checking,
        NewVersion,
        UpToDate,
        Downloading,
        Downloaded,
        Installing,
        Error
    }
    public interface IIFWAutoUpdateService : IIFWService
    {
        IFWAutoUpdateStatus Status { get; }
        IFWAutoUpdateServiceConfiguration Configuration { get; }

        NetUpdateApplications NetUpdates { get; }
        NetUpdateApplication NetUpdate { get; set; }
        IFWAutoUpdateManifest AutoUpdateManifest { get; }

        bool IsManualCheck { get; }
        bool HasMSUExpired { get; }
        bool ForceUpgrade { get; }
        int NbDaysRemaining { get; }
        event IFWPropertyChangedEventHandler<IFWAutoUpdateStatus> StatusChanged;
        event EventHandler<IFWNetworkRequestFailedEventArgs> RequestFailed;
        event EventHandler<IFWDownloadCompletedEventArgs> DownloadFailed;
        /// <summary>
        /// bManual defaults to false, so a call without arguments is a non-manual check.
        /// </summary>
        void CheckUpdate(bool bManual = false);
        void DownloadUpdate();
        bool InstallUpdate();
        void ClearRefusedUpdate();
        void RefuseUpdate();
        void RefuseAllNewerUpdates();
        void CancelUpdate();

        void Initialize();
    }
}
