/*
 * Exposes device, license, application and OS details to embedded JavaScript, along with helpers
 * that build server URLs and entry points for Bluetooth LE advertising and beacon scanning. Data
 * comes from the license singleton, the application configuration, WMI, the environment and
 * services found through the injected IIFWServicesLocator. The Bluetooth methods pass their work
 * to the shared BluetoothLowEnergyService instance, so its state lasts across script calls. The
 * beacon methods also cache the OS version number on that instance and allow the WinRT watcher
 * only on matching systems.
 */
using System;
using System.Linq;
using System.Reflection;
using SellaNex.Licensing;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Interfaces;
using SellaNex.Presentation.Model.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Common;
using System.Windows;
using SellaNex.Presentation.Services;
using System.Management;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Helpers;
using WinBeacon.Stack.Controllers;

namespace SellaNex.Presentation.InterfaceAssets.JavaScript.Embedded
{
	public class IFWJavaScriptPlayerService
	{
		public static string NAME = "playerService";

		private readonly IIFWServicesLocator m_refServicesLocator;

		public IFWJavaScriptPlayerService(IIFWServicesLocator servicesLocator)
		{
			this.m_refServicesLocator = servicesLocator;
		}

		public string getUserId()
		{
		    return IFWLicenseService.Instance.UserId.ToString();
		}

		public string getLicenseId()
		{
		    return IFWLicenseService.Instance.LicenseId.ToString();
		}

		public string getDeviceName()
		{
		    return Environment.MachineName;
		}

        /// <summary>
        /// Returns null when the naming service is not registered or no presentation model is
        /// current.
        /// </summary>
        public string getCurrentExperienceName()
        {
            if (this.m_refServicesLocator.HasService<IPlayerNamingService>())
            {
                IPlayerNamingService refNamingService = this.m_refServicesLocator.Resolve<IPlayerNamingService>();
                if (refNamingService.CurrentPresentationModel != null)
                {
                    return refNamingService.CurrentPresentationModel.Name;
                }
            }
            return null;
        }

        public string getCurrentSpaceName()
        {
            if (this.m_refServicesLocator.HasService<IPlayerNavigationService>())
            {
                IPlayerNavigationService refNavigationService = this.m_refServicesLocator.Resolve<IPlayerNavigationService>();
                return refNavigationService.GetCurrentSpaceName();
            }
            return null;
        }

        /// <summary>
        /// Any configured name that contains "Player", such as "MyPlayerApp", gives "Player"; every
        /// other name gives "Composer".
        /// </summary>
        public string getApplicationName()
		{
            string appName = IFWApplicationConfiguration.GetConfig().TelveFenServerConfiguration.ApplicationName;

            if (appName.Contains("Player")) 
            {
                return "Player";
            }

            return "Composer";
		}

	    public string getCompleteApplicationName()
        {
            string appName = IFWApplicationConfiguration.GetConfig().TelveFenServerConfiguration.ApplicationName;

            if (appName.Contains("Player"))
            {
                return "PlayerForWindows";
            }

            return "Composer";
        }

	    public string getTelveFenVersion()
        {
            return IFWApplicationDetails.ProductVersion;
        }

        public string getCurrentLanguage()
        {
            return System.Globalization.CultureInfo.CurrentCulture.Name;
        }

		public string getApplicationVersion()
		{
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}
		
		public string getPlatform()
		{
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32NT:
                case PlatformID.Win32S:
                case PlatformID.Win32Windows:
                case PlatformID.WinCE:
                    return "Windows";
                case PlatformID.Unix:
                    return "Unix";
                case PlatformID.Xbox:
                    return "XBox";
                case PlatformID.MacOSX:
                    return "MacOSX";
                default:
                    return "Unknown";
            }
		}
		
