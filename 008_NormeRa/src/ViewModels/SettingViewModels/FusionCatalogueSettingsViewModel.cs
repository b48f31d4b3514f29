/*
 * Drives a settings tab where fusion catalogue records, each tied to a supplier, are listed,
 * added, deleted or imported from a ConnectCatLib.ini file, then saved to the sales data context.
 * Nothing is loaded until the tab first becomes active, when Init reads the suppliers and
 * catalogues and checks the editing privilege. Each catalogue view model gets a lazy sequence of
 * all FusionIds in the list. The commands change only the in-memory collection, with deletions
 * parked in a side list. EndEdit applies those deletions and then commits every remaining
 * catalogue, and Error reports the first catalogue error found.
 */
using Common.UI;
using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using Common.UI.Windows;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;
using NormeRa.UserManagement;
using NormeRa.ViewModels.SettingViewModels.Auxiliary;
using static NormeRa.ViewModels.SettingViewModels.Auxiliary.FusionCatalogueDetector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data.Entity.Validation;
using System.Linq;
using System.Windows.Input;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.SettingViewModels
{
    public class FusionCatalogueSettingsViewModel : BaseSettingsViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Starts as true, so the tab stays non-editable until Init has checked the user's
        /// privilege.
        /// </summary>
        private bool _isReadOnly = true;
        private readonly IUser _currentUser;
        private readonly IMessage _messageService;
        /// <summary>
        /// Holds catalogues removed from the list so their deletion reaches Context only when
        /// EndEdit runs; it is created in Init, so it is null before the first activation.
        /// </summary>
        private List<FusionCatalogueViewModel> _deletedFusionCatalogues;
        private ObservableCollection<FusionCatalogueViewModel> _fusionCatalogues;
        /// <summary>
        /// Makes Init run once, so switching away from the tab and back keeps unsaved edits instead
        /// of reloading from the context.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Typed as object because the view binds any selected item here; the delete command checks
        /// that it really is a FusionCatalogueViewModel.
        /// </summary>
        private object _selectedFusionCatalogue;

        #region commands
        private ICommand _deleteFusionCatalogueCommand;
        private ObservableCollection<Supplier> _suppliers;
        private ICommand _addFusionCatalogueCommand;
        private ICommand _detectCataloguesCommand;
        #endregion commands


        /// <summary>
        /// Throws ArgumentNullException for a null user or message service. Data loading is
        /// deferred to Init, so construction does not query the context.
        /// </summary>
        public FusionCatalogueSettingsViewModel(ISalesDataContext context, IUser currentUser, IMessage messageService) : base(context)
        {
            if (currentUser == null)
                throw new ArgumentNullException("currentUser");
            if (messageService == null)
                throw new ArgumentNullException("messageService");

            _currentUser = currentUser;
            _messageService = messageService;
            SettingsTabScope = SettingsTabScopes.OnlyGlobalSettings;
        }

        /// <summary>
        /// Suppliers must be loaded before the catalogues because DefaultSupplier reads _suppliers,
        /// and each loaded view model is built with it. ToList runs the catalogue query first, so
        /// the Select that builds view models works on objects already in memory.
        /// </summary>
        void Init()
        {
            if (_isInitialized)
                return;

            _isInitialized = true;

            IsReadOnly = !_currentUser.HasPrivilege("Settings_FusionCatalogueEditing");
            _deletedFusionCatalogues = new List<FusionCatalogueViewModel>();

            Suppliers = new ObservableCollection<Supplier>(Context.GetQuery<Supplier>().OrderBy(o => o.Name));

            FusionCatalogues = new ObservableCollection<FusionCatalogueViewModel>(
                Context.GetQuery<FusionCatalogue>()
                    .OrderBy(o => o.Name)
                    .ToList()
                    .Select(o =>
                            {
                                var t = new FusionCatalogueViewModel(DefaultSupplier, o);
                                return t;
                            }
                           )
                );

            // Assigning a new collection raises no Add events, so the loaded items get their id
            // sequence here. The sequence is a deferred Select over the FusionCatalogues property,
            // so each enumeration sees later adds and removals.
            foreach (var fusionCatalogueViewModel in FusionCatalogues)
                fusionCatalogueViewModel.ExistingFusionCatalogueIds = FusionCatalogues.Select(o => o.FusionId);
        }

        /// <summary>
        /// Lazy loading hook: the first activation of the tab triggers the one-time load.
        /// </summary>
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
                // The third argument is the fallback text used when the key has no translation.
                return LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabFusionCatalogues",
                                                                    "Header",
                                                                    "Fusion catalogues");
            }
        }
        
        public ObservableCollection<Supplier> Suppliers
        {
            get { return _suppliers; }
            set
            {
                _suppliers = value;
                OnPropertyChanged("Suppliers");
            }
        }
        
        /// <summary>
        /// Returns the first supplier flagged IsDefault, or null if none is. It throws if read
        /// before Init has filled _suppliers.
        /// </summary>
        public Supplier DefaultSupplier
        {
            get { return _suppliers.FirstOrDefault(o => o.IsDefault); }
        }

        /// <summary>
        /// Moves the CollectionChanged handler from the old collection to the new one, so only the
        /// current list feeds the handler.
        /// </summary>
        public ObservableCollection<FusionCatalogueViewModel> FusionCatalogues
        {
            get { return _fusionCatalogues; }
            set
            {
                if (_fusionCatalogues != null)
                    _fusionCatalogues.CollectionChanged -= FusionCatalogues_CollectionChanged;

                _fusionCatalogues = value;
                OnPropertyChanged("FusionCatalogues");

                if (_fusionCatalogues != null)
                    _fusionCatalogues.CollectionChanged += FusionCatalogues_CollectionChanged;
            }
        }

        /// <summary>
        /// Only Add actions are handled; removals, replacements and resets leave items untouched
        /// because the shared id sequence is re-evaluated lazily anyway.
        /// </summary>
        void FusionCatalogues_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (NotifyCollectionChangedAction.Add != e.Action)
                return;

            e.NewItems.OfType<FusionCatalogueViewModel>()
                      .ToList()
                      .ForEach(o =>
                               {
                                   // Gives each new item the same live view of every FusionId in
                                   // the list, including its own.
                                   o.ExistingFusionCatalogueIds = FusionCatalogues.Select(fc => fc.FusionId);
                               }
                );
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                _isReadOnly = value;
                OnPropertyChanged("IsReadOnly");
            }
        }

        public object SelectedFusionCatalogue
        {
            get { return _selectedFusionCatalogue; }
            set
            {
                _selectedFusionCatalogue = value;
                OnPropertyChanged("SelectedFusionCatalogue");
            }
        }

        #region AddFusionCatalogueCommand
        /// <summary>
        /// The RelayCommand is created on first access and cached for later bindings.
        /// </summary>
        public ICommand AddFusionCatalogueCommand
        {
            get
            {
                return _addFusionCatalogueCommand
                       ?? (_addFusionCatalogueCommand = new RelayCommand(AddFusionCatalogueCommandExecuted,
                                                                     AddFusionCatalogueCommandCanExecute,
                                                                     (string)null)
                          );
            }
        }

        /// <summary>
        /// The new catalogue uses the default supplier. Adding it triggers the CollectionChanged
        /// handler, which sets its id sequence, and selecting it lets the view show it for editing.
        /// The command is not disabled when IsReadOnly is set; EndEdit skips saving in that case.
        /// </summary>
        private void AddFusionCatalogueCommandExecuted(object param)
        {
            var newFusionCatalogue = new FusionCatalogueViewModel(DefaultSupplier);
            FusionCatalogues.Add(newFusionCatalogue);
            SelectedFusionCatalogue = newFusionCatalogue;
        }

        private bool AddFusionCatalogueCommandCanExecute(object param)
        {
            return true;
        }
        #endregion


        #region DeleteFusionCatalogueCommand
        public ICommand DeleteFusionCatalogueCommand
        {
            get
            {
                return _deleteFusionCatalogueCommand
                       ?? (_deleteFusionCatalogueCommand = new RelayCommand(DeleteFusionCatalogueCommandExecuted,
                                                                        DeleteFusionCatalogueCommandCanExecute,
                                                                        (string)null)
                          );
            }
        }

        /// <summary>
        /// A selection that is not a catalogue view model is ignored. The item is moved to the
        /// deleted list rather than dropped, so EndEdit can call Delete on it. The selection is not
        /// cleared here.
        /// </summary>
        private void DeleteFusionCatalogueCommandExecuted(object param)
        {
            var fc = SelectedFusionCatalogue as FusionCatalogueViewModel;
            if (fc == null)
                return;

            _deletedFusionCatalogues.Add(fc);
            FusionCatalogues.Remove(fc);
        }

        /// <summary>
        /// Enabled only while a catalogue view model is selected.
        /// </summary>
        private bool DeleteFusionCatalogueCommandCanExecute(object param)
        {
            return _selectedFusionCatalogue is FusionCatalogueViewModel;
        }
        #endregion

        #region DetectCataloguesCommand
        public ICommand DetectCataloguesCommand
        {
            get
            {
                return _detectCataloguesCommand
                       ?? (_detectCataloguesCommand = new RelayCommand(DetectCataloguesCommandExecuted,
                                                                       DetectCataloguesCommandCanExecute,
                                                                       (string)null)
                          );
            }
        }

        /// <summary>
        /// Picks one ini path in three ways. If none is found, the user is asked whether to browse
        /// for it. If several are found, the user chooses one from a list. If exactly one is found,
        /// it is used directly. A dialog answered No or a cancelled choice leaves path null.
        /// </summary>
        private void DetectCataloguesCommandExecuted(object param)
        {
            var iniFiles = FusionCatalogueDetector
                .FindConnectCatLibIniFiles()
                .ToList();

            string path = null;

            if (!iniFiles.Any())
            {
                var query = LanguageDictionary.Current.
                    Translate<string>("Loc.Sales.SettingsView.FusionCatalogues.CouldNotFindCatLibIniFiles",
                                      "Text",
                                      "Could not automatically find ConnectCatLib.ini. Would you like to find the file yourself?");

                var result = _messageService.ShowDialog(query, MessageType.Question, CommonButtonTypes.YesNo);
                if (result == MessageWindowResult.Yes)
                {
                    // The filter is pairs of label and pattern separated by bars, offering
                    // ConnectCatLib.ini first, then any .ini file, then all files.
                    var filepath = Services.Get<IFileChooser>().ChooseFile(
                        "ConnectCatLib.ini|ConnectCatLib.ini|All INI files (*.ini)|*.ini|All files (*.*)|*.*");
                    if (!string.IsNullOrWhiteSpace(filepath))
                        path = filepath;
                }
            }
            else if (iniFiles.Count() > 1)
            {
                var title = LanguageDictionary.Current.
                    Translate<string>("Loc.Sales.SettingsView.FusionCatalogues.FoundSeveralIniFiles",
                                      "Text",
                                      "Found several catalogue files, please select the one to use");

                var pathColumn =
                    LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.FusionCatalogues.ColumnPath",
                                                                 "Text",
                                                                 "Path");
                var versionColumn = LanguageDictionary.Current
                                                      .Translate<string>(
                                                          "Loc.Sales.SettingsView.FusionCatalogues.ColumnFusionVersionName",
                                                          "Text",
                                                          "Fusion version");
                // The list shows two columns, Display and Path, with translated headers. The
                // return value is a collection of the chosen objects.
                var selectedFusionIniFile = Services.Get<IObjectSelector>()
                                                    .Show(typeof(FusionIniFile),
                                                          iniFiles,
                                                          new[] { "Display", "Path" },
                                                          new[] { versionColumn, pathColumn },
                                                          false,
                                                          false,
                                                          title);
                if (selectedFusionIniFile != null && selectedFusionIniFile.Any())
                    path = ((dynamic)selectedFusionIniFile.First()).Path;
            }
            else
            {
                path = iniFiles[0].Path;
            }

            // Every cancelled or declined branch above ends here without changes.
            if (string.IsNullOrEmpty(path))
                return;

            // A null result means the file yielded no catalogue list, and the user is told so.
            var fusionCataloguesEntries = FusionCatalogueDetector.GetFusionCatalogues(path);
            if (fusionCataloguesEntries == null)
            {
                var text = LanguageDictionary.Current
                                             .Translate<string>(
                                                 "Loc.Sales.SettingsView.FusionCatalogues.CouldNotFindCataloguesInIniFile",
                                                 "Text",
                                                 "Could not find any Fusion catalogues in the file");
                _messageService.ShowDialog(text, MessageType.Alert);
                return;
            }

            // Only entries activated in the config are offered. If none are, the same message as
            // for a missing list is shown.
            var activatedCatalogues = fusionCataloguesEntries.Where(o => o.IsActivatedInConfig).ToList();

            if (!activatedCatalogues.Any())
            {
                var text = LanguageDictionary.Current
                                             .Translate<string>("Loc.Sales.SettingsView.FusionCatalogues.CouldNotFindCataloguesInIniFile", "Text", "Could not find any Fusion catalogues in the file");
                _messageService.ShowDialog(text, MessageType.Alert);

                return;
            }

            var title1 = LanguageDictionary.Current
                                           .Translate<string>("Loc.Sales.SettingsView.FusionCatalogues.ChooseCataloguesToImport", "Text", "Choose Fusion catalogues you want to import");
            // The user picks catalogues by Id and Name, with no custom headers passed.
            var selectedCatalogues = Services.Get<IObjectSelector>().Show(typeof(CatalogueEntry), activatedCatalogues, new[] { "Id", "Name" }, null, false, true, title1);

            if (selectedCatalogues == null || !selectedCatalogues.Any())
                return;

            // Merges by Id. For example, if the list holds FusionId 12 named Old and the selection
            // has Id 12 named New plus Id 15, item 12 is renamed to New and a new item with
            // FusionId 15 is added. A second selected entry with the same Id finds the item just
            // added and only renames it.
            foreach (var catalogueEntry in selectedCatalogues.Cast<CatalogueEntry>())
            {
                var existingCatalogue = FusionCatalogues.FirstOrDefault(o => o.FusionId == catalogueEntry.Id);

                if (existingCatalogue == null)
                {
                    var newFusionCatalogue = new FusionCatalogueViewModel(DefaultSupplier)
                                             {
                                                 FusionId = catalogueEntry.Id,
                                                 Name = catalogueEntry.Name
                                             };
                    FusionCatalogues.Add(newFusionCatalogue);

                    continue;
                }

                existingCatalogue.Name = catalogueEntry.Name;
            }
        }

        private bool DetectCataloguesCommandCanExecute(object param)
        {
            return true;
        }
        #endregion

        /// <summary>
        /// In read-only mode nothing is written and the deleted list is kept. Deletions run before
        /// commits, and the list is cleared afterwards, so a later save does not delete the same
        /// items again.
        /// </summary>
        public override void EndEdit()
        {
            if (IsReadOnly)
                return;

            foreach (var fusionCatalogue in _deletedFusionCatalogues)
                fusionCatalogue.Delete(Context);
            _deletedFusionCatalogues.Clear();

            foreach (var cat in FusionCatalogues)
                cat.Commit(Context);

        }

        /// <summary>
        /// There is no validation per column; errors are reported only through Error.
        /// </summary>
        public override string this[string columnName]
        {
            get { return null; }
        }

        /// <summary>
        /// Returns the error of the first catalogue whose Error is not blank, in list order, or
        /// null before Init has loaded the list.
        /// </summary>
        public override string Error
        {
            get
            {
                if (FusionCatalogues == null) return null;
                var t = FusionCatalogues.FirstOrDefault(o => !string.IsNullOrWhiteSpace(o.Error));
                if (t != null)
                {
                    var e = t.Error;
                    if (e != null)
                        return e;
                }
                return null;
            }
        }
    }
}
