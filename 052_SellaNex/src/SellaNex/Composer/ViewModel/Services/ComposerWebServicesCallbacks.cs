/*
 * Implements a small REST-style service that reports license details, device details and whether
 * the composer is in play mode. IComposerWebServices maps each operation to a GET URI template,
 * and ComposerWebServicesCallbacks answers those calls. The callbacks share one static services
 * locator, which is set from outside through SetServicesLocator. Each operation fills its result
 * and calls SetOutgoingResponseFormat before returning. LicenseInfos and DeviceInfos are plain
 * field holders used as the response bodies.
 */
using System;
using System.ComponentModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;

using SellaNex.Helpers;
using SellaNex.Licensing;
using SellaNex.Presentation.Model.Xml;
using SellaNex.Presentation.ViewModel.Services.RemoteControl;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

using SellaNex.Composer.Contracts.Services;

namespace SellaNex.Composer.ViewModel.Services
{
    public class ComposerWebServicesCallbacks : IComposerWebServices
    {
        /// <summary>
        /// Static, so every callback instance the host creates sees the same locator. It stays null
        /// until SetServicesLocator is called.
        /// </summary>
        private static IIFWServicesLocator ServicesLocator = null;
        public static void SetServicesLocator(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;
        }

        /// <summary>
        /// Without a locator there is no logger to use, so the message goes to the console and the
        /// exception is not written.
        /// </summary>
        public static void NotifyError(string strError, Exception ex = null)
        {
            if (ServicesLocator != null)
            {
                SellaNex.Helpers.IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strError, ex, IFWLogPriority.Medium);
            }
            else
            {
                Console.WriteLine(strError);
            }
        }

        /// <summary>
        /// Reads every field from the license service singleton, so this operation works even when
        /// no services locator has been set.
        /// </summary>
        public LicenseInfos ExecuteGetLicenseInfos()
        {
            LicenseInfos licenseInfos = new LicenseInfos();
            licenseInfos.Id = IFWLicenseService.Instance.LicenseId.ToString();
            licenseInfos.Tier = IFWLicenseService.Instance.EditionLevel;
            licenseInfos.LicenseUser = IFWLicenseService.Instance.CustomerEmail;
            // User is the lower-cased form of LicenseUser; for example, "ABC" becomes "abc".
            licenseInfos.User = licenseInfos.LicenseUser.ToLower();
            licenseInfos.UserId = IFWLicenseService.Instance.UserId.ToString();
            RemoteControlHelper.SetOutgoingResponseFormat();
            return licenseInfos;
        }

        public DeviceInfos ExecuteGetDeviceInfos()
        {
            DeviceInfos deviceInfos = new DeviceInfos();
            deviceInfos.Id = IFWUIDHelper.GetDeviceID();
            deviceInfos.Name = Environment.MachineName;
            deviceInfos.Version = ApiNumberHelper.GetCurrentReleaseNumber();
            deviceInfos.CompleteVersion = ApiNumberHelper.GetCompleteReleaseNumber();
            RemoteControlHelper.SetOutgoingResponseFormat();
            return deviceInfos;
        }

        /// <summary>
        /// Returns false when no locator has been set. Otherwise it reads IsInPlayMode from the
        /// resolved presentation service.
        /// </summary>
        public bool ExecuteIsInPlayMode()
        {
            bool isInPlayMode = false;
            if (ServicesLocator != null)
            {
                var presentationService = ServicesLocator.Resolve<IPresentationService>();
                isInPlayMode = presentationService.IsInPlayMode;
            }
            RemoteControlHelper.SetOutgoingResponseFormat();
            return isInPlayMode;
        }
    }

    /// <summary>
    /// Each UriTemplate is relative to the endpoint's base address, so playMode is reached with a
    /// GET on that address followed by /playMode.
    /// </summary>
    [ServiceContract]
    public interface IComposerWebServices
    {
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "playMode")]
        [Description("Indicates if the Composer is in Play mode or not")]
        bool ExecuteIsInPlayMode();

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "license")]
        [Description("Get basic information on Composer license")]
        LicenseInfos ExecuteGetLicenseInfos();

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "device")]
        [Description("Get basic information on device")]
        DeviceInfos ExecuteGetDeviceInfos();
    }

    /// <summary>
    /// These classes carry no data contract attributes, so their public fields are what gets
    /// serialized into the response.
    /// </summary>
    public class LicenseInfos
    {
        public string Id;
        public string Tier;
        public string User;
        public string UserId;
        public string LicenseUser;
    };

    public class DeviceInfos
    {
        public string Id;
        public string Name;
        public string Version;
        public string CompleteVersion;
    };
}
