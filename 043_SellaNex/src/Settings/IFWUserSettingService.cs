/*
 * Keeps a list of IIFWSetting items on top of ApplicationSettingsBase and loads or saves each item
 * alongside the base store. Given a WPF Application, it loads on Startup and saves on Exit; given
 * null, it loads at once in the constructor. A bool flag stored under UPGRADE_KEY decides whether
 * the base Upgrade runs during Load. SettingLoading and SettingSaving are relayed from items
 * through handlers attached only for the length of each item's load or save. AddSettings turns
 * attributed fields and properties into items.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Configuration.Provider;
using System.Linq;
using System.Reflection;
using System.Windows;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Settings
{
    public class IFWUserSettingService : ApplicationSettingsBase, IIFWUserSettingService
    {
        #region Constructors

        /// <summary>
        /// Creates the item list, the provider and the upgrade flag before any load, because Load
        /// reads all three. The provider built here replaces the one from the field initializer.
        /// </summary>
        public IFWUserSettingService(Application application)
        {
            items = new List<IIFWSetting>();
            defaultProvider = new LocalFileSettingsProvider();
            defaultProvider.Initialize("LocalFileSettingsProvider", null);
            Providers.Add(defaultProvider);

            // Uses the three-argument constructor, so true is the initial Value and no default
            // value is set. Load replaces it whenever the stored read is non-null.
            upgradeSettings = new IFWValueSetting(UPGRADE_KEY, typeof(bool), true);
            UseAutoUpgrade = true;
            // With an application, loading waits for its Startup event and saving happens on its
            // Exit event.
            if (application != null)
            {
                #region ThrowsException

                this.application = application;
                application.Startup += ApplicationStartup;
                application.Exit += ApplicationExit;

                #endregion ThrowsException
            }
            else
            {
                Load();
            }
        }

        #endregion Constructors

        #region Properties

        public bool SaveOnClose
        {
            get { return saveOnClose; }
            set { saveOnClose = value; }
        }

        public SettingsProvider DefaultProvider
        {
            get { return defaultProvider; }
        }

        /// <summary>
        /// True only while the upgrade flag is in the item list. The setter adds or removes the
        /// flag to match the assigned value.
        /// </summary>
        public bool UseAutoUpgrade
        {
            // Membership uses List.Contains on the single upgradeSettings instance, so removing
            // that instance or calling Clear makes this false.
            get
            {
                return items.Contains(upgradeSettings);
            }
            set
            {
                if (value == UseAutoUpgrade)
                    return;

                if (value)
                    items.Add(upgradeSettings);
                else
                    items.Remove(upgradeSettings);
            }
        }

        /// <summary>
        /// Opens the per-user roaming and local configuration on every read and returns its file
        /// path; nothing is cached.
        /// </summary>
        public static string UserConfigurationFilePath
        {
            get
            {
                var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                return config.FilePath;
            }
        }

        #endregion

        #region Events

        public event IFWSettingValueCancelEventHandler SettingSaving;
        private void UserSettingSaving(object sender, IFWSettingValueCancelEventArgs e)
        {
            if (SettingSaving != null)
                SettingSaving(sender, e);
        }

        public event IFWSettingValueCancelEventHandler SettingLoading;
        private void UserSettingLoading(object sender, IFWSettingValueCancelEventArgs e)
        {
            if (SettingLoading != null)
                SettingLoading(sender, e);
        }

        #endregion

        #region Methods

        public void Load()
        {
            Load(true);
        }

        /// <summary>
        /// Loads all items first, so the flag holds its stored value. If the flag is true, the base
        /// Upgrade runs, the flag is set false, and the items are loaded again from the upgraded
        /// values. The check reads upgradeSettings directly, even when UseAutoUpgrade is false. The
        /// false flag reaches storage only on a later Save while the flag is in the item list. With
        /// upgrade false, only the first pass runs.
        /// </summary>
        public void Load(bool upgrade)
        {
            LoadSettingItems();

            if (!upgrade)
                return;

            if ((bool)upgradeSettings.Value)
            {
                Upgrade();
                upgradeSettings.Value = false;
            }

            LoadSettingItems();
        }

        /// <summary>
        /// Declared with new, so it runs only when called through this type. A call through an
        /// ApplicationSettingsBase reference runs only base.Reload and skips the item reload, and
        /// Reset behaves the same way.
        /// </summary>
        public virtual new void Reload()
        {
            base.Reload();
            LoadSettingItems();
        }

        public virtual new void Reset()
        {
            base.Reset();
            LoadSettingItems();
        }

        /// <summary>
        /// Items save first, then base.Save runs, so whatever the items write during their own Save
        /// is included in it.
        /// </summary>
        public override void Save()
        {
            SaveSettingItems();
            base.Save();
        }

        public bool Contains(IIFWSetting settings)
        {
            return items.Contains(settings);
        }

        public bool Contains(string settingName)
        {
            return FindSetting(settingName) != null;
        }

        /// <summary>
        /// Returns the first item whose Name equals settingName by ordinal, case-sensitive
        /// comparison, or null. Add does not reject duplicate names, so a later duplicate is never
        /// returned here.
        /// </summary>
        public IIFWSetting FindSetting(string settingName)
        {
            return items.Where(s => s.Name == settingName).FirstOrDefault();
        }

        /// <summary>
        /// UserSettingService is assigned before the item's Load runs. The load happens at once and
        /// without the SettingLoading relay.
        /// </summary>
        public void Add(IIFWSetting setting)
        {
            if (setting == null)
                throw new System.ArgumentNullException("setting");

            setting.UserSettingService = this;
            items.Add(setting);
            setting.Load();
        }

        /// <summary>
        /// Scans public and non-public instance fields, then properties, of the object's runtime
        /// type. Each member carrying the attribute becomes one item, named by its first
        /// attribute's Name, or by the member's own name when that Name is null or empty. Each item
        /// is loaded immediately through Add.
        /// </summary>
        public void AddSettings(object obj)
        {
            if (obj == null)
                throw new System.ArgumentNullException("obj");

            #region Fields

            #region Private

            // Private fields declared on base classes are not returned by GetFields on the derived
            // type, so their attributes are not picked up.
            var fields = obj.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            foreach (var fi in fields)
            {
                var attrs = (IFWFieldSettingAttribute[])fi.GetCustomAttributes(typeof(IFWFieldSettingAttribute), true);
                if (attrs.Length > 0)
                {
                    var attr = attrs[0];
                    var name = attr.Name;
                    if (string.IsNullOrEmpty(name))
                        name = fi.Name;
                    var defaultValue = attr.DefaultValue;

                    var setting = new IFWFieldSetting(name, obj, fi.Name, defaultValue);
                    Add(setting);
                }
            }
            #endregion Private

            #endregion Fields

            #region Properties

            var props = obj.GetType().GetProperties(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            foreach (var pi in props)
            {
                var attrs = (IFWPropertySettingAttribute[])pi.GetCustomAttributes(typeof(IFWPropertySettingAttribute), true);
                if (attrs.Length > 0)
                {
                    var attr = attrs[0];
                    var name = attr.Name;
                    if (string.IsNullOrEmpty(name))
                        name = pi.Name;
                    var defaultValue = attr.DefaultValue;

                    var setting = new IFWPropertySetting(name, obj, pi.Name, defaultValue);
                    Add(setting);
                }
            }

            #endregion Properties
        }

        public void Remove(IIFWSetting setting)
        {
            if (setting == null)
                throw new System.ArgumentNullException("setting");
            items.Remove(setting);
        }

        /// <summary>
        /// This also removes the upgrade flag, so UseAutoUpgrade reads false afterwards.
        /// </summary>
        public void Clear()
        {
            items.Clear();
        }

        #endregion

        #region Private Members

        #region Constants

        public const string UPGRADE_KEY = "UpgradeSettings";

        #endregion Constants

        #region Fields

        private bool saveOnClose = true;
        private readonly Application application;
        private readonly LocalFileSettingsProvider defaultProvider = new LocalFileSettingsProvider();
        private readonly List<IIFWSetting> items;
        private readonly IFWValueSetting upgradeSettings;

        #endregion Fields

        #region Methods

        private void ApplicationStartup(object sender, StartupEventArgs e)
        {
            Load();
        }

        /// <summary>
        /// Nothing is saved when SaveOnClose is false. Save failures are logged at low priority and
        /// swallowed, so shutdown proceeds.
        /// </summary>
        private void ApplicationExit(object sender, ExitEventArgs e)
        {
            if (!saveOnClose)
                return;

            try
            {
                Save();
            }
            catch (System.Exception exception)
            {
                IFWLoggerHelper.WriteErrorEntry(null, "IFWUserSettingService::Save: could not save user settings, " + exception.Message, IFWLogPriority.Low);
            }
        }

        /// <summary>
        /// The relay is attached only around each item's Load, and only when SettingLoading has
        /// subscribers, so items keep no lasting link to this service through it.
        /// </summary>
        private void LoadSettingItems()
        {
            foreach (var setting in items)
            {
                if (SettingLoading != null)
                    setting.ValueLoading += UserSettingLoading;

                setting.Load();

                if (SettingLoading != null)
                    setting.ValueLoading -= UserSettingLoading;
            }
        }

        private void SaveSettingItems()
        {
            foreach (var setting in items)
            {
                if (SettingSaving != null)
                    setting.ValueSaving += UserSettingSaving;

                setting.Save();

                if (SettingSaving != null)
                    setting.ValueSaving -= UserSettingSaving;
            }
        }

        #endregion Methods

        #endregion
    }
}
