using System.Collections.ObjectModel;

namespace NormeRa.Reporting
{
    /// <summary>
    /// Chooses the editor used to show a setting.
    /// </summary>
    public enum SettingDisplayType
    {
        Text,
        CheckBox,
        Collection,
        Choice,
        Date,
        /// <summary>
        /// A setting whose value is a file kept in the database.
        /// </summary>
        DbFile,
        /// <summary>
        /// A setting that is stored but shown with no editor.
        /// </summary>
        None,
        // Names the report plug-ins use; each shows the editor of the member it equals.
        RadioButtons = CheckBox,
        Quick = CheckBox,
        QuickSetting = CheckBox,
        QuickAndStandard = CheckBox,
        SubSetting = CheckBox,
        Enableable = CheckBox,
        Normal = CheckBox,
        Report = CheckBox,
        CheckBoxList = Collection,
        MultiSelect = Collection,
        Standard = Collection,
        Name = Collection,
        DateTime = Date,
        Hidden = None
    }
}
