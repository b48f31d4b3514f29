/*
 * Gives report and pricing code the transaction or transaction union currently selected in the
 * main order view, together with a sales data context and a row provider to price it. The
 * constructor fixes the context once: an explicit context wins, the shared context is used when
 * nothing is selected, and otherwise the context carried by the selected grid item is used. The
 * lookup methods prefer data already loaded in a grid item's pricing view model. Otherwise they
 * load through repositories on that context and build a row provider for the logged-in user.
 * Dispose only drops the context reference.
 */
using System;
using System.Linq;
using Common.UI.ServiceLocator;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Helpers;
using NormeRa.Pricing;
using NormeRa.Pricing.Database;
using NormeRa.Reporting;
using NormeRa.UserManagement;
using NormeRa.ViewModels;
using NormeRa.ViewModels.OrderSettings;
using Tomers.WPF.Localization;

namespace NormeRa.Helpers
{
    public class NormeRaDataProvider : INormeRaDataProvider, IDisposable
    {
        private readonly NormeRaMainViewModel _normeRaMainViewModel;
        /// <summary>
        /// Not readonly because Dispose sets it to null, so methods that read it should not be
        /// called after Dispose.
        /// </summary>
        private ISalesDataContext _context;
        private readonly IMessage _messageService;

        /// <summary>
        /// reportManager and messageService must not be null. context is optional, and when it is
        /// given it overrides any choice based on the selection.
        /// </summary>
        public NormeRaDataProvider(NormeRaMainViewModel normeRaMainViewModel, IReportManager reportManager, IMessage messageService, ISalesDataContext context = null)
        {
            if (normeRaMainViewModel == null)
            {
                throw new ArgumentNullException("normeRaMainViewModel");
            }
            if (reportManager == null)
            {
                throw new ArgumentNullException("reportManager");
            }
            if (messageService == null)
            {
                throw new ArgumentNullException("messageService");
            }

            _messageService = messageService;

            _normeRaMainViewModel = normeRaMainViewModel;
            if (context != null)
            {
                _context = context;
            }
            else if (normeRaMainViewModel.OrderManager.SelectedOrder == null)
            {
                // With no selected order, falls back to the shared sales context resolved through
                // Services.Get.
                _context = Services.Get<ISalesDataContext>();
            }
            else
            {
                // The selected order may be a transaction row or a union row. Whichever one
                // carries a non-null context supplies it, so the provider works on the same
                // context that loaded the grid item.
                var selectedTransactionItem = normeRaMainViewModel.OrderManager.SelectedOrder as TransactionDataGridItem;
                if (selectedTransactionItem != null && selectedTransactionItem.Context != null)
                {
                    _context = selectedTransactionItem.Context;
                }
                var selectedUnionItem = normeRaMainViewModel.OrderManager.SelectedOrder as TransactionUnionDataGridItem;
                if (selectedUnionItem != null && selectedUnionItem.Context != null)
                {
                    _context = selectedUnionItem.Context;
                }

                // Any other selected item type, or a row without a context, leaves no context and
                // ends construction with an exception.
                if (_context == null) { throw new InvalidOperationException("Could not get a context!"); }
            }
            ReportManager = reportManager;
        }

        public NormeRaMainViewModel NormeRaMainViewModel
        {
            get { return _normeRaMainViewModel; }
        }

        /// <summary>
        /// Resolves the selected union in one of two ways: from a selected union row, or from a
        /// selected transaction row with Level above zero through its transaction's union. Without
        /// either, it shows an info message if showDialog is true, and returns null either way.
        /// </summary>
        public TransactionUnionData GetOneTransactionUnion(bool showDialog = true)
        {
            var item = _normeRaMainViewModel.OrderManager.SelectedOrder as TransactionUnionDataGridItem;
            
            if (item == null)
            {
                var selected = _normeRaMainViewModel.OrderManager.SelectedOrder as TransactionDataGridItem;
                // This path always creates a new row provider for the union and does not preload
                // the child transactions.
                if (selected != null && selected.Level > 0)
                {
                    var transaction = _context.TransactionRepository.GetById(selected.TransactionId);
                    var unionData = transaction.TransactionUnion;
                    var rowProviderNew = transaction.TransactionUnion.CreateRowProvider(_context, GetUser());
                    return new TransactionUnionData(unionData, rowProviderNew);
                }
            }
        
            if(item != null)
            {
                UnionRowProvider rowProvider = null;
                TransactionUnion unionData = null;

                // Reuses the union and row provider already held by the grid item's pricing view
                // model when present, so callers work on the same rows. Otherwise it loads the
                // union by id and builds a provider for the current user.
                if (item.Data != null && item.Data.PricingViewModel.RowProvider != null)
                {
                    unionData = item.Data.TransactionUnion;
                    rowProvider = item.Data.PricingViewModel.RowProvider;
                }
                else
                {
                    unionData = _context.TransactionUnionRepository.GetById(item.TransactionUnionId);
                    rowProvider = unionData.CreateRowProvider(_context, GetUser());
                }
                // Every calculated child transaction is preloaded before returning, whichever
                // branch produced the union.
                foreach (var transaction in unionData.CalculatedChildren)
                {
                    transaction.Preload();
                }

                return new TransactionUnionData(unionData, rowProvider);
                
            }
            else if (showDialog)
            {
                _messageService.ShowDialog(LanguageDictionary.Current.Translate<string>("Loc.Sales.MainViewRibbon.ChooseATransactionUnion", "Text", "Please choose a transaction union"), Common.UI.Windows.MessageType.Info);
            }

            return null;
        }

