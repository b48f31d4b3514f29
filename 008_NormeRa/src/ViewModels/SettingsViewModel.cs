/*
 * Drives the settings window: it loads the current user into one shared data context, builds child
 * settings pages according to the user's privileges and licensed features, and picks the settings
 * snapshot being edited. When a snapshot is given it is opened read-only; otherwise the default
 * snapshot is used, or a new one is created if transactions already use the default. Save checks
 * children for errors, ends editing on those that need saving, drops an unused newly added
 * snapshot, reloads global settings, saves the context, applies the user's culture, offers a
 * restart and closes. Cancel rolls back every child before closing, and closing without Save
 * deletes a newly added snapshot and disposes the context.
 */
#region Usings

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

using Tomers.WPF.Localization;

using Common.Licensing;
using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using Common.UI.Windows;
using Common.Utils;

using ZALRIRO.Common.Utils;

using NormeRa.Reporting;
using NormeRa.PelviVan;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Repositories;
using NormeRa.Licencing;
using NormeRa.UserManagement;
using NormeRa.ViewModels.SettingViewModels;
using NormeRa.ViewModels.SettingViewModels.Archiving;
using NormeRa.ViewModels.SettingViewModels.PriceLists;

#endregion

namespace NormeRa.ViewModels
{
    public sealed class SettingsViewModel : ViewModelBase, IGlobalCommandProvider, IDisposable
    {
        private readonly IDialog _dialogService;
        private readonly IFileChooser _fileChooserService;
        private readonly IMessage _messageService;
        private readonly IReportManager _reportManager;
        /// <summary>
        /// One context shared by every child page, so a single SaveChanges persists all of their
        /// edits together.
        /// </summary>
        private readonly ISalesDataContext _context;
        /// <summary>
        /// Holds the user entity re-read from this context by username, not the passed object, so
        /// the children work with an entity tracked by the shared context; it is null when no user
        /// matches.
        /// </summary>
        private readonly IUser _currentUser;

        private Collection<BaseSettingsViewModel> _childSettings;
        private RelayCommand _cancelCommand;
        private ICommand _saveCommand;

        /// <summary>
        /// True when an existing snapshot was passed in; it makes Save do nothing and disables it.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Passed to the group, structure-number and additional-pricing-row pages, so all of them
        /// edit the same snapshot.
        /// </summary>
        private readonly TransactionSettingsSnapshot _snapshotWeAreEditing;

        /// <summary>
        /// Tells the Closing handler that Save already handled the snapshot and context.
        /// </summary>
        private bool _closedViaSaveCommand;

        public SettingsViewModel(
            IUser currentUser,
            IDialog dialogService,
            IFileChooser fileChooserService,
            IMessage messageService,
            IReportManager reportManager,
            ILicenseService licenseService,
            TransactionSettingsSnapshot snapshotToEdit = null)
        {
            if (currentUser == null) throw new ArgumentNullException(nameof(currentUser));
            if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));
            if (fileChooserService == null) throw new ArgumentNullException(nameof(fileChooserService));
            if (messageService == null) throw new ArgumentNullException(nameof(messageService));
            if (reportManager == null) throw new ArgumentNullException(nameof(reportManager));

            _dialogService = dialogService;
            _fileChooserService = fileChooserService;
            _messageService = messageService;
            _reportManager = reportManager;

            _context = Services.Get<ISalesDataContext>();
            _currentUser = _context.GetQuery<User>().FirstOrDefault(o => o.Username == currentUser.Username);

            ChildSettings = new Collection<BaseSettingsViewModel>();
            // These three pages are added for every user; the general page starts as the active
            // one.
            ChildSettings.Add(new GeneralSettingsViewModel(_context, (User)_currentUser) { IsActive = true });
            ChildSettings.Add(new GeneralReportSettingsViewModel(_context, (User)_currentUser));
            ChildSettings.Add(new ReportSpecificSettingsViewModel(_context, (User)_currentUser, _reportManager));

            if (_currentUser.HasPrivilege("Settings_GlobalSettingsEditing"))
            {
                ChildSettings.Add(new TransactionStateSettingsViewModel(_context,
                    Services.Get<IReportManager>(), Services.Get<IMessage>()));

                ChildSettings.Add(new SupplierSettingsViewModel(_context));
            }

            // The given snapshot is looked up by Id in this context; Single throws if no row or
            // several rows match.
            if (snapshotToEdit != null)
            {
                IsReadOnly = true;
                _snapshotWeAreEditing = _context.GetQuery<TransactionSettingsSnapshot>()
                    .Single(o => o.Id == snapshotToEdit.Id);
            }
            else
            {
                IsReadOnly = false;
                _snapshotWeAreEditing = GetSnapshotThatWeAreEditing();
            }

            // Both view models are created whatever the privileges, because the structure-number
            // page takes the group page as input, even when the group page itself is not shown.
            var groupSettingsViewModel =
                new GroupSettingsViewModel(_context, _currentUser, _snapshotWeAreEditing, _messageService);

