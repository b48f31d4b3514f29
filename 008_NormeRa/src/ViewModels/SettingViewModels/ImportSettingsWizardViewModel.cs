/*
 * Backs a dialog for choosing which parts of an exported settings package to import into the
 * current database. Each Import flag starts true and can be switched off by the user. Users lists
 * the exported users, and DbUsers lists the users already in the database, wrapped and reloaded in
 * the constructor. OkCommand passes the context, this view model and the settings to
 * ExportedSalesSettings.ImportValidate. Only when that returns null does it run Import, set
 * DialogResult to true and close; otherwise the returned text is shown as a warning and the dialog
 * stays open.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Common.UI.MVVM;
using Tomers.WPF.Localization;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;
using NormeRa.ViewModels.SettingViewModels.Auxiliary;
using Common.UI.ServiceLocator;

using MessageType = Common.UI.Windows.MessageType;

namespace NormeRa.ViewModels.SettingViewModels
{
    public class ImportSettingsWizardViewModel : ViewModelBase
    {
        /// <summary>
        /// The package to import, fixed for the life of the dialog and read by both Users and the
        /// import calls.
        /// </summary>
        private readonly ExportedSalesSettings _settings;
        private readonly ISalesDataContext _context;
        /// <summary>
        /// All parts default to true, so everything is imported unless the user unchecks it.
        /// </summary>
        private bool _importGeneralSettings = true;
        private bool _importGeneralReportSettings = true;
        private bool _importGroupsAndStructureNumbers = true;
        private bool _importFusionCatalogues = true;
        private bool _importPricingOptions = true;
        private bool _importGeneralTextSettings = true;
        private bool _importUsers = true;

        private ReadOnlyCollection<ExportedUser> _users;
        private ExportedUser _selectedUser;
        private ICommand _clearCommand;
        private ICommand _cancelCommand;
        private ICommand _okCommand;




        public ImportSettingsWizardViewModel(ISalesDataContext valvaRoSalesEntities, ExportedSalesSettings settings)
        {
            _context = valvaRoSalesEntities;
            _settings = settings;

            // Each database user is wrapped with an empty group collection and reloaded before
            // being listed; ToList runs the query before the wrappers are built.
            var dbUsers = _context.GetQuery<User>().ToList().Select(x => new UserViewModel(x, new ObservableCollection<UserGroupViewModel>(), _context)).ToList();
            dbUsers.ForEach(x=> x.Reload());
            DbUsers = new ReadOnlyCollection<UserViewModel>(dbUsers);
        }

        public override string Display
        {
            get { return LanguageDictionary.Current.Translate<string>("Loc.Sales.ImportSettingsWizardView.Title", "Text", "Import settings"); }
        }

        public bool ImportGeneralTextSettings
        {
            get { return _importGeneralTextSettings; }
            set
            {
                _importGeneralTextSettings = value;
                OnPropertyChanged("ImportGeneralTextSettings");
            }
        }

        public bool ImportPricingOptions
        {
            get { return _importPricingOptions; }
            set
            {
                _importPricingOptions = value;
                OnPropertyChanged("ImportPricingOptions");
            }
        }

        public bool ImportFusionCatalogues
        {
            get { return _importFusionCatalogues; }
            set
            {
                _importFusionCatalogues = value;
                OnPropertyChanged("ImportFusionCatalogues");
            }
        }

        public bool ImportGroupsAndStructureNumbers
        {
            get { return _importGroupsAndStructureNumbers; }
            set
            {
                _importGroupsAndStructureNumbers = value;
                OnPropertyChanged("ImportGroupsAndStructureNumbers");
            }
        }

        public bool ImportGeneralReportSettings
        {
            get { return _importGeneralReportSettings; }
            set
            {
                _importGeneralReportSettings = value;
                OnPropertyChanged("ImportGeneralReportSettings");
            }
        }

        public bool ImportGeneralSettings
        {
            get { return _importGeneralSettings; }
            set 
            { 
                _importGeneralSettings = value;
                OnPropertyChanged("ImportGeneralSettings");
            }
        }
        /// <summary>
        /// Users to import
        /// </summary>
        public ReadOnlyCollection<ExportedUser> Users
        {
            // Built on first read and cached; later reads return the same wrapper over
            // _settings.Users.
            get { return _users ?? (_users = new ReadOnlyCollection<ExportedUser>(_settings.Users)); }
        }
        /// <summary>
        /// Users in the tables of the new database
        /// </summary>
        public ReadOnlyCollection<UserViewModel> DbUsers { get; }


        /// <summary>
        /// Cleared by ClearCommand; the value is set here only and is read elsewhere through this
        /// view model.
        /// </summary>
        public ExportedUser SelectedUser
        {
            get { return _selectedUser; }
            set
            {
                _selectedUser = value;
                OnPropertyChanged("SelectedUser");
            }
        }

        public bool ImportUsers
        {
            get { return _importUsers; }
            set
            {
                _importUsers = value;
                OnPropertyChanged("ImportUsers");
            }
        }

        #region Commands

        public ICommand ClearCommand
        {
            get
            {
                return _clearCommand ??
                       (_clearCommand = new RelayCommand(ClearCommandExecuted,
                                                         ClearCommandCanExecute));
            }
        }

        private void ClearCommandExecuted(object param)
        {
            SelectedUser = null;
        }

        private bool ClearCommandCanExecute(object param)
        {
            // Clear is enabled only while a user is selected.
            return SelectedUser != null;
        }

        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand ??
                       (_cancelCommand = new RelayCommand(CancelCommandExecuted,
                                                          CancelCommandCanExecute));
            }
        }

        private void CancelCommandExecuted(object param)
        {
            // Closing without setting DialogResult leaves it unset, so no import runs.
            Close();
        }

        private bool CancelCommandCanExecute(object param)
        {
            return true;
        }

        public ICommand OkCommand
        {
            get
            {
                return _okCommand ??
                       (_okCommand = new RelayCommand(OkCommandExecuted,
                                                      OkCommandCanExecute));
            }
        }

        private void OkCommandExecuted(object param)
        {
            // A null result means the package may be imported; any other value is the message to
            // show.
            var validationResult = ExportedSalesSettings.ImportValidate(_context, this, _settings);
            if (validationResult == null)
            {
                ExportedSalesSettings.Import(_context, this, _settings);
                // DialogResult is set before Close so the caller sees true once the dialog
                // returns.
                DialogResult = true;
                Close();
            }
            else
            { Services.Get<IMessage>().ShowDialog(validationResult, MessageType.Warning); }
        }

        private bool OkCommandCanExecute(object param)
        {
            return true;
        }

        #endregion

    }
}
