using Common.UI.MVVM;

namespace NormeRa.Reporting
{
    /// <summary>
    /// Used by reports. Base class for all report settings. Does not have a type associated with the setting value. For example this base class should not be used as the only report setting inheritance.
    /// </summary>
    public abstract class ReportSettingBase : ViewModelBase
    {
        /// <summary>
        /// Holds the value untyped; typed subclasses read and write it through DefaultValueT.
        /// </summary>
        private object _defaultValue;
        private string _name = string.Empty;
        private SettingDisplayType _settingDisplayType;
        private bool _isEnabled = true;
        private bool _isUserSpecific = true;
        private string _databaseKey;
        private bool _isHidden;

        /// <summary>
        /// Returns true if there is changes that are not saved, otherwise false.
        /// </summary>
        public bool IsChanged { get; protected set; }

        /// <summary>
        /// Database key under which this setting value is saved to the database
        /// </summary>
        public string DatabaseKey
        {
            get { return _databaseKey; }
            set
            {
                _databaseKey = value;
                OnPropertyChanged("DatabaseKey");
            }
        }

        /// <summary>
        /// DefaultValue that this setting has. Load() method replaces this value with the value that is being saved in database
        /// </summary>
        public object DefaultValue
        {
            get { return _defaultValue; }
            set
            {
                _defaultValue = value;
                // Any assignment counts as a change, even of the same value and even from a
                // constructor or Load, which is why Load and Save reset the flag last.
                IsChanged = true;
                OnPropertyChanged("DefaultValue");
            }
        }

        /// <summary>
        /// Friendly name of the setting. This is the first column that is shown in the report settings window.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Defines how setting UI is dispayed. Based on this value also the settings are queried.
        /// </summary>
        public SettingDisplayType ValueType
        {
            get { return _settingDisplayType; }
            set
            {
                _settingDisplayType = value;
                OnPropertyChanged("ValueType");
            }
        }
        /// <summary>
        /// Loads the settings from the database, manager is the one that queryes the database for the settings.
        /// </summary>
        /// <param name="reportSettingManager"></param>
        public virtual void Load(IReportManager reportSettingManager)
        {
            // Subclasses assign the loaded value first and call this last; calling it earlier
            // would leave IsChanged true.
            IsChanged = false;
        }

        /// <summary>
        /// Saves the current value to the database, manager is the one that saves the actual database transaction.
        /// </summary>
        /// <param name="reportSettingManager"></param>
        public virtual void Save(IReportManager reportSettingManager)
        {
            // Subclasses write first and call this last, so IsChanged is false only after the
            // write has been issued.
            IsChanged = false;
        }

        /// <summary>
        /// If settings is enabled.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Determines if the setting is saved at the user or global level. Defaults to true.
        /// </summary>
        public bool IsUserSpecific
        {
            get { return _isUserSpecific; }
            set
            {
                // Changing this between Load and Save makes Save write to the other level than the
                // one that was read.
                _isUserSpecific = value;
                OnPropertyChanged("IsUserSpecific");
            }
        }

        /// <summary>
        /// Determines if the setting is hidden from the user. Defaults to false
        /// </summary>
        public bool IsHidden{
            get { return _isHidden; }
            set {
                _isHidden = value;
                OnPropertyChanged("IsHidden");
            }
        }
    }

}
