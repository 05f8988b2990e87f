/*
 * Declares setting event delegates and a settings service contract: load, reload, reset and save,
 * cancelable loading and saving events, save-on-close and auto-upgrade flags, and adding and
 * finding settings.
 */
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Settings
{
    public delegate void IFWSettingValueEventHandler(object sender, IFWSettingValueEventArgs e);
    public delegate void IFWSettingValueCancelEventHandler(object sender, IFWSettingValueCancelEventArgs e);

    public interface IIFWUserSettingService : IIFWService
    {
        void Load();
        void Load(bool upgrade);
        void Reload();
        void Reset();
        void Save();
        event IFWSettingValueCancelEventHandler SettingLoading;
        event IFWSettingValueCancelEventHandler SettingSaving;

        bool SaveOnClose { get; set; }
        bool UseAutoUpgrade { get; set; }

        void Add(IIFWSetting setting);
        void AddSettings(object o);
        /// <summary>
        /// Membership can be checked either by setting instance or by name.
        /// </summary>
        bool Contains(IIFWSetting settings);
        bool Contains(string settingName);
        IIFWSetting FindSetting(string settingName);
    }
}
