/*
 * Builds the report-specific settings tab. Each time the tab becomes active, it asks the report
 * manager for its reports and keeps only those shown in the user interface. It sorts them and
 * wraps each one in a ReportSettingsViewModel that shares this tab's user and data context. When
 * editing ends, every wrapper saves its report settings through the same report manager and saves
 * its own transaction report settings collection.
 */
using NormeRa.PelviVan.Data;
using NormeRa.Reporting;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.SettingViewModels
{
    public class ReportSpecificSettingsViewModel : BaseSettingsViewModel
    {
        private ObservableCollection<ReportSettingsViewModel> _allReportsSettings;
        private ReportSettingsViewModel _selectedSettingViewModel;
        private readonly User _currentUser;
        private readonly IReportManager _reportManager;

        public ReportSpecificSettingsViewModel(ISalesDataContext context, User currentUser, IReportManager reportManager)
            : base(context)
        {
            // Only the report manager is checked for null; currentUser is stored as given and
            // passed to every wrapper.
            if (reportManager == null)
            {
                throw new ArgumentNullException("reportManager");
            }

            this._currentUser = currentUser;
            this._reportManager = reportManager;
            this.SettingsTabScope = SettingsTabScopes.Mixed;
        }

        internal void Init()
        {
            //Get report settings view models
            var reports = _reportManager.Reports;
            // Sorting is by the group's OrderHint, then the report's own OrderHint, then Title.
            // For example, two reports in the same group with equal hints appear alphabetically.
            // The query is deferred and runs when the ObservableCollection constructor enumerates
            // it.
            var specificSettingReports = reports.Where(o => o.ShowInUserInterface).OrderBy(o => o.Group.OrderHint).ThenBy(o => o.OrderHint).ThenBy(o => o.Title);

            var reportSettingsViewModels = specificSettingReports.Select(o => new ReportSettingsViewModel(o.Title, _currentUser, o.Settings, o, Context));

            this.AllReportsSettings = new ObservableCollection<ReportSettingsViewModel>(reportSettingsViewModels);
        }

        protected override void OnIsActiveChanged()
        {
            base.OnIsActiveChanged();
            // Init is not guarded, so the list is rebuilt with new wrappers on every activation.
            if (IsActive)
            {
                this.Init();
            }
        }

        public override string Display
        {
            get
            {
                return LanguageDictionary.Current.Translate<string>(
                    "Loc.Sales.SettingsView.TabReportSpecificSettings", "Header", "Report-specific settings");
            }
        }

        public ReportSettingsViewModel SelectedSettingViewModel
	    {
	        get { return this._selectedSettingViewModel;}
            set
            {
                this._selectedSettingViewModel = value;
                this.OnPropertyChanged("SelectedSettingViewModel");
            }
        }

	    public ObservableCollection<ReportSettingsViewModel> AllReportsSettings
        { get { return _allReportsSettings; }
            private set
            {
                _allReportsSettings = value;
                OnPropertyChanged("AllReportsSettings");
            }
        }

        public override void EndEdit()
        {
            // The list is null when the tab was never activated, so there is nothing to save.
            if (AllReportsSettings == null)
                return;

            foreach (var setting in AllReportsSettings)
            {
                // ReportSettings may be null and is then skipped, but the transaction report
                // settings collection is saved in every case.
                if(setting.ReportSettings != null)
                    setting.ReportSettings.Save(_reportManager);

                setting.TransactionReportSettingsCollection.Save();
            }
        }
    }
}
