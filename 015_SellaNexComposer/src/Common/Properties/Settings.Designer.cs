namespace SellaNex.Composer.Common.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::SellaNex.Composer.Common.Workspace.Settings.WorkspaceSettings WorkspaceSettings {
            get {
                return ((global::SellaNex.Composer.Common.Workspace.Settings.WorkspaceSettings)(this["WorkspaceSettings"]));
            }
            set {
                this["WorkspaceSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool CallUpgrade {
            get {
                return ((bool)(this["CallUpgrade"]));
            }
            set {
                this["CallUpgrade"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection AnalyticsParameters {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["AnalyticsParameters"]));
            }
            set {
                this["AnalyticsParameters"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection AnalyticsEvents {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["AnalyticsEvents"]));
            }
            set {
                this["AnalyticsEvents"] = value;
            }
        }
    }
}
