/*
 * Keeps the optimizer's per-user connection string and provider name through
 * ApplicationSettingsBase, reached through one shared Default instance.
 */
namespace NormeRa.DatabaseOptimizer.Properties
{
    /// <summary>
    /// The optimizer's user settings: the database it last worked on, kept between runs.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance so several threads can use it; changed values
        /// persist only when Save is called on it.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string ConnectionString
        {
            get { return (string)this["ConnectionString"]; }
            set { this["ConnectionString"] = value; }
        }

        /// <summary>
        /// The default is the SQL Server Compact 4.0 provider invariant name.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("System.Data.SqlServerCe.4.0")]
        public string Provider
        {
            get { return (string)this["Provider"]; }
            set { this["Provider"] = value; }
        }
    }
}
