/*
 * Backs a settings tab that edits the general texts of one scope. The texts load once, on the
 * first activation, as GeneralTextViewModel items sorted by Number. The add and delete commands
 * then change that collection, and its CollectionChanged handler records each removed item and
 * links each added one back to this tab. Nothing is written to the data context until EndEdit,
 * which deletes the recorded items, commits the rest and, for the Transaction scope only, stores
 * the fusion override flag. Users without the Settings_GeneralTextEditing privilege get a disabled
 * add command, and EndEdit writes nothing for them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Common.UI.MVVM;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Helpers;
using NormeRa.UserManagement;
using NormeRa.ViewModels.SettingViewModels.Auxiliary;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.SettingViewModels
{
    public class GeneralTextSettingsViewModel : BaseSettingsViewModel
    {
        private ObservableCollection<GeneralTextViewModel> _generalTexts;

        /// <summary>
        /// Removed items waiting for EndEdit to delete them from Context. It is replaced with an
        /// empty list whenever GeneralTexts is set, so pending removals belong only to the current
        /// collection.
        /// </summary>
        private List<GeneralTextViewModel> _deletedGeneralTexts;

        private readonly IUser _currentUser;

        private bool _isInitialized;

        /// <summary>
        /// Starts true so the tab stays read-only until Init has checked the user's privilege.
        /// </summary>
        private bool _isReadOnly = true;

        private bool _overrideFusionGeneralTextData;

        private object _selectedGeneralText = false;

        private ICommand _addGeneralTextCommand;

        private ICommand _deleteGeneralTextCommand;

        public GeneralTextScope GeneralTextScope { get; set; }

        /// <summary>
        /// SettingsTabScope is fixed to global settings, and no data is loaded here; loading waits
        /// for activation.
        /// </summary>
        public GeneralTextSettingsViewModel(GeneralTextScope generalTextScope, ISalesDataContext context, IUser currentUser)
            : base(context)
        {
            GeneralTextScope = generalTextScope;
            _currentUser = currentUser;
            SettingsTabScope = SettingsTabScopes.OnlyGlobalSettings;
        }

        private void Init()
        {
            // The guard makes loading happen once per instance, so later activations keep the
            // edited collection and its pending deletions instead of reloading from the
            // repository.
            if (_isInitialized)
            {
                return;
            }

            _isInitialized = true;
            // ToArray runs the repository query before the view models are built, and each item
            // receives this tab as its settings owner.
            GeneralTexts = new ObservableCollection<GeneralTextViewModel>(Context.GeneralTextRepository.GetGeneralTexts(GeneralTextScope).OrderBy(o => o.Number).ToArray().Select(o => new GeneralTextViewModel(o, this)));
            IsReadOnly = !_currentUser.HasPrivilege("Settings_GeneralTextEditing");
            OverrideFusionGeneralTextData = Services.Get<IPublicSettings>().OverwriteFusionGeneralTextValues;
        }

        protected override void OnIsActiveChanged()
        {
            base.OnIsActiveChanged();
            if (IsActive)
            {
                Init();
            }
        }

        public override string Display => LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabGeneralTexts", "Header", "General texts");

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                _isReadOnly = value;
                OnPropertyChanged(nameof(IsReadOnly));
            }
        }

        public bool OverrideFusionGeneralTextData
        {
            get => _overrideFusionGeneralTextData;
            set
            {
                _overrideFusionGeneralTextData = value;
                OnPropertyChanged(nameof(OverrideFusionGeneralTextData));
            }
        }

        public Collection<FieldType> FieldTypes => FieldType.AllFieldTypes;

        public List<FieldLocation> FieldLocations => FieldLocation.GetAll();

        public ObservableCollection<GeneralTextViewModel> GeneralTexts
        {
            get => _generalTexts;
            private set
            {
                // Detaching from the old collection stops it from adding deletions or rewiring
                // items once it is no longer shown.
                if (_generalTexts != null)
                {
                    _generalTexts.CollectionChanged -= GeneralTexts_CollectionChanged;
                }

                _generalTexts = value;
                OnPropertyChanged(nameof(GeneralTexts));
                _deletedGeneralTexts = new List<GeneralTextViewModel>();
                _generalTexts.CollectionChanged += GeneralTexts_CollectionChanged;
            }
        }

        private void GeneralTexts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Remove and Add actions are acted on. Removed items are kept so that EndEdit can
            // delete them; for example, deleting two texts before saving puts both into the list,
            // and both are deleted on EndEdit.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                _deletedGeneralTexts.AddRange(e.OldItems.OfType<GeneralTextViewModel>());
            }

            // Items built by AddGeneralTextCommand only know their scope, so the tab sets itself
            // as their GeneralTextSettings here.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                e.NewItems.OfType<GeneralTextViewModel>().ToList().ForEach(o => o.GeneralTextSettings = this);
            }
        }

        public bool IsTransactionScope => GeneralTextScope == GeneralTextScope.Transaction;

        /// <summary>
        /// Order matters here. Deletions run first and the list is cleared so that a second EndEdit
        /// does not delete them again; only then are the remaining texts committed.
        /// </summary>
        public override void EndEdit()
        {
            if (IsReadOnly)
            {
                return;
            }

            foreach (GeneralTextViewModel generalTextViewModel in _deletedGeneralTexts)
            {
                generalTextViewModel.Delete(Context);
            }

            _deletedGeneralTexts.Clear();
            CommitGeneralTexts(GeneralTexts);
            // The fusion override flag is only written for the Transaction scope, so other scopes
            // leave it untouched.
            if (GeneralTextScope == GeneralTextScope.Transaction)
            {
                Services.Get<IPublicSettings>().SetOverwriteFusionGeneralTextValues(Context, OverrideFusionGeneralTextData);
            }
        }

        /// <summary>
        /// Commit runs first for each item. Afterwards, an entity still in the Added state whose Id
        /// equals Guid.Empty gets a fresh Guid and is added to Context, while texts that are
        /// already stored are only committed.
        /// </summary>
        private void CommitGeneralTexts(IEnumerable<GeneralTextViewModel> generalTexts)
        {
            if (IsReadOnly)
            {
                return;
            }
            foreach (GeneralTextViewModel generalTextViewModel in generalTexts)
            {
                generalTextViewModel.Commit(Context);
                if (generalTextViewModel.GeneralText.Id == Guid.Empty && generalTextViewModel.GeneralText.EntityState == EntityState.Added)
                {
                    generalTextViewModel.GeneralText.Id = Guid.NewGuid();
                    Context.AddObject(generalTextViewModel.GeneralText);
                }
            }
        }

        public object SelectedGeneralText
        {
            get => _selectedGeneralText;
            set
            {
                _selectedGeneralText = value;
                OnPropertyChanged(nameof(SelectedGeneralText));
            }
        }

        /// <summary>
        /// The RelayCommand is created on first access and then cached, so bindings always see the
        /// same instance.
        /// </summary>
        public ICommand AddGeneralTextCommand => _addGeneralTextCommand ?? (_addGeneralTextCommand = new RelayCommand(AddGeneralTextCommandExecuted, AddGeneralTextCommandCanExecute));

        private void AddGeneralTextCommandExecuted(object param)
        {
            var generalText = new GeneralTextViewModel(GeneralTextScope);
            GeneralTexts.Add(generalText);
            // Selecting the new item lets the delete command act on it at once.
            SelectedGeneralText = generalText;
        }

        private bool AddGeneralTextCommandCanExecute(object param)
        {
            return !IsReadOnly;
        }

        public ICommand DeleteGeneralTextCommand => _deleteGeneralTextCommand 
                                                    ?? (_deleteGeneralTextCommand = new RelayCommand(DeleteGeneralTextCommandExecuted, DeleteGeneralTextCommandCanExecute));

        private void DeleteGeneralTextCommandExecuted(object param)
        {
            // SelectedGeneralText is typed object, so anything other than a GeneralTextViewModel,
            // including the initial false value, makes this a no-op. A successful Remove reaches
            // the deletion list through CollectionChanged.
            if (SelectedGeneralText is GeneralTextViewModel generalTextToDelete)
            {
                GeneralTexts.Remove(generalTextToDelete);
            }
        }

        private bool DeleteGeneralTextCommandCanExecute(object param)
        {
            return SelectedGeneralText is GeneralTextViewModel;
        }
    }
}