            var structureNumberSettingsViewModel = new StructureNumbersSettingsViewModel(_context, _currentUser,
                groupSettingsViewModel, _snapshotWeAreEditing);

            if (_currentUser.HasPrivilege("Settings_StructureNumberEditing"))
            {
                ChildSettings.Add(structureNumberSettingsViewModel);
            }

            if (_currentUser.HasPrivilege("Settings_GroupEditing"))
            {
                ChildSettings.Add(groupSettingsViewModel);
            }

            if (_currentUser.HasPrivilege("Settings_FusionCatalogueEditing"))
            {
                ChildSettings.Add(new FusionCatalogueSettingsViewModel(_context, _currentUser,
                    _messageService));
            }

            if (_currentUser.HasPrivilege("Settings_AdditionalRowEditing"))
            {
                ChildSettings.Add(new AdditionalPricingRowsSettingsViewModel(_context, _currentUser,
                    _snapshotWeAreEditing));
            }

            // Feature-dependent pages need both the global-editing privilege and an enabled
            // license feature.
            if (_currentUser.HasPrivilege("Settings_GlobalSettingsEditing") &&
                licenseService.IsFeatureEnabled(Features.ExtraToolbarButtons))
            {
                ChildSettings.Add(new ExtraToolbarButtonSettingsViewModel(_context));
            }

            if (_currentUser.HasPrivilege("Settings_GlobalSettingsEditing") &&
                licenseService.IsFeatureEnabled(Features.Archiving))
            {
                ChildSettings.Add(new ArchivingSettingsViewModel(_context));
            }

            if (_currentUser.HasPrivilege("Settings_GlobalSettingsEditing") &&
                licenseService.IsFeatureEnabled(Features.CustomPriceLists))
            {
                ChildSettings.Add(new PriceListSettingsViewModel(_context));
            }

            if (_currentUser.HasPrivilege("Settings_GeneralTextEditing"))
            {
                var generalTextSettingsManagerViewModel =
                    new GeneralTextSettingsManagerViewModel(_context, _currentUser);
                ChildSettings.Add(generalTextSettingsManagerViewModel);
            }

            if (_currentUser.HasPrivilege("Settings_SettingsExportImport"))
            {
                var submenuItem = new ExportImportSettingsViewModel(_context, _currentUser, _dialogService,
                    _fileChooserService);

                ChildSettings.Add(submenuItem);

                // After export/import asks to close, the restart prompt is shown and the window
                // closes without going through Save.
                submenuItem.RequestClose += (s, e) =>
                {
                    OnSettingsSaveMessage();
                    Close(); //close the settings window
                };
            }

            if (_currentUser.HasPrivilege("Settings_UserManagement"))
            {
                ChildSettings.Add(new UserManagerViewModel(_context, _currentUser, new UserManager(_context),
                    Services.Get<ILoginService>(),
                    Services.Get<ILicenseService>(), Services.Get<IObjectSelector>(),
                    Services.Get<IMessage>(), Services.Get<ISalesDataContextFactory>()));
            }

