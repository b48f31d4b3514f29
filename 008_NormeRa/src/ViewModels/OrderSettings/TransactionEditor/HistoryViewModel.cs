/*
 * Backs the history tab: on first selection it loads the transaction's history list from the data
 * context. A command opens one history entry, given by its Guid, in a separate transaction editor
 * dialog. That dialog works on its own data context made by the factory, which is disposed when
 * the dialog closes. The view mode passed in is narrowed before it is handed to those editors.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Helpers;
using NormeRa.Pricing;
using NormeRa.Pricing.Database;
using NormeRa.Reporting;
using NormeRa.UserManagement;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.OrderSettings.TransactionEditor
{
	public class HistoryViewModel : TabViewModel
	{
		private readonly Transaction _transaction;
		private readonly IUser _loggedInUser;
		private readonly ISalesDataContext _context;
		private readonly ISalesDataContextFactory _contextFactory;
		private readonly IReportManager _reportManager;
		private ICommand _showHistoryItemCommand;
		private ObservableCollection<Transaction> _history;
		private OrderViewMode _orderViewMode;

		public HistoryViewModel(Transaction transaction, IUser loggedInUser,
			ISalesDataContext context, ISalesDataContextFactory contextFactory,
			IReportManager reportManager, OrderViewMode orderViewMode)
		{
			if (transaction == null)
			{
				throw new ArgumentNullException("transaction");
			}

			if (loggedInUser == null)
			{
				throw new ArgumentNullException("loggedInUser");
			}

			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			if (reportManager == null)
			{
				throw new ArgumentNullException("reportManager");
			}

			_transaction = transaction;
			_loggedInUser = loggedInUser;
			_context = context;
			_contextFactory = contextFactory;
			_reportManager = reportManager;
			_orderViewMode = orderViewMode;

			// When the mode is exactly Normal combined with History, masking with History leaves
			// History alone, so entries open in history mode only. Any other value, including
			// History or Normal alone, is kept as given.
			if (_orderViewMode == (OrderViewMode.Normal | OrderViewMode.History))
			{
				_orderViewMode &= OrderViewMode.History;
			}
		}

		public override string Display
		{
			get
			{
				return LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionView.TabHistory", "Header", "History");
			}
		}

		protected override void OnSelected()
		{
			// History is loaded once, and later selections keep the first list.
			if (History != null)
			{
				return;
			}

			History = new ObservableCollection<Transaction>(_transaction.GetHistory(_context));
		}

		public ObservableCollection<Transaction> History
		{
			get
			{
				return _history;
			}
			private set
			{
				_history = value;
				OnPropertyChanged("History");
			}
		}

		public ICommand ShowHistoryItemCommand
		{
			get
			{
				return _showHistoryItemCommand ?? (_showHistoryItemCommand = new RelayCommand(ShowHistoryItemCommandExecuted, ShowHistoryItemCommandCanExecute));
			}
		}

		private void ShowHistoryItemCommandExecuted(object param)
		{
			// The parameter must be a boxed Guid, or the cast throws.
			var id = (Guid)param;
			// Each opened entry gets its own context from the factory, and the dialog owns it: the
			// close callback passed to Show disposes it.
			var context = _contextFactory.Create();
			var viewModel = new TransactionEditorViewModel(
				context.TransactionRepository.GetById(id),
				context,
				_contextFactory,
				_loggedInUser,
				_reportManager,
				Services.Get<IPublicSettings>().SendingDoesNotLockTransactions,
				_orderViewMode
				);

			Services.Get<Common.UI.ServiceLocator.IDialog>()
				.Show(viewModel.Display, viewModel, (x, y) => context.Dispose(), 1000, 700);
		}

		private bool ShowHistoryItemCommandCanExecute(object param)
		{
			return true;
		}
	}
}
