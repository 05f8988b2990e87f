using CyleRex;
using SellaNex.Helpers;
using SellaNex.Network;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;

namespace SellaNex.Presentation.Common.Services
{
    /// <summary>
    /// Do nothing... Yes this is a mock client.
    /// </summary>
    public class MockIFSClientService : IIFSClientService, IIFWService
    {
        #region Declarations

        /// <summary>
        /// Implementation of CrashReport sent event.
        /// </summary>
        public event EventHandler CrashReportSent;

        /// <summary>
        /// Implementation of GetUpdates Completed event.
        /// </summary>
        public event EventHandler<GetUpdatesCompletedEventArgs> GetUpdateApplicationsCompleted;

        /// <summary>
        /// Implementation of GetDataSetsCompleted event.
        /// </summary>
        public event EventHandler<GetDataSetsCompletedEventArgs> GetDataSetsCompleted;

        /// <summary>
        /// Implementation of ReportSent event
        /// </summary>
        public event EventHandler ReportSent;

        #endregion

        #region Properties

        /// <summary>
        /// Implementation of DeviceId property.
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Implementation of OldDeviceIds property.
        /// </summary>
        public List<string> OldDeviceIds { get; set; }

        /// <summary>
        /// Implementation of UserId property.
        /// </summary>
        public Guid UserId { get; set; }

        /// <summary>
        /// Implementation of LicenseId property.
        /// </summary>
        public Guid LicenseId { get; set; }

        /// <summary>
        /// Implementation of Version property.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Implementation of ApplicationName property.
        /// </summary>
        public string ApplicationName { get; set; }

        /// <summary>
        /// Implementation of Key property.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Always empty, never null, so callers may use it without a null check; no session is ever
        /// opened.
        /// </summary>
        public string SessionId
        {
            get { return string.Empty; }
        }
        #endregion

        #region Functions

        /// <summary>
        /// Returns null: no licence is ever created, so callers must handle a null licence.
        /// </summary>
        public NetLicense GetNewFreeLicense(string username, string password)
        {
            return null;
        }

        /// <summary>
        /// Implementation of Login function.
        /// </summary>
        public NetLicense Login(string username, string password)
        {
            return null;
        }

        /// <summary>
        /// Ignores the endpoint; no network traffic is ever made, so a fallback has nothing to fall
        /// back from.
        /// </summary>
        public void AddFallbackEndpoint(string endpointName, string absoluteUri)
        {
        }

        /// <summary>
        /// Implementation of ActivateLicense function.
        /// </summary>
        public NetLicense ActivateLicense(bool floatingLicense)
        {
            // Returns null whatever floatingLicense is; no licence is activated.
            return null;
        }

        /// <summary>
        /// Implementation of CheckLicense function.
        /// </summary>
        public NetLicense CheckLicense()
        {
            // Null means no licence was found, so licence-gated features must cope with its
            // absence.
            return null;
        }

        /// <summary>
        /// Implementation of CheckMessages function.
        /// </summary>
        public NetMessagingWindow CheckMessages(bool skipMessage)
        {
            // Null: there are never any messages to show, whatever skipMessage asks.
            return null;
        }

        /// <summary>
        /// Implementation of GetPainInfo function.
        /// </summary>
        public NetPain GetPainInfo()
        {
            // Returns null; no info is ever fetched.
            return null;
        }

        /// <summary>
        /// Implementation of LoginWithCredential function.
        /// </summary>
        public NetLicense LoginWithCredential(string credential)
        {
            // The credential is never read; login always yields null.
            return null;
        }

        /// <summary>
        /// Implementation of LoginFromShare function
        /// </summary>
        public NetLicense LoginFromShare(string shareId, string apiKey)
        {
            // Ignores shareId and apiKey and always returns null.
            return null;
        }