		/// <summary>
		/// Reads the Caption of the first Win32_OperatingSystem row through WMI. If the query
		/// throws, it uses Environment.OSVersion.VersionString instead, and if WMI returns no row
		/// it keeps "Unknown". Replace strips every "Microsoft", so "Microsoft Windows 10 Pro"
		/// becomes "Windows 10 Pro". Errors beyond that are logged and the value found so far is
		/// returned.
		/// </summary>
		public string getOSVersion() 
		{
		    string OSVersion = "Unknown";
			try
			{
				try
				{
                    object refCaption = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem").Get().OfType<ManagementObject>().Select(x => x.GetPropertyValue("Caption")).FirstOrDefault();
                    if (refCaption != null)
					{
						OSVersion = refCaption.ToString();
					}
				}
				catch
				{
					IFWLoggerHelper.WriteWarningEntry(null, "Could not get \"friendly\" OS version. Trying to get the one stored in the Environment.", IFWLogPriority.Low);
					OSVersion = Environment.OSVersion.VersionString;
				}
				if (OSVersion.StartsWith("Microsoft"))
				{
					OSVersion = OSVersion.Replace("Microsoft", "").Trim();
				}
			}
			catch(Exception exc)
			{
				IFWLoggerHelper.WriteErrorEntry(null, "Could not get any OS version.", exc, IFWLogPriority.Low);
			}
			return OSVersion;
		}
		
		//returns the numerical version of the OS (eg: Version 5.0)
		public string getOSVersionNumber()
		{
		    // WMI gives the dotted version string. The fallback gives only the major number, such
		    // as "6", with no dot, and the beacon methods' "10." and "6.3" checks do not match
		    // that value.
		    string OSVersion = "Unknown";
			try
			{
				try
				{
                    object refVersion = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem").Get().OfType<ManagementObject>().Select(x => x.GetPropertyValue("Version")).FirstOrDefault();
                    if (refVersion != null)
					{
						OSVersion = refVersion.ToString();
					}
				}
				catch
				{
					IFWLoggerHelper.WriteWarningEntry(null, "Could not get OS version number from WMI. Trying to get the one stored in the Environment.", IFWLogPriority.Low);
					OSVersion = Environment.OSVersion.Version.Major.ToString();
				}
				if (OSVersion.StartsWith("Microsoft"))
				{
					OSVersion = OSVersion.Replace("Microsoft", "").Trim();
				}
			}
            catch (Exception exc)
            {
                IFWLoggerHelper.WriteErrorEntry(null, "Could not get any OS version number.", exc, IFWLogPriority.Low);
            }

			return OSVersion;

		}
		
		public string getDeviceModel()
		{
            return IFWUIDHelper.GetComputerModel();
		}

        public string getDeviceId()
        {
            return IFWUIDHelper.GetDeviceID();
		}

        public string generateTelveFenUrl(string relativeUrl)
        {

            IFWApplicationConfiguration config = IFWApplicationConfiguration.GetConfig();

            if (!relativeUrl.StartsWith("/"))
            {
                if (!config.TelveFenServerConfiguration.McUrl.EndsWith("/"))
                {
                    relativeUrl = '/' + relativeUrl;
                }
            }
            else
            {
                if (config.TelveFenServerConfiguration.McUrl.EndsWith("/"))
                {
                    relativeUrl = relativeUrl.Substring(1);
                }
            }
            return config.TelveFenServerConfiguration.McUrl + relativeUrl;
        }

        public string generateTelveFenSocialUrl(string relativeUrl)
        {

            IFWApplicationConfiguration config = IFWApplicationConfiguration.GetConfig();

            // The second prefix is chosen only when McUrl equals the compared string exactly, so a
            // trailing slash or any other difference leaves this default.
            string prefix = "http://social-staging.example";

            if (config.TelveFenServerConfiguration.McUrl == "https://console.example")
            {
                prefix = "https://social.example";
            }
            
            if (!relativeUrl.StartsWith("/"))
            {
                relativeUrl = '/' + relativeUrl;
            }
            return prefix + relativeUrl;
        }

