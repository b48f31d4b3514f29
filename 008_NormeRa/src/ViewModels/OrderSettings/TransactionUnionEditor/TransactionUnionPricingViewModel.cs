/*
 * Loads a transaction union's pricing rows in the background the first time its tab is selected.
 * OnSelected starts at most one loading task at a time. CreateUnionRowProvider builds and fills a
 * UnionRowProvider and then publishes it through RowProvider. Dispose blocks until any unfinished
 * load is done.
 */
using System;
using System.Threading.Tasks;
using Common.UI.ServiceLocator;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Helpers;
using NormeRa.Pricing;
using NormeRa.UserManagement;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.OrderSettings.TransactionUnionEditor
{
  public class TransactionUnionPricingViewModel : TabViewModel, IDisposable
  {
    private readonly TransactionUnion _transactionUnion;
    private readonly ISalesDataContext _context;

    public TransactionUnionPricingViewModel(TransactionUnion transactionUnion, ISalesDataContext context, bool isReadOnly)
    {
      if (transactionUnion == null)
        throw new ArgumentNullException(nameof(transactionUnion));

      if (context == null)
        throw new ArgumentNullException(nameof(context));

      _transactionUnion = transactionUnion;
      _context = context;
      _isReadOnly = isReadOnly;
    }

    public override string Display =>
      LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionView.TabPricing", "Header", "Pricing");

    private bool _isReadOnly;
    private UnionRowProvider _rowProvider;
    private Task _loadingTask;

    public UnionRowProvider RowProvider
    {
      get { return _rowProvider; }
      private set
      {
        _rowProvider = value;
        OnPropertyChanged(nameof(RowProvider));
      }
    }

    public bool IsReadOnly => _isReadOnly;

    protected override void OnSelected()
    {
      // Returns early if the rows are already loaded or a load is running, so repeated selection
      // does not start a second build.
      if (_rowProvider != null)
      {
        return;
      }

      if (_loadingTask != null)
      {
        return;
      }

      _loadingTask = Task.Factory.StartNew(CreateUnionRowProvider);
      // The continuation clears the task field when loading ends, even if it failed. A failed load
      // sets no provider, so a later selection can try again.
      _loadingTask.ContinueWith(t => _loadingTask = null);
    }

    internal void CreateUnionRowProvider()
    {
      // Checks again because this internal method can also be called outside OnSelected.
      if (_rowProvider != null)
      {
        return;
      }

      // Pricing is locked when the tab was opened read-only, or else by the main transaction's
      // sent state and the setting.
      var isSent = _transactionUnion.MainTransaction.IsSent;

      if (Services.Get<IPublicSettings>().SendingDoesNotLockTransactions)
        isSent = false;

      // Rows are locked if the tab was opened read-only or the main transaction counts as sent
      // under the setting. The user privilege and the pricing settings are read from services on
      // the loading thread.
      var rowProvider = new UnionRowProvider(_transactionUnion, new PricingDatabase(_context),
        Services.Get<IMessage>(),
        _isReadOnly || isSent)
      {
        CanUserEditFactoryDiscounts = ((User) Services.Get<ILoginService>().LoggedInUser).HasPrivilege("Settings_OrderFactoryDiscountEditing"),
        ProfitCalculationBase = Services.Get<IPublicSettings>().ProfitCalculationBase,
        AdjustSellerPriceToMatchFusionPrice = Services.Get<IPublicSettings>().AdjustSellerPriceToMatchFusionPrice,
      };

      // Rows are filled before RowProvider is assigned, so bindings never see an unfilled
      // provider. The assignment raises PropertyChanged on the background thread.
      rowProvider.ProvideRows();
      RowProvider = rowProvider;
    }

    public void Dispose()
    {
      // Blocks until a running load completes. If the load failed, Wait rethrows its exception
      // wrapped in an AggregateException.
      if (_loadingTask != null && !_loadingTask.IsCompleted)
      {
        _loadingTask.Wait();
      }
    }
  }
}
