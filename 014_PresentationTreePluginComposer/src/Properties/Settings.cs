namespace PresentationTree.Plugin.Composer.Properties
{
    /// <summary>
    /// User settings of the presentation tree: the size of the space thumbnails, kept between
    /// sessions (0 until a size has been saved).
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SpacesItemSize
        {
            get { return ((int)(this["SpacesItemSize"])); }
            set { this["SpacesItemSize"] = value; }
        }
    }
}
