namespace SellaNex.Settings
{
    /// <summary>
    /// Describes the scope of a setting.
    /// </summary>
    public enum SettingScope
    {
        /// <summary>
        /// The setting is an application setting.
        /// </summary>
        Application = 0,

        /// <summary>
        /// The setting is a user setting.
        /// </summary>
        User = 1
    }
}
