/*
 * Backs the pricing tab: on first selection it builds a RoomRowProvider for the transaction on a
 * background task. The provider is configured from the logged-in user's privilege and from public
 * settings, its rows are filled, and only then is it published through RowProvider. _loadingTask
 * blocks a second build while one runs and is cleared by a continuation when the build ends.
 * Dispose waits for a running build to finish.
 */
using System;
using System.Threading.Tasks;
using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Helpers;
using NormeRa.Pricing;
using NormeRa.Pricing.Database;
using NormeRa.UserManagement;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.OrderSettings.TransactionEditor
{
	public class TransactionPricingViewModel : TabViewModel, IDisposable
	{
		private readonly Transaction _transaction;
		private readonly ISalesDataContext _context;

		private bool _isReadOnly;
		private RoomRowProvider _rowProvider;
		private Task _loadingTask;
		private readonly bool _sentTransactionsAreEditable;
		private readonly bool _isArchiveViewModel;

		public TransactionPricingViewModel(Transaction transaction, ISalesDataContext context, bool isReadOnly, bool sentTransactionsAreEditable, bool isArchiveViewModel)
		{
			if (transaction == null)
			{
				throw new ArgumentNullException("transaction");
			}

			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			_transaction = transaction;
			_context = context;
			IsReadOnly = isReadOnly;
			_sentTransactionsAreEditable = sentTransactionsAreEditable;
			_isArchiveViewModel = isArchiveViewModel;
		}

		public override string Display
		{
			get
			{
				return LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionView.TabPricing", "Header", "Pricing");
			}
		}

		public RoomRowProvider RowProvider
		{
			get
			{
				return _rowProvider;
			}
			private set
			{
				_rowProvider = value;
				OnPropertyChanged("RowProvider");
			}
		}

		public bool IsReadOnly
		{
			get
			{
				if (_isReadOnly)
				{
					return true;
				}

				// The tab is read-only if constructed so or if the transaction reports it is not
				// editable; this is computed on each read, so it follows the transaction's state.
				return !_transaction.IsEditable(_sentTransactionsAreEditable, false);
			}
			private set
			{
				_isReadOnly = value;
				OnPropertyChanged("IsReadOnly");
			}
		}

		protected override void OnSelected()
		{
			// Returns early when a provider already exists or a build is still running.
			if (_rowProvider != null)
			{
				return;
			}

			if (_loadingTask != null)
			{
				return;
			}

			_loadingTask = Task.Factory.StartNew(CreateRoomRowProvider);
			_loadingTask.ContinueWith<Task>(t =>
			{
				// The continuation also runs after a failed build, so clearing the task lets a
				// later selection retry when no provider was produced.
				_loadingTask = null;
				return null;
			});

			Console.WriteLine(_loadingTask.IsCompleted);
		}

		internal void CreateRoomRowProvider()
		{
			if (_rowProvider != null)
			{
				return;
			}

			// IsReadOnly is read at build time, so the provider keeps the read-only state of that
			// moment.
			var rowProvider = new RoomRowProvider(_transaction, new PricingDatabase(_context), Services.Get<IMessage>(), false, IsReadOnly, _isArchiveViewModel);
			rowProvider.CanUserEditFactoryDiscounts = ((User)Services.Get<ILoginService>().LoggedInUser).HasPrivilege("Settings_OrderFactoryDiscountEditing");
			rowProvider.ProfitCalculationBase = Services.Get<IPublicSettings>().ProfitCalculationBase;
			rowProvider.AdjustSellerPriceToMatchFusionPrice = Services.Get<IPublicSettings>().AdjustSellerPriceToMatchFusionPrice;
			// Rows are filled before RowProvider is assigned, so the change notification only
			// publishes a fully prepared provider.
			rowProvider.ProvideRows();

			RowProvider = rowProvider;
		}

		public void Dispose()
		{
			// Blocks the caller until an unfinished build ends; Wait rethrows a build failure as
			// an AggregateException.
			if (_loadingTask != null && !_loadingTask.IsCompleted)
			{
				_loadingTask.Wait();
			}
		}
	}
}
