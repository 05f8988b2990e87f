namespace SellaNex.Settings
{
    /// <summary>
    /// A setting kept by the user setting service: it loads its value from the service's store
    /// and saves it back under its name.
    /// </summary>
    public interface IIFWSetting
    {
        string Name { get; }

        /// <summary>
        /// The service whose store the setting reads and writes. Set when the setting is added.
        /// </summary>
        IFWUserSettingService UserSettingService { get; set; }

        event IFWSettingValueCancelEventHandler ValueLoading;
        event IFWSettingValueCancelEventHandler ValueSaving;

        void Load();
        void Save();
    }
}
