/*
 * Implements the IFW services client and IFS client service interfaces with no server behind them:
 * no method does anything beyond returning a fixed value. Every method that returns an object
 * returns null, while ChangeDeviceId and both PushLicense methods return true. Only the
 * constructor does real work, copying Key and ApplicationName from an optional configuration
 * element and setting UserId.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime;
using System.Windows.Threading;
using System.ServiceModel;

using System.ServiceModel.Channels;
using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Network.IFS
{
    public class IFSEmptyClientService : IIFWServicesClient, IIFSClientService
    {
        #region PUBLIC
        /// <summary>
        /// Gets or sets the service locator.
        /// </summary>
        /// <value>
        /// The service locator.
        /// </value>
        public IIFWServicesLocator ServicesLocator { private get; set; }

        /// <summary>
        /// ChangeDeviceId leaves these unchanged, so they hold only what a caller assigns;
        /// OldDeviceIds starts as null, not as an empty list.
        /// </summary>
        public String DeviceId { get; set; }
        public List<String> OldDeviceIds { get; set; }

        public Guid UserId { get; set; }
        public Guid LicenseId { get; set; }

        public String Version { get; set; }

        public string ApplicationName { get; set; }

        public string Key { get; set; }

        /// <summary>
        /// This has no setter and always returns String.Empty.
        /// </summary>
        public string SessionId
        {
            get { return String.Empty; }
        }


        #endregion

        #region EVENTs
        public event EventHandler CrashReportSent;
        public event EventHandler<GetUpdatesCompletedEventArgs> GetUpdateApplicationsCompleted;
        public event EventHandler<GetDataSetsCompletedEventArgs> GetDataSetsCompleted;
        public event EventHandler ReportSent;
        #endregion

        #region Methods

        /// <summary>
        /// Without a configuration, Key and ApplicationName stay null. With one, Key is marked
        /// required in the configuration element, but ApplicationName is optional and may still be
        /// null. LicenseId keeps its default of Guid.Empty.
        /// </summary>
        public IFSEmptyClientService(TelveFenServerConfiguration configuration = null)
        {
            this.UserId = Guid.Empty;
            if (configuration != null)
            {
                Key = configuration.Key;
                ApplicationName = configuration.ApplicationName;
            }
        }

        /// <summary>
        /// Both arguments are ignored and no endpoint is recorded, so later calls behave the same
        /// either way.
        /// </summary>
        public void AddFallbackEndpoint(string endpointName, string absoluteUri)
        {
        }

        /// <summary>
        /// Every license-returning method here returns null. For example, Login("a", "b") gives
        /// null, so callers must null-check before reading any license field.
        /// </summary>
        public CyleRex.NetLicense ActivateLicense(bool floatingLicense)
        {
            return null;
        }

        public CyleRex.NetLicense CheckLicense()
        {
            return null;
        }

        public CyleRex.NetMessagingWindow CheckMessages(bool skipMessage)
        {
            return null;
        }

        public CyleRex.NetPain GetPainInfo()
        {
            return null;
        }

        public CyleRex.NetLicense GetNewFreeLicense(string username, string password)
        {
            return null;
        }

        public CyleRex.NetLicense Login(string username, string password)
        {
            return null;
        }

        public CyleRex.NetLicense LoginWithCredential(string credential)
        {
            return null;
        }

        public CyleRex.NetLicense LoginFromShare(string shareId, string apiKey)
        {
            return null;
        }

        public void Logout()
        {
        }

        /// <summary>
        /// Returns true without touching DeviceId or OldDeviceIds, so a caller sees the change as
        /// successful even though nothing changed.
        /// </summary>
        public bool ChangeDeviceId(string refOldDeviceId, string refNewDeviceId)
        {
            return true;
        }

        public CyleRex.NetLicense ChangeLicenseStatus(short newStatus)
        {
            return null;
        }

        /// <summary>
        /// The result is null rather than an empty list, so a foreach over it throws
        /// NullReferenceException.
        /// </summary>
        public List<CyleRex.NetExperienceV4> GetSharedExperiences(string kinds = null)
        {
            return null;
        }

        public List<CyleRex.NetExperienceV2> GetSharedExperiencesFrom(string email)
        {
            return null;
        }

        /// <summary>
        /// Reports success without reading the path or the bytes; no file is opened.
        /// </summary>
        public bool PushLicenseFile(string strPath)
        {
            return true;
        }

        public bool PushLicenseBytes(byte[] data)
        {
            return true;
        }

        /// <summary>
        /// The two SendCrashReport overloads differ by the extra AppVersion argument and by the
        /// order of Comment and SystemInfo. Both discard all of their input.
        /// </summary>
        public void SendCrashReport(Guid crashId, SellaNex.Helpers.IFWCrashType crashType, bool isAutomaticReport, long runningTime,
                                    string SystemVersion, string SystemArch, string Exception, string Email,
                                    string SystemInfo, string Comment, string IfxContent, string strHistory = null)
        {

        }

        public void SendCrashReport(Guid crashId, SellaNex.Helpers.IFWCrashType crashType, bool isAutomaticReport, long runningTime,
                                    string SystemVersion, string SystemArch, string Exception, string Email,
                                    string Comment, string SystemInfo, string AppVersion, string IfxContent, string strHistory = null)
        {

        }

        /// <summary>
        /// Sends a report.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="iValue">The extra value.</param>
        public void SendReport(string action, int iValue, string sValue)
        {
        }

        public void UploadProject(string projectId, string ifxContent)
        {

        }

        /// <summary>
        /// Returns at once without starting any request, and no completion event follows from this
        /// call.
        /// </summary>
        public void GetUpdateApplications(bool bIsManualUpdate)
        {
        }

        public void SendEmail(string to, string subject, string body, List<string> attachments)
        {
        }

        public CyleRex.NetDetails GetDetails()
        {
            return null;
        }

        public CyleRex.NetShare GetShare(string shareId)
        {
            return null;
        }

        public CyleRex.NetStartUp GetStartInfo()
        {
            return null;
        }

        /// <summary>
        /// Returns null rather than echoing strBasicMCUrl, so a caller building a link from it must
        /// handle null.
        /// </summary>
        public string GetMCAutoLoginUrl(string strBasicMCUrl)
        {
            return null;
        }

        public void GetDataSets()
        {
        }

        public void NotifyDataSetLoad(string refDataSetVersionId)
        {
        }

        public void NotifyStartLoadingDataSet(string refDataSetVersionId)
        {
        }

        #endregion Methods
    }
}
