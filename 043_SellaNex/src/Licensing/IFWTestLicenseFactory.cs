/*
 * Builds license files for tests. CreateLicense makes a valid, activated trial license for the
 * given ids that expires thirty minutes from now, and most public methods change a few of its
 * fields before writing it with LicenceHelper to the given path. The written bytes are also pushed
 * to the server when a client is supplied, and push failures are only logged. CreateErrorLicense
 * alters one field per requested check code, and for two codes also changes the file after it is
 * written. CreateDefaultLicenseDataFile writes the separate license data file and reuses an
 * existing one.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

using SellaNex.Helpers;

using SellaNex.Network;

namespace SellaNex.Licensing
{
    public static class IFWTestLicenseFactory
    {
        /// <summary>
        /// Only the codes handled in the switch can be produced; every other code throws before
        /// anything is written.
        /// </summary>
        public static void CreateErrorLicense(Guid licenseId, Guid userId, LicenseCheckCodes desiredErrorCode, string creationPath, IIFSClientService ifsClient)
        {
            License data = CreateLicense(licenseId, userId);

            switch (desiredErrorCode)
            {
                // Each case starts from the valid base license and changes one property, so the
                // file differs from a good one in a single field.
                case LicenseCheckCodes.Error_101:
                    data.IsServerCheckMandatory = false;
                    data.IsRevoked = true;
                    break;
                case LicenseCheckCodes.Error_102:
                    data.IsServerCheckMandatory = false;
                    data.IsValid = false;
                    break;
                case LicenseCheckCodes.Error_103:
                    data.IsServerCheckMandatory = false;
                    data.Application = "wrong app name";
                    break;
                case LicenseCheckCodes.Error_104:
                    data.IsServerCheckMandatory = false;
                    data.IsComputerDependent = true;
                    // Turns on computer dependence with an id that differs from the device id
                    // CreateLicense stored.
                    data.ComputerId = "wrong computer id";
                    break;
                case LicenseCheckCodes.Error_105:
                    data.IsServerCheckMandatory = false;
                    // Sets an expiration date long past.
                    data.ExpirationDate = new DateTime(2010, 1, 1);
                    break;
                // Error_302 and Error_304 keep a valid license here; their change is applied to
                // the written file further down.
                case LicenseCheckCodes.Error_302: data.IsServerCheckMandatory = false; break;
                case LicenseCheckCodes.Error_304: data.IsServerCheckMandatory = false; break;
                case LicenseCheckCodes.OK:
                case LicenseCheckCodes.Error_106:
                case LicenseCheckCodes.Error_202:
                case LicenseCheckCodes.Error_203:
                case LicenseCheckCodes.Error_204:
                case LicenseCheckCodes.Error_205:
                case LicenseCheckCodes.Error_206:
                case LicenseCheckCodes.Error_301:
                case LicenseCheckCodes.Error_303:
                case LicenseCheckCodes.Error_305:
                case LicenseCheckCodes.Error_402:
                case LicenseCheckCodes.Error_501:
                case LicenseCheckCodes.Error_502:
                case LicenseCheckCodes.Error_503:
                case LicenseCheckCodes.Error_504:
                case LicenseCheckCodes.Error_601:
                case LicenseCheckCodes.Error_Other:
                    // Listed codes have no recipe and throw InvalidOperationException; values
                    // outside the enum fall to default and throw ArgumentOutOfRangeException.
                    throw new InvalidOperationException("No factory for license check code '" + desiredErrorCode + "'");
                default: throw new ArgumentOutOfRangeException("desiredErrorCode");
            }

            LicenseFile licenseFile = new LicenseFile(2);
            LicenceHelper.SetLicense<License>(licenseFile, data);
            LicenceHelper.WriteLicenseFile(licenseFile, creationPath);
            // The bytes are taken before the Error_304 append, so the server receives the
            // unaltered license.
            byte[] licenseBytes = licenseFile.GetBytes();

            PushLicenseOnServer(ifsClient, licenseBytes);

            if (desiredErrorCode == LicenseCheckCodes.Error_302)
            {
                // The deny rule is added after the file is written, so the write above still
                // succeeds; afterwards the Everyone group cannot write data to the file.
                FileSecurity fileSecurity = File.GetAccessControl(creationPath);
                fileSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.WriteData, AccessControlType.Deny));
                File.SetAccessControl(creationPath, fileSecurity);
            }

            if (desiredErrorCode == LicenseCheckCodes.Error_304)
            {
                // Opening with append set to true keeps the license and adds text after it, so the
                // file no longer holds only the serialized license.
                StreamWriter writer = new StreamWriter(creationPath, true);
                writer.WriteLine("incorrect content into license file");
                writer.Close();
            }
        }

        /// <summary>
        /// Base license shared by every license method here: valid, activated, trial level, not
        /// bound to the computer, and no mandatory server check.
        /// </summary>
        private static License CreateLicense(Guid licenseId, Guid userId)
        {
            License result = new License();

            result.IsValid = true;
            result.IsActivated = true;
            result.AlwaysCheckAtStartup = false;
            result.IsServerCheckMandatory = false;
            result.IsComputerDependent = false;
            result.LicenseLevel = LicenseLevel.TRIAL;
            result.EditionLevel = "FREE";
            result.EnableIMAgent = false;

            // The device id is stored although IsComputerDependent is false; Error_104 relies on
            // replacing it.
            result.ComputerId = IFWUIDHelper.GetDeviceID();
            result.Email = "license-support@vendor.example";
            result.IgnoreWatermarks = false;

            // Expiry is UTC now plus 30 minutes, e.g. a license created at 12:00 UTC expires at
            // 12:30 UTC; support expires a day after creation.
            result.ExpirationDate = DateTime.Now.ToUniversalTime().AddMinutes(30);
            result.GracePeriod = 1;

            result.LicenseId = licenseId;
            result.UserId = userId;

            result.Application = "UnitTests";

            result.CheckFrequency = 10;
            result.CheckToleranceDuration = 10;
            // Embeds the license id, so each purchase id is tied to its license.
            result.PurchaseId = "Player testing licenses:" + result.LicenseId;

            result.ServerDate = DateTime.Now;
            result.SequenceNumber = 1;
            result.SupportExpirationDate = DateTime.Now.ToUniversalTime().AddDays(1);
            result.PrivateKey = new byte[] { /* RSA private key blob placeholder */ };

            return result;
        }

        static void PushLicenseOnServer(IIFSClientService ifsClient, byte[] data)
        {
            // Without a client or data nothing is sent, and the file on disk is the only copy.
            if (ifsClient == null)
                return;
            if (data == null)
                return;

            try
            {
                // resend server license
                ifsClient.PushLicenseBytes(data);
            }
            catch
            {
                // Any exception from the push is swallowed after logging, so a test still gets its
                // local file when the server cannot be reached.
                Console.WriteLine("Server is not accessible");
            }
        }

        /// <summary>
        /// Same as CreateTrialLicense except that the license is not activated.
        /// </summary>
        public static void CreateNonActivatedTrialLicense(Guid licenseId, Guid userId, string creationPath, IIFSClientService ifsClient)
        {
            License license = CreateLicense(licenseId, userId);
            license.IsActivated = false;

            LicenseFile licenseFile = new LicenseFile(2);
            LicenceHelper.SetLicense<License>(licenseFile, license);
            LicenceHelper.WriteLicenseFile(licenseFile, creationPath);

            byte[] data = licenseFile.GetBytes();

            PushLicenseOnServer(ifsClient, data);
        }

        public static void CreateTrialLicense(Guid licenseId, Guid userId, string creationPath, IIFSClientService ifsClient)
        {
            License license = CreateLicense(licenseId, userId);
            
            LicenseFile licenseFile = new LicenseFile(2);
            LicenceHelper.SetLicense<License>(licenseFile, license);
            LicenceHelper.WriteLicenseFile(licenseFile, creationPath);

            byte[] data = licenseFile.GetBytes();

            PushLicenseOnServer(ifsClient, data);
        }

        /// <summary>
        /// Trial license with IgnoreWatermarks turned on.
        /// </summary>
        public static void CreateTrialIgnoreWatermarksLicense(Guid licenseId, Guid userId, string creationPath, IIFSClientService ifsClient)
        {
            License license = CreateLicense(licenseId, userId);
            license.IgnoreWatermarks = true;

            LicenseFile licenseFile = new LicenseFile(2);
            LicenceHelper.SetLicense<License>(licenseFile, license);
            LicenceHelper.WriteLicenseFile(licenseFile, creationPath);

            byte[] data = licenseFile.GetBytes();

            PushLicenseOnServer(ifsClient, data);
        }

        /// <summary>
        /// Registered variant: the level is raised from TRIAL to DESIGNER, and everything else
        /// matches the trial.
        /// </summary>
        public static void CreateRegisteredLicense(Guid licenseId, Guid userId, string creationPath, IIFSClientService ifsClient)
        {
            License license = CreateLicense(licenseId, userId);
            license.LicenseLevel = LicenseLevel.DESIGNER;

            LicenseFile licenseFile = new LicenseFile(2);
            LicenceHelper.SetLicense<License>(licenseFile, license);
            LicenceHelper.WriteLicenseFile(licenseFile, creationPath);

            byte[] data = licenseFile.GetBytes();

            PushLicenseOnServer(ifsClient, data);
        }


        /// <summary>
        /// Writes the license data file with LimitDate at its maximum and the current UTC launch
        /// time, keeping other values from an existing readable file.
        /// </summary>
        public static void CreateDefaultLicenseDataFile(string strLicenseDataPath)
        {
            LicenseDataFile licenseDataFile = new LicenseDataFile(1);
            LicenseData data = new LicenseData();

            //If the file already exists then we only update its tags with the current date because it's not the
            //very first time the software is launched.
            if (File.Exists(strLicenseDataPath))
            {
                // Reuses the existing file, so values such as MaxInstalledVersion carry over.
                licenseDataFile = LicenceHelper.ReadLicenseDataFile(strLicenseDataPath);
                data = LicenceHelper.GetLicenseData<LicenseData>(licenseDataFile);

                // failed to read LicenseData, create defaults
                if (data == null)
                {
                    // Data that cannot be read is replaced by defaults; here MaxInstalledVersion
                    // keeps the new object's default instead of being set to empty.
                    licenseDataFile = new LicenseDataFile(1);
                    data = new LicenseData();
                }
            }
            else
            {
                // A first launch starts with no recorded installed version.
                data.MaxInstalledVersion = string.Empty;
            }

            // LimitDate is set to DateTime.MaxValue, the latest representable date.
            data.LimitDate = DateTime.MaxValue;
            // The launch time is stored in UTC.
            data.LastLaunchDate = DateTime.Now.ToUniversalTime();
            LicenceHelper.SetLicenseData<LicenseData>(licenseDataFile, data);
            LicenceHelper.WriteLicenseDataFile(licenseDataFile, strLicenseDataPath);

            FileSecurity refFileSecurity = File.GetAccessControl(strLicenseDataPath);
            refFileSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, AccessControlType.Allow));
            File.SetAccessControl(strLicenseDataPath, refFileSecurity);
        }
    }
}
