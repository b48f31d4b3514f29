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
        DbFile
    }
}
