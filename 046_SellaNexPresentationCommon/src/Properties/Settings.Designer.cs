// The part's user settings (the settings designer's Settings class): start page tab, tile size,
// sorting, the experiences history per user and the message boxes the user asked not to see again.
namespace SellaNex.Presentation.Common.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int SelectedTabXPPanel
        {
            get { return ((int)(this["SelectedTabXPPanel"])); }
            set { this["SelectedTabXPPanel"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsAlpabeticallySorted
        {
            get { return ((bool)(this["IsAlpabeticallySorted"])); }
            set { this["IsAlpabeticallySorted"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Rank")]
        public string MarketPlaceSortingOption
        {
            get { return ((string)(this["MarketPlaceSortingOption"])); }
            set { this["MarketPlaceSortingOption"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double XPRectangleSize
        {
            get { return ((double)(this["XPRectangleSize"])); }
            set { this["XPRectangleSize"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpdateSettings
        {
            get { return ((bool)(this["UpdateSettings"])); }
            set { this["UpdateSettings"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::SellaNex.Presentation.Common.Services.Dialogs.ExperienceInfosDictionary ExperienceInfosByUser
        {
            get { return ((global::SellaNex.Presentation.Common.Services.Dialogs.ExperienceInfosDictionary)(this["ExperienceInfosByUser"])); }
            set { this["ExperienceInfosByUser"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::SellaNex.Presentation.Common.Services.Dialogs.ExperienceInfosCollection ExperienceInfosList
        {
            get { return ((global::SellaNex.Presentation.Common.Services.Dialogs.ExperienceInfosCollection)(this["ExperienceInfosList"])); }
            set { this["ExperienceInfosList"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection LastOpenedFiles
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["LastOpenedFiles"])); }
            set { this["LastOpenedFiles"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection MessageBoxList
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["MessageBoxList"])); }
            set { this["MessageBoxList"] = value; }
        }
    }
}
