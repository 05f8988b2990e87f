using SellaNex.Base.Deferring;
using SellaNex.Common;
using SellaNex.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Timers;
using System.Reflection;
using SellaNex.Cryptography;
using SellaNex.Network;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.IO;

namespace SellaNex.Licensing
{
	/// <summary>
	/// Singleton that reads, checks and rewrites the license file and its companion data file,
	/// tracks the current check status and raises change events. The license state lives on disk.
	/// Every property parses the license file again, so values follow whatever file
	/// m_strLicenseFile points to at that moment.
	/// </summary>
	public sealed class IFWLicenseService
	{
        /// <summary>
        /// Starts as Error_301, so the service reports "no license" until the first check replaces
        /// it.
        /// </summary>
        IFWLicenseCheckResult m_refCurrentLicenseCheckStatus = new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_301 };

		private const string DefaultLicenseFileName = "license.ipl";
		private const string DefaultDataFileName   = "licenseData.dat";
		private const string ALLOW_NO_SPLASH_SCREEN_KEY = "AllowNoSplashScreen";

		private static IFWLicenseService _instance;

		/// <summary>
		/// Named in the Global namespace so processes in other sessions share the lock.
		/// WriteAndFlush and Logout both take it before touching the license file.
		/// </summary>
		internal const string FileAccessMutexName    = "TelveFenLicenseAccessMutex";
        /// <summary>
        /// Milliseconds to wait for the mutex before giving up: 5000 ms.
        /// </summary>
        internal const int FileAccessMutexTiemout = 5000;

		private string m_strLicenseFile;
		private string m_strLicenseDataFile;
		private Uri m_refUsedCredentialFileUri;
		private IFWLicenseCheckResult m_refLoginWithCredentialResult;
		/// <summary>
		/// Cleared by the first CheckLicenseValuesChanges. That first call fetches user details and
		/// start info even when the license id has not changed.
		/// </summary>
		private bool m_bFirstCheck = true;

		private System.Timers.Timer m_refCheckTimer;
		private System.Timers.Timer m_refRetryServerTimer;
		/// <summary>
		/// Set by CheckLicense and cleared by UpdateCurrentLicenseCheckStatus. Timer callbacks skip
		/// their check while it is true.
		/// </summary>
		private bool m_bIsCheckingLicense;
		/// <summary>
		/// Copied from CheckLicense's updateCurrentStatus argument and kept until the next
		/// CheckLicense call. While it is true, the status setter drops every assignment, including
		/// those made by the login and logout methods.
		/// </summary>
		private bool m_bIgnoreCheckStatusChanges;

		//Licence Changed
		private Guid m_refOldLicenseId = Guid.Empty;
		/// <summary>
		/// Snapshot taken by StoreCurrentLicenseValues before an operation.
		/// CheckLicenseValuesChanges compares the file's values against it to decide which events
		/// to raise.
		/// </summary>
		private string m_refOldCustomerEmail;
		private string m_refOldEditionLevel;

		private string _apiKey;
		private IFWBackgroundTaskCancellationToken<string> _getDetailsCancellationToken;

		private IFWStartInfo _startInfo;
		private IFWBackgroundTaskCancellationToken<IFWStartInfo> _getStartInfoCancellationToken;

		/// <summary>
		/// Signature data per document path, filled when signing or checking. Keys are the path
		/// strings exactly as given, compared with the default case-sensitive comparer, so another
		/// spelling of the same file is a separate entry.
		/// </summary>
		private Dictionary<string, IFWSignatureData> _signatureDatas = new Dictionary<string, IFWSignatureData>();

		#region Events
		/// <summary>
		/// Raised when the status of license check changes
		/// </summary>
		public event EventHandler LicenseCheckCodeChanged;
		/// <summary>
		/// Handlers run on the thread that changed the status, which is a thread-pool thread when
		/// the check was started by a timer.
		/// </summary>
		void RaiseLicenseCheckCodeChanged()
		{
			if (LicenseCheckCodeChanged != null)
				LicenseCheckCodeChanged(this, new EventArgs());
		}

		/// <summary>
		/// Raised when the Id of current license is different from (old value)
		/// This can happen when license check change or when user login/logout
		/// </summary>
		public event EventHandler LicenseIdChanged;
		void RaiseLicenseIdChanged()
		{
			if (LicenseIdChanged != null)
				LicenseIdChanged(this, new EventArgs());
		}

		/// <summary>
		/// Raised when the edition of current license is different from (old value)
		/// This can happen when license check change or when user login/logout
		/// </summary>
		public event EventHandler EditionLevelChanged;
		void RaiseEditionLevelChanged()
		{
			if (EditionLevelChanged != null)
				EditionLevelChanged(this, new EventArgs());
		}