        /// <summary>
        /// Forwards to the shared instance, so the controller opened here stays open until
        /// advertisingStopEmission or Dispose.
        /// </summary>
        public void advertisingStartEmission(string stringPayload, string vid = "0x050D", string pid = "0x065A")
        {
            BluetoothLowEnergyService leService = BluetoothLowEnergyService.GetSingleton();

            if (leService != null)
            {
                leService.advertisingStartEmission(stringPayload, vid, pid);
            }
        }

        public void advertisingStopEmission()
        {
            BluetoothLowEnergyService leService = BluetoothLowEnergyService.GetSingleton();

            if (leService != null)
            {
                leService.advertisingStopEmission();
            }
        }

        // beaconStartScan(arrayServiceUuids, arrayProximityUuids, success, failure);
        public void beaconStartScan(object refServiceUUIDs, object refProximityUUIDs, object refSuccessCallbackFunction, object refFailureCallbackFunction)
        {
            BluetoothLowEnergyService leService = BluetoothLowEnergyService.GetSingleton();

            if (leService != null)
            {
                // The version is read once through WMI and cached on the shared instance, where
                // Dispose later uses it.
                if (leService.osVersionNumber == null)
                {
                    leService.osVersionNumber = getOSVersionNumber();
                }
                // On any other system the call does nothing and neither callback is ever invoked.
                if (leService.osVersionNumber.StartsWith("10.") || leService.osVersionNumber.StartsWith("6.3")) // win10 or win 8.1
                {
                    leService.beaconStartScan(refServiceUUIDs, refProximityUUIDs, refSuccessCallbackFunction, refFailureCallbackFunction);
                }

            }
        }

        /// <summary>
        /// The arguments are accepted for script compatibility but not passed on; the stop always
        /// applies to the single watcher.
        /// </summary>
        public void beaconStopScan(object refProximityUUIDs = null, object refSuccessCallbackFunction = null, object refFailureCallbackFunction = null)
        {
            BluetoothLowEnergyService leService = BluetoothLowEnergyService.GetSingleton();

            if (leService != null)
            {
                if (leService.osVersionNumber == null)
                {
                    leService.osVersionNumber = getOSVersionNumber();
                }
                if (leService.osVersionNumber.StartsWith("10.") || leService.osVersionNumber.StartsWith("6.3")) // win10 or win 8.1
                {
                    leService.beaconStopScan();
                }

            }
        }

	    private object GetPlayerNavigationService()
		{
			return GetService("SellaNex.Presentation.Services.IPlayerNavigationService");
		}

		private object GetPlayerNamingService()
		{
			return GetService("SellaNex.Presentation.Model.Services.IPlayerNamingService");
		}

		/// <summary>
		/// Calls the generic HasService&lt;T&gt; and Resolve&lt;T&gt; through reflection for a type
		/// known only by name. Type.GetType without an assembly-qualified name searches only the
		/// calling assembly and mscorlib, and returns null here when the type is not found. The
		/// method returns null when the type is missing or the service is not registered.
		/// </summary>
		private object GetService(string typeName)
		{
			Type serviceType = Type.GetType(typeName, false);

			if (serviceType != null)
			{
				// Get HasService method
				MethodInfo methodHasService = typeof(IIFWServicesLocator).GetMethod("HasService");

				// Build HasService<TItemType> method
				MethodInfo genericMethodHasService = methodHasService.MakeGenericMethod(serviceType);

				// Invoke!
				bool? hasService = genericMethodHasService.Invoke(this.m_refServicesLocator, null) as bool?;

				if (hasService != null && (bool)hasService)
				{
					// Get Resolve method
					MethodInfo methodResolve = typeof(IIFWServicesLocator).GetMethod("Resolve");

					// Build Resolve<TItemType> method
					MethodInfo genericMethodResolve = methodResolve.MakeGenericMethod(serviceType);

					// Invoke!
					return genericMethodResolve.Invoke(this.m_refServicesLocator, null);
				}
			}

			return null;
		}
	}
}
