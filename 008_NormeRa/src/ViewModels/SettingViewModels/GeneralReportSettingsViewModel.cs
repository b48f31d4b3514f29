/*
 * Edits one user's report settings: four report texts copied from the User object, two
 * database-backed global flags about how delivery times show in reports, a report text template
 * manager, and the list of IgnoredDltEntry records. Nothing is loaded until the page first becomes
 * active, and a flag stops later activations from reloading. Edits stay in the view model until
 * EndEdit. EndEdit writes the texts back to the user, saves both global flags and the application
 * settings, hands off to the template manager, and then brings the data context in line with the
 * ignored-entry list. Removals from that list are recorded through its change events so that
 * EndEdit can delete the matching rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Data.Entity;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Linq;
using NormeRa.PelviVan.Data;
using NormeRa.Helpers.Settings;
using NormeRa.Properties;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.SettingViewModels
{
    public class GeneralReportSettingsViewModel : BaseSettingsViewModel
    {
        private string _unitDisplayFormat = string.Empty;
        private string _subtitleFormat = string.Empty;
        private string _generalText = string.Empty;
        private string _footerText = string.Empty;
        private ObservableCollection<IgnoredDltEntry> _ignoredDltEntries;
        /// <summary>
        /// Holds the entries removed from the observable list since it was last assigned or saved,
        /// so SaveIgnoredDltEntries can delete the matching rows.
        /// </summary>
        private List<IgnoredDltEntry> _deletedIgnoredDltEntries;
        private readonly User _currentUser;

        public GeneralReportSettingsViewModel(ISalesDataContext context, User currentUser) : base(context)
        {
            _currentUser = currentUser;
        }

        /// <summary>
        /// Set only once Init has finished loading. After that, Init returns at once, so a second
        /// activation cannot overwrite unsaved edits with the stored values.
        /// </summary>
        bool _alreadyInitialized;
        DatabaseGlobalSetting _showDeliveryTimeDaysAsWeeksInReports;
        DatabaseGlobalSetting _hideDeliveryTimeDayInReports;

        void Init()
        {
            if (_alreadyInitialized) return;

            #region Global Settings // Load the users settings

            FooterText = _currentUser.ReportFooterText;
            SubtitleFormat = _currentUser.ReportSubtitleFormat;
            GeneralText = _currentUser.ReportGeneralText;
            UnitDisplayFormat = _currentUser.UnitDisplayFormat;
            // The list is loaded sorted by Name and assigned through the property setter, which
            // also starts a fresh deleted-entries list and subscribes to removals.
            IgnoredDltEntries = new ObservableCollection<IgnoredDltEntry>(Context.GetQuery<IgnoredDltEntry>().OrderBy(o => o.Name));

            ReportTextTemplateManagerViewModel = new ReportTextTemplateManagerViewModel(Context);

            // Both flags use the same second constructor argument and are loaded right after
            // construction, so they hold their stored values before the page binds to them.
            ShowDeliveryTimeDaysAsWeeksInReports = new DatabaseGlobalSetting("show_delivery_time_days_as_weeks_in_reports", "Settings_GlobalSettingsEditing", _currentUser, Context);
            ShowDeliveryTimeDaysAsWeeksInReports.Load();
            HideDeliveryTimeDayInReports = new DatabaseGlobalSetting("hide_delivery_time_days_in_reports", "Settings_GlobalSettingsEditing", _currentUser, Context);
            HideDeliveryTimeDayInReports.Load();
            #endregion

            _alreadyInitialized = true;
        }

        protected override void OnIsActiveChanged()
        {
            base.OnIsActiveChanged();
            if (IsActive)
                Init();
        }

        public override string Display
        {
            get
            {
                // The third argument is the text used when no translation is found.
                return LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabReportSettings", "Header", "Report settings");
            }
        }

        public DatabaseGlobalSetting ShowDeliveryTimeDaysAsWeeksInReports
        {
            get { return _showDeliveryTimeDaysAsWeeksInReports; }
            set
            {
                _showDeliveryTimeDaysAsWeeksInReports = value;
                OnPropertyChanged("ShowDeliveryTimeDaysAsWeeksInReports");
            }
        }

        public DatabaseGlobalSetting HideDeliveryTimeDayInReports
        {
            get { return _hideDeliveryTimeDayInReports; }
            set
            {
                _hideDeliveryTimeDayInReports = value;
                OnPropertyChanged("HideDeliveryTimeDayInReports");
            }
        }

        public string UnitDisplayFormat
        {
            get { return _unitDisplayFormat; }
            set
            {
                _unitDisplayFormat = value;
                OnPropertyChanged("UnitDisplayFormat");
            }
        }

        public string FooterText
        {
            get { return _footerText; }
            set
            {
                _footerText = value;
                OnPropertyChanged("FooterText");
            }
        }

        public string SubtitleFormat
        {
            get { return _subtitleFormat; }
            set
            {
                _subtitleFormat = value;
                OnPropertyChanged("SubtitleFormat");
            }
        }

        public string GeneralText
        {
            get { return _generalText; }
            set
            {
                _generalText = value;
                OnPropertyChanged("GeneralText");
            }
        }

        public ObservableCollection<IgnoredDltEntry> IgnoredDltEntries
        {
            get { return _ignoredDltEntries; }
            // The old collection is unsubscribed before the swap, so later removals from a
            // replaced list are not recorded. Any pending deletions are dropped with the old
            // deleted list. The value must not be null, because the handler is attached to it
            // unconditionally.
            private set
            {
                if (_ignoredDltEntries != null)
                    _ignoredDltEntries.CollectionChanged -= IgnoredDltEntries_CollectionChanged;
                _ignoredDltEntries = value;
                OnPropertyChanged("IgnoredDltEntries");

                _deletedIgnoredDltEntries = new List<IgnoredDltEntry>();

                _ignoredDltEntries.CollectionChanged += IgnoredDltEntries_CollectionChanged;
            }
        }

        public ReportTextTemplateManagerViewModel ReportTextTemplateManagerViewModel { get; private set; }

        private void IgnoredDltEntries_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Remove actions are recorded. A Reset (as raised by Clear) or a Replace adds
            // nothing to the deleted list.
            if (e.Action == NotifyCollectionChangedAction.Remove)
                _deletedIgnoredDltEntries.AddRange(e.OldItems.OfType<IgnoredDltEntry>());
        }

        /// <summary>
        /// Makes no save call on the context itself. It only queues adds, edits and deletes on the
        /// context it is given.
        /// </summary>
        private void SaveIgnoredDltEntries(ISalesDataContext context)
        {
            foreach (var ignoredDltEntry in IgnoredDltEntries)
            {
                //check if new
                var entityState = ignoredDltEntry.EntityState;

                // An entry created in the UI has Id Guid.Empty and state Detached, so it gets a
                // new Guid and is added. An entry with a non-empty Id is treated as an edit even
                // if it is detached.
                if (ignoredDltEntry.Id == Guid.Empty
                    && (entityState == EntityState.Detached || entityState == EntityState.Added))
                {
                    //add new
                    ignoredDltEntry.Id = Guid.NewGuid();
                    context.AddObject(ignoredDltEntry);
                    continue;
                }

                //edit
                var existing = context.GetQuery<IgnoredDltEntry>().SingleOrDefault(o => o.Id == ignoredDltEntry.Id);
                if (existing != null)
                    existing.Name = ignoredDltEntry.Name;
            }

            foreach (var deleted in _deletedIgnoredDltEntries)
            {
                // An entry removed before it was ever saved still has an empty Id. Its lookup
                // finds no row unless one has an empty Id, so nothing is deleted for it.
                var existing = context.GetQuery<IgnoredDltEntry>().SingleOrDefault(o => o.Id == deleted.Id);
                if (existing != null)
                    context.DeleteObject(existing);
            }

            // Cleared so that a second EndEdit does not queue the same deletions again.
            _deletedIgnoredDltEntries.Clear();
        }

        /// <summary>
        /// Saves without checking NeedsSaving. It relies on Init having run: the two flags and the
        /// template manager stay null until the page has been activated, so calling this earlier
        /// would throw.
        /// </summary>
        public override void EndEdit()
        {
            _currentUser.ReportFooterText = FooterText;
            _currentUser.ReportGeneralText = GeneralText;
            _currentUser.ReportSubtitleFormat = SubtitleFormat;
            _currentUser.UnitDisplayFormat = UnitDisplayFormat;

            //save show_delivery_time_days_as_weeks_in_reports
            ShowDeliveryTimeDaysAsWeeksInReports.Save();
            //save hide_delivery_time_days_in_reports
            HideDeliveryTimeDayInReports.Save();

            Settings.Default.Save();

            ReportTextTemplateManagerViewModel.EndEdit();

            SaveIgnoredDltEntries(Context);
        }
    }
}
