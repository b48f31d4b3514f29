/*
 * Groups three database-backed global settings, enabled, visibility and header, for one pricing
 * column under a display title. All three share the same category string, user and data context
 * and differ only in the key the caller passes. Load and Save forward to the three settings in the
 * same order, so callers need Load before showing values and Save to persist them.
 */
using NormeRa.PelviVan.Data;
using NormeRa.Helpers.Settings;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    public class PricingColumnSettings : Common.UI.MVVM.ViewModelBase
    {
        private string _title;
        private ISetting _visibility;
        private ISetting _enabled;
        private ISetting _header;

        public PricingColumnSettings(string title, string enabledKey, string visibilityKey, string headerKey, User currentUser, ISalesDataContext context)
        {
            Title = title;

            Context = context;

            // The caller's keys pick which stored settings these are; the category string is the
            // same for every PricingColumnSettings.
            Enabled = new DatabaseGlobalSetting(enabledKey, "Settings_AdditionalRowEditing", currentUser, Context);
            Visibility = new DatabaseGlobalSetting(visibilityKey, "Settings_AdditionalRowEditing", currentUser, Context);
            Header = new DatabaseGlobalSetting(headerKey, "Settings_AdditionalRowEditing", currentUser, Context);
        }

        public void Load()
        {
            Enabled.Load();
            Visibility.Load();
            Header.Load();
        }

        public ISalesDataContext Context { get; private set; }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public ISetting Visibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                OnPropertyChanged("Visibility");
            }
        }

        public ISetting Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                OnPropertyChanged("Enabled");
            }
        }

        public ISetting Header
        {
            get { return _header; }
            set
            {
                _header = value;
                OnPropertyChanged("Header");
            }
        }

        /// <summary>
        /// Call to save these values to DB.
        /// </summary>
        public void Save()
        {
            // Saves run one after another, so if one throws, the settings after it are not saved.
            Enabled.Save();
            Visibility.Save();
            Header.Save();
        }
    }
}