        public TransactionUnionData GetOneTransactionUnion(Guid transactionUnionGuid)
        {
            // Searches only the order tree's union rows. SingleOrDefault throws if two rows share
            // the id, and finding no row throws below.
            var item = _normeRaMainViewModel.OrderManager.OrderTree.Collection.OfType<TransactionUnionDataGridItem>().SingleOrDefault(o => o.TransactionUnionId == transactionUnionGuid);
            if (item == null) { throw new Exception("Cannot find transaction union"); }

            if (item.Data == null || item.Data.PricingViewModel.RowProvider == null)
            {
                var unionData = _context.TransactionUnionRepository.GetById(transactionUnionGuid);
                var rowProvider = unionData.CreateRowProvider(_context, GetUser());
                return new TransactionUnionData(unionData, rowProvider);

            }
            else
            {
                return new TransactionUnionData(item.Data.TransactionUnion, item.Data.PricingViewModel.RowProvider);
            }
        }

        public ISalesDataContext Context
        {
            get { return _context; }
        }

        /// <summary>
        /// If isSingleAndUnionReport is true and a union is selected, returns the union's main
        /// transaction with a null row provider. A selected transaction row gets a room row
        /// provider that its pricing view model creates on demand and keeps for later calls.
        /// </summary>
        public TransactionData GetOneTransaction(bool isSingleAndUnionReport, bool showDialog = true)
        {
            var unionItem = _normeRaMainViewModel.OrderManager.SelectedOrder as TransactionUnionDataGridItem;
            if (isSingleAndUnionReport && unionItem != null)
            {
                var item = _context.TransactionUnionRepository.GetById(unionItem.TransactionUnionId);
                return new TransactionData(item.MainTransaction, null);
            }

            var transactionItem = _normeRaMainViewModel.OrderManager.SelectedOrder as TransactionDataGridItem;
            if (transactionItem != null)
            {
                if (transactionItem.Data.PricingViewModel.RowProvider == null) { transactionItem.Data.PricingViewModel.CreateRoomRowProvider(); }
                return new TransactionData(transactionItem.Data.Transaction, transactionItem.Data.PricingViewModel.RowProvider);
            }
            
            if (showDialog)
            {
                _messageService.ShowDialog(LanguageDictionary.Current.Translate<string>("Loc.Sales.MainViewRibbon.ChooseATransaction", "Text", "Please choose a transaction"), Common.UI.Windows.MessageType.Info);
            }

            return null;
        }

        /// <summary>
        /// Ignores both the selection and this provider's context: it takes a sales context from
        /// Services.Get and always builds a new room row provider over it.
        /// </summary>
        public TransactionData GetOneTransaction(Guid transactionGuid)
        {
            // The context is kept open on return, as the transaction and its row provider keep
            // using the context that loaded them.
            var sales = Services.Get<ISalesDataContext>();
            {
                var item = sales.GetQuery<Transaction>().SingleOrDefault(o => o.Id == transactionGuid);
                // A missing transaction becomes an exception here, while more than one match
                // throws from SingleOrDefault itself.
                if (item == null) { throw new Exception("Cannot find transaction"); }

                // The fourth argument is true exactly when the loaded transaction belongs to a
                // union.
                return new TransactionData(item, new RoomRowProvider(item, new PricingDatabase(sales), _messageService, item.TransactionUnion != null, true, false));
            }
        }

        public IReportManager ReportManager { get; private set; }

        /// <summary>
        /// Returns null when there is no logged-in user or that user is not a User. The lookups
        /// above pass the result straight to CreateRowProvider.
        /// </summary>
        public User GetUser()
        {
            var loginService = Services.Get<ILoginService>();
            var user = loginService.LoggedInUser as User;

            return user;
        }

        public void Dispose()
        {
            //Nullify context, so it is not disposed of outside, as it is also used by the transaction item
            _context = null;
        }
    }
}
