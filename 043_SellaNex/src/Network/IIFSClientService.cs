/*
 * Declares the client for a remote service. It holds device, user, license, version, application,
 * key and session identity. It performs license activation, checks, logins, logout and status
 * changes, and fetches messages, shares, shared experiences, details and startup information.
 * Calls returning Net types hand back their result directly. The update and data-set queries
 * return nothing and have matching Completed events. Crash reports, reports, uploads and e-mail
 * are void methods.
 */
using System;
using System.Collections.Generic;

using SellaNex.ServicesLocator.Interfaces;

using CyleRex;

namespace SellaNex.Network
{
    public interface IIFSClientService : IIFWService
    {
        string DeviceId { get; set; }
        List<string> OldDeviceIds { get; set; }
        Guid UserId { get; set; }
        Guid LicenseId { get; set; }
        string Version { get; set; }
        string ApplicationName { get; set; }
        string Key { get; set; }
        string SessionId { get; }

        void AddFallbackEndpoint(string endpointName, string absoluteUri);

        NetLicense ActivateLicense(Boolean floatingLicense);

        NetLicense CheckLicense();

        NetMessagingWindow CheckMessages(bool skipMessage);

        NetPain GetPainInfo();

        NetLicense GetNewFreeLicense(String username, String password);

        NetLicense Login(String username, String password);

        NetLicense LoginWithCredential(String credential);

        NetLicense LoginFromShare(String shareId, String apiKey);

        void Logout();

        bool ChangeDeviceId(string refOldDeviceId, string refNewDeviceId);

        /// <summary>
        /// newStatus is a short, the same type as the LicenseStatus constants STATUS_RETAINED (0)
        /// and STATUS_FLOATING (1).
        /// </summary>
        NetLicense ChangeLicenseStatus(short newStatus);

        List<NetExperienceV4> GetSharedExperiences(string kinds = null);

        List<NetExperienceV2> GetSharedExperiencesFrom(string email);

        bool PushLicenseFile(string strPath);
        bool PushLicenseBytes(byte[] data);
        event System.EventHandler CrashReportSent;
        /// <summary>
        /// Returns nothing; it has a matching GetUpdateApplicationsCompleted event, just as
        /// GetDataSets pairs with GetDataSetsCompleted.
        /// </summary>
        void GetUpdateApplications(bool bIsManualUpdate);
        void GetDataSets();
        event EventHandler<GetUpdatesCompletedEventArgs> GetUpdateApplicationsCompleted;
        event EventHandler<GetDataSetsCompletedEventArgs> GetDataSetsCompleted;
        event EventHandler ReportSent;
        void SendCrashReport(Guid crashId, SellaNex.Helpers.IFWCrashType crashType, bool isAutomaticReport, long runningTime, string SystemVersion, string SystemArch, string Exception, string Email, string SystemInfo, string Comment, string IfxContent, string strHistory = null);
        /// <summary>
        /// Besides adding AppVersion, this overload swaps the order of SystemInfo and Comment, so
        /// positional string arguments land in different parameters depending on which overload is
        /// chosen.
        /// </summary>
        void SendCrashReport(Guid crashId, SellaNex.Helpers.IFWCrashType crashType, bool isAutomaticReport, long runningTime, string SystemVersion, string SystemArch, string Exception, string Email, string Comment, string SystemInfo, string AppVersion, string IfxContent, string strHistory = null);
        void SendReport(string action, int iValue, string sValue);
        void UploadProject(string projectId, string ifxContent);
        void SendEmail(string to, string subject, string body, List<string> attachments);
        NetDetails GetDetails();
        NetShare GetShare(string shareId);
        NetStartUp GetStartInfo();
        string GetMCAutoLoginUrl(string strBasicMCUrl);
        void NotifyDataSetLoad(string refDataSetVersionId);
        void NotifyStartLoadingDataSet(string refDataSetVersionId);
    }
}
