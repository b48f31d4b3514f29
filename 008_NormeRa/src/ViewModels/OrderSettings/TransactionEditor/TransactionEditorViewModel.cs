 /*
  * Builds the tabs that edit one Transaction and decides how far each may be edited. The
  * constructor checks its required arguments, stores them, reads the user's owner-editing
  * privilege, then creates every tab view model over the same data context. The view mode drives
  * editing: read-only modes lock tabs, sent transactions lock them unless sent transactions are
  * editable, and History mode leaves out the history tab. Tabs then yields the built tabs in
  * display order.
  */
 using System;
using System.Linq;
using System.Collections.Generic;
using NormeRa.PelviVan.Data;
using Common.UI.MVVM;
using System.Windows;
using System.Globalization;
using System.Windows.Threading;
using System.ComponentModel.Composition.Hosting;
using NormeRa.Reporting;

namespace NormeRa.ViewModels.OrderSettings.TransactionEditor
{
    public class TransactionEditorViewModel : ViewModelBase
    {
        private readonly Transaction _transaction;
        private readonly ISalesDataContext _context;
        private readonly ISalesDataContextFactory _contextFactory;
        private readonly NormeRa.UserManagement.IUser _loggedInUser;
        private readonly IReportManager _reportManager;
        private readonly bool _sentTransactionsAreEditable;
        private readonly OrderViewMode _orderViewMode = OrderViewMode.Normal;

        public TransactionEditorViewModel(Transaction transaction, ISalesDataContext context, ISalesDataContextFactory contextFactory, NormeRa.UserManagement.IUser loggedInUser, IReportManager reportManager, bool sentTransactionsAreEditable, OrderViewMode viewMode)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }
            if(context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (contextFactory == null)
            {
                throw new ArgumentNullException("contextFactory");
            }

            _transaction = transaction;
            _context = context;
            _contextFactory = contextFactory;
            _orderViewMode = viewMode;
            _sentTransactionsAreEditable = sentTransactionsAreEditable;
            _loggedInUser = loggedInUser;
            _reportManager = reportManager;
            // The privilege result goes to the general tab as showOwner; it is read only after all
            // fields are stored, because CreateTabs reads those fields.
            var showOwner = _loggedInUser.HasPrivilege("General_EditTransactionOwner");

            CreateTabs(transaction, showOwner, loggedInUser);
        }

        /// <summary>
        /// Creation order matters: the pricing tab is built after the general tab because it reads
        /// GeneralTabViewModel.IsArchiveViewMode.
        /// </summary>
        private void CreateTabs(Transaction transaction, bool showOwner, NormeRa.UserManagement.IUser loggedInUser)
        {
            this.GeneralTabViewModel = new GeneralTabViewModel(transaction, _context, this.IsReadOnly, showOwner, _sentTransactionsAreEditable, _orderViewMode.HasFlag(OrderViewMode.Archive));
            this.ReportSettingsViewModel = new ReportSettingsViewModel((User)loggedInUser, transaction, _reportManager.Reports, _context, this.IsReadOnly, _sentTransactionsAreEditable);
            this.CommentsViewModel = new CommentsViewModel(transaction, _context, this.IsReadOnly, _sentTransactionsAreEditable);

            if (_orderViewMode.HasFlag(OrderViewMode.History) == false)
            { 
                // The history view gets the current flags plus History, so a mode of Archive
                // reaches it as Archive combined with History; when this editor is itself in
                // History mode the property stays null.
                this.HistoryViewModel = new HistoryViewModel(transaction, _loggedInUser, _context, _contextFactory, _reportManager, _orderViewMode | OrderViewMode.History); //No historical history view and no opening views from history window 
            }
            // The lock is computed here as a read-only mode, or a sent transaction when sent ones
            // are not editable; for example, Normal mode with IsSent true and the setting false
            // gives true.
            this.UnitTreeViewModel = new UnitTreeViewModel(transaction, _context, _orderViewMode.IsReadOnly() || (Transaction.IsSent && !_sentTransactionsAreEditable));
            this.PricingViewModel = new TransactionPricingViewModel(transaction, _context, this.IsReadOnly, _sentTransactionsAreEditable, this.GeneralTabViewModel.IsArchiveViewMode);
            this.AttachementsViewModel = new AttachmentsViewModel(transaction, _context, _orderViewMode.IsReadOnly() || (Transaction.IsSent && !_sentTransactionsAreEditable));

            //Disable pricing for cloned transactions
            if (transaction.TransactionUnion != null && transaction.TransactionUnion.MainTransaction != null)
            {
                // A transaction whose union names a main transaction gets its pricing tab
                // disabled; this runs after the pricing view model exists, so it overrides that
                // object's own IsEnabled.
                this.PricingViewModel.IsEnabled = false;
            }
            // The general tab starts selected, making it the first tab shown.
            this.GeneralTabViewModel.IsSelected = true;
        }

        /**
         * Indicate if the user should be able to edit the current order or just see the information.
         */
        public bool IsReadOnly { get { return _orderViewMode.IsReadOnly(); } }
        public TransactionPricingViewModel PricingViewModel { get; set; }
        private UnitTreeViewModel UnitTreeViewModel { get; set; }
        private HistoryViewModel HistoryViewModel { get; set; }
        private CommentsViewModel CommentsViewModel { get; set; }
        protected AttachmentsViewModel AttachementsViewModel { get; set; }
        private ReportSettingsViewModel ReportSettingsViewModel { get; set; }
        private GeneralTabViewModel GeneralTabViewModel { get; set; }

        public Transaction Transaction { get { return this._transaction; } }
        /// <summary>
        /// The date added is formatted with the current culture, so its text depends on the user's
        /// locale settings.
        /// </summary>
        public override string Display { get { return string.Format(CultureInfo.CurrentCulture, "{0} ({1})", _transaction.Name, _transaction.DateAdded); } }

        public IEnumerable<TabViewModel> Tabs
        {
            get
            {
                yield return this.GeneralTabViewModel;                
                yield return this.ReportSettingsViewModel;                
                yield return this.CommentsViewModel;
                yield return this.AttachementsViewModel;
                // This repeats the check from CreateTabs, so the null HistoryViewModel is never
                // yielded in History mode and the other tabs keep their order.
                if (_orderViewMode.HasFlag(OrderViewMode.History) == false)
                {
                    yield return this.HistoryViewModel;
                }
                yield return this.UnitTreeViewModel;
                yield return this.PricingViewModel;
            }
        }
    }
}