            // The structure-number page can close the window directly; the Closing handler then
            // does the usual cleanup.
            structureNumberSettingsViewModel.RequestClose += (s, e) => Close();
        }

        public override void OnSetPresenter()
        {
            base.OnSetPresenter();
            // Closing can only be hooked once a presenter exists, hence here rather than in the
            // constructor.
            Presenter.Closing += Presenter_Closing;
        }

        private void Presenter_Closing(object sender, CancelEventArgs e)
        {
            if (_closedViaSaveCommand)
                return;

            // Only a snapshot still in the Added state is removed; one already stored in the
            // database is left alone.
            if ((_snapshotWeAreEditing != null) && (_snapshotWeAreEditing.EntityState == EntityState.Added))
            {
                _context.TransactionSettingsSnapshotRepository.Delete(_snapshotWeAreEditing);
                _context.Dispose();
            }
        }

        /// <summary>
        /// The default snapshot is returned as is while no transactions reference it; once any do,
        /// a new default snapshot is created and edited instead.
        /// </summary>
        private TransactionSettingsSnapshot GetSnapshotThatWeAreEditing()
        {
            var defaultSnapshot = _context.TransactionSettingsSnapshotRepository.GetDefaultSettingsSnapshot();

            if (defaultSnapshot.Transactions.Any())
            {
                return _context.TransactionSettingsSnapshotRepository.CreateNewDefaultSettingsSnapshot();
            }

            return defaultSnapshot;
        }

        public override string Display =>
            LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsViewModel.Display", "Header", "Settings");

        public Collection<BaseSettingsViewModel> ChildSettings
        {
            get { return _childSettings; }
            private set
            {
                _childSettings = value;
                OnPropertyChanged("ChildSettings");
            }
        }

        /// <summary>
        /// Escape is bound as the input gesture, and the command is exposed through GlobalCommands.
        /// </summary>
        public RelayCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(
                                                 CancelCommandExecuted, CancelCommandCanExecute,
                                                 inputGesture: new KeyGesture(Key.Escape)));

        /// <summary>
        /// Every child rolls back its pending edits, not only those needing saving, before the
        /// window closes.
        /// </summary>
        private void CancelCommandExecuted(object param)
        {
            foreach (var childSetting in ChildSettings)
            {
                childSetting.CancelEdit();
            }

            Close();
        }

        private bool CancelCommandCanExecute(object param)
        {
            return true;
        }

        public ICommand SaveCommand
        {
            get
            {
                return _saveCommand ??
                       (_saveCommand = new RelayCommand(SaveCommandExecuted, SaveCommandCanExecute));
            }
        }

        private void SaveCommandExecuted(object param)
        {
            if (IsReadOnly)
                return;

            // Children implementing IDataErrorInfo with a non-null Error block saving; each one is
            // listed as "Display: Error" on its own line under the localized header.
            var erroneousSettings = ChildSettings.OfType<IDataErrorInfo>().Where(o => o.Error != null).ToList();

            if (erroneousSettings.Count > 0)
            {
                var message =
                    LanguageDictionary.Current.Translate<string>(
                        "Loc.Sales.SettingsViewModel.ErrorsExist", "Text",
                        "There are some errors in settings, please fix them before saving:");
                var descriptions = string.Join(Environment.NewLine,
                    erroneousSettings.Select(o => string.Format("{0}: {1}", ((ViewModelBase)o).Display, o.Error)));
                Services.Get<IMessage>().ShowDialog(message + Environment.NewLine + Environment.NewLine + descriptions);
                return;
            }

            var isItemCategoryStuffSaving = false;

            // The list of pages needing saving is fixed once before any EndEdit runs.
            foreach (var settingsViewModel in ChildSettings
                .Where(o => o.NeedsSaving)
                .ToList())
            {
                var type = settingsViewModel.GetType();

                // Exact type comparison, so a subclass of these pages would not set the flag.
                if (type == typeof(StructureNumbersSettingsViewModel) ||
                    type == typeof(GroupSettingsViewModel) ||
                    type == typeof(AdditionalPricingRowsSettingsViewModel))
                {
                    isItemCategoryStuffSaving = true;
                }

                settingsViewModel.EndEdit();
            }

            //normally, this should be deleted cause we don't need it. but if we won't save some data, like report settings, its deleted
            //by default and there is no error, othewise we're getting some errors
            if (isItemCategoryStuffSaving == false)
            {
                if ((_snapshotWeAreEditing != null) && (_snapshotWeAreEditing.EntityState == EntityState.Added))
                {
                    _context.TransactionSettingsSnapshotRepository.Delete(_snapshotWeAreEditing);
                }
            }

            // Global settings are reloaded from the context before SaveChanges, so the pending
            // changes are visible to them.
            Services.Get<IPublicSettings>().LoadGlobalSettings(_context); //refresh the settings.

            _context.SaveChanges();
            ((App)Application.Current).SetCulture(((User)_currentUser).Culture);
            OnSettingsSaveMessage();
            Close();

            _closedViaSaveCommand = true;
        }

        /// <summary>
        /// Sends SettingsSavedMessage, then asks whether to restart; DialogResult is set to true
        /// whichever button is chosen.
        /// </summary>
        private void OnSettingsSaveMessage()
        {
            const string message =
                "Some changes will take effect when you restart NormeRa.";

            string localizedMessage =
                LanguageDictionary.Current.Translate<string>(
                    "Loc.Sales.SettingsViewModel.PleaseRestartToApplyChanges",
                    "Text", message);

            Messenger.Send(PublicMessages.SettingsSavedMessage, null);

            var buttonTranslations = new ButtonTranslations()
            {
                Yes = LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsViewModel.RestartNow", "Text",
                    "Restart now"),
                No = LanguageDictionary.Current.Translate<string>("Loc.Common.SettingsViewModel.RestartLater", "Text",
                    "Restart later")
            };

            var result = Services.Get<IMessage>().ShowDialog(localizedMessage, MessageType.Info, CommonButtonTypes.YesNo,
                buttonTranslations);

            if (result == MessageWindowResult.Yes)
            {
                // Yes starts a new process from the entry assembly's location before the current
                // application shuts down.
                Process.Start(Application.ResourceAssembly.Location);
                // The shutdown mode is switched to explicit right before Shutdown is called.
                Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                Application.Current.Shutdown();
            }

            DialogResult = true;
        }

        private bool SaveCommandCanExecute(object param)
        {
            if (IsReadOnly)
                return false;

            return true;
        }

        public void Dispose()
        {
            // Disposes the shared context that every child page uses.
            _context.Dispose();
        }

        public IEnumerable<RelayCommand> GlobalCommands
        {
            // Only the Cancel command is offered as a global command.
            get { yield return CancelCommand; }
        }
    }
}
