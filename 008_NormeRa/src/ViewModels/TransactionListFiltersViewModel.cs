/*
 * Holds the transaction list's filter settings and decides which rows pass them. The four date
 * bounds start from the values stored on the current user. SaveAndApplyCommand writes them back to
 * that user's record through a new data context, then asks the order manager, if one was given, to
 * reload orders. Both PassesFilter overloads apply the same date checks, one to transaction
 * metadata and one to grid items; only the metadata overload also applies the customer-name and
 * state text filters. Each clear command resets one pair of bounds and is enabled only while that
 * pair has a value.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Common.UI.MVVM;
using NormeRa.PelviVan.Data;
using NormeRa.ViewModels.Wrappers;

namespace NormeRa.ViewModels
{
    public class TransactionListFiltersViewModel : ViewModelBase
    {
        private bool _isVisible;
        private readonly User _currentUser;
        private readonly ISalesDataContextFactory _contextFactory;
        private readonly OrderManagerViewModel _orderManager;

        /// <summary>
        /// orderManager may be null, in which case saving stores the bounds but does not trigger a
        /// reload.
        /// </summary>
        public TransactionListFiltersViewModel(User currentUser, ISalesDataContextFactory contextFactory, OrderManagerViewModel orderManager)
        {
            if (currentUser == null)
            {
                throw new ArgumentNullException("currentUser");
            }

            _currentUser = currentUser;
            _contextFactory = contextFactory;
            _orderManager = orderManager;

            // Initial bounds come from the user's saved filter, so a filter saved earlier applies
            // to PassesFilter as soon as this view model is built.
            AddedOnFilterStart = currentUser.FilterTransactionAddedStart;
            AddedOnFilterEnd = currentUser.FilterTransactionAddedEnd;

            LastOpenedFilterStart = currentUser.FilterTransactionLastOpenedStart;
            LastOpenedFilterEnd = currentUser.FilterTransactionLastOpenedEnd;
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;

                OnPropertyChanged("IsVisible");
            }
        }

        DateTime? _addedOnFilterStart;

        public DateTime? AddedOnFilterStart
        {
            get { return _addedOnFilterStart; }
            set
            {
                _addedOnFilterStart = value;

                OnPropertyChanged("AddedOnFilterStart");
            }
        }

        DateTime? _addedOnFilterEnd;

        public DateTime? AddedOnFilterEnd
        {
            get { return _addedOnFilterEnd; }
            set
            {
                _addedOnFilterEnd = value;

                OnPropertyChanged("AddedOnFilterEnd");
            }
        }

        DateTime? _lastOpenedFilterStart;

        public DateTime? LastOpenedFilterStart
        {
            get { return _lastOpenedFilterStart; }
            set
            {
                _lastOpenedFilterStart = value;

                OnPropertyChanged("LastOpenedFilterStart");
            }
        }

        DateTime? _lastOpenedFilterEnd;

        public DateTime? LastOpenedFilterEnd
        {
            get { return _lastOpenedFilterEnd; }
            set
            {
                _lastOpenedFilterEnd = value;

                OnPropertyChanged("LastOpenedFilterEnd");
            }
        }
        
        /// <summary>
        /// Each set bound is checked in turn, and the first failure returns false; unset bounds and
        /// blank text filters impose nothing. Dates are compared by their Date part, so both bounds
        /// include whole days: an item added at 09:00 on the start day passes a start bound set at
        /// 15:00 that day.
        /// </summary>
        public bool PassesFilter(LoadOrdersTransactionMetadata transactionMetadata)
        {
            if (AddedOnFilterStart != null)
            {
                if (transactionMetadata.DateAdded.Date < AddedOnFilterStart.Value.Date)
                {
                    return false;
                }
            }

            if (AddedOnFilterEnd != null)
            {
                if (transactionMetadata.DateAdded.Date > AddedOnFilterEnd.Value.Date)
                {
                    return false;
                }
            }

            // An item that was never opened (LastOpened null) passes both last-opened bounds
            // instead of being excluded.
            if (LastOpenedFilterStart != null)
            {
                if (transactionMetadata.LastOpened != null)
                {
                    if (transactionMetadata.LastOpened.Value.Date < LastOpenedFilterStart.Value.Date)
                    {
                        return false;
                    }
                }
            }

            if (LastOpenedFilterEnd != null)
            {
                if (transactionMetadata.LastOpened != null)
                {
                    if (transactionMetadata.LastOpened.Value.Date > LastOpenedFilterEnd.Value.Date)
                    {
                        return false;
                    }
                }
            }

            // Case-insensitive substring match made by lowercasing both sides; the state filter
            // below works the same way, so "open" matches a state named "Reopened".
            if (!string.IsNullOrWhiteSpace(CustomerNameFilter))
            {
                if (!transactionMetadata.CustomerName.ToLower().Contains(CustomerNameFilter.ToLower()))
                {
                    return false;
                }
            }

            if (!string.IsNullOrWhiteSpace(TransactionStateFilter))
            {
                if (!transactionMetadata.State.Name.ToLower().Contains(TransactionStateFilter.ToLower()))
                {
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Same date rules as the metadata overload, using DateCreated for the added-on bounds;
        /// there are no text checks here, so CustomerNameFilter and TransactionStateFilter have no
        /// effect on grid items.
        /// </summary>
        public bool PassesFilter(IOrderDataGridItem orderDataGridItem)
        {
            if (AddedOnFilterStart != null)
            {
                if (orderDataGridItem.DateCreated.Date < AddedOnFilterStart.Value.Date)
                {
                    return false;
                }
            }

            if (AddedOnFilterEnd != null)
            {
                if (orderDataGridItem.DateCreated.Date > AddedOnFilterEnd.Value.Date)
                {
                    return false;
                }
            }

            if (LastOpenedFilterStart != null)
            {
                if (orderDataGridItem.LastOpened != null)
                {
                    if (orderDataGridItem.LastOpened.Value.Date < LastOpenedFilterStart.Value.Date)
                    {
                        return false;
                    }
                }
            }

            if (LastOpenedFilterEnd != null)
            {
                if (orderDataGridItem.LastOpened != null)
                {
                    if (orderDataGridItem.LastOpened.Value.Date > LastOpenedFilterEnd.Value.Date)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        ICommand _clearAddedOnFilterCommand;

        public ICommand ClearAddedOnFilterCommand
        {
            get
            {
                return _clearAddedOnFilterCommand
                    ?? (_clearAddedOnFilterCommand = new RelayCommand(ClearAddedOnFilterCommandExecuted, ClearAddedOnFilterCommandCanExecute));
            }
        }

        void ClearAddedOnFilterCommandExecuted(object param)
        {
            AddedOnFilterStart = null;
            AddedOnFilterEnd = null;
        }

        /// <summary>
        /// Enables clearing only while at least one of the two added-on bounds is set; the
        /// last-opened pair follows the same rule.
        /// </summary>
        bool ClearAddedOnFilterCommandCanExecute(object param)
        {
            return AddedOnFilterStart != null || AddedOnFilterEnd != null;
        }

        ICommand _clearLastOpenedFilterCommand;

        public ICommand ClearLastOpenedFilterCommand
        {
            get
            {
                return _clearLastOpenedFilterCommand
                    ?? (_clearLastOpenedFilterCommand = new RelayCommand(ClearLastOpenedFilterCommandExecuted, ClearLastOpenedFilterCommandCanExecute));
            }
        }

        void ClearLastOpenedFilterCommandExecuted(object param)
        {
            LastOpenedFilterStart = null;
            LastOpenedFilterEnd = null;
        }

        bool ClearLastOpenedFilterCommandCanExecute(object param)
        {
            return LastOpenedFilterStart != null || LastOpenedFilterEnd != null;
        }

        ICommand _saveAndApplyCommand;

        public ICommand SaveAndApplyCommand
        {
            get
            {
                return _saveAndApplyCommand
                    ?? (_saveAndApplyCommand = new RelayCommand(SaveAndApplyCommandExecuted, SaveAndApplyCommandCanExecute));
            }
        }

        /// <summary>
        /// The text filters live only in this view model: the constructor does not load them and
        /// SaveAndApply does not persist them.
        /// </summary>
        string _customerNameFilter;

        public string CustomerNameFilter
        {
            get { return _customerNameFilter; }
            set
            {
                _customerNameFilter = value;

                OnPropertyChanged("CustomerNameFilter");
            }
        }

        string _transactionStateFilter;

        public string TransactionStateFilter
        {
            get { return _transactionStateFilter; }
            set
            {
                _transactionStateFilter = value;

                OnPropertyChanged("TransactionStateFilter");
            }
        }

        /// <summary>
        /// Loads the user row by Id inside its own context and copies the four date bounds onto it;
        /// Single throws if no row or more than one row matches. The context is disposed before the
        /// order manager reloads orders with null as the argument.
        /// </summary>
        void SaveAndApplyCommandExecuted(object param)
        {
            using (ISalesDataContext context = _contextFactory.Create())
            {
                var user = context.GetQuery<User>().Single(o => o.Id == _currentUser.Id);

                user.FilterTransactionAddedStart = AddedOnFilterStart;
                user.FilterTransactionAddedEnd = AddedOnFilterEnd;

                user.FilterTransactionLastOpenedStart = LastOpenedFilterStart;
                user.FilterTransactionLastOpenedEnd = LastOpenedFilterEnd;

                context.SaveChanges();
            }

            if (_orderManager != null)
            {
                _orderManager.LoadOrdersWithProgressBar(null);
            }
        }

        bool SaveAndApplyCommandCanExecute(object param)
        {
            return true;
        }
    }
}