		/// <summary>
		/// Raised when the customer email is different from (old value)
		/// This can happen when license check change or when user login/logout
		/// And also when user_email of license has changed on ifs
		/// </summary>
		public event EventHandler CustomerEmailChanged;
		void RaiseCustomerEmailChanged()
		{
			if (CustomerEmailChanged != null)
				CustomerEmailChanged(this, new EventArgs());
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Return the singleton instance to use for the application
		/// </summary>
        public static IFWLicenseService Instance
        {
            // Null until Initialize runs.
            get { return _instance; }
            private set { _instance = value; }
        }

        /// <summary>
        /// Initialize the singleton of the Service with the specified services locator. Should be called once.
        /// </summary>
        /// <param name="servicesLocator">The services locator to use for the status without specifying the services</param>
        public static void Initialize(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator servicesLocator)
        {
            // Each call builds a new service with the default file paths, and Instance returns the
            // newest one.
            _instance = new IFWLicenseService(servicesLocator);
        }

		private IIFWServicesLocator ServicesLocator { get; set; }

		/// <summary>
		/// Return the Id of the license, even if not valid.
		/// </summary>
		public Guid LicenseId
		{
			get
			{
				// Reads and parses the file on every access. A missing file or an unparsable
				// license yields Guid.Empty instead of an exception.
				LicenseFile refLicenseFile = LicenceHelper.ReadLicenseFile(m_strLicenseFile);
				License refCurrentLicense = null;

				if (refLicenseFile != null)
					refCurrentLicense = LicenceHelper.GetLicense<License>(refLicenseFile);

				if (refCurrentLicense != null)
					return refCurrentLicense.LicenseId;

				return Guid.Empty;
			}
		}

        /// <summary>
        /// Return the Id of the user, even if not valid.
        /// </summary>
        public Guid UserId
        {
            get
            {
                LicenseFile refLicenseFile = LicenceHelper.ReadLicenseFile(m_strLicenseFile);
                License refCurrentLicense = null;

                if (refLicenseFile != null)
                    refCurrentLicense = LicenceHelper.GetLicense<License>(refLicenseFile);

                if (refCurrentLicense != null)
                    return refCurrentLicense.CurrentUserId;

                return Guid.Empty;
            }
        }

		/// <summary>
		/// Get the current license check status
		/// </summary>
		public IFWLicenseCheckResult CurrentLicenseCheckStatus
		{
			get { return m_refCurrentLicenseCheckStatus; }
			// While m_bIgnoreCheckStatusChanges is set, the value is neither stored nor announced.
			// Otherwise the new value raises LicenseCheckCodeChanged first, then license id,
			// edition and email are compared with the snapshot.
			private set
			{
				if (m_refCurrentLicenseCheckStatus != value && !m_bIgnoreCheckStatusChanges)
				{
					m_refCurrentLicenseCheckStatus = value;
					RaiseLicenseCheckCodeChanged();
					CheckLicenseValuesChanges();
				}
			}
		}

		/// <summary>
		/// Get the Customer email of the current license. Could be empty if the user is not logged in
		/// </summary>
		public string CustomerEmail
		{
			get
			{
				LicenseFile refLicenseFile = LicenceHelper.ReadLicenseFile(m_strLicenseFile);

				License refCurrentLicense = null;
				if (refLicenseFile != null)
					refCurrentLicense = LicenceHelper.GetLicense<License>(refLicenseFile);

				if (refCurrentLicense != null)
					return refCurrentLicense.CurrentEmail;

				return String.Empty;
			}
		}

		/// <summary>
		/// Return the edition level of the current license. Could be empty if the user is not logged in
		/// </summary>
		public string EditionLevel
		{
			get
			{
				LicenseFile refLicenseFile = LicenceHelper.ReadLicenseFile(m_strLicenseFile);

				License refCurrentLicense = null;
				if (refLicenseFile != null)
					refCurrentLicense = LicenceHelper.GetLicense<License>(refLicenseFile);

				if (refCurrentLicense != null)
					return refCurrentLicense.EditionLevel;

				return String.Empty;
			}
		}

		/// <summary>
		/// Get the Activation status of the current license
		/// Activation Status can be REGISTERED, ACTIVATING or DISABLED
		/// </summary>
		public LicenseActivationStatus LicenseActivationStatus
		{
			get
			{
				// Error_205 (activation failed) maps to ACTIVATING. Every other non-OK code,
				// including errors unrelated to activation, maps to DISABLED.
				if (CurrentLicenseCheckStatus.ReturnCode == LicenseCheckCodes.Error_205)
					return LicenseActivationStatus.ACTIVATING;

				if (CurrentLicenseCheckStatus.ReturnCode != LicenseCheckCodes.OK)
					return LicenseActivationStatus.DISABLED;
				else
					return LicenseActivationStatus.REGISTERED;
			}
		}

		/// <summary>
		/// Get the value of AllowNoSplashScreen field
		/// </summary>
		public bool AllowNoSplashScreen
		{
			get
			{
				LicenseFile refLicenseFile = LicenceHelper.ReadLicenseFile(m_strLicenseFile);

				License refCurrentLicense = null;
				if (refLicenseFile != null)
					refCurrentLicense = LicenceHelper.GetLicense<License>(refLicenseFile);

				// Only the exact string "1" enables the option. A missing license or any other
				// value gives false.
				return refCurrentLicense != null && refCurrentLicense[ALLOW_NO_SPLASH_SCREEN_KEY] == "1";
			}
		}

		/// <summary>
		/// Get the value of IsServerCheckMandatory field
		/// </summary>
		public bool IsServerCheckMandatory
		{
			get
			{
				LicenseFile refLicenseFile = LicenceHelper.ReadLicenseFile(m_strLicenseFile);

				License refCurrentLicense = null;
				if (refLicenseFile != null)
					refCurrentLicense = LicenceHelper.GetLicense<License>(refLicenseFile);

				return refCurrentLicense != null && refCurrentLicense.IsServerCheckMandatory;
			}
		}

        /// <summary>
        /// The uri of the file used to log in, if used.
        /// </summary>
        public Uri UsedCredentialFile
        {
            get { return m_refUsedCredentialFileUri; }
        }

		private string _dictionnary = "iz5fqc09gjpx2ledoybmn17v4ruah3tksw86";
		#endregion

		#region Constructor
		/// <summary>
		/// Private constructor: Please refer to the singleton pattern in order to use the embedded instance of the IFWLicenseService
		/// IFWLicenseService - Version with default file (license.ipl in the common application data folder of the product)
		/// </summary>
		private IFWLicenseService(IIFWServicesLocator servicesLocator)
		{
            ServicesLocator = servicesLocator;

			// Default files live under CommonApplicationData\<company>\<product family>\<product
			// name>, shared by all users of the machine. CheckLicense and LoginFromShare may later
			// redirect both paths.
			string strForStringHelper = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), IFWApplicationDetails.CompanyName, IFWApplicationDetails.ProductFamily, IFWApplicationDetails.ProductName));
			m_strLicenseFile = Path.GetFullPath(Path.Combine(strForStringHelper, DefaultLicenseFileName));
			m_strLicenseDataFile = Path.GetFullPath(Path.Combine(strForStringHelper, DefaultDataFileName));
		}
		#endregion

		#region Private functions

		/// <summary>
		/// Check the license with the serevr.
		/// </summary>
		/// <param name="errorCodeOnConnectionError">LicenseCheckCodes to use if check is failling because of web connection error.</param>
		/// <returns></returns>
		private IFWLicenseCheckResult CheckServerLicense(LicenseCheckCodes errorCodeOnConnectionError = LicenseCheckCodes.Error_204)
		{
            // Asks the server to confirm the license and stores what it returns. A missing client,
            // a thrown call and a null reply all return errorCodeOnConnectionError.
            // CheckServerLicenseWithTolerance treats only the default Error_204 as "offline", so
            // callers passing another code get no offline tolerance.
            IIFSClientService iFSClientService = null;

			if (ServicesLocator.HasService<IIFSClientService>())
            {
                iFSClientService = ServicesLocator.Resolve<IIFSClientService>();
            }

			if (iFSClientService == null)
			{
				InvalidOperationException invalidOperationException = new InvalidOperationException("Can't connect to server without initialized client.");
				return new IFWLicenseCheckResult() { ReturnCode = errorCodeOnConnectionError, ErrorException = invalidOperationException };
			}

			LicenseFile refLicenseFile = LicenceHelper.ReadLicenseFile(m_strLicenseFile);
			License refCurrentLicense = LicenceHelper.GetLicense<License>(refLicenseFile);

            // The client identifies itself with the license and user ids of the file on disk, so
            // both are set before the call.
            iFSClientService.LicenseId = refCurrentLicense.LicenseId;
            iFSClientService.UserId = refCurrentLicense.CurrentUserId;

			// Check license
			CyleRex.NetLicense refLicense = null;
			try
			{
				refLicense = iFSClientService.CheckLicense();
			}
			catch (Exception ex)
			{
				return new IFWLicenseCheckResult() { ReturnCode = errorCodeOnConnectionError, ErrorException = ex };
			}

			if (refLicense == null)
			{
				NullReferenceException reason = new NullReferenceException("IFS return null NetLicense.");
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error check license.", reason);
				return new IFWLicenseCheckResult() { ReturnCode = errorCodeOnConnectionError, ErrorException = reason };
			}

			// Create default license data
			try
			{
				// The data file must exist before its limit date can be written below.
				IFWTestLicenseFactory.CreateDefaultLicenseDataFile(m_strLicenseDataFile);
			}
			catch (Exception exNotCriticalAnyway)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Can't create license data file :" + LicenseCheckCodes.Error_302, exNotCriticalAnyway);
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_302 };
			}

			// Update license
			try
			{
				// A LimitDate of DateTime.MaxValue marks "verified online". The offline path
				// replaces it with a real deadline on the next launch without network.
				UpdateLicenseDataLimitDate(m_strLicenseDataFile, DateTime.MaxValue);
				if (refLicense.License != null)
				{
					// Written only when the server sent license bytes; otherwise the file on disk
					// is kept.
					WriteAndFlush(m_strLicenseFile, refLicense.License);
				}
			}
			catch (Exception e)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "License can't be updated", e);
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_305 };
			}

			if (!refLicense.IsValid)
			{
				// Server replies of Version above 1 map to Error_402. Older ones pass the server's
				// title and message through Error_Other.
				if (refLicense.Version > 1)
				{
					return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_402 };
				}
				return UpdateCurrentLicenseCheckStatus(LicenseCheckCodes.Error_Other, refLicense);
			}

			// Re-read because the write above may have changed the license, including the
			// ServerDate compared next.
			refLicenseFile = LicenceHelper.ReadLicenseFile(m_strLicenseFile);
			refCurrentLicense = LicenceHelper.GetLicense<License>(refLicenseFile);

			if (!IsConsistentWithServerDate(refCurrentLicense))
			{
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_202 };
			}

			return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.OK };
		}

		/// <summary>
		/// Check server license with server tolerance
		/// </summary>
		/// <returns>The check result</returns>
		private IFWLicenseCheckResult CheckServerLicenseWithTolerance()
		{
			// Read before the server call. The offline branch uses this copy's
			// CheckToleranceDuration and ServerDate.
			LicenseFile refLicenseFile = LicenceHelper.ReadLicenseFile(m_strLicenseFile);
			License refCurrentLicense = LicenceHelper.GetLicense<License>(refLicenseFile);

			IFWLicenseCheckResult refCheckResult = CheckServerLicense();
			if (refCheckResult.ReturnCode == LicenseCheckCodes.OK)
			{
				// Server confirmed the license, so finish with the local checks.
				return CheckLocalLicense();
			}
			else if (refCheckResult.ReturnCode != LicenseCheckCodes.Error_204)
			{
				// Error except Web exception 
				return refCheckResult;
			}

			// Web Exception 
			StartDelayedServerLicenseChecking(refCurrentLicense);

			// Offline from here. A single 15-minute retry was armed above, and the data file now
			// decides whether offline use is still allowed.
			LicenseData refCurrentLicenseData = null;

			if (File.Exists(m_strLicenseDataFile))
			{
				LicenseDataFile refLicenseDataFile = LicenceHelper.ReadLicenseDataFile(m_strLicenseDataFile);
				refCurrentLicenseData = LicenceHelper.GetLicenseData<LicenseData>(refLicenseDataFile);
			}

			// Without a readable data file there is no offline window, so the result is Error_503.
			if (refCurrentLicenseData == null)
			{
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_503 };
			}

			// Get licenseData
			if (refCurrentLicenseData.LimitDate == DateTime.MaxValue || string.IsNullOrEmpty(refCurrentLicenseData.AppVersion) || IFWApplicationDetails.ProductVersion != refCurrentLicenseData.AppVersion)
			{
				// The window is (re)started when the last online check left MaxValue, or when the
				// data file names no version or another application version. LimitDate becomes now
				// (UTC) plus CheckToleranceDuration days. Example: with a tolerance of 30 and a
				// first offline launch on day D, offline use is allowed until D+30. The file is
				// re-read so the last-launch check below sees the new values.
				try
				{
					UpdateLicenseDataLimitDate(m_strLicenseDataFile, DateTime.Now.ToUniversalTime().AddDays(refCurrentLicense.CheckToleranceDuration));
					LicenseDataFile refLicenseDataFile = LicenceHelper.ReadLicenseDataFile(m_strLicenseDataFile);
					refCurrentLicenseData = LicenceHelper.GetLicenseData<LicenseData>(refLicenseDataFile);
				}
				catch (Exception ex)
				{
					IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "License can't be updated", ex);
					return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_305 };
				}
			}
			else
			{
				// Inside an open window, the UTC clock must lie between the license's ServerDate
				// and the data file's LimitDate. A clock before ServerDate or after LimitDate
				// gives Error_203.
				DateTime refTimeRefForLocalTime = DateTime.Now;
				DateTime refTimeRef2 = refTimeRefForLocalTime.ToUniversalTime();

				if ((refTimeRef2 > refCurrentLicenseData.LimitDate) || (refTimeRef2 < refCurrentLicense.ServerDate))
				{
					return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_203 };
				}
			}

			// Check last launch date
			if (DateTime.Now.ToUniversalTime() < refCurrentLicenseData.LastLaunchDate)
			{
				// A clock earlier than the last recorded launch means the clock was set back,
				// which gives Error_502.
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_502 };
			}

			try
			{
				// Records this launch so the next offline launch can apply the rule above.
				UpdateLicenseDataLastLaunchDate(m_strLicenseDataFile);
			}
			catch (Exception ex)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "License can't be updated", ex);
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_305 };
			}

			return CheckLocalLicense();
		}

		/// <summary>
		/// Check the current license using already loaded data
		/// </summary>
		/// <returns>The check result</returns>
		private IFWLicenseCheckResult CheckLocalLicense()
		{
			// Validates the license file on disk without a server round-trip, except for
			// activation. A non-activated license triggers an activation request, and once the new
			// license is written the whole check runs again. The order of the steps decides which
			// code wins: revoked 101, invalid 102, wrong application or no client 103, activation,
			// device 601/104/106, expiry 105, key and offline-player rules 107.
			LicenseFile refLicenseFile = LicenceHelper.ReadLicenseFile(m_strLicenseFile);
			License refCurrentLicense = LicenceHelper.GetLicense<License>(refLicenseFile);

			if (refCurrentLicense == null)
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_301 };

			// Check if revoked
			if (refCurrentLicense.IsRevoked)
			{
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_101 };
			}

			// Check if valid.
			if (!refCurrentLicense.IsValid)
			{
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_102 };
			}

			// Check application.
            IIFSClientService iFSClientService = null;
            if (ServicesLocator.HasService<IIFSClientService>())
            {
                iFSClientService = ServicesLocator.Resolve<IIFSClientService>();
            }

            if (iFSClientService == null)
			{
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_103 };
			}

            // The license must belong to the application name the client reports.
            if (refCurrentLicense.Application != iFSClientService.ApplicationName)
			{
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_103 };
			}

			// Activate license
			if (!refCurrentLicense.IsActivated)
			{
                iFSClientService.LicenseId = refCurrentLicense.LicenseId;
                iFSClientService.UserId = refCurrentLicense.CurrentUserId;

				LicenseCheckCodes refErrorCode = LicenseCheckCodes.Error_205;
				bool bForce = false;

				// license is floating and idle
				if (refCurrentLicense.Status == 1)
				{
					// Status 1 (floating and idle) forces activation and reports Error_211 instead
					// of Error_205 on failure.
					refErrorCode = LicenseCheckCodes.Error_211;
					bForce = true;
				}

				CyleRex.NetLicense refLicense = null;
				try
				{
					refLicense = iFSClientService.ActivateLicense(bForce);
				}
				catch (Exception ex)
				{
					// ResolveException rewrites web failures to Error_205 with a readable message.
					return ResolveException(new IFWLicenseCheckResult() { ReturnCode = refErrorCode, ErrorException = ex });
				}

				if (refLicense == null)
				{
					NullReferenceException reason = new NullReferenceException("IFS return null NetLicense.");
					IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error check license.", reason);
					return new IFWLicenseCheckResult() { ReturnCode = refErrorCode, ErrorException = reason };
				}
				else
				{
					if (!refLicense.IsValid)
					{
						if (refLicense.Version > 1)
						{
							return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_402 };
						}
						return UpdateCurrentLicenseCheckStatus(LicenseCheckCodes.Error_Other, refLicense);
					}
					try
					{
						WriteAndFlush(m_strLicenseFile, refLicense.License);
					}
					catch (Exception ex)
					{
						IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "License can't be updated", ex);
						return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_305 };
					}
					// Re-runs all checks on the newly written license.
					return CheckLocalLicense();
				}
			}

			// If license is "computer dependant" check computer id.
			string lDeviceID = iFSClientService.DeviceId;

			// A device id is required for every license, computer dependent or not. Without one
			// the result is Error_601.
			if (String.IsNullOrWhiteSpace(lDeviceID))
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_601 };

			if (refCurrentLicense.IsComputerDependent && refCurrentLicense.ComputerId != lDeviceID)
			{
				// A license bound to an earlier device id of this machine is moved to the current
				// id on the server, and the check continues. Ids must be exactly equal.
				bool bDeviceIDUpdated = false;
				List<string> lOldDeviceIDs = iFSClientService.OldDeviceIds;
				if (lOldDeviceIDs != null)
				{
					foreach (string strOldID in lOldDeviceIDs)
					{
						if (refCurrentLicense.ComputerId == strOldID)
						{
							iFSClientService.ChangeDeviceId(strOldID, lDeviceID);
							bDeviceIDUpdated = true;
							break;
						}
					}
				}
				if (!bDeviceIDUpdated)
				{
					// Should have had the time to update it with the library update
					if (Helpers.IFWUIDHelper.IsNewerDeviceId(refCurrentLicense.ComputerId))
					{
						return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_106 };
					}
					else
					{
						return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_104 };
					}
				}
			}

			// Check expiration date
			DateTime expDate = refCurrentLicense.ExpirationDate;
			// The grace period, in days, extends the expiry, and the check fails from the exact
			// instant onward. Example: with an expiration of day D 00:00 UTC and a GracePeriod of
			// 7, the license is valid until D+7 00:00 UTC and rejected from then on.
			if (expDate.AddDays(refCurrentLicense.GracePeriod) <= DateTime.Now.ToUniversalTime())
			{
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_105 };
			}

			// Check for the private key size, not essential as we're using internal functions to create and check licenses
			// but here to make sure we never put a public key by accident :)
			if (refCurrentLicense.PrivateKey == null)
			{
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_107 };
			}

			if (refCurrentLicense.PlayerOffline)
			{
				// Offline player licenses are only accepted by a player product, for the
				// TelveFenPresentationPlayer application, on a Perpetual plan, with at least one
				// authorized author. Otherwise the result is Error_107, the same code as a missing
				// key.
				if ((IFWApplicationDetails.ProductName != "TelveFen Player" && IFWApplicationDetails.ProductName != "Player") || refCurrentLicense.Application != "TelveFenPresentationPlayer" || refCurrentLicense.Plan != "Perpetual" || refCurrentLicense.AuthorizedAuthors == null || refCurrentLicense.AuthorizedAuthors.Count == 0)
				{
					return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_107 };
				}
			}

			return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.OK };
		}

		/// <summary>
		/// Store current license values
		/// </summary>
		void StoreCurrentLicenseValues()
		{
			// Reads the license file three times. It must run before any operation that may
			// rewrite or delete the file; otherwise CheckLicenseValuesChanges sees no change.
			m_refOldLicenseId = LicenseId;
			m_refOldEditionLevel = EditionLevel;
			m_refOldCustomerEmail = CustomerEmail;
		}

		/// <summary>
		/// Compare license values (CustomerEmail, LicenseId and EditionLevel) to detect changes
		/// </summary>
		void CheckLicenseValuesChanges()
		{
			// Runs after LicenseCheckCodeChanged. A new license id cancels and restarts the
			// background fetches of the API key and start info. On the first check they start even
			// when the id is unchanged, for example Guid.Empty before and after.
			if (m_refOldLicenseId != LicenseId)
			{
				RaiseLicenseIdChanged();

				UpdateUserDetails();
				UpdateStartInfo();
			}
			else if (m_bFirstCheck)
			{
				UpdateUserDetails();
				UpdateStartInfo();
			}
			if (m_refOldEditionLevel != EditionLevel)
				RaiseEditionLevelChanged();

			if (m_refOldCustomerEmail != CustomerEmail)
				RaiseCustomerEmailChanged();

			m_bFirstCheck = false;
		}

		/// <summary>
		/// Initialize the refresh timer for a daily license check
		/// Must be done only one time per session.
		/// </summary>
		/// <param name="refLicense">Current license</param>
		private void StartPeriodicLicenseChecking(License refLicense)
		{
			// A CheckFrequency of zero or less disables scheduling. It returns before the existing
			// timer is touched, so a timer from an earlier check keeps running.
			if (refLicense.CheckFrequency <= 0)
				return;

			// Each CheckLicense that parses a license replaces the timer, so the period restarts
			// from the most recent check.
			if(m_refCheckTimer != null)
			{
				m_refCheckTimer.Stop();
				m_refCheckTimer.Elapsed -= OnCheckTimerElapsed;
				m_refCheckTimer.Dispose();
				m_refCheckTimer = null;
			}
			// 1000*60*60*24 = 86,400,000 ms per day. It fits in int and is multiplied in long
			// below.
			const long dayMillis = 1000 * 60 * 60 * 24;
			long interval = dayMillis * refLicense.CheckFrequency;

			// System.Timers.Timer rejects intervals above int.MaxValue, so larger values are
			// capped. Example: CheckFrequency 1 gives 86,400,000 ms. CheckFrequency 25 gives
			// 2,160,000,000 ms, which is above 2,147,483,647, so the timer fires after about 24.86
			// days instead.
			m_refCheckTimer = new System.Timers.Timer(interval < 0 || interval > int.MaxValue ? int.MaxValue : interval);
			m_refCheckTimer.AutoReset = true;
			m_refCheckTimer.Elapsed += OnCheckTimerElapsed;
			m_refCheckTimer.Start();
		}

        /// <summary>
        /// Initializer for retry timer for a server license check. If it fails it tries again 15 min later.
        /// </summary>
        /// <param name="refLicense">refLicense Current license</param>
        private void StartDelayedServerLicenseChecking(License refLicense)
		{
			// The field keeps its timer after it fires, so only the first call in an instance arms
			// a retry.
			if (m_refRetryServerTimer != null)
				return;

			// 15 * 60 * 1000 = 900,000 ms. AutoReset false makes it fire once.
			m_refRetryServerTimer = new System.Timers.Timer(15 * 60 * 1000);
			m_refRetryServerTimer.AutoReset = false;
			m_refRetryServerTimer.Elapsed += OnCheckTimerElapsed;
			m_refRetryServerTimer.Start();
		}

		/// <summary>
		/// Check the license again after each elapsed time.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Event args</param>
		private void OnCheckTimerElapsed(object sender, ElapsedEventArgs e)
		{
			// System.Timers.Timer raises Elapsed on a thread-pool thread, so the full check and
			// every event it raises run off the caller's thread. The flag is a plain bool that
			// skips a tick while another check is marked running; it does not lock.
			if (!m_bIsCheckingLicense)
				CheckLicense();
		}

		/// <summary>
		/// Update the LimitDate of DataLicense
		/// </summary>
		/// <param name="strLicenseDataPath">Path of LicenseData File</param>
		/// <param name="newDate">New LimitDate</param>
		private void UpdateLicenseDataLimitDate(string strLicenseDataPath, DateTime newDate)
		{
			// Nothing is written when the data file cannot be read. LastLaunchDate and AppVersion
			// are refreshed together with LimitDate, so the tolerance path afterwards sees the
			// current version.
			LicenseDataFile refLicenseDataFile = LicenceHelper.ReadLicenseDataFile(strLicenseDataPath);
			if (refLicenseDataFile != null)
			{
				LicenseData refLicenseData = LicenceHelper.GetLicenseData<LicenseData>(refLicenseDataFile);
				refLicenseData.LimitDate = newDate;
				refLicenseData.LastLaunchDate = DateTime.Now.ToUniversalTime();
				refLicenseData.AppVersion = IFWApplicationDetails.ProductVersion;
				LicenceHelper.SetLicenseData<LicenseData>(refLicenseDataFile, refLicenseData);
				byte[] newData = refLicenseDataFile.GetBytes();
				// Writes the field, not strLicenseDataPath. All callers pass m_strLicenseDataFile,
				// so the read and the write touch the same file.
				WriteAndFlush(m_strLicenseDataFile, newData);
			}
		}

		/// <summary>
		/// Update the LastLaunchDate of DataLicense
		/// </summary>
		/// <param name="strLicenseDataPath">Path of LicenseData File</param>
		private void UpdateLicenseDataLastLaunchDate(string strLicenseDataPath)
		{
			// Same as UpdateLicenseDataLimitDate but keeps LimitDate. An unreadable data file is
			// left untouched.
			LicenseDataFile refLicenseDataFile = LicenceHelper.ReadLicenseDataFile(strLicenseDataPath);
			if (refLicenseDataFile != null)
			{
				LicenseData refLicenseData = LicenceHelper.GetLicenseData<LicenseData>(refLicenseDataFile);
				refLicenseData.LastLaunchDate = DateTime.Now.ToUniversalTime();
				refLicenseData.AppVersion = IFWApplicationDetails.ProductVersion;
				LicenceHelper.SetLicenseData<LicenseData>(refLicenseDataFile, refLicenseData);
				byte[] newData = refLicenseDataFile.GetBytes();
				WriteAndFlush(m_strLicenseDataFile, newData);
			}
		}

		/// <summary>
		/// Replaces the file's contents under the cross-process mutex. If the mutex is not obtained
		/// within 5000 ms, nothing is written and only a log entry records it. No exception reaches
		/// the caller, so callers proceed as if the write succeeded.
		/// </summary>
		private void WriteAndFlush(string path, byte[] data)
		{
			if (path == null)
			{
				throw new ArgumentNullException("path");
			}
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			Mutex m = new Mutex(false, string.Format("Global\\{0}", FileAccessMutexName));
			if (m.WaitOne(FileAccessMutexTiemout))
			{
				try
				{
					// FileMode.Create truncates an existing file, and FileShare.None keeps other
					// handles out while writing.
					using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
					{
						stream.Write(data, 0, data.Length);
						// Flush(true) pushes OS buffers to disk, so another process reading right
						// after sees the whole file.
						stream.Flush(true); // flush everything to disk
						stream.Close();
					}

					// must set everyone access right to be readable and erasable by TelveFen
					try
					{
						// Grants the Everyone group full control so users other than the writer
						// can later rewrite or delete the file. A failure here is only logged, and
						// the written data stays.
						SecurityIdentifier everyoneSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
						FileSecurity fileSecurity = File.GetAccessControl(path);
						fileSecurity.SetAccessRule(new FileSystemAccessRule(everyoneSid, FileSystemRights.FullControl, AccessControlType.Allow));
						File.SetAccessControl(path, fileSecurity);
					}
					catch (Exception ex)
					{
						IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Unable to set access rights on file '" + path + "'.", ex);
					}
				}
				finally
				{
					// Released in finally so a failed write does not leave other processes waiting
					// on the mutex.
					m.ReleaseMutex();
				}
			}
			else
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "License file access timeout!");
			}
		}

		/// <summary>
		/// Update the current license check status with the result code in parameter.
		/// </summary>
		/// <param name="refNewCheckCode">New check code</param>
		/// <param name="refNetLicense">New net license (internet check only)</param>
		/// <param name="exception">exception that occurred during a license check (optional)</param>
		/// <returns>The result of the check to make it easy to use as the returned value of the calling function.</returns>
		private IFWLicenseCheckResult UpdateCurrentLicenseCheckStatus(LicenseCheckCodes refNewCheckCode, CyleRex.NetLicense refNetLicense = null, Exception exception = null)
		{
			// A non-OK code that comes with a server reply is replaced by Error_Other carrying the
			// server's title and message, whatever code was passed in. The log line still shows
			// the code as passed in.
			IFWLicenseCheckResult refResult = new IFWLicenseCheckResult();
			refResult.ReturnCode = refNewCheckCode;

			if (refNewCheckCode != LicenseCheckCodes.OK && refNetLicense != null)
			{
				refResult.ReturnCode = LicenseCheckCodes.Error_Other;
				refResult.ErrorTitle = refNetLicense.Title;
				refResult.ErrorMessage = refNetLicense.Message;
			}
			refResult.ErrorException = exception;

			// The setter may drop this while m_bIgnoreCheckStatusChanges is set. The result is
			// returned either way.
			CurrentLicenseCheckStatus = refResult;

			// Clearing this is what lets timer ticks run checks again.
			m_bIsCheckingLicense = false;

			IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "New License Status:" + refNewCheckCode);

			return refResult;
		}


		/// <summary>
		/// Update the current license check status with the result in parameter.
		/// </summary>
		/// <param name="refCheckResult">New check result</param>
		/// <returns>The result of the check to make it easy to use as the returned value of the calling function.</returns>
		private IFWLicenseCheckResult UpdateCurrentLicenseCheckStatus(IFWLicenseCheckResult refCheckResult)
		{
			CurrentLicenseCheckStatus = refCheckResult;

			// Same bookkeeping as the overload above, for a result built by the caller.
			m_bIsCheckingLicense = false;

			IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "New License Status:" + refCheckResult);

			return refCheckResult;
		}

		/// <summary>
		/// Resolve some exception to give information to the user (mostly on proxy).
		/// </summary>
		/// <param name="refCheckResult">Current check result</param>
		/// <returns> Resolved check result.</returns>
		private IFWLicenseCheckResult ResolveException(IFWLicenseCheckResult refCheckResult)
		{
			IFWLicenseCheckResult refResult = refCheckResult;
			// Only WebException is translated, and it always becomes Error_205, replacing codes
			// such as Error_211. A ProtocolError status means the server answered, so Response
			// holds the HTTP response.
			if (refCheckResult.ErrorException is System.Net.WebException)
			{
				System.Net.WebException refEx = refCheckResult.ErrorException as System.Net.WebException;
				refResult.ReturnCode = LicenseCheckCodes.Error_205;
				if (refEx.Status == System.Net.WebExceptionStatus.ProtocolError)
				{
                    refResult.ErrorMessage = "Server response: "+ ((System.Net.HttpWebResponse)refEx.Response).StatusCode + ":" + ((System.Net.HttpWebResponse)refEx.Response).StatusCode;
				}
				else
					refResult.ErrorMessage = "Server response: " + refEx.Status + ":" + refEx.InnerException;
			}



			return refResult;
		}

		/// <summary>
		/// is consistent with server date?
		/// </summary>
		/// <param name="refLicense">refLicense license to check</param>
		/// <returns>True if the license state is OK with the server</returns>
		private bool IsConsistentWithServerDate(License refLicense)
		{
			// A missing license counts as inconsistent, which callers report as Error_202.
			if (refLicense == null)
			{
				return false;
			}

			// Accepts the local UTC clock only within three hours either side of the server's
			// date, with the bounds excluded. Example: with a ServerDate of 12:00 UTC, checks pass
			// from just after 09:00 to just before 15:00 UTC.
			DateTime refTimeRefForLocalTime = DateTime.Now;
			DateTime refTimeRef2 = refTimeRefForLocalTime.ToUniversalTime();

			if (refTimeRef2.AddHours(3) > refLicense.ServerDate)
			{
				DateTime date = DateTime.Now;
				if (date.ToUniversalTime().AddHours(-3) < refLicense.ServerDate)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Update the user api key from server.
		/// </summary>
		private void UpdateUserDetails()
		{
			// A newer fetch supersedes the pending one. The key reads as null until it completes.
			if (_getDetailsCancellationToken != null)
			{
				_getDetailsCancellationToken.Cancel();
			}

			_apiKey = null;
			_getDetailsCancellationToken = IFWTaskManager.StartNewTask("GetUserDetails", AsyncGetUserDetails, AsyncGetDetailsHandler);
		}

		private string AsyncGetUserDetails(IFWBackgroundTaskMonitor monitor)
		{
			_apiKey = null;

			return GetUserApiKey();
		}

		private void AsyncGetDetailsHandler(IFWBackgroundTaskResult<string> result)
		{
			// Only a Completed task stores its result. Cancelled or failed fetches leave the key
			// null until GetUserApiKey fetches it again on demand.
			_getDetailsCancellationToken = null;

			if(result.Status == IFWBackgroundTaskStatus.Completed)
			{
				_apiKey = result.Result;
			}
		}

		/// <summary>
		/// Update the start info from server.
		/// </summary>
		private void UpdateStartInfo()
		{
			// Same pattern as UpdateUserDetails, for the start info.
			if (_getStartInfoCancellationToken != null)
			{
				_getStartInfoCancellationToken.Cancel();
			}

			_startInfo = null;
			_getStartInfoCancellationToken = IFWTaskManager.StartNewTask("GetStartInfo", AsyncGetStartInfo, AsyncGetStartInfoHandler);
		}

		private IFWStartInfo AsyncGetStartInfo(IFWBackgroundTaskMonitor monitor)
		{
			_startInfo = null;

			return GetStartInfo();
		}

		private void AsyncGetStartInfoHandler(IFWBackgroundTaskResult<IFWStartInfo> result)
		{
			// Only a Completed task stores its result.
			_getStartInfoCancellationToken = null;

			if (result.Status == IFWBackgroundTaskStatus.Completed)
			{
				_startInfo = result.Result;
			}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Perform the license checking, load license, analyze the license informations and applies the
		/// state required by the license to the operations made in the application.
		/// Can retrieve a new file or use the one already loaded, depending on application configuration.
		/// </summary>
		/// <param name="licensePath">The license file to check, only used when the license is not already loaded.</param>
		/// <param name="licenseDataPath">The license data file to check, only used when the license is not already loaded.</param>
		/// <param name="updateCurrentStatus">Determine if the current status has to be updated with the result of this check.</param>
		/// <returns>One of the defined status codes. When the code is OK, then the license is valid and ready to use.</returns>
		public IFWLicenseCheckResult CheckLicense(string licensePath = null, string licenseDataPath = null, bool updateCurrentStatus = true)
		{
			// Runs before anything else, so even a call that throws below leaves the flag set for
			// later status updates.
			m_bIgnoreCheckStatusChanges = !updateCurrentStatus;

			// Snapshot taken before the file can change.
			StoreCurrentLicenseValues();
			if (ServicesLocator == null)
			{
				//Utilization error, not a license use error.
				throw new InvalidOperationException("Can't check license without initialized services.");
			}

			m_bIsCheckingLicense = true;
			// A given path replaces the stored paths for this and all later calls. Example:
			// "C:\data\license.ipl" without a data path uses "C:\data\license.ipl.dat".
			if (!String.IsNullOrWhiteSpace(licensePath))
			{
				// Use the passed file
				m_strLicenseFile = licensePath;
				if (!String.IsNullOrWhiteSpace(licenseDataPath))
				{
					m_strLicenseDataFile = licenseDataPath;
				}
				else
				{
					//Use default format
					m_strLicenseDataFile = licensePath + ".dat";
				}
			}

			IFWLicenseCheckResult refResult;

			// Check previous login with credential result
			if (m_refLoginWithCredentialResult != null && m_refLoginWithCredentialResult.ReturnCode != LicenseCheckCodes.OK)
			{
				// A failed credential login is reported once by the next check and then forgotten.
				// An OK result is left in place and does not short-circuit.
				refResult = m_refLoginWithCredentialResult;
				m_refLoginWithCredentialResult = null;
				return UpdateCurrentLicenseCheckStatus(refResult);
			}

            IIFSClientService iFSClientService = null;
            // Read IFS
            if (ServicesLocator.HasService<IIFSClientService>())
            {
                iFSClientService = ServicesLocator.Resolve<IIFSClientService>();
            }

			// License doesn't exist.
			if (!File.Exists(m_strLicenseFile))
			{
				return UpdateCurrentLicenseCheckStatus(LicenseCheckCodes.Error_301);
			}

			// License is locked.
			FileStream fileLicenseCheck = null;
			try
			{
				// Opening for write, without truncating, detects a file that is locked or not
				// writable by this user, which gives Error_302. The file exists at this point, so
				// OpenWrite creates nothing.
				fileLicenseCheck = File.OpenWrite(m_strLicenseFile);
				fileLicenseCheck.Close();
				fileLicenseCheck.Dispose();
				fileLicenseCheck = null;
			}
			catch (Exception ex)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "License open error :" + LicenseCheckCodes.Error_302, ex);
				return UpdateCurrentLicenseCheckStatus(LicenseCheckCodes.Error_302);
			}

			// Get license
			LicenseFile refLicenseFile = LicenceHelper.ReadLicenseFile(m_strLicenseFile);
			License refCurrentLicense = LicenceHelper.GetLicense<License>(refLicenseFile);

			// An unparsable file gives Error_304, distinct from a missing one (301).
			if (refCurrentLicense == null)
				return UpdateCurrentLicenseCheckStatus(LicenseCheckCodes.Error_304);

			// Started before the server and activation steps, so a failing license still gets
			// rechecked periodically.
			StartPeriodicLicenseChecking(refCurrentLicense);

			// Files of format version below 2 must pass a server check first. Connection failures
			// then report Error_207 and get no offline tolerance.
			if (refLicenseFile.Version < 2)
			{
				// If old version: first, check on server
				refResult = CheckServerLicense(LicenseCheckCodes.Error_207);
				if (refResult.ReturnCode != LicenseCheckCodes.OK)
				{
					return UpdateCurrentLicenseCheckStatus(refResult);
				}
			}

			// License is not realy activated.
			if (!refCurrentLicense.IsActivated)
			{
                iFSClientService.LicenseId = refCurrentLicense.LicenseId;
                iFSClientService.UserId = refCurrentLicense.CurrentUserId;

				LicenseCheckCodes refErrorCode = LicenseCheckCodes.Error_205;
				bool bForce = false;

				// license is floating and idle
				if (refCurrentLicense.Status == 1)
				{
					refErrorCode = LicenseCheckCodes.Error_211;
					bForce = true;
				}

				CyleRex.NetLicense refLicense = null;
				try
				{
					refLicense = iFSClientService.ActivateLicense(bForce);
				}
				catch (Exception ex)
				{
					return UpdateCurrentLicenseCheckStatus(ResolveException(new IFWLicenseCheckResult() { ReturnCode = refErrorCode, ErrorException = ex }));
				}

				if (refLicense == null)
				{
					NullReferenceException reason = new NullReferenceException("IFS return null NetLicense.");
					IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error check license.", reason);
					return new IFWLicenseCheckResult() { ReturnCode = refErrorCode, ErrorException = reason };
				}
				else
				{
					if (!refLicense.IsValid)
					{
						if (refLicense.Version > 1)
						{
							return UpdateCurrentLicenseCheckStatus(LicenseCheckCodes.Error_402);
						}
						return UpdateCurrentLicenseCheckStatus(LicenseCheckCodes.Error_Other, refLicense);
					}
					try
					{
						WriteAndFlush(m_strLicenseFile, refLicense.License);
					}
					catch (Exception ex)
					{
						IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "License can't be updated", ex);
						return UpdateCurrentLicenseCheckStatus(LicenseCheckCodes.Error_305);
					}
				}

				//Get license again
				refLicenseFile = LicenceHelper.ReadLicenseFile(m_strLicenseFile);
				refCurrentLicense = LicenceHelper.GetLicense<License>(refLicenseFile);

				if (!IsConsistentWithServerDate(refCurrentLicense))
				{
					return UpdateCurrentLicenseCheckStatus(LicenseCheckCodes.Error_202);
				}

				return UpdateCurrentLicenseCheckStatus(CheckLocalLicense());
			}
			else
			{
				// License is realy activated. 

				if (refCurrentLicense.IsServerCheckMandatory)
				{
					// check online
					refResult = CheckServerLicense(LicenseCheckCodes.Error_208);// Permet de savoir que le check ne passe pas en raison du check Server.
					// A mandatory server check reports Error_208 on connection failure so the
					// cause can be told apart. No offline tolerance applies.
					if (refResult.ReturnCode != LicenseCheckCodes.OK)
					{
						return UpdateCurrentLicenseCheckStatus(refResult);
					}

					// all is ok
					return UpdateCurrentLicenseCheckStatus(CheckLocalLicense());
				}
				else
				{
					// Creating license data file, if needed
					if(refCurrentLicense.PlayerOffline && !File.Exists(m_strLicenseDataFile))
					{
						// Offline player licenses need a data file for the offline path; without
						// one that path returns Error_503.
						try
						{
							IFWTestLicenseFactory.CreateDefaultLicenseDataFile(m_strLicenseDataFile);
						}
						catch (Exception exNotCriticalAnyway)
						{
							IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Can't create license data file :" + LicenseCheckCodes.Error_302, exNotCriticalAnyway);
							return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_302 };
						}
					}

					// try to check online
					IFWLicenseCheckResult refCheckResult = CheckServerLicenseWithTolerance();
					// The default connection code, Error_204, lets a network failure fall back to
					// the offline window.
					return UpdateCurrentLicenseCheckStatus(refCheckResult);
				}
			}
		}

		/// <summary>
		/// Override the old license with a new one from a file.
		/// </summary>
		/// <param name="strLicensePath">Path of the new license</param>
		public void ReplaceLicenseFile(string strLicensePath)
		{
			try
			{
				// Copies the bytes without validating them, and the following CheckLicense decides
				// the status. Any exception, including one from the check, sets Error_302. The
				// Everyone rule is added only after the check.
				byte[] refLicenseFileData = File.ReadAllBytes(strLicensePath);
				WriteAndFlush(m_strLicenseFile, refLicenseFileData);
				CheckLicense(null, null);
				FileSecurity fileSecurity = File.GetAccessControl(m_strLicenseFile);
				fileSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, AccessControlType.Allow));
				File.SetAccessControl(m_strLicenseFile, fileSecurity);
			}
			catch (Exception ex)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "License can't be replaced", ex);
				UpdateCurrentLicenseCheckStatus(LicenseCheckCodes.Error_302);
			}
		}

		/// <summary>
		/// Get a license from server with the license key. 
		/// </summary>
		/// <param name="licenseKey">Key of the license</param>
		/// <returns>Result of the check</returns>
		public IFWLicenseCheckResult GetLicenseFromKey(Guid licenseKey)
		{
			// The current status changes only when the final local check is OK. Failures are
			// returned without touching it. The key is sent as the license id with an empty user
			// id, and the user id is taken from the written license afterwards.
			StoreCurrentLicenseValues();

			if (ServicesLocator == null)
			{
				//Utilization error, not a license use error.
				throw new InvalidOperationException("Can't get license from server without initialized services.");
			}

            IIFSClientService iFSClientService = null;

            if (ServicesLocator.HasService<IIFSClientService>())
            {
                iFSClientService = ServicesLocator.Resolve<IIFSClientService>();
            }

			iFSClientService.LicenseId = licenseKey;
            iFSClientService.UserId = Guid.Empty;

			CyleRex.NetLicense refLicense = null;
			try
			{
				refLicense = iFSClientService.ActivateLicense(false);
			}
			catch (Exception ex)
			{
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_210, ErrorException = ex };
			}

			if (refLicense == null)
			{
				NullReferenceException reason = new NullReferenceException("IFS return null NetLicense.");
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error getting license from key '" + licenseKey + "'.", reason);
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_210, ErrorException = reason };
			}

			if (!refLicense.IsValid)
			{
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_Other, ErrorTitle = refLicense.Title, ErrorMessage = refLicense.Message };
			}

			// Creating license data file
			try
			{
				// Data file first, then LimitDate set to MaxValue to mark the online verification,
				// then the license itself.
				IFWTestLicenseFactory.CreateDefaultLicenseDataFile(m_strLicenseDataFile);
			}
			catch (Exception exNotCriticalAnyway)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Can't create license data file :" + LicenseCheckCodes.Error_302, exNotCriticalAnyway);
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_302 };
			}

			// Updating license file
			try
			{
				UpdateLicenseDataLimitDate(m_strLicenseDataFile, DateTime.MaxValue);
				WriteAndFlush(m_strLicenseFile, refLicense.License);
			}
			catch (Exception e)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "License can't be updated", e);
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_305 };
			}

			LicenseFile refLicenseFile = LicenceHelper.ReadLicenseFile(m_strLicenseFile);
			License refCurrentLicense = LicenceHelper.GetLicense<License>(refLicenseFile);

            iFSClientService.UserId = refCurrentLicense.CurrentUserId;

			if (!IsConsistentWithServerDate(refCurrentLicense))
			{
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_202 };
			}

			IFWLicenseCheckResult refCheckResult = CheckLocalLicense();
			if (refCheckResult.ReturnCode == LicenseCheckCodes.OK)
			{
				UpdateCurrentLicenseCheckStatus(refCheckResult.ReturnCode);
			}

			return refCheckResult;
		}

		/// <summary>
		/// Change the status for a floating license.
		/// Useful for releasing the license without having to restart the software.
		/// </summary>
		/// <param name="newStatus">The new status for this license</param>
		/// <returns>The result of the check</returns>
		public IFWLicenseCheckResult ChangeLicenseStatus(short newStatus)
		{
            // Check server license
            IIFSClientService iFSClientService = null;

			// On success the new license is written, but the current status and events stay
			// unchanged until a later CheckLicense reads the file.
			if (ServicesLocator == null)
			{
				//Utilization error, not a license use error.
				throw new InvalidOperationException("Can't get license from server without initialized services.");
			}

            if (ServicesLocator.HasService<IIFSClientService>())
            {
                iFSClientService = ServicesLocator.Resolve<IIFSClientService>();
            }

			CyleRex.NetLicense refLicense = null;
			try
			{
				refLicense = iFSClientService.ChangeLicenseStatus(newStatus);
			}
			catch (Exception ex)
			{
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_213, ErrorException = ex };
			}

			if (refLicense == null)
			{
				NullReferenceException reason = new NullReferenceException("IFS return null NetLicense.");
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error changing status for license.", reason);
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_213, ErrorException = reason };
			}

			if (!refLicense.IsValid)
			{
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_Other, ErrorTitle = refLicense.Title, ErrorMessage = refLicense.Message };
			}

			// Updating license file
			try
			{
				UpdateLicenseDataLimitDate(m_strLicenseDataFile, DateTime.MaxValue);
				WriteAndFlush(m_strLicenseFile, refLicense.License);
			}
			catch (Exception e)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "License can't be updated", e);
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_305 };
			}

			return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.OK };
		}

		/// <summary>
		/// Return the status for a floating license. -1 if could not retrieve it.
		/// </summary>
		/// <returns>The floating status of the license.</returns>
		public short GetLicenseFloatingStatus()
		{
			// Returns -1 when no license can be read. Otherwise returns the Status field, where
			// the activation code treats 1 as floating and idle.
			LicenseFile refLicenseFile = LicenceHelper.ReadLicenseFile(m_strLicenseFile);

			License refCurrentLicense = LicenceHelper.GetLicense<License>(refLicenseFile);

			if(refCurrentLicense != null)
			{
				return refCurrentLicense.Status;
			}

			return -1;
		}

		/// <summary>
		/// Retrun true if license need change login
		/// </summary>
		/// <returns>true if floating status can be changed</returns>
		public bool CanManageLicenseStatus()
		{
			LicenseFile refLicenseFile = LicenceHelper.ReadLicenseFile(m_strLicenseFile);

			License refCurrentLicense = LicenceHelper.GetLicense<License>(refLicenseFile);

			// Only enterprise perpetual licenses whose support is still running (UTC) may change
			// their floating status.
			if (refCurrentLicense != null && refCurrentLicense.EditionLevel == "ENTERPRISE" && refCurrentLicense.Plan == "Perpetual" && refCurrentLicense.SupportExpirationDate > DateTime.UtcNow)
			{
				return  true;
			}

			return false;
		}

		/// <summary>
		/// Return true if the plugin ID is licensed
		/// </summary>
		/// <returns>true if plugin licensed, false if not</returns>
		public bool IsPluginLicensed(LicensePluginIds pluginID)
		{
			LicenseFile refLicenseFile = LicenceHelper.ReadLicenseFile(m_strLicenseFile);

			License refCurrentLicense = LicenceHelper.GetLicense<License>(refLicenseFile);

			return refCurrentLicense != null && refCurrentLicense.IsPluginLicensed((int)pluginID);
		}

		/// <summary>
		/// Return true if the author ID is authorized or false
		/// </summary>
		/// <returns>true if authorized author license, false if not</returns>
		public bool CanReadDocumentFromAuthor(string authorId)
		{
			LicenseFile refLicenseFile = LicenceHelper.ReadLicenseFile(m_strLicenseFile);

			License refCurrentLicense = LicenceHelper.GetLicense<License>(refLicenseFile);

			// An absent or empty author list allows every author. A non-empty list rejects blank
			// ids and any id it does not contain.
			if (refCurrentLicense != null && refCurrentLicense.AuthorizedAuthors != null && refCurrentLicense.AuthorizedAuthors.Count > 0)
			{
				if (String.IsNullOrWhiteSpace(authorId))
				{
					return false;
				}
				else
				{
					if (refCurrentLicense.AuthorizedAuthors.Contains(authorId))
					{
						return true;
					}
				}
			}
			else
				return true;

			return false;
		}

		public String GetDisplayableLicenseId()
		{
			// Guid text is always 36 characters, so the mask keeps the first 9 (8 hex digits and a
			// hyphen) and the last 4: 9 + 16 + 4 = 29 characters. Example: Guid.Empty gives
			// "00000000-****************0000".
			string licenseIdString = LicenseId.ToString();

			if (String.IsNullOrWhiteSpace(licenseIdString))
			{
				return String.Empty;
			}

			licenseIdString = licenseIdString.Substring(0, 9) + "****************" + licenseIdString.Substring(licenseIdString.Length - 4);
			return licenseIdString;
		}
    #endregion

    #region Login methods

        /// <summary>
        /// Login an user with his username and password.
        /// </summary>
        /// <param name="username">User's username</param>
        /// <param name="password">User's password</param>
        /// <returns>Login Result</returns>
        public IFWLicenseCheckResult Login(string username, string password)
		{
			// As in GetLicenseFromKey, only an OK local check changes the current status and
			// pushes the ids to the client. Failures are returned without touching either.
			StoreCurrentLicenseValues();

			IIFSClientService iFSClientService = null;
			if (ServicesLocator.HasService<IIFSClientService>())
			{
				iFSClientService = ServicesLocator.Resolve<IIFSClientService>();
			}

			if (iFSClientService == null)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Can't log in without an instance of IFS service.");
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_206 };
			}

			CyleRex.NetLicense refLicense = null;
			try
			{
				refLicense = iFSClientService.Login(username, password);
			}
			catch (Exception ex)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error while logging in.", ex);
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_206, ErrorException = ex };
			}

			if (refLicense == null)
			{
				NullReferenceException reason = new NullReferenceException("IFS return null NetLicense.");
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error check license.", reason);
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_206, ErrorException = reason };
			}

			if (!refLicense.IsValid)
			{
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_Other, ErrorTitle = refLicense.Title, ErrorMessage = refLicense.Message };
			}

			// Creating license data file
			try
			{
				IFWTestLicenseFactory.CreateDefaultLicenseDataFile(m_strLicenseDataFile);
			}
			catch (Exception exNotCriticalAnyway)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Can't create license data file :" + LicenseCheckCodes.Error_302, exNotCriticalAnyway);
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_302 };
			}

			// Updating license file
			try
			{
				UpdateLicenseDataLimitDate(m_strLicenseDataFile, DateTime.MaxValue);
				WriteAndFlush(m_strLicenseFile, refLicense.License);
			}
			catch (Exception e)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "License can't be updated", e);
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_305 };
			}

			LicenseFile refLicenseFile = LicenceHelper.ReadLicenseFile(m_strLicenseFile);
			License refCurrentLicense = LicenceHelper.GetLicense<License>(refLicenseFile);

			if (!IsConsistentWithServerDate(refCurrentLicense))
			{
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_202 };
			}

			var result = CheckLocalLicense();
			if (result.ReturnCode == LicenseCheckCodes.OK)
			{
				iFSClientService.UserId = refCurrentLicense.CurrentUserId;
				iFSClientService.LicenseId = refCurrentLicense.LicenseId;
				UpdateCurrentLicenseCheckStatus(result.ReturnCode);
			}

			return result;
		}

		/// <summary>
		/// Logout an user from the currently used license.
		/// </summary>
		/// <returns>Logout Result</returns>
		public IFWLicenseCheckResult Logout()
		{
			// Releases the license on the server and deletes the local file, and requires a
			// locally valid license first. Error_301 is the final status because no license file
			// remains.
			StoreCurrentLicenseValues();
            LicenseCheckCodes refErrorCode = LicenseCheckCodes.Error_301;

            // Check server license
            IIFSClientService iFSClientService = null;

			if (ServicesLocator == null)
			{
				//Utilization error, not a license use error.
				throw new InvalidOperationException("Can't get license from server without initialized services.");
			}

			if (ServicesLocator.HasService<IIFSClientService>())
			{
				iFSClientService = ServicesLocator.Resolve<IIFSClientService>();
			}

			IFWLicenseCheckResult localStatus = CheckLocalLicense();
			if (localStatus.ReturnCode != LicenseCheckCodes.OK)
			{
				IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Fail to release a license because the local check return error " + localStatus.ReturnCode + ".");
				return UpdateCurrentLicenseCheckStatus(new IFWLicenseCheckResult() { ReturnCode = refErrorCode });
			}

			try
			{
				System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();

				System.Diagnostics.Process[] otherProcesses = System.Diagnostics.Process.GetProcessesByName(currentProcess.ProcessName);
				// The list includes this process, so more than one entry means another instance
				// with the same process name is running and would lose its license. A failure to
				// list processes is only logged, and logout continues.
				if (otherProcesses.Length > 1)
				{
					IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Can' t release license because multiple application are running.");
					return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_308 };
				}
			}
			catch (Exception ex)
			{
				IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Exception while tryiing to get processes list before release license. " + ex);
			}

			try
			{
                // The server release happens before the local deletion. If the mutex then times
                // out, the result is Error_307 with the server side already released.
                iFSClientService.Logout();
			}
			catch (Exception ex)
			{
				return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_214, ErrorException = ex };
			}

            bool bIsLicenseFileDeleted = false;
			Mutex m = new Mutex(false, string.Format("Global\\{0}", FileAccessMutexName));
			if (m.WaitOne(FileAccessMutexTiemout))
			{
				try
				{
					// File.Delete does not throw when the file is already gone.
					File.Delete(m_strLicenseFile);
					bIsLicenseFileDeleted = true;
				}
				finally
				{
					m.ReleaseMutex();
				}
			}
			else
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "License file access timeout!");
			}

            if (!bIsLicenseFileDeleted)
            {
                return new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_307 };
            }

			// Cleared only after the file is removed.
			iFSClientService.UserId = Guid.Empty;
			iFSClientService.LicenseId = Guid.Empty;

			return UpdateCurrentLicenseCheckStatus(new IFWLicenseCheckResult() { ReturnCode = refErrorCode });
		}

		/// <summary>
		/// Login an user with the credential file.
		/// </summary>
		/// <param name="credentialFileUri">Credential file uri</param>
		/// <returns>Login Result</returns>
		public IFWLicenseCheckResult LoginWithCredential(Uri credentialFileUri)
		{
			Guid credentialGuid = Guid.Empty;

			// Stored before validation, so UsedCredentialFile reports the last file tried even
			// when it failed.
			m_refUsedCredentialFileUri = credentialFileUri;

			try
			{
				if (!credentialFileUri.IsFile || !File.Exists(credentialFileUri.LocalPath))
				{
					IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Credential file '" + credentialFileUri + "' doesn't exist.");
					m_refLoginWithCredentialResult = new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_803 };
					return UpdateCurrentLicenseCheckStatus(m_refLoginWithCredentialResult);
				}

				// Opened for read and write, so a read-only or locked file fails with Error_802
				// instead of being read.
				using (FileStream credentialFileStream = new FileStream(credentialFileUri.LocalPath, FileMode.Open, FileAccess.ReadWrite))
				{
					using (StreamReader credentialFileReader = new StreamReader(credentialFileStream))
					{
						string credentialFileContent = credentialFileReader.ReadToEnd();
						// The whole file content must parse as a Guid.
						if (!Guid.TryParse(credentialFileContent, out credentialGuid))
						{
							IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Content of credential file '" + credentialFileUri + "' is not a valid credential.");
							m_refLoginWithCredentialResult = new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_804 };
							return UpdateCurrentLicenseCheckStatus(m_refLoginWithCredentialResult);
						}
					}
				}
			}
			catch (Exception ex)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Can't successfully read credential from '" + credentialFileUri + "'.", ex);
				m_refLoginWithCredentialResult = new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_802 };
				return UpdateCurrentLicenseCheckStatus(m_refLoginWithCredentialResult);
			}

			// Guid.Empty parses but is rejected with Error_804, like unparsable content.
			if (credentialGuid != Guid.Empty)
			{
				// Login used the guid
				m_refLoginWithCredentialResult = LoginWithCredential(credentialGuid);
				if (m_refLoginWithCredentialResult.ReturnCode == LicenseCheckCodes.OK)
				{
					IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Deleting credential file after use.");
					// Deleted only after a successful login, so a failed attempt can be retried
					// with the same file.
					File.Delete(credentialFileUri.LocalPath);
					IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Credential file '" + credentialFileUri + "' deleted.");
				}
				return UpdateCurrentLicenseCheckStatus(m_refLoginWithCredentialResult);
			}
			m_refLoginWithCredentialResult = new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_804 };
			return UpdateCurrentLicenseCheckStatus(m_refLoginWithCredentialResult);
		}

		/// <summary>
		/// Login an user with the credential (generated by IFS).
		/// </summary>
		/// <param name="credential">Credential</param>
		/// <returns>Login Result</returns>
		public IFWLicenseCheckResult LoginWithCredential(Guid credential)
		{
			// Every path stores its result in m_refLoginWithCredentialResult so the next
			// CheckLicense can report a failure.
			StoreCurrentLicenseValues();

			IIFSClientService iFSClientService = null;
			if (ServicesLocator.HasService<IIFSClientService>())
			{
				iFSClientService = ServicesLocator.Resolve<IIFSClientService>();
			}

			if (iFSClientService == null)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Can't log in without an instance of IFS service.");
				m_refLoginWithCredentialResult = new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_801 };
				return UpdateCurrentLicenseCheckStatus(m_refLoginWithCredentialResult);
			}

			// If a valid license is already used, release it to be able to use the new one.
			IFWLicenseCheckResult localStatus = CheckLocalLicense();
			// An already valid license is released before the new login. Logout's own result is
			// not checked.
			if (localStatus.ReturnCode == LicenseCheckCodes.OK)
			{
				Logout();
			}

			CyleRex.NetLicense refLicense = null;
			try
			{
				refLicense = iFSClientService.LoginWithCredential(credential.ToString());
			}
			catch (Exception ex)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error while logging in.", ex);
				m_refLoginWithCredentialResult = new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_801, ErrorException = ex };
				return UpdateCurrentLicenseCheckStatus(m_refLoginWithCredentialResult);
			}

			if (refLicense == null)
			{
				NullReferenceException reason = new NullReferenceException("IFS return null NetLicense.");
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error check license.", reason);
				m_refLoginWithCredentialResult = new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_801, ErrorException = reason };
				return UpdateCurrentLicenseCheckStatus(m_refLoginWithCredentialResult);
			}

			if (!refLicense.IsValid)
			{
				m_refLoginWithCredentialResult = new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_Other, ErrorTitle = refLicense.Title, ErrorMessage = refLicense.Message };
				return UpdateCurrentLicenseCheckStatus(m_refLoginWithCredentialResult);
			}

			// Creating license data file
			try
			{
				IFWTestLicenseFactory.CreateDefaultLicenseDataFile(m_strLicenseDataFile);
			}
			catch (Exception exNotCriticalAnyway)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Can't create license data file :" + LicenseCheckCodes.Error_302, exNotCriticalAnyway);
				m_refLoginWithCredentialResult = new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_302 };
				return UpdateCurrentLicenseCheckStatus(m_refLoginWithCredentialResult);
			}

			// Updating license file
			try
			{
				UpdateLicenseDataLimitDate(m_strLicenseDataFile, DateTime.MaxValue);
				WriteAndFlush(m_strLicenseFile, refLicense.License);
			}
			catch (Exception e)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "License can't be updated", e);
				m_refLoginWithCredentialResult = new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_305 };
				return UpdateCurrentLicenseCheckStatus(m_refLoginWithCredentialResult);
			}

			LicenseFile refLicenseFile = LicenceHelper.ReadLicenseFile(m_strLicenseFile);
			License refCurrentLicense = LicenceHelper.GetLicense<License>(refLicenseFile);

			if (!IsConsistentWithServerDate(refCurrentLicense))
			{
				m_refLoginWithCredentialResult = new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_202 };
				return UpdateCurrentLicenseCheckStatus(m_refLoginWithCredentialResult);
			}

			var result = CheckLocalLicense();
			if (result.ReturnCode == LicenseCheckCodes.OK)
			{
				iFSClientService.UserId = refCurrentLicense.CurrentUserId;
				iFSClientService.LicenseId = refCurrentLicense.LicenseId;

				UpdateCurrentLicenseCheckStatus(result.ReturnCode);
			}
			m_refLoginWithCredentialResult = result;
			return UpdateCurrentLicenseCheckStatus(m_refLoginWithCredentialResult);
		}

		/// <summary>
		/// Login an user with the share ID and the corresponding API key.
		/// Create a local license for the online session.
		/// </summary>
		/// <param name="shareId">Id of the online share</param>
		/// <param name="apiKey">Api key of the share</param>
		/// <returns>Login Result</returns>
		public IFWLicenseCheckResult LoginFromShare(string shareId, string apiKey)
		{
			// Logs in for a share and keeps that share's license in its own files under the share
			// folder.
			StoreCurrentLicenseValues();

			IIFSClientService iFSClientService = null;
			if (ServicesLocator.HasService<IIFSClientService>())
			{
				iFSClientService = ServicesLocator.Resolve<IIFSClientService>();
			}

			bool bLicenceFileNeedsReset = false;

			if (iFSClientService == null)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Can't log in without an instance of IFS service.");
				IFWLicenseCheckResult refResult1 = new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_801 };
				return UpdateCurrentLicenseCheckStatus(refResult1);
			}

			string shareLicenseFile;
			string shareLicenseDataFile;
			try
			{
				shareLicenseFile = GetShareFilePath(shareId, shareId + ".ipl");
				shareLicenseDataFile = GetShareFilePath(shareId, shareId + ".dat");
			}
			catch (ArgumentException ex)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Invalid share id.", ex);
				IFWLicenseCheckResult refResult2 = new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_801, ErrorException = ex };
				return UpdateCurrentLicenseCheckStatus(refResult2);
			}

			// From here both paths point into the share folder. They stay there for later checks
			// and property reads, also when the login fails.
			m_strLicenseFile = shareLicenseFile;
			m_strLicenseDataFile = shareLicenseDataFile;

			CyleRex.NetLicense refLicense = null;
			try
			{
				refLicense = iFSClientService.LoginFromShare(shareId, apiKey);
			}
			catch (Exception ex)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error while logging in.", ex);
				bLicenceFileNeedsReset = true;
			}

			// Failures are not returned directly. The license check below runs instead, already
			// against the share paths.
			if (refLicense == null)
			{
				NullReferenceException reason = new NullReferenceException("IFS return null NetLicense.");
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error check license.", reason);
				bLicenceFileNeedsReset = true;
			}
			else if (!refLicense.IsValid)
			{
				bLicenceFileNeedsReset = true;
			}

			// If nothing has been set for this sharing session, check current license, if exists.
			if (bLicenceFileNeedsReset == true)
			{
				IFWLicenseCheckResult refCheckResult = CheckLicense();
				if (refCheckResult.ReturnCode != LicenseCheckCodes.OK)
				{
					// A failing check is reported as Error_Other, carrying the server's title and
					// message when a reply exists.
					return UpdateCurrentLicenseCheckStatus(LicenseCheckCodes.Error_Other, refLicense);
				}
				return refCheckResult;
			}

			// Creating license data file
			try
			{
				IFWTestLicenseFactory.CreateDefaultLicenseDataFile(m_strLicenseDataFile);
			}
			catch (Exception exNotCriticalAnyway)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Can't create license data file :" + LicenseCheckCodes.Error_302, exNotCriticalAnyway);
				IFWLicenseCheckResult refResult = new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_302 };
				return UpdateCurrentLicenseCheckStatus(refResult);
			}

			// Updating license file
			try
			{
				UpdateLicenseDataLimitDate(m_strLicenseDataFile, DateTime.MaxValue);
				WriteAndFlush(m_strLicenseFile, refLicense.License);
			}
			catch (Exception e)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "License can't be updated", e);
				IFWLicenseCheckResult refResult = new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_305 };
				return UpdateCurrentLicenseCheckStatus(refResult);
			}

			// Check local ones.
			LicenseFile refLicenseFile = LicenceHelper.ReadLicenseFile(m_strLicenseFile);
			License refCurrentLicense = LicenceHelper.GetLicense<License>(refLicenseFile);

			if (!IsConsistentWithServerDate(refCurrentLicense))
			{
				IFWLicenseCheckResult refResult = new IFWLicenseCheckResult() { ReturnCode = LicenseCheckCodes.Error_202 };
				return UpdateCurrentLicenseCheckStatus(refResult);
			}

			var result = CheckLocalLicense();
			if (result.ReturnCode == LicenseCheckCodes.OK)
			{
				iFSClientService.UserId = refCurrentLicense.CurrentUserId;
				iFSClientService.LicenseId = refCurrentLicense.LicenseId;

				UpdateCurrentLicenseCheckStatus(result.ReturnCode);
			}
			return UpdateCurrentLicenseCheckStatus(result);
		}
		#endregion

		#region Other methods

		/// <summary>
		/// Build the full path of a file of a share, inside the share directory.
		/// </summary>
		/// <param name="shareId">Id of the online share</param>
		/// <param name="fileName">Name of the file</param>
		/// <returns>Full path of the file</returns>
		private static string GetShareFilePath(string shareId, string fileName)
		{
			string shareFolder = Path.GetFullPath(IFWFileHelper.GetPermanentTempDirectory("Share"));
			string filePath = Path.GetFullPath(Path.Combine(shareFolder, shareId, fileName));
			// The trailing separator makes a sibling folder such as "<share>2" fail the prefix
			// test.
			string shareFolderPrefix = shareFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			if (!filePath.StartsWith(shareFolderPrefix, StringComparison.OrdinalIgnoreCase))
			{
				throw new ArgumentException("The share id must designate a folder inside the share directory.", "shareId");
			}
			return filePath;
		}

		/// <summary>
		/// Retrieve the current user's API key.
		/// </summary>
		/// <returns>Api key of the current user.</returns>
		public string GetUserApiKey()
		{
			// Null unless the current status is OK. A non-empty cached key is returned without a
			// server call.
			if (CurrentLicenseCheckStatus.ReturnCode != LicenseCheckCodes.OK)
			{
				return null;
			}

			if (!String.IsNullOrWhiteSpace(_apiKey))
			{
				return _apiKey;
			}

            IIFSClientService iFSClientService = null;

            if (ServicesLocator.HasService<IIFSClientService>())
            {
                iFSClientService = ServicesLocator.Resolve<IIFSClientService>();
            }

			CyleRex.NetDetails refDetails = null;
			try
			{
                refDetails = iFSClientService.GetDetails();
			}
			catch (Exception ex)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error getting user details.", ex);
				return null;
			}

			if (refDetails != null)
			{
				if (refDetails.Result)
				{
					// Cached until UpdateUserDetails clears it on a license change.
					_apiKey = refDetails.ApiKey;
					return refDetails.ApiKey;
				}
				else
				{
					IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error '" + refDetails.ErrorTitle + "' (" + refDetails.ErrorCode + ") from server when getting user details: " + refDetails.ErrorMessage);
				}
			}
			return null;
		}

		/// <summary>
		/// Retrieve the API key, The currenly opened experience one, if exists, or the user's one.
		/// </summary>
		/// <returns>Api key of the currently opened experience or the current user.</returns>
		public string GetCurrentExperienceApiKey()
		{
			if (ServicesLocator == null)
				return null;

			IIFWRuntimeService refRuntimeService = null;
			if (!ServicesLocator.HasService<IIFWRuntimeService>())
			{
				return null;
			}

			refRuntimeService = ServicesLocator.Resolve<IIFWRuntimeService>();

			string credential = null;
			// Only documents signed or checked in this process have signature data. Otherwise the
			// user's key is used.
			string runtimeFilePath = IFWFileHelper.GetAbsolutePath(refRuntimeService.RuntimeFilePath);

			IFWSignatureData signatureData = null;
			if (File.Exists(runtimeFilePath) && _signatureDatas.TryGetValue(runtimeFilePath, out signatureData))
			{
				credential = signatureData.CreatorAPIKey;
			}

			if (String.IsNullOrWhiteSpace(credential))
			{
				credential = GetUserApiKey();
			}

			return credential;
		}

		/// <summary>
		/// Retrieve the creator id of the currently opened experience, or the current user's id.
		/// </summary>
		/// <returns>Creator id of the currently opened experience or the current user id.</returns>
		public string GetCurrentExperienceCreator()
		{
			if (ServicesLocator == null)
				return null;

			IIFWRuntimeService refRuntimeService = null;
			if (!ServicesLocator.HasService<IIFWRuntimeService>())
			{
				return null;
			}

			refRuntimeService = ServicesLocator.Resolve<IIFWRuntimeService>();
			string creatorId = null;
			string runtimeFilePath = IFWFileHelper.GetAbsolutePath(refRuntimeService.RuntimeFilePath);

			IFWSignatureData signatureData = null;
			if (File.Exists(runtimeFilePath) && _signatureDatas.TryGetValue(runtimeFilePath, out signatureData))
			{
				creatorId = signatureData.CreatorID;
			}

			// Without signature data, the user id from the license file is used, which is the text
			// of Guid.Empty when no license can be read.
			if (String.IsNullOrWhiteSpace(creatorId))
			{
				// take current user Id
				creatorId = UserId.ToString();
			}

			return creatorId;
		}

		/// <summary>
		/// Retrieve information about a share.
		/// </summary>
		/// <param name="shareId">Id of the online share</param>
		/// <returns>Informations about the share</returns>
		public IFWShareInfo GetShareInfo(string shareId)
		{
            IIFSClientService iFSClientService = null;

            if (ServicesLocator.HasService<IIFSClientService>())
            {
                iFSClientService = ServicesLocator.Resolve<IIFSClientService>();
            }

			// A parseable local info.txt is the fallback when the server cannot be reached or
			// returns nothing.
			IFWShareInfo refInfo = null;
			try
			{
				string infoFilePath = GetShareFilePath(shareId, "info.txt");
				if (File.Exists(infoFilePath))
				{
					refInfo = IFWShareInfo.Parse(infoFilePath);
				}
			}
			catch (Exception ex)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Fail to retrieve local info for share id: " + shareId, ex);
			}

			IFWShareInfo refResult = new IFWShareInfo() { ShareId = shareId };

			CyleRex.NetShare refShare = null;
			try
			{
				refShare = iFSClientService.GetShare(shareId);
			}
			catch (Exception ex)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error getting share details.", ex);
				if (refInfo != null)
				{
					return refInfo;
				}
				refResult.Exception = ex;
				refResult.ErrorCode = "FAIL_GET_INFO";
				return refResult;
			}

			if (refShare != null)
			{
				if (refShare.Result)
				{
					refResult.ApiKey = refShare.ApiKey;
					refResult.ExperienceId = refShare.ExperienceId;
					refResult.ExperienceName = refShare.ExperienceName;
					refResult.ExperienceSize = refShare.ExperienceSize;
					refResult.ExperienceUrl = refShare.ExperienceUrl;
					refResult.ExperienceLastUpdate = refShare.LastUpdateDate;
					refResult.SnapshotUrl = refShare.SnapshotUrl;

					int outApiNumber;
					// ApiNumber keeps its default when the server's text is not an integer.
					if (int.TryParse(refShare.ApiNumber, out outApiNumber))
					{
						refResult.ApiNumber = outApiNumber;
					}

					refResult.MinPlayerVersion = refShare.MinPlayerVersion;

					// A download is skipped only when the local copy's last update equals the
					// server's. Missing local info always requires it.
					refResult.IsDownloadRequired = true;

					if (refInfo != null)
					{
						refResult.ExperienceFileName = refInfo.ExperienceFileName;

						if (refInfo.ExperienceLastUpdate == refResult.ExperienceLastUpdate)
						{
							refResult.IsDownloadRequired = false;
						}
					}
				}
				else
				{
					IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error '" + refShare.ErrorTitle + "' (" + refShare.ErrorCode + ") from server when getting share details: " + refShare.ErrorMessage);

					refResult.ErrorCode = refShare.ErrorCode;
					refResult.ErrorTitle = refShare.ErrorTitle;
					refResult.ErrorMessage = refShare.ErrorMessage;
				}
			}
			else if (refInfo != null)
			{
				refResult = refInfo;
			}

			return refResult;
		}

		/// <summary>
		/// Retrieve start informations.
		/// If cached data exists they are loaded first, then refreshed from the server.
		/// Store the result in the cache.
		/// </summary>
		/// <returns></returns>
		public IFWStartInfo GetStartInfo()
		{
			// Null unless the status is OK. The first call seeds from startInfo.xml, refreshes
			// LaunchLastXp from the server and rewrites the file. A server error returns the
			// cached values without rewriting. Later calls return the in-memory copy.
			if (CurrentLicenseCheckStatus.ReturnCode != LicenseCheckCodes.OK)
			{
				return null;
			}

			if(_startInfo != null)
			{
				return _startInfo;
			}

			_startInfo = new IFWStartInfo();

			string cachedFilePath = Path.Combine(IFWFileHelper.GetPermanentTempDirectory(IFWApplicationDetails.ProductName), "startInfo.xml");

			try
			{
				if (File.Exists(cachedFilePath))
				{
					_startInfo = IFWStartInfo.Parse(cachedFilePath);
				}
			}
			catch (Exception ex)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Fail to retrieve local start info", ex);
			}

            IIFSClientService iFSClientService = null;
            
            if (ServicesLocator.HasService<IIFSClientService>())
            {
                iFSClientService = ServicesLocator.Resolve<IIFSClientService>();
            }

            CyleRex.NetStartUp refStartUp = null;
			try
			{
                refStartUp = iFSClientService.GetStartInfo();
			}
			catch (Exception ex)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error getting start up info.", ex);
				return _startInfo;
			}

			if (refStartUp != null)
			{
				_startInfo.LaunchLastXp = refStartUp.LaunchLastExperience;
			}

			_startInfo.Serialize(cachedFilePath);

			return _startInfo;
		}

		/// <summary>
		/// Save the open experience path data
		/// </summary>
		/// <param name="path">Path of an experience</param>
		public void SaveLastOpenedExperience(string path)
		{
			try
			{
				// Paths that do not exist are ignored. Any error, including one from writing the
				// cache, is only logged.
				if(File.Exists(path))
				{
					if(_startInfo == null)
					{
						_startInfo = new IFWStartInfo();
					}
					_startInfo.LastXpPath = path;

					string cachedFilePath = Path.Combine(IFWFileHelper.GetPermanentTempDirectory(IFWApplicationDetails.ProductName), "startInfo.xml");
					_startInfo.Serialize(cachedFilePath);
				}
			}
			catch (Exception ex)
			{
				IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Fail to save last opened experience path.", ex);
			}
		}

		/// <summary>
		/// Signs the specified document with the caller's informations (user id, api key...).
		/// The document could be updated if this one has been already signed (for the original creator id).
		/// </summary>
		/// <param name="path">The path of the document to sign</param>
		/// <param name="documentId">The ID of the document to be signed.</param>
		/// <param name="updateCreator">If True, the current user informations will update the document's informations. If False, the original signature(s) informations are kept.</param>
		/// <param name="setAsReadOnly">If True, the signature file will be set as read-only after signing it. Attributes must be reset in order to modify it afterwards.</param>
		public void SignDocument(string path, string documentId, bool updateCreator, bool setAsReadOnly = false, bool isSaveRequired = false)
		{
			// Blank or missing paths return silently. An invalid license throws before the try, so
			// that case is not reported to the server.
			if (string.IsNullOrWhiteSpace(path))
			{
				return;
			}

			if (!File.Exists(path))
			{
				return;
			}

			IFWLicenseCheckResult checkResult = CheckLocalLicense();

			if (checkResult.ReturnCode != LicenseCheckCodes.OK)
			{
				throw new InvalidOperationException("Can't sign a document without a valid license.");
			}

			try
			{
				LicenseFile refLicenseFile = LicenceHelper.ReadLicenseFile(m_strLicenseFile);
				License refCurrentLicense = LicenceHelper.GetLicense<License>(refLicenseFile);

				IFWSignatureData previousData = null;
				_signatureDatas.TryGetValue(path, out previousData);

				// Unless updateCreator is true, creator email, id and API key each keep a
				// non-blank value from this process's last signature of the same path. Otherwise
				// the current user's values are used.
				string creatorEmail =
					!updateCreator && previousData != null && !String.IsNullOrWhiteSpace(previousData.CreatorEmail) ?
					previousData.CreatorEmail : refCurrentLicense.CurrentEmail;

				string creatorId =
					!updateCreator && previousData != null && !String.IsNullOrWhiteSpace(previousData.CreatorID) ?
					previousData.CreatorID : refCurrentLicense.CurrentUserId.ToString();

				string creatorAPIKey =
					!updateCreator && previousData != null && !String.IsNullOrWhiteSpace(previousData.CreatorAPIKey) ?
					previousData.CreatorAPIKey : GetUserApiKey();

				// The original experience id is kept from earlier signature data even when
				// updateCreator is true. documentId applies only to a first signature.
				string originalExperienceId =
					previousData != null && !String.IsNullOrWhiteSpace(previousData.OriginalExperienceId) ?
					previousData.OriginalExperienceId : documentId;
				
				string deviceID = IFWUIDHelper.GetDeviceID();

				bool isOnlineMode = refCurrentLicense.EditionLevel != "FREE";

				IFWSignatureData signatureData = new IFWSignatureData(LicenseId.ToString(), refCurrentLicense.CurrentUserId.ToString(), refCurrentLicense.CurrentEmail, creatorId, creatorEmail, creatorAPIKey, deviceID, Environment.MachineName, refCurrentLicense.EditionLevel, setAsReadOnly, isOnlineMode, isSaveRequired, originalExperienceId);

				RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
				// PersistKeyInCsp false keeps the imported private key out of the machine's key
				// container store.
				rsa.PersistKeyInCsp = false;
				rsa.ImportCspBlob(refCurrentLicense.PrivateKey);

				string extension = Path.GetExtension(path);
				// Extension matching is case-sensitive, so ".XML" falls to the default and throws.
				switch (extension)
				{
					case ".ifd":
					case ".json":
						IFWSignedJson.SignDocument(path, signatureData, rsa);
						break;
					case ".xml":
					case ".ifx":
					case ".ifxp":
					case ".recovery":
					case ".ifa":
						IFWSignedXml.SignDocument(path, signatureData, rsa);
						break;
					default:
						throw new InvalidOperationException("Unknown document type to sign: '" + extension + "'.");
				}

				_signatureDatas[path] = signatureData;
			}
			catch(Exception ex)
			{
				IFWServerNotificationHelper.NotifyException(ServicesLocator, ex);
				// throw; keeps the original stack trace after the server notification.
				throw;
			}
		}

		/// <summary>
		/// Signs the specified document with the input signature data.
		/// </summary>
		/// <param name="path">The path of the document to sign</param>
		/// <param name="signatureData">The signature data to use to sign the document.</param>
		public void SignDocument(string path, IFWSignatureData signatureData)
		{
			if (string.IsNullOrWhiteSpace(path))
			{
				return;
			}

			if (!File.Exists(path))
			{
				return;
			}

			IFWLicenseCheckResult checkResult = CheckLocalLicense();

			if (checkResult.ReturnCode != LicenseCheckCodes.OK)
			{
				throw new InvalidOperationException("Can't sign a document without a valid license.");
			}

			// Only an entry assembly named Cryptifix may sign with caller-supplied data. Unlike
			// the other overload, exceptions here are not reported to the server.
			if(Assembly.GetEntryAssembly().GetName().Name != "Cryptifix")
			{
				throw new InvalidOperationException("Unauthorized usage of this method.");
			}

			LicenseFile refLicenseFile = LicenceHelper.ReadLicenseFile(m_strLicenseFile);
			License refCurrentLicense = LicenceHelper.GetLicense<License>(refLicenseFile);

			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
			rsa.PersistKeyInCsp = false;
			rsa.ImportCspBlob(refCurrentLicense.PrivateKey);

			string extension = Path.GetExtension(path);
			switch (extension)
			{
				case ".ifd":
				case ".json":
					IFWSignedJson.SignDocument(path, signatureData, rsa);
					break;
				case ".xml":
				case ".ifx":
				case ".ifxp":
				case ".recovery":
				case ".ifa":
					IFWSignedXml.SignDocument(path, signatureData, rsa);
					break;
				default:
					throw new InvalidOperationException("Unknown document type to sign: '" + extension + "'.");
			}

			_signatureDatas[path] = signatureData;
		}

		/// <summary>
		/// Check the signature of the specified document.
		/// </summary>
		/// <param name="signedDocument">The document to check.</param>
		/// <param name="data">Output data of the document signature.</param>
		/// <returns>True if the signature has been successfully verified. False otherwise.</returns>
		public bool CheckSignedDocument(IIFWSignedDocument signedDocument, out IFWSignatureData data)
		{
			data = null;

			if (signedDocument == null)
			{
				return false;
			}

			IFWLicenseCheckResult checkResult = CheckLocalLicense();

			if (checkResult.ReturnCode != LicenseCheckCodes.OK)
			{
				throw new InvalidOperationException("Can't verify signed document without a valid license.");
			}

			LicenseFile refLicenseFile = LicenceHelper.ReadLicenseFile(m_strLicenseFile);
			License refCurrentLicense = LicenceHelper.GetLicense<License>(refLicenseFile);

			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
			rsa.PersistKeyInCsp = false;
			rsa.ImportCspBlob(refCurrentLicense.PrivateKey);

			bool success = signedDocument.CheckSignature(rsa, out data);
			// Stored whether or not verification succeeded, with whatever CheckSignature returned
			// in data.
			_signatureDatas[signedDocument.FilePath] = data;
			return success;
		}

		/// <summary>
		/// Decrypt the license key.
		/// </summary>
		/// <param name="key">Encrypted key</param>
		/// <returns>Decrypted key</returns>
		public Guid DecryptKey(string key)
		{
			// Reverses EncryptKey. Each character found in _dictionnary moves back by its 1-based
			// position in the key, wrapping around the dictionary; other characters are copied. C#
			// % keeps the sign of the dividend, so negative results are wrapped by adding the
			// length. Example with dictionary length L: a character at dictionary index 1 in the
			// third key position gives 1 - 3 = -2, which wraps to L - 2. A result that is not Guid
			// text gives Guid.Empty.
			string decryptKey = "";
			int index, oldIndex, newIndex;
			for (index = 0; index < key.Length; index++)
			{
				//get the position of the caractere in the dictionnary
				oldIndex = _dictionnary.IndexOf(key[index]);
				if (oldIndex != -1)
				{
					// newIndex = oldIndex - (index+1)
					newIndex = (oldIndex - (index + 1)) % _dictionnary.Length;
					if (newIndex < 0)
					{
						newIndex = _dictionnary.Length + newIndex;
					}
					decryptKey = decryptKey + _dictionnary[newIndex];
				}
				else
				{
					decryptKey = decryptKey + key[index];
				}
			}
			Guid licenceKey;
			Guid.TryParse(decryptKey, out licenceKey);
			return licenceKey;
		}

		/// <summary>
		/// Encrypt the license key.
		/// </summary>
		/// <param name="key">Unencrypted key</param>
		/// <returns>Encrypted key</returns>
		public string EncryptKey(string key)
		{
			// Each character found in _dictionnary moves forward by its 1-based position in the
			// key, wrapping around the dictionary; other characters are copied. Example:
			// dictionary index 4 in the first key position becomes index 5, and the same character
			// in the third position becomes index 7. The output has the input's length.
			string encryptKey = "";
			for (int index = 0; index < key.Length; index++)
			{
				var oldIndex = _dictionnary.IndexOf(key[index]);
				if (oldIndex != -1)
				{
					encryptKey = encryptKey + _dictionnary[(oldIndex + (index + 1)) % _dictionnary.Length];
				}
				else
				{
					encryptKey = encryptKey + key[index];
				}
			}
			return encryptKey;
		}
		#endregion

		#region Internal Methods

		internal RSACryptoServiceProvider GetRSA()
		{
			// Refused when the direct caller is another assembly, and requires a locally valid
			// license. Each call returns a new provider holding the private key, which the caller
			// then owns.
			var caller = Assembly.GetCallingAssembly();

			if(caller != this.GetType().Assembly)
			{
				throw new InvalidOperationException("Unauthorized usage of this method.");
			}

			IFWLicenseCheckResult checkResult = CheckLocalLicense();
			if (checkResult.ReturnCode != LicenseCheckCodes.OK)
			{
				throw new InvalidOperationException("Can't use cryptography without valid license.");
			}

			LicenseFile refLicenseFile = LicenceHelper.ReadLicenseFile(m_strLicenseFile);
			License refCurrentLicense = LicenceHelper.GetLicense<License>(refLicenseFile);

			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
			rsa.PersistKeyInCsp = false;
			rsa.ImportCspBlob(refCurrentLicense.PrivateKey);

			return rsa;
		}

		#endregion
	}
}