        /// <summary>
        /// Implementation of Logout function.
        /// </summary>
        public void Logout()
        {
            // Throws rather than doing nothing, unlike the other members; callers reaching this on
            // the mock will fail.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Implementation of ChangeDeviceId function.
        /// </summary>
        public bool ChangeDeviceId(string refOldDeviceId, string refNewDeviceId)
        {
            // Throws; no device id change is ever done, and DeviceId and OldDeviceIds are left as
            // set.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Implementation of ChangeLicenseStatus function.
        /// </summary>
        public NetLicense ChangeLicenseStatus(short newStatus)
        {
            // Throws for any newStatus, so a status change cannot be simulated with this client.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Implementation of ReleaseLicense function.
        /// </summary>
        public NetLicense ReleaseLicense()
        {
            // Throws; releasing a licence is not supported by the mock.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reports success without reading the path, so callers proceed as if the file were pushed.
        /// </summary>
        public bool PushLicenseFile(string strPath)
        {
            return true;
        }

        /// <summary>
        /// Reports success for any data, including null or empty, without storing it.
        /// </summary>
        public bool PushLicenseBytes(Byte[] data)
        {
            return true;
        }

        /// <summary>
        /// Implementation of GetUpdateApplications function.
        /// </summary>
        public void GetUpdateApplications(bool bIsManualUpdate)
        {
            // Throws, so GetUpdateApplicationsCompleted is never raised by this client.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Implementation of GetDataSets function.
        /// </summary>
        public void GetDataSets()
        {
            // Throws, so GetDataSetsCompleted is never raised by this client.
            throw new NotImplementedException();
        }

        /// <summary>
        /// The project content is discarded; nothing is uploaded.
        /// </summary>
        public void UploadProject(string projectId, string ifxContent)
        {
        }

        /// <summary>
        /// Returns null rather than an empty list, whatever kinds is; callers must check for null
        /// before iterating.
        /// </summary>
        public List<NetExperienceV4> GetSharedExperiences(string kinds = null)
        {
            return null;
        }

        /// <summary>
        /// Null, not an empty list, for any email.
        /// </summary>
        public List<NetExperienceV2> GetSharedExperiencesFrom(string email)
        {
            return null;
        }

        /// <summary>
        /// Implementation of SendCrashReport function.
        /// </summary>
        public void SendCrashReport(System.Guid crashId, IFWCrashType crashType, bool isAutomaticReport,
            long runningTime, string SystemVersion, string SystemArch, string Exception, string Email,
            string SystemInfo, string Comment, string IfxContent, string history)
        {
        }

        /// <summary>
        /// Implementation of SendCrashReport function.
        /// </summary>
        public void SendCrashReport(System.Guid crashId, IFWCrashType crashType, bool isAutomaticReport,
            long runningTime, string SystemVersion, string SystemArch, string Exception, string Email,
            string Comment, string SystemInfo, string AppVersion, string IfxContent, string history)
        {
        }

        /// <summary>
        /// Drops the report, and ReportSent is never raised.
        /// </summary>
        public void SendReport(string action, int iValue, string sValue)
        {
        }

        /// <summary>
        /// Implementation of GetDetails function.
        /// </summary>
        public NetDetails GetDetails()
        {
            // Returns null; there are no details.
            return null;
        }

        /// <summary>
        /// Implementation of GetShare function.
        /// </summary>
        public NetShare GetShare(string shareId)
        {
            // Null for any shareId.
            return null;
        }

        /// <summary>
        /// Implementation of GetStartInfo function.
        /// </summary>
        public NetStartUp GetStartInfo()
        {
            // Null; callers get no start-up info.
            return null;
        }

        /// <summary>
        /// Implementation of GetMCAutoLoginUrl function.
        /// </summary>
        public string GetMCAutoLoginUrl(string strBasicMCUrl)
        {
            // Null, not the input URL, so callers cannot open the URL without a null check.
            return null;
        }

        /// <summary>
        /// Implementation of NotifyDataSetLoad function
        /// </summary>
        public void NotifyDataSetLoad(string refDataSetVersionId)
        {
            // Throws; a data set load cannot be reported through the mock.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Implementation of NotifyStartLoadingDataSet function
        /// </summary>
        public void NotifyStartLoadingDataSet(string refDataSetVersionId)
        {
            // Throws, like NotifyDataSetLoad.
            throw new NotImplementedException();
        }

        /// <summary>
        /// The message is discarded; nothing is sent and the attachments are not read.
        /// </summary>
        public void SendEmail(string to, string subject, string body, List<string> attachments)
        {
        }
        #endregion
    }
}
