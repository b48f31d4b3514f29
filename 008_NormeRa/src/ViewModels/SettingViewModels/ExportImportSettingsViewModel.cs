/*
 * Settings tab that exports the sales settings to a wizard or imports them from an XML file. The
 * constructor rejects missing dialog and file services and throws if the user lacks the
 * export/import privilege. The privilege is checked again each time the tab becomes active. Export
 * opens a wizard on the tab's own context. Import deserializes the chosen file into
 * ExportedSalesSettings, runs an import wizard on a separate context, and closes the tab when that
 * wizard returns true.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Xml.Serialization;
using Common.UI.MVVM;
using NormeRa.PelviVan.Data;
using NormeRa.ViewModels.SettingViewModels.Auxiliary;
using Common.UI.ServiceLocator;
using ZALRIRO.Common.Utils;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.SettingViewModels
{
    /// <summary>
    /// Define setting for exporting and importing option.
    /// </summary>
    public class ExportImportSettingsViewModel : BaseSettingsViewModel
    {
        #region constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ExportImportSettingsViewModel" /> class.
        /// </summary>
        public ExportImportSettingsViewModel(ISalesDataContext context, NormeRa.UserManagement.IUser currentUser,
            IDialog dialogService, IFileChooser fileChooserService)
            : base(context)
        {
            // Both services are used only by the commands. Checking them here makes a missing one
            // fail when the tab is built.
            if (dialogService == null)
            {
                throw new ArgumentNullException(nameof(dialogService));
            }

            if (fileChooserService == null)
            {
                throw new ArgumentNullException(nameof(fileChooserService));
            }
            
            _currentUser = currentUser;
            _dialogService = dialogService;
            _fileChooserService = fileChooserService;

            // Without the privilege the tab cannot be constructed, because
            // InvalidOperationException leaves the constructor.
            if (!_currentUser.HasPrivilege("Settings_SettingsExportImport"))
            {
                throw new InvalidOperationException("User does not have enought priviliges to access this pane!");
            }
        }

        #endregion

        #region globals

        readonly NormeRa.UserManagement.IUser _currentUser;
        readonly IDialog _dialogService;
        readonly IFileChooser _fileChooserService;

        #endregion

        #region properties

        /// <inheritdoc />
        public override string Display
        {
            get { return LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabExportImportSettings", "Header", "Export / import settings"); }
        }

        #endregion

        #region methods

        /// <inheritdoc />
        protected override void OnIsActiveChanged()
        {
            // The base call marks the tab as needing saving when it becomes active. Init then
            // repeats the privilege check.
            base.OnIsActiveChanged();

            Init();
        }

        void Init()
        {
            // Only activation is checked, so deactivating the tab never throws.
            if (IsActive && !_currentUser.HasPrivilege("Settings_SettingsExportImport"))
            {
                throw new InvalidOperationException("User does not have enought priviliges to access this pane!");
            }
        }

        #endregion

        #region commands

        ICommand _importSettingsCommand;
        ICommand _exportSettingsCommand;

        /// <summary>
        ///     Command for Export settings option.
        /// </summary>
        public ICommand ExportSettingsCommand => _exportSettingsCommand ??
                                                 (_exportSettingsCommand =
                                                     new RelayCommand(ExportSettingsCommandExecuted,
                                                         ExportSettingsCommandCanExecute));

        /// <summary>
        ///     Executed event for <see cref="ExportSettingsCommand" />.
        /// </summary>
        /// <param name="param">parameter</param>
        void ExportSettingsCommandExecuted(object param)
        {

            // The export wizard works on the same Context that was passed to this tab.
            var vm = new ExportSettingsWizardViewModel(Context);
            _dialogService.ShowDialog(vm, null, null, null, true, true, null);
        }

        /// <summary>
        ///     CanExecute event for <see cref="ExportSettingsCommand" />.
        /// </summary>
        /// <param name="param">parameter</param>
        /// <returns>code that value is applicable for this action</returns>
        bool ExportSettingsCommandCanExecute(object param)
        {
            // Export is always available once the tab exists.
            return true;
        }

        /// <summary>
        ///     Command for import settings option.
        /// </summary>
        public ICommand ImportSettingsCommand => _importSettingsCommand ??
                                                 (_importSettingsCommand =
                                                     new RelayCommand(ImportSettingsCommandExecuted,
                                                         ImportSettingsCommandCanExecute));

        /// <summary>
        ///     Executed event for <see cref="ImportSettingsCommand" />.
        /// </summary>
        /// <param name="param">parameter</param>
        void ImportSettingsCommandExecuted(object param)
        {
            // Import uses a new context from the service locator, not Context. The using block
            // disposes it on every path, including the early returns.
            using(var ctx = Services.Get<ISalesDataContext>())
            {
                var file = _fileChooserService.ChooseFile("XML Files (*.xml)|*.xml|All Files (*.*)|*.*");
                // No file chosen means nothing is read and no wizard opens.
                if (file == null)
                {
                    return;
                }

                // Each import builds a new serializer for the root type ExportedSalesSettings.
                var ser = new XmlSerializer(typeof(ExportedSalesSettings));
                using (var reader = XmlReader.Create(file))
                {
                    // A file that does not match ExportedSalesSettings makes Deserialize throw.
                    // The error is shown to the user and the import is abandoned.
                    ExportedSalesSettings settings;
                    try
                    {
                        settings = (ExportedSalesSettings)ser.Deserialize(reader);
                    }
                    catch (InvalidOperationException ex)
                    {
                        MessageBox.Show(ex.Message, Display, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    // The wizard gets the separate context, so the import changes stay apart from
                    // this tab's Context.
                    var vm = new ImportSettingsWizardViewModel(ctx, settings);
                    _dialogService.ShowDialog(vm, null, null, null, true, true, null);
                    // DialogResult is nullable. Only an explicit true closes the tab; false or
                    // null leaves it open.
                    if (vm.DialogResult == true)
                    {
                        Close();
                    }                    
                }
            }
        }

        /// <summary>
        ///     CanExecute event for <see cref="ImportSettingsCommand" />.
        /// </summary>
        /// <param name="param">parameter</param>
        /// <returns>code that value is applicable for this action</returns>
        bool ImportSettingsCommandCanExecute(object param)
        {
            // Import is always offered. A missing file or bad XML is handled inside the execute
            // handler.
            return true;
        }

        #endregion
    }
}
