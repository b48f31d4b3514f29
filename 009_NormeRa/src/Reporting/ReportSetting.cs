namespace NormeRa.Reporting
{
    /// <summary>
    /// Setting that is displayed, where type of setting value is known. For example: If you need a decimal-setting then create a new ReportSetting{decimal}
    /// </summary>
    /// <typeparam name="T">Type of the value that the ReportSetting stores.</typeparam>
    public class ReportSetting<T> : ReportSettingBase
    {
        /// <summary>
        /// Creates new report setting
        /// </summary>
        /// <param name="name">Friendly name that is displayed in the reports settings window</param>
        /// <param name="databaseKey">Database key / identifier to which the value of this setting is saved as</param>
        /// <param name="valueType">The type of the value. Determines how the setting is displayed in the settings view.</param>
        /// <param name="defaultValue">Default value of this setting.</param>
        /// <param name="tag">If setting want's to be able to access any other data besides it's own value, it can include that data with this.</param>
        /// <param name="isUserSpecific">Determines if the setting is saved at the user or global level. Defaults to true.</param>
        /// <param name="isHidden">If the setting is hidden in the settings. Defaults to false</param>
        public ReportSetting(string name, string databaseKey, SettingDisplayType valueType, T defaultValue, object tag = null, bool isUserSpecific = true, bool isHidden = false)
        {
            Name = name;
            DatabaseKey = databaseKey;
            ValueType = valueType;
            // Goes through the base setter, so a new setting reports IsChanged as true until Load
            // or Save runs.
            DefaultValueT = defaultValue;
            Tag = tag;
            IsUserSpecific = isUserSpecific;
            IsHidden = isHidden;
        }

        public object Tag { get; private set; }

        public T DefaultValueT
        {
            // The cast throws if DefaultValue holds another type, and also when it is null and T
            // is a value type.
            get { return (T)DefaultValue; }
            set { DefaultValue = value; }
        }

        public override void Load(IReportManager reportSettingManager)
        {
            // The current value is passed along with the key, so the constructor default can be
            // returned when nothing is stored.
            if (IsUserSpecific)
                DefaultValueT = reportSettingManager.GetSetting(DatabaseKey, DefaultValueT);
            else
                DefaultValueT = reportSettingManager.GetGlobalSetting(DatabaseKey, DefaultValueT);
            // After the assignment, so the IsChanged it raised is cleared.
            base.Load(reportSettingManager);
        }

        public override void Save(IReportManager reportSettingManager)
        {
            if (IsUserSpecific)
                reportSettingManager.SetSetting(DatabaseKey, DefaultValueT);
            else
                reportSettingManager.SetGlobalSetting(DatabaseKey, DefaultValueT);
            // After writing, so IsChanged ends false.
            base.Save(reportSettingManager);
        }
    }
}
