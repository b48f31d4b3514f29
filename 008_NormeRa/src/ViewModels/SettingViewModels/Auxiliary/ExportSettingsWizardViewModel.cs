/*
 * Backs a dialog that lets the user export sales settings to an XML file. The constructor loads
 * every User from the data context and wraps each in an ExportedUser, so the list offered by the
 * select command is fixed at construction. The select command replaces SelectedUsers with whatever
 * the object selector returns. The OK command asks for a target path, builds an
 * ExportedSalesSettings from the context, the public settings and this view model, serializes it,
 * and closes with a true dialog result.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.Xml;
using System.Xml.Serialization;
using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    public class ExportSettingsWizardViewModel : ViewModelBase
    {
        private readonly ISalesDataContext _context;

        public ExportSettingsWizardViewModel(ISalesDataContext futuraPlanSalesEntities)
        {
            _context = futuraPlanSalesEntities;
            // ToList runs the query before the projection, so each ExportedUser is built in memory
            // from an already loaded User.
            Users = _context.GetQuery<User>().ToList().Select(o => new ExportedUser(o)).ToList();
        }

        public override string Display
        {
            get { return LanguageDictionary.Current.Translate<string>("Loc.Sales.ExportSettingsWizardView.Title", "Text", "Export settings"); }
        }

        private List<ExportedUser> _users;

        public List<ExportedUser> Users
        {
            get { return _users; }
            set
            {
                _users = value;
                OnPropertyChanged("Users");
            }
        }

        private ObservableCollection<ExportedUser> _selectedUsers;

        public ObservableCollection<ExportedUser> SelectedUsers
        {
            get { return _selectedUsers; }
            set
            {
                _selectedUsers = value;
                OnPropertyChanged("SelectedUsers");
            }
        }
        private ICommand _selectUsersToExportCommand;

        public ICommand SelectUsersToExportCommand
        {
            // The command is created on first read and the same instance is returned afterwards;
            // the cancel and OK commands follow the same pattern.
            get { return _selectUsersToExportCommand ?? (_selectUsersToExportCommand = new RelayCommand(o => SelectUsersToExportCommandExecuted(o), SelectUsersToExportCommandCanExecute)); }
        }

        private void SelectUsersToExportCommandExecuted(object param)
        {
            // The selector is shown over all loaded users with the UserName column; a null result
            // leaves SelectedUsers as it was.
            var selectedUsers = Services.Get<IObjectSelector>().Show(typeof(ExportedUser), Users, new[] { "UserName" });
            if (selectedUsers != null)
            {
                SelectedUsers = new ObservableCollection<ExportedUser>(selectedUsers.Cast<ExportedUser>());
            }
        }

        private bool SelectUsersToExportCommandCanExecute(object param)
        {
            return true;
        }

        private ICommand _cancelCommand;

        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(o => CancelCommandExecuted(o), CancelCommandCanExecute)); }
        }

        private void CancelCommandExecuted(object param)
        {
            Close();
        }

        private bool CancelCommandCanExecute(object param)
        {
            return true;
        }

        private ICommand _okCommand;

        public ICommand OkCommand
        {
            get { return _okCommand ?? (_okCommand = new RelayCommand(o => OkCommandExecuted(o), OkCommandCanExecute)); }
        }

        private void OkCommandExecuted(object param)
        {
            {
                var xmlFileName = Services.Get<IFileChooser>().SaveAs("XML Files (*.xml)|*.xml|All Files (*.*)|*.*");
                // Cancelling the save dialog returns here and leaves the wizard open.
                if (xmlFileName == null)
                    return;

                var exportedSalesSettings = ExportedSalesSettings.Create(_context, Services.Get<IPublicSettings>(), this);

                XmlWriterSettings settings = new XmlWriterSettings { Encoding = Encoding.UTF8, Indent = true, IndentChars = "\t" };
                using (var xmlWriter = XmlWriter.Create(xmlFileName, settings))
                {
                    var serializer = new XmlSerializer(typeof(ExportedSalesSettings));
                    serializer.Serialize(xmlWriter, exportedSalesSettings);
                }
                // DialogResult is only set after the file is fully written and the writer
                // disposed; if creating or serializing throws, the wizard stays open with no
                // result.
                DialogResult = true;
                Close();
            }
        }

        private bool OkCommandCanExecute(object param)
        {
            return true;
        }
    }
}
