/*
 * Edits the list of transaction states on a global settings tab. The states and the default state
 * are read from the repository on the first activation. Each row receives the report manager's
 * reports, either in its constructor or, for rows added later, through the collection's Add
 * notification. Delete refuses the default state and any state used by transactions, showing a
 * dialog; otherwise it queues the row. EndEdit runs the base step, deletes the queued rows through
 * the repository, and then has each remaining row finish its own edits against the context.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using NormeRa.PelviVan.Data;
using NormeRa.Reporting;
using NormeRa.ViewModels.SettingViewModels.Auxiliary;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.SettingViewModels
{
    public class TransactionStateSettingsViewModel : BaseSettingsViewModel
    {
        /// <summary>
        /// Source of the report list given to every row.
        /// </summary>
        private readonly IReportManager _reportManager;
        private readonly IMessage _messageService;

        private TransactionStateViewModel _selectedTransactionState;
        private ObservableCollection<TransactionStateViewModel> _transactionStateViewModels;
        private ICommand _deleteCommand;
        private ICommand _addStateCommand;
        /// <summary>
        /// The default state as read in Init; Delete compares rows against it by reference.
        /// </summary>
        private TransactionState _defaultTransactionState;
        /// <summary>
        /// Rows removed by Delete, held until EndEdit deletes them.
        /// </summary>
        private readonly List<TransactionStateViewModel> _deletedTransactionStates = new List<TransactionStateViewModel>();

        public TransactionStateSettingsViewModel(ISalesDataContext context, IReportManager reportManager, IMessage messageService) : base(context)
        {
            // All three dependencies are required; a null one makes construction fail at once.
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (reportManager == null)
            {
                throw new ArgumentNullException("reportManager");
            }

            if (messageService == null)
            {
                throw new ArgumentNullException("messageService");
            }

            _reportManager = reportManager;
            _messageService = messageService;
            SettingsTabScope = SettingsTabScopes.OnlyGlobalSettings;
        }

        public override string Display
        {
            get { return LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabTransactionStateSettings", "Header", "Transaction states"); }
        }

        protected override void OnIsActiveChanged()
        {
            base.OnIsActiveChanged();

            // Loads from the repository on the first activation only, so edits not yet saved
            // survive showing the tab again.
            if (IsActive && TransactionStateViewModels == null)
            {
                Init();
            }
        }

        public TransactionStateViewModel SelectedTransactionState
        {
            get { return _selectedTransactionState; }
            set
            {
                _selectedTransactionState = value;
                OnPropertyChanged("SelectedTransactionState");
            }
        }

        public ObservableCollection<TransactionStateViewModel> TransactionStateViewModels
        {
            get { return _transactionStateViewModels; }
            set
            {
                // Moving the handler from the old collection to the new one means that only the
                // current list triggers Init calls on added rows.
                if (_transactionStateViewModels != null)
                {
                    _transactionStateViewModels.CollectionChanged -= TransactionStateViewModelsOnCollectionChanged;
                }
                
                _transactionStateViewModels = value;

                if (_transactionStateViewModels != null)
                {
                    _transactionStateViewModels.CollectionChanged += TransactionStateViewModelsOnCollectionChanged;
                }

                OnPropertyChanged("TransactionStateViewModels");
            }
        }

        private void TransactionStateViewModelsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs eventArgs)
        {
            if (eventArgs.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                // Rows passed to the collection constructor in Init never reach this handler,
                // because it is attached only when the collection is assigned; those rows receive
                // the reports through their own constructor.
                foreach (TransactionStateViewModel o in eventArgs.NewItems.OfType<TransactionStateViewModel>())
                {
                    o.Init(_reportManager.Reports);
                }
            }
        }

        public ICommand AddStateCommand
        {
            get { return _addStateCommand ?? (_addStateCommand = new RelayCommand(AddStateCommandExecuted, AddStateCommandCanExecute)); }
        }

        private void AddStateCommandExecuted(object param)
        {
            var transactionStateViewModel = new TransactionStateViewModel();

            TransactionStateViewModels.Add(transactionStateViewModel);
            // The Add above has already run the handler, so the new row holds the reports by the
            // time it is selected.
            SelectedTransactionState = transactionStateViewModel;
        }

        private bool AddStateCommandCanExecute(object param)
        {
            return true;
        }

        public ICommand DeleteCommand
        {
            get { return _deleteCommand ?? (_deleteCommand = new RelayCommand(DeleteCommandExecuted, DeleteCommandCanExecute)); }
        }

        private void DeleteCommandExecuted(object param)
        {
            // A state not saved yet has no entity, so it skips both checks and is queued directly.
            if (SelectedTransactionState.TransactionState != null && SelectedTransactionState.TransactionState == _defaultTransactionState)
            {
                string message = LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabStructureNumbersViewModel.CannotDeleteDefaultState", "Text", "Cannot delete this transaction state ({0}) since it is the default transaction state.");
                _messageService.ShowDialog(string.Format(message, SelectedTransactionState.Name));
                return;
            }

            // A state still referenced by at least one transaction is kept and a dialog names it.
            if (SelectedTransactionState.TransactionState != null && SelectedTransactionState.TransactionState.Transactions.Any())
            {
                string message = LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabStructureNumbersViewModel.CannotDeleteStateUsedByTransactions", "Text", "Cannot delete this transaction state ({0}) since it is being used by one or more transactions.");
                _messageService.ShowDialog(string.Format(message, SelectedTransactionState.Name));
                return;
            }

            // Only the displayed list changes here; the repository delete waits for EndEdit.
            _deletedTransactionStates.Add(SelectedTransactionState);
            TransactionStateViewModels.Remove(SelectedTransactionState);
        }

        private bool DeleteCommandCanExecute(object param)
        {
            // Delete is enabled for any selection; the default and in-use checks run in
            // DeleteCommandExecuted so that the user gets a message.
            if (SelectedTransactionState == null)
            {
                return false;
            }

            return true;
        }

        private void Init()
        {
            _defaultTransactionState = Context.TransactionStateRepository.GetDefaultTransactionState();
            // Init runs only while the list is still null, so clearing pending deletions here
            // never discards queued work from this tab.
            _deletedTransactionStates.Clear();
            IEnumerable<TransactionState> transactionStates = Context.TransactionStateRepository.GetAllTransactionStates();
            IEnumerable<IReport> allReports = _reportManager.Reports;
            TransactionStateViewModels = new ObservableCollection<TransactionStateViewModel>(transactionStates.Select(o => new TransactionStateViewModel(o, allReports)));
        }

        public override void EndEdit()
        {
            // The base EndEdit runs before this tab's deletions and saves.
            base.EndEdit();

            // Deletions run before the row saves, and the loop goes over a copy of the queue.
            foreach (TransactionStateViewModel transactionStateViewModel in _deletedTransactionStates.ToList())
            {
                transactionStateViewModel.Delete(Context.TransactionStateRepository);
            }
            _deletedTransactionStates.Clear();

            // Each remaining row, whether loaded or new, writes its changes through the context.
            foreach (TransactionStateViewModel transactionStateViewModel in TransactionStateViewModels)
            {
                transactionStateViewModel.EndEdit(Context);
            }
        }
    }
}
