/*
 * Typed access to the program's configuration values through one shared Default instance. Each
 * property reads its value by name through the ApplicationSettingsBase indexer, which falls back
 * to the value in the DefaultSettingValue attribute when the configuration has no entry.
 * Application-scoped values have only getters, so they change only when the configuration file is
 * edited. User-scoped values also have setters; an assigned value stays in memory until Save is
 * called on the instance, which writes it to the user's own configuration.
 */
namespace NormeRa.Properties {
    
    
    /// <summary>
    /// The program's settings from NormeRa.exe.config (sections applicationSettings and
    /// userSettings, NormeRa.Properties.Settings). Application-scoped values are set by the
    /// installation (App.DoCLI rewrites culture); user-scoped values are written by the program.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.7.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the single instance in a thread-safe wrapper. Every caller of Default
        /// therefore shares this wrapper, including any changes it has not saved yet.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// When the configuration has no culture, en-US is returned. The text is returned as
        /// stored, with no check that it names a valid culture.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("en-US")]
        public string culture {
            get {
                return ((string)(this["culture"]));
            }
        }
        
        /// <summary>
        /// A user with no saved value reads true. It stays true until the program assigns false and
        /// saves the settings.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SettingsUpdateRequired {
            get {
                return ((bool)(this["SettingsUpdateRequired"]));
            }
            set {
                this["SettingsUpdateRequired"] = value;
            }
        }
        
        /// <summary>
        /// Reads false unless the configuration turns it on; there is no setter, so the program
        /// cannot change it.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DeleteCrmCheck {
            get {
                return ((bool)(this["DeleteCrmCheck"]));
            }
        }
        
        /// <summary>
        /// The default is an empty string, not null, so callers can treat empty as nothing
        /// remembered. An assigned value is kept only in memory until Save is called.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RememberUsername {
            get {
                return ((string)(this["RememberUsername"]));
            }
            set {
                this["RememberUsername"] = value;
            }
        }
        
        /// <summary>
        /// Like RememberUsername, this defaults to an empty string and is written only when the
        /// settings are saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RememberPassword {
            get {
                return ((string)(this["RememberPassword"]));
            }
            set {
                this["RememberPassword"] = value;
            }
        }
        
        /// <summary>
        /// Returned as plain text, Weekly by default. Turning the text into a backup schedule is
        /// left to the code that reads it.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Weekly")]
        public string SqlCeBackupMode {
            get {
                return ((string)(this["SqlCeBackupMode"]));
            }
        }
        
        /// <summary>
        /// The default value starts with an environment-variable token. This getter returns that
        /// token unexpanded, so expanding it is up to the caller.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("%ProgramData%\\DB-Manager\\NormeRa\\Backup")]
        public string SqlCeBackupFolder {
            get {
                return ((string)(this["SqlCeBackupFolder"]));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseExperimentalReportViewer {
            get {
                return ((bool)(this["UseExperimentalReportViewer"]));
            }
            set {
                this["UseExperimentalReportViewer"] = value;
            }
        }
        
        /// <summary>
        /// Defaults to an empty string rather than null when the configuration leaves it out.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LicAuthUri {
            get {
                return ((string)(this["LicAuthUri"]));
            }
        }
        
        /// <summary>
        /// Same as LicAuthUri: an empty string when not configured, and read-only for the program.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FloatLicServUri {
            get {
                return ((string)(this["FloatLicServUri"]));
            }
        }
    }
}
