using System;
using System.Collections.Generic;
using System.Management;

namespace SellaNex.Helpers
{
    /// <summary>
    /// Identifies this device for the licence server. An id is "V&lt;version&gt;-&lt;hash&gt;": the
    /// version names the way the id was built, so the ids that earlier versions built for this
    /// device can be rebuilt (to move a licence to the current id), and an id built by a later
    /// version of this library can be told apart.
    /// </summary>
    public static class IFWUIDHelper
    {
        private const int CurrentDeviceIdVersion = 2;
        private const string VersionPrefix = "V";

        private static string s_strDeviceId;

        /// <summary>
        /// The id of this device, built once per process.
        /// </summary>
        public static string GetDeviceID()
        {
            if (s_strDeviceId == null)
            {
                s_strDeviceId = BuildDeviceId(CurrentDeviceIdVersion);
            }
            return s_strDeviceId;
        }

        /// <summary>
        /// The ids that the earlier versions built for this device, oldest first.
        /// </summary>
        public static List<string> GetOldDeviceIDs()
        {
            var lstOldIds = new List<string>();
            for (int version = 1; version < CurrentDeviceIdVersion; version++)
            {
                lstOldIds.Add(BuildDeviceId(version));
            }
            return lstOldIds;
        }

        /// <summary>
        /// True when the id was built by a later version than this one.
        /// </summary>
        public static bool IsNewerDeviceId(string deviceId)
        {
            return GetDeviceIdVersion(deviceId) > CurrentDeviceIdVersion;
        }

        /// <summary>
        /// The computer model as the system reports it, empty when unknown.
        /// </summary>
        public static string GetComputerModel()
        {
            return ReadWmiProperty("Win32_ComputerSystem", "Model");
        }

        private static int GetDeviceIdVersion(string deviceId)
        {
            if (string.IsNullOrEmpty(deviceId) || !deviceId.StartsWith(VersionPrefix))
            {
                return 0;
            }

            int separatorIndex = deviceId.IndexOf('-');
            int version;
            if (separatorIndex > VersionPrefix.Length && int.TryParse(deviceId.Substring(VersionPrefix.Length, separatorIndex - VersionPrefix.Length), out version))
            {
                return version;
            }
            return 0;
        }

        private static string BuildDeviceId(int version)
        {
            string strSource;
            switch (version)
            {
                case 1:
                    // Version 1: machine name and processor.
                    strSource = Environment.MachineName + "|" + ReadWmiProperty("Win32_Processor", "ProcessorId");
                    break;
                default:
                    // Version 2: processor, main board and system disk, so renaming the machine
                    // keeps the id.
                    strSource = ReadWmiProperty("Win32_Processor", "ProcessorId") + "|" +
                                ReadWmiProperty("Win32_BaseBoard", "SerialNumber") + "|" +
                                IFWPhysicalDiskHelper.SerialNumber;
                    if (strSource == "||")
                    {
                        strSource = Environment.MachineName;
                    }
                    break;
            }

            return VersionPrefix + version + "-" + IFWHashHelper.GetHash(strSource);
        }

        private static string ReadWmiProperty(string wmiClass, string property)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass))
                {
                    foreach (ManagementBaseObject refObject in searcher.Get())
                    {
                        object value = refObject[property];
                        if (value != null)
                        {
                            return value.ToString().Trim();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // No management service on this system: the property is unknown.
            }
            return string.Empty;
        }
    }
}
