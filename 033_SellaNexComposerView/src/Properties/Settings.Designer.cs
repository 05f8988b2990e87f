namespace SellaNex.Composer.View.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("StencilsPanel")]
        public string RightPanelSelectedTab {
            get {
                return ((string)(this["RightPanelSelectedTab"]));
            }
            set {
                this["RightPanelSelectedTab"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("200")]
        public string SpacesAndSpaceContentWidth {
            get {
                return ((string)(this["SpacesAndSpaceContentWidth"]));
            }
            set {
                this["SpacesAndSpaceContentWidth"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("*")]
        public string SceneWidth {
            get {
                return ((string)(this["SceneWidth"]));
            }
            set {
                this["SceneWidth"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("275")]
        public string ContentLibraryAndDesignAcceleratorsWidth {
            get {
                return ((string)(this["ContentLibraryAndDesignAcceleratorsWidth"]));
            }
            set {
                this["ContentLibraryAndDesignAcceleratorsWidth"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("*")]
        public string PresentationTreeHeight {
            get {
                return ((string)(this["PresentationTreeHeight"]));
            }
            set {
                this["PresentationTreeHeight"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("*")]
        public string SpaceContentHeight {
            get {
                return ((string)(this["SpaceContentHeight"]));
            }
            set {
                this["SpaceContentHeight"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("170")]
        public string PropertiesAndInteractivityHeight {
            get {
                return ((string)(this["PropertiesAndInteractivityHeight"]));
            }
            set {
                this["PropertiesAndInteractivityHeight"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("*")]
        public string SceneHeight {
            get {
                return ((string)(this["SceneHeight"]));
            }
            set {
                this["SceneHeight"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0,6*")]
        public string PropertiesWidth {
            get {
                return ((string)(this["PropertiesWidth"]));
            }
            set {
                this["PropertiesWidth"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0,4*")]
        public string InteractivityWidth {
            get {
                return ((string)(this["InteractivityWidth"]));
            }
            set {
                this["InteractivityWidth"] = value;
            }
        }
    }
}
