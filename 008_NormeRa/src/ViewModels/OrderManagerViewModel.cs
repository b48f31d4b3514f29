/*
 * Builds and exposes the order list shown in a grid tree. It loads transactions from a sales data
 * context, groups the ones that belong to a transaction union under a single union row, and
 * publishes the result as OrderTree. LoadOrdersWithProgressBar runs LoadOrders on a background
 * task. LoadOrders calls LoadOrdersPrivate, replaces OrderTree and then rebuilds RecentItems from
 * the tree roots. Selecting a row through SelectedOrder stamps its last-opened time, refreshes the
 * recent list and sends the selected transaction or union over the messenger. The filter view
 * model created in the constructor is checked while rows are built.
 */
using Common.UI.Helpers;
using Common.UI.MVVM;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Repositories;
using NormeRa.Reporting;
using NormeRa.UserManagement;
using NormeRa.ViewModels.OrderSettings;
using NormeRa.ViewModels.Wrappers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace NormeRa.ViewModels
{
    public class OrderManagerViewModel : ViewModelBase
    {
        /// <summary>
        /// Held as object so any value can be bound here; only IOrderDataGridItem values get
        /// selection callbacks, a time stamp and a message.
        /// </summary>
        private object _selectedOrder;
        private readonly ISalesDataContextFactory _contextFactory;
        private readonly ILoginService _loginService;
        private readonly IReportManager _reportManager;
        private readonly IProgress _progressService;
        private readonly ILogWriter _log;
        private readonly OrderViewMode _orderViewMode;
        private TransactionListFiltersViewModel _transactionListFilters;
        private TreeCollectionManager<IOrderDataGridItem> _orderTree;
        /// <summary>
        /// Starts empty and is cleared and refilled in place by RefreshRecentItemsImpl, so bindings
        /// to the same instance see the updates; the setter replaces the instance instead.
        /// </summary>
        private ObservableCollection<IOrderDataGridItem> _recentItems = new ObservableCollection<IOrderDataGridItem>();

        /// <summary>
        /// orderViewMode is not null-checked; it is passed on to every row item built in
        /// LoadOrdersPrivate.
        /// </summary>
        public OrderManagerViewModel(ISalesDataContextFactory contextFactory, ILoginService loginService, IReportManager reportManager, 
            IProgress progressService, ILogWriter logWriter, OrderViewMode orderViewMode)
        {
            if (contextFactory == null) throw new ArgumentNullException(nameof(contextFactory));
            if (loginService == null) throw new ArgumentNullException(nameof(loginService));
            if (reportManager == null) throw new ArgumentNullException(nameof(reportManager));
            if (progressService == null) throw new ArgumentNullException(nameof(progressService));
            if (logWriter == null) throw new ArgumentNullException(nameof(logWriter));

            _contextFactory = contextFactory;
            _loginService = loginService;
            _reportManager = reportManager;
            _progressService = progressService;
            _log = logWriter;
            _orderViewMode = orderViewMode;

            // The filters receive this view model and start hidden. LoggedInUser is cast with as,
            // so a user of another type gives the filters null.
            TransactionListFilters = new TransactionListFiltersViewModel(loginService.LoggedInUser as User, _contextFactory, this)
            {
                IsVisible = false
            };
        }

        public TransactionListFiltersViewModel TransactionListFilters
        {
            get => _transactionListFilters;
            set
            {
                _transactionListFilters = value;
                OnPropertyChanged(nameof(TransactionListFilters));
            }
        }

        public TreeCollectionManager<IOrderDataGridItem> OrderTree
        {
            get => _orderTree;
            private set
            {
                _orderTree = value;
                OnPropertyChanged(nameof(OrderTree));
            }
        }

        public ObservableCollection<IOrderDataGridItem> RecentItems
        {
            get => _recentItems;
            set
            {
                _recentItems = value;
                OnPropertyChanged(nameof(RecentItems));
            }
        }

        public object SelectedOrder
        {
            get => _selectedOrder;
            set
            {
                // The previous row gets its deselect callback before the new value is stored, so
                // the old and new rows are notified in that order.
                if (_selectedOrder is IOrderDataGridItem deselectedItem)
                {
                    deselectedItem.OnDeselected();
                }

                _selectedOrder = value;

                var item = value as IOrderDataGridItem;
                if (item != null)
                {
                    item.OnSelected();
                    // When the chosen row is a root, this stamp makes it the newest root, and
                    // RefreshRecentItemsImpl skips the newest one. Reaching RefreshRecentItems
                    // needs OrderTree to be set.
                    item.UpdateLastOpened(DateTime.Now);

                    RefreshRecentItems();
                }

                var transactionDataGridItem = item as TransactionDataGridItem;
                var transactionUnionDataGridItem = item as TransactionUnionDataGridItem;

                // Transactions built without a level (standalone orders) send themselves. A level
                // 1 transaction is a child inside a union row, so it sends its union instead. A
                // union row sends its own union. Null or other values send nothing.
                if (transactionDataGridItem != null && item.Level == 0)
                {
                    Messenger.Send(PublicMessages.SelectedTransactionChanged, transactionDataGridItem.Data.Transaction);
                }
                else if (transactionDataGridItem != null && item.Level > 0)
                {
                    Messenger.Send(PublicMessages.SelectedTransactionChanged, transactionDataGridItem.Data.Transaction.TransactionUnion);
                }
                else if (transactionUnionDataGridItem != null)
                {
                    Messenger.Send(PublicMessages.SelectedTransactionChanged, transactionUnionDataGridItem.Data.TransactionUnion);
                }

                OnPropertyChanged(nameof(SelectedOrder));
            }
        }

        internal void RefreshRecentItems()
        {
            // With a running WPF Application the refresh is sent to the GUI thread, where
            // RecentItems is bound; without one it runs on the calling thread.
            if (Application.Current != null)
            {
                App.CallOnGuiThread(RefreshRecentItemsImpl);
            }
            else
            {
                RefreshRecentItemsImpl();
            }
        }

        private void RefreshRecentItemsImpl()
        {
            // Example: seven roots opened at 10:05, 10:04, 10:03, 10:02, 10:01, 10:00 and 9:59
            // yield the five from 10:04 to 10:00, because the newest is skipped. Fewer than two
            // roots leave the list empty.
            var recentItems = OrderTree.GetRoots().OrderByDescending(o => o.LastOpened)
                .Skip(1).Take(5);

            RecentItems.Clear();
            foreach (var item in recentItems)
            {
                RecentItems.Add(item);
            }
        }

        /// <summary>
        /// Replaces the tree with a new collection built from the given items, without touching
        /// RecentItems or the selection.
        /// </summary>
        internal void SetOrders(IEnumerable<IOrderDataGridItem> items)
        {
            OrderTree = TreeCollectionManager<IOrderDataGridItem>.CreateWithNewCollection(items);
        }

        internal void LoadOrdersWithProgressBar(ISalesDataContext dataContext = null)
        {
            var progress = _progressService.CreateNewProgress();
            progress.UpdateProgress(-1); //progress indeterminate

            // LoadOrders runs on a thread-pool task. Exceptions are logged rather than propagated,
            // and the finally block always finishes the progress, so the indicator is closed even
            // on failure.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    LoadOrders(dataContext);
                }
                catch (Exception ex)
                {
                    _log?.Error("Error during order loading", ex);
                }
                finally
                {
                    progress.Finish();
                }
            });

            // Show is called after the task has started; the cursor override is then cleared back
            // to the default.
            _progressService.Show(progress);
            Mouse.OverrideCursor = null;
        }

        internal void LoadOrders(ISalesDataContext context = null)
        {
            StopwatchHelper.StartNew("LoadOrders", default(StopwatchHelper.PrintDestination), "+++>");
            // Clearing the selection first gives the previous row its deselect callback before the
            // tree that holds it is replaced.
            SelectedOrder = null;

            IUser user = _loginService.LoggedInUser;

            // Users holding the General_EditTransactionOwner privilege pass null as the owner
            // filter to the repository; every other user passes their own username.
            string ownerUsername = user.HasPrivilege("General_EditTransactionOwner") ? null : user.Username;
            bool dispose = false;

            // A context created here is disposed here; a context supplied by the caller is left
            // open for the caller.
            if (context == null)
            {
                context = _contextFactory.Create();
                dispose = true;
            }

            var items = LoadOrdersPrivate(ownerUsername, context);

            OrderTree = TreeCollectionManager<IOrderDataGridItem>.CreateWithNewCollection(items);

            if (dispose)
            {
                context.Dispose();
            }

            RefreshRecentItems();
        }

        /// <summary>
        /// Opens and disposes its own context around the load; the rows are built before the
        /// context is disposed.
        /// </summary>
        internal IEnumerable<IOrderDataGridItem> LoadOrdersPrivate(string ownerUsername)
        {
            using (var context = _contextFactory.Create())
            {
                return LoadOrdersPrivate(ownerUsername, context);
            }
        }
        /// <summary>
        /// Loads the permitted transaction ids, then projects every transaction into lightweight
        /// metadata and narrows it in memory to those ids. It marks the main transaction of each
        /// union and turns the result into top-level rows, with one row per standalone transaction
        /// and one per union.
        /// </summary>
        internal IEnumerable<IOrderDataGridItem> LoadOrdersPrivate(string ownerUsername, ISalesDataContext context)
        {
            StopwatchHelper.StartNew("LoadOrderPrivate", default(StopwatchHelper.PrintDestination), "+++>");

            //Basic simple two step querying (to be able to use Linq)
            //First step gets the ids of the Transactions (in a single query)
            List<Guid> allTransactionIds = context.TransactionRepository.GetAllTransactionIds(TransactionQueryOptions.All, ownerUsername, null);

            //Transactions are then queried from the DB using wrapper LoadOrdersTransactionMetadata without the Detail lines (step two)
            var transactions = context.GetQuery<Transaction>().Select(t => new LoadOrdersTransactionMetadata
            {
                Id = t.Id,
                TransactionNumber = t.TransactionNumber,
                Order = t.Order,
                Status = t.Status,
                DateAdded = t.DateAdded,
                Name = t.Name,
                IsDeleted = t.IsDeleted,
                State = t.State,                
                LastOpened = t.LastOpened,
                CustomerName = t.Customer.Name1,
                TransactionUnionName = t.TransactionUnion == null ? null : t.TransactionUnion.Name,
                TransactionUnionLastOpened = t.TransactionUnion == null ? null : t.TransactionUnion.LastOpened,
                TransactionUnionDateAdded = t.TransactionUnion == null ? null : (DateTime?)t.TransactionUnion.DateCreated,
                ParentTransactionUnionId = t.TransactionUnion == null ? null : (Guid?)t.TransactionUnion.Id,
                
                //Will be set in the loop that uses the next query
                MainTransactionInUnionId = null,

                //Query Transaction Username only (leaning out the query). The complete Transaction Owner will be queried from the repository when required (if ever)
                OwnerUsername = t.Owner.Username
            }).ToList().Where(o => allTransactionIds.Contains(o.Id)).ToList();

            //Obtain transaction id reference for the Main Transaction for each TransactionUnion
            //This version uses only a single query for this purpose. The downside of this approach is that the information is by-passing any TransactionQueryOptions filtering
            var transactionUnionMainTransactionsIds = context.GetQuery<TransactionUnion>().Select(o => new
            {
                TransactionUnionId = o.Id,
                MainTransactionId = o.MainTransaction.Id
            }).ToList();

            // Every union is visited. When its main transaction is among the loaded rows, that row
            // gets the union id in MainTransactionInUnionId, which marks it as the row that stands
            // for the union. Example: for union U with loaded A (main) and B, A gets U and B stays
            // null.
            foreach (var mainTransactionUnion in transactionUnionMainTransactionsIds)
            {
                //First query the IDs from the transactions we have loaded
                var item = transactions.FirstOrDefault(o => o.ParentTransactionUnionId == mainTransactionUnion.TransactionUnionId && o.Id == mainTransactionUnion.MainTransactionId);

                if (item != null)
                {
                    item.MainTransactionInUnionId = mainTransactionUnion.TransactionUnionId;
                }
                else
                {
                    //The Main Transaction reference of the Transaction Union may be outdated
                    //If a newer non-deleted transaction with the same number exists, it is set as the new Main Transaction

                    try
                    {
                        // First throws when the stored main transaction no longer exists; the
                        // catch logs it and the loop goes on with the next union.
                        var mainTransaction = context.GetQuery<Transaction>().First(x => x.Id == mainTransactionUnion.MainTransactionId);

                        var transaction = context.GetQuery<Transaction>().OrderByDescending(x => x.DateAdded)
                            .FirstOrDefault(x => x.TransactionNumber == mainTransaction.TransactionNumber && x.DateAdded > mainTransaction.DateAdded && !x.IsDeleted);

                        // Only a strictly newer, non-deleted transaction with the same number
                        // replaces the stored main transaction. No loaded row is marked in this
                        // pass, so that union's rows are left out of this load's list.
                        if (transaction != null && transaction.Id != mainTransaction.Id)
                        {
                            //Main transaction has probably been set at repository level
                            //Setting it on the SalesDataContext level as a fix
                            context.GetQuery<TransactionUnion>().FirstOrDefault(x => x.Id == mainTransactionUnion.TransactionUnionId).MainTransaction = transaction;

                            //Save changes and also avoid an unnecessary backup
                            context.SaveChangesSilent();
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Error(ex);
                    }
                }
            }
            
            var itemsList = new List<IOrderDataGridItem>();

            // Keeps the standalone transactions and the marked main transaction of each union;
            // other union members appear only as children. Continuing the example, B is skipped
            // here and shown under U.
            foreach (var item in transactions.Where(o => o.ParentTransactionUnionId == null || o.MainTransactionInUnionId != null).ToList())
            {
                //Filter
                if (TransactionListFilters == null || TransactionListFilters.PassesFilter(item))
                {
                    if (item.ParentTransactionUnionId == null)
                    {
                        itemsList.Add(new TransactionDataGridItem(item.Id, null, item.TransactionNumber, item.Order, item.CustomerName, item.Name, (Transaction.StatusEnum)item.Status, item.State, item.DateAdded, item.LastOpened, false, _contextFactory, _loginService.LoggedInUser, _reportManager, _orderViewMode));
                    }
                    else
                    {
                        // Copied for the lambda below, so that it captures the row of this
                        // iteration.
                        var itemLocal = item;

                        // The children are all loaded transactions of the same union, including
                        // the main one, which gets true for the flag that compares its id. They
                        // are set to Level 1 and ordered by Order, then by TransactionNumber.
                        var childrenTransactions = transactions.Where(
                                                        o => o.ParentTransactionUnionId == itemLocal.ParentTransactionUnionId)
                                                     .Select(o => new TransactionDataGridItem(o.Id, itemLocal.ParentTransactionUnionId, o.TransactionNumber, o.Order,
                                                        o.CustomerName, o.Name, (Transaction.StatusEnum)o.Status, o.State, o.DateAdded, o.LastOpened,
                                                        o.Id == itemLocal.Id, _contextFactory,
                                                        _loginService.LoggedInUser, _reportManager, _orderViewMode)
                                                        { Level = 1 })
                                                     .OrderBy(o => o.Order).ThenBy(o => o.TransactionNumber);

                        // The union row takes the union id stored in MainTransactionInUnionId, and
                        // takes its number, customer, status and state from the main transaction.
                        // Both .Value calls hold because a row with a parent union always has
                        // these union fields set.
                        itemsList.Add(new TransactionUnionDataGridItem(item.MainTransactionInUnionId.Value, item.TransactionNumber, item.CustomerName, item.TransactionUnionName, (Transaction.StatusEnum)item.Status, item.State, item.TransactionUnionDateAdded.Value, item.TransactionUnionLastOpened, childrenTransactions, _contextFactory, _orderViewMode));
                    }
                }
            }
            // Newest first by DateCreated; the ordering is deferred and runs over the in-memory
            // list.
            return itemsList.OrderByDescending(o => o.DateCreated);
        }
    }
}
