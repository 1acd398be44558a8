namespace FxArchitect {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    public sealed partial class SyntaxHighlighting : global::System.Configuration.ApplicationSettingsBase {
        
        private static SyntaxHighlighting defaultInstance = ((SyntaxHighlighting)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new SyntaxHighlighting())));
        
        public static SyntaxHighlighting Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("Green")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Drawing.Color Comment {
            get {
                return ((global::System.Drawing.Color)(this["Comment"]));
            }
            set {
                this["Comment"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("DarkOrange")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Drawing.Color Keyword {
            get {
                return ((global::System.Drawing.Color)(this["Keyword"]));
            }
            set {
                this["Keyword"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("Silver")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Drawing.Color Number {
            get {
                return ((global::System.Drawing.Color)(this["Number"]));
            }
            set {
                this["Number"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("Salmon")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Drawing.Color String {
            get {
                return ((global::System.Drawing.Color)(this["String"]));
            }
            set {
                this["String"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("Gray")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Drawing.Color Preprocessor {
            get {
                return ((global::System.Drawing.Color)(this["Preprocessor"]));
            }
            set {
                this["Preprocessor"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("Silver")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Drawing.Color Operator {
            get {
                return ((global::System.Drawing.Color)(this["Operator"]));
            }
            set {
                this["Operator"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("Maroon")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Drawing.Color Intrinsic {
            get {
                return ((global::System.Drawing.Color)(this["Intrinsic"]));
            }
            set {
                this["Intrinsic"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("Teal")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Drawing.Color Special {
            get {
                return ((global::System.Drawing.Color)(this["Special"]));
            }
            set {
                this["Special"] = value;
            }
        }
    }
}
