using System;
using System.Configuration;
using System.IO;
using SellaNex.Network;

namespace SellaNex.Common
{
    /// <summary>
    /// TelveFen application configuration
    /// </summary>
    public class IFWApplicationConfiguration : ConfigurationSection
    {
        /// <summary>
        /// Name of the configuration section
        /// </summary>
        public const string s_strSECTION_NAME = "SellaNex/IFWApplicationConfiguration";

        /// <summary>
        /// Reads the configuration, from the local config file first, then from the executable config
        /// </summary>
        /// <returns>the configuration, or a default one when none is found</returns>
        public static IFWApplicationConfiguration GetConfig()
        {
            // read local config
            string strLocalConfigPath = Path.GetFullPath(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                IFWApplicationDetails.CompanyName,
                IFWApplicationDetails.ProductFamily,
                IFWApplicationDetails.ProductName,
                "Local.config"));

            // The local file sits under the machine-wide common application data folder, so it
            // applies to every user and takes precedence over the executable's own configuration.
            if (File.Exists(strLocalConfigPath))
            {
                // Get the configuration file for a non
                // user-specific executable.
                ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                map.ExeConfigFilename = strLocalConfigPath;

                // ConfigurationUserLevel.None opens the mapped file as a plain executable
                // configuration, without merging any per-user settings.
                Configuration config =
                    ConfigurationManager.OpenMappedExeConfiguration(
                    map, ConfigurationUserLevel.None);

                IFWApplicationConfiguration localConfig =
                    config.GetSection(s_strSECTION_NAME) as IFWApplicationConfiguration;

                // A local file that exists but lacks this section is passed over, and the
                // executable configuration is read instead.
                if (localConfig != null)
                {
                    return localConfig;
                }
            }

            // read config in executable
            IFWApplicationConfiguration exeConfig = null;
            exeConfig =
                (IFWApplicationConfiguration)ConfigurationManager.GetSection(s_strSECTION_NAME);
            // When no section is declared anywhere, a fresh instance is returned, so callers never
            // receive null and every property reports its DefaultValue.
            if (exeConfig == null)
            {
                return new IFWApplicationConfiguration();
            }
            return exeConfig;
        }

        /// <summary>
        /// Mouse cursor displayed
        /// </summary>
        [ConfigurationProperty("IsMouseDisplayed", DefaultValue = true, IsRequired = false)]
        public bool IsMouseDisplayed
        {
            get
            {
                return (bool)this["IsMouseDisplayed"];
            }
            set
            {
                this["IsMouseDisplayed"] = value;
            }
        }

        /// <summary>
        /// Log categories written to the console
        /// </summary>
        [ConfigurationProperty("ConsoleLogs", DefaultValue = "Exception|Security|General|Debug", IsRequired = false)]
        public String ConsoleLogs
        {
            get
            {
                return (String)this["ConsoleLogs"];
            }
            set
            {
                this["ConsoleLogs"] = value;
            }
        }

        /// <summary>
        /// Crash log file path
        /// </summary>
        [ConfigurationProperty("CrashLogPath", DefaultValue = "Crash.log", IsRequired = false)]
        public String CrashLogPath
        {
            get
            {
                return (String)this["CrashLogPath"];
            }
            set
            {
                this["CrashLogPath"] = value;
            }
        }

        /// <summary>
        /// Archived crash log file path
        /// </summary>
        [ConfigurationProperty("ArchivedCrashLogPath", DefaultValue = "Crashes.log", IsRequired = false)]
        public string ArchivedCrashLogPath
        {
            get
            {
                return (String)this["ArchivedCrashLogPath"];
            }

            set
            {
                this["ArchivedCrashLogPath"] = value;
            }
        }

        /// <summary>
        /// Hostname / IP address / Fully qualified domain name 
        /// </summary>
        [ConfigurationProperty("TelveFenServer", DefaultValue = null, IsRequired = false)]
        public TelveFenServerConfiguration TelveFenServerConfiguration
        {
            get
            {
                return (TelveFenServerConfiguration)this["TelveFenServer"];
            }

            set
            {
                this["TelveFenServer"] = value;
            }
        }

        /// <summary>
        /// -1: Disabled, 0: Random in [49152, 65535] , X in [1024, 65535]
        /// </summary>
        [ConfigurationProperty("RemoteControlPort", DefaultValue = -1, IsRequired = false)]
        public int RemoteControlPort
        {
            // Values follow the summary: -1 disables remote control, 0 picks a random port in
            // 49152 to 65535, and any other value is the fixed port. No range check is done here.
            get
            {
                return (int)this["RemoteControlPort"];
            }
            set
            {
                this["RemoteControlPort"] = value;
            }
        }

        /// <summary>
        /// TelveFen window always visible
        /// </summary>
        [ConfigurationProperty("Topmost", DefaultValue = false, IsRequired = false)]
        public bool Topmost
        {
            get
            { return (bool)this["Topmost"]; }
            set
            { this["Topmost"] = value; }
        }

        /// <summary>
        /// Force topmost TelveFen Window and foreground application to TelveFen
        ///  when delay is elapsed (in ms)
        /// </summary>
        [ConfigurationProperty("ForceTopmostDelay", DefaultValue = 1000, IsRequired = false)]
        public int ForceTopmostDelay
        {
            // The value is in milliseconds, so the default of 1000 means one second.
            get
            {
                return (int)this["ForceTopmostDelay"];
            }
            set
            {
                this["ForceTopmostDelay"] = value;
            }
        }
        /// <summary>
        /// Monitoring in seconds
        /// </summary>
        [ConfigurationProperty("MonitoringHeartBeat", DefaultValue = 3600, IsRequired = false)]
        public int MonitoringHeartBeat
        {
            // The value is in seconds, so the default of 3600 means one hour.
            get
            { return (int)this["MonitoringHeartBeat"]; }
            set
            { this["MonitoringHeartBeat"] = value; }
        }

        /// <summary>
        /// Extended display
        /// </summary>
        [ConfigurationProperty("ExtendedDisplay", DefaultValue = false, IsRequired = false)]
        public bool ExtendedDisplay
        {
            get
            { return (bool)this["ExtendedDisplay"]; }
            set
            { this["ExtendedDisplay"] = value; }
        }
    }
}
