/*
 * Backs the comments tab of the transaction editor, holding one report setting collection per
 * report for a single transaction. All object arguments to the constructor must be non-null. The
 * collections are built the first time the tab is selected, or by an explicit Load, and each takes
 * the read-only state as it stands at that moment.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NormeRa.PelviVan.Data;
using NormeRa.Reporting;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.OrderSettings.TransactionEditor
{
    public class ReportSettingsViewModel : TabViewModel
    {
        private readonly User _user;
        private readonly Transaction _transaction;
        private readonly IEnumerable<IReport> _reports;
        private readonly ISalesDataContext _context;
        private bool _isReadOnly;
        private ObservableCollection<TransactionReportSettingCollection> _transactionReportSettingCollections;
        private readonly bool _sentTransactionsAreEditable;

        public ReportSettingsViewModel(User user, Transaction transaction, IEnumerable<IReport> reports, ISalesDataContext context, bool isReadOnly, bool sentTransactionsAreEditable)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }
            if (reports == null)
            {
                throw new ArgumentNullException("reports");
            }
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _user = user;
            _transaction = transaction;
            _reports = reports;
            _context = context;
            IsReadOnly = isReadOnly;
            _sentTransactionsAreEditable = sentTransactionsAreEditable;
        }

        public override string Display
        {
            get { return LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionView.TabOrderTexts", "Header", "Comments"); }
        }

        /// <summary>
        /// True if the tab was made read-only at construction, or if the transaction says it is not
        /// editable given whether sent transactions may be edited. The second check runs on every
        /// read, so the value follows the transaction's current state.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                if (_isReadOnly) { return true; }
                return !_transaction.IsEditable(_sentTransactionsAreEditable, true);
            }
            private set
            {
                _isReadOnly = value; 
                OnPropertyChanged("IsReadOnly");
            }
        }

        public ObservableCollection<TransactionReportSettingCollection> TransactionReportSettingCollections
        {
            get { return _transactionReportSettingCollections; }
            private set
            {
                _transactionReportSettingCollections = value;
                OnPropertyChanged("TransactionReportSettingCollections");
            }
        }

        /// <summary>
        /// Replaces the whole collection with one change notification. Calling it again rebuilds
        /// every collection from the reports, with the read-only state current at that time.
        /// </summary>
        public void Load()
        {
            var collections = _reports.Select(report => new TransactionReportSettingCollection(_user, _transaction, report, _context, true, IsReadOnly)).ToList();
            TransactionReportSettingCollections = new ObservableCollection<TransactionReportSettingCollection>(collections);
        }

        protected override void OnSelected()
        {
            // A null collection means the tab has not loaded yet. Selecting the tab again later
            // keeps the existing collections.
            if (TransactionReportSettingCollections == null)
            {
                Load();
            }
        }
    }
}
