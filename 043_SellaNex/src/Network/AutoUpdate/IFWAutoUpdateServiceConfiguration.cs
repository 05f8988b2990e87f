/*
 * Exposes the auto-update settings from an XML configuration element, one attribute per property.
 * Each property reads and writes its value through the ConfigurationElement indexer, under the
 * same name as its attribute. When an attribute is left out, the default declared on it applies.
 * The two obsolete properties at the end still accept their older attributes alongside the newer
 * ones.
 */
using System;
using System.Configuration;

namespace SellaNex.Network.AutoUpdate
{
    public class IFWAutoUpdateServiceConfiguration : ConfigurationElement
    {
        [Obsolete("Unused, kept for local.config compatibility")]
        [ConfigurationProperty("UseAutoUpdateService", DefaultValue = true, IsRequired = false)]
        public bool UseAutoUpdateService
        {
            // The configuration system converts the attribute text to the property's bool type, so
            // this cast holds. Text that is not a boolean fails when the section is loaded.
            get { return (bool)base["UseAutoUpdateService"]; }
            set { base["UseAutoUpdateService"] = value; }
        }

        /// <summary>
        /// This attribute is required, so a config element without it fails to load with a
        /// configuration error; the false default only shows on elements created in code.
        /// </summary>
        [ConfigurationProperty("IsEnabled", DefaultValue = false, IsRequired = true)]
        public bool IsEnabled
        {
            get { return (bool)base["IsEnabled"]; }
            set { base["IsEnabled"] = value; }
        }

        [ConfigurationProperty("AutoDownload", DefaultValue = false, IsRequired = false)]
        public bool AutoDownload
        {
            get { return (bool)base["AutoDownload"]; }
            set { base["AutoDownload"] = value; }
        }

        [ConfigurationProperty("AutoInstall", DefaultValue = false, IsRequired = false)]
        public bool AutoInstall
        {
            get { return (bool)base["AutoInstall"]; }
            set { base["AutoInstall"] = value; }
        }

        [ConfigurationProperty("SilentInstall", DefaultValue = false, IsRequired = false)]
        public bool SilentInstall
        {
            get { return (bool)base["SilentInstall"]; }
            set { base["SilentInstall"] = value; }
        }

        [ConfigurationProperty("CheckOnStartUp", DefaultValue = false, IsRequired = false)]
        public bool CheckOnStartUp
        {
            get { return (bool)base["CheckOnStartUp"]; }
            set { base["CheckOnStartUp"] = value; }
        }

        /// <summary>
        /// Kept as free text rather than a typed value, with Never as the default.
        /// </summary>
        [ConfigurationProperty("CheckPeriodically", DefaultValue = "Never", IsRequired = false)]
        public string CheckPeriodically
        {
            get { return base["CheckPeriodically"].ToString() ; }
            set { base["CheckPeriodically"] = value.ToString(); }
        }

        [ConfigurationProperty("CheckDailyHour", DefaultValue = null, IsRequired = false)]
        public string CheckDailyHour
        {
            get { return base["CheckDailyHour"].ToString(); }
            set { base["CheckDailyHour"] = value.ToString(); }
        }

        /// <summary>
        /// The default 128 equals the first IFWUpdaterCommand value, and Windows custom service
        /// commands must lie between 128 and 255.
        /// </summary>
        [ConfigurationProperty("Id", DefaultValue = 128, IsRequired = false)]
        public int Id
        {
            get { return (int) base["Id"]; }
            set { base["Id"] = value; }
        }

        [ConfigurationProperty("NotificationWindowTitle", DefaultValue = "A new version is available", IsRequired = false)]
        public string NotificationWindowTitle
        {
            get { return (string)base["NotificationWindowTitle"]; }
            set { base["NotificationWindowTitle"] = value; }
        }

        [ConfigurationProperty("NotificationWindowLabel", DefaultValue = "The application will stopped and the new version will be installed automatically", IsRequired = false)]
        public string NotificationWindowLabel
        {
            get { return (string)base["NotificationWindowLabel"]; }
            set { base["NotificationWindowLabel"] = value; }
        }

        /// <summary>
        /// Held as text with a zero duration as default; nothing here parses it, so an invalid
        /// duration is not caught by this element.
        /// </summary>
        [ConfigurationProperty("NotificationWindowDisplayDuration", DefaultValue = "00:00:00", IsRequired = false)]
        public string NotificationWindowDisplayDuration
        {
            get { return (string)base["NotificationWindowDisplayDuration"]; }
            set { base["NotificationWindowDisplayDuration"] = value; }
        }

        [ConfigurationProperty("NotificationWindowButtonLabel", DefaultValue = "Install now", IsRequired = false)]
        public string NotificationWindowButtonLabel
        {
            get { return (string)base["NotificationWindowButtonLabel"]; }
            set { base["NotificationWindowButtonLabel"] = value; }
        }

        #region obsolete

        /// <summary>
        /// Declaring this property lets files that still carry AutoCheckForUpdate load, since an
        /// unrecognized attribute makes a ConfigurationElement fail to deserialize.
        /// </summary>
        [Obsolete("use CheckOnStartup")]
        [ConfigurationProperty("AutoCheckForUpdate", DefaultValue = false, IsRequired = false)]
        public bool AutoCheckForUpdate
        {
            get { return (bool)base["AutoCheckForUpdate"]; }
            set { base["AutoCheckForUpdate"] = value; }
        }

        /// <summary>
        /// The same holds for CheckingInterval, whose value must parse as an integer; the 0 default
        /// applies when the attribute is absent.
        /// </summary>
        [Obsolete("use CheckPeriodically")]
        [ConfigurationProperty("CheckingInterval", DefaultValue = 0, IsRequired = false)]
        public int CheckingInterval
        {
            get { return (int)base["CheckingInterval"]; }
            set { base["CheckingInterval"] = value; }
        }

        #endregion obsolete
    }
}
