/*
 * Exposes three user-scoped boolean settings through one shared instance. Each property reads and
 * writes its value by name in the settings base's store, and each is true until a saved value
 * overrides it.
 */
namespace Scene.Plugin.Composer.Properties
{
    /// <summary>
    /// User settings of the scene plug-in: whether the preview guidance overlays are still shown, and
    /// whether the settings of a previous version must be upgraded first.
    /// </summary>
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Created once, when the class is first used; Synchronized wraps it so that its members
        /// can be used from several threads.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [System.Configuration.UserScopedSettingAttribute()]
        [System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CallUpgrade
        {
            // The string key must match the property name, because the settings base finds the
            // declared default through it; the cast unboxes the stored value.
            get { return ((bool)(this["CallUpgrade"])); }
            set { this["CallUpgrade"] = value; }
        }

        [System.Configuration.UserScopedSettingAttribute()]
        [System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsPreviewGuidanceVisible
        {
            get { return ((bool)(this["IsPreviewGuidanceVisible"])); }
            set { this["IsPreviewGuidanceVisible"] = value; }
        }

        [System.Configuration.UserScopedSettingAttribute()]
        [System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsPreviewForTabletGuidanceVisible
        {
            get { return ((bool)(this["IsPreviewForTabletGuidanceVisible"])); }
            set { this["IsPreviewForTabletGuidanceVisible"] = value; }
        }
    }
}
