/*
 * Backs the general tab of a transaction union editor. It exposes the union's name, creation date,
 * sent state and main transaction, and lists the member transactions as row view models. Changing
 * the name or the main transaction writes to the union, saves the shared data context at once and
 * broadcasts change messages through Messenger. The member lists are built lazily from the union's
 * calculated children and are cached until Refresh clears them. Two commands open a supplier
 * metadata grid and a log dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using static Common.UI.FilteringDataGrid;
using Common.UI.Helpers;
using Common.UI.MVVM;
using Common.UI.ServiceLocator;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan;
using NormeRa.PelviVan.Data;
using NormeRa.ViewModels.OrderSettings.TransactionEditor;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.OrderSettings.TransactionUnionEditor
{
  public class TransactionUnionEditorGeneralViewModel : TabViewModel
  {
    private readonly ISalesDataContext _context;
    private ICollection<Transaction> _transactions;
    private List<TransactionInUnionEditorViewModel> _transactionVms;
    private readonly TransactionUnion _transactionUnion;

    public TransactionUnionEditorGeneralViewModel(TransactionUnion transactionUnion, ISalesDataContext context, bool isReadOnly)
    {
      IsReadOnly = isReadOnly;

      if (transactionUnion == null)
      {
        throw new ArgumentNullException(nameof(transactionUnion));
      }
      if (context == null)
      {
        throw new ArgumentNullException(nameof(context));
      }

      _transactionUnion = transactionUnion;
      _context = context;
    }

    public override string Display => 
      LanguageDictionary.Current.Translate<string>("Loc.Sales.TransactionView.TabGeneral", "Header", "General");

    public bool IsSent => 
      _transactionUnion.IsSent;

    public bool IsReadOnly { get; set; }

    /// <summary>
    /// The name stays editable whenever the setting says sending does not lock transactions;
    /// otherwise it is locked exactly when the union itself is sent. The owning editor's read-only
    /// flag is derived from the main transaction instead.
    /// </summary>
    public bool IsUnionNameReadOnly =>
      Services.Get<IPublicSettings>().SendingDoesNotLockTransactions ? false : IsSent;

    /// <summary>
    /// CalculatedChildren is materialized once with ToList, so later changes to the union's
    /// children stay hidden until Refresh resets this cache.
    /// </summary>
    public IEnumerable<Transaction> Transactions => 
      _transactions ?? (_transactions = _transactionUnion.CalculatedChildren.ToList());

    /// <summary>
    /// Cached on first read like Transactions; Refresh clears both caches.
    /// </summary>
    public List<TransactionInUnionEditorViewModel> TransactionVms => 
      _transactionVms ?? (_transactionVms = Transactions.Select(o => new TransactionInUnionEditorViewModel(o, _context)).ToList());

    /// <summary>
    /// Clears the transaction and member row caches, so members added since are shown.
    /// </summary>
    public void Refresh()
    {
      // Both caches must be cleared, because clearing only the row list would rebuild the rows
      // from the stale transaction list.
      _transactions = null;
      _transactionVms = null;

      // These notifications make bound views read both properties again, which rebuilds the caches
      // from the union's current children.
      OnPropertyChanged(nameof(Transactions));
      OnPropertyChanged(nameof(TransactionVms));
    }

    public DateTime DateCreated => _transactionUnion.DateCreated;

    public string Title
    {
      get => _transactionUnion.Name;
      set
      {
        // Each assignment saves the context immediately, then notifies other views with
        // TransactionUnionChanged.
        _transactionUnion.Name = value;
        _context.SaveChanges();
        OnPropertyChanged(nameof(Title));
        Messenger.Send(PublicMessages.TransactionUnionChanged, _transactionUnion);
      }
    }

    public Transaction MainTransaction
    {
      get => _transactionUnion.MainTransaction;
      set
      {
        var oldMainTransaction = MainTransaction;
        // Null and the current main transaction are ignored, so a no-op selection adds no message,
        // saves nothing and sends no broadcast.
        if (value == null || value == oldMainTransaction)
          return;

        // The message is added with the new transaction's number before the assignment, so it goes
        // into the same SaveChanges as the new main transaction.
        _transactionUnion.AddMainTransactionChangedMessage(value.TransactionNumber);

        _transactionUnion.MainTransaction = value;
        _context.SaveChanges();

        Messenger.Send(PublicMessages.TransactionUnionChanged, _transactionUnion);
        // oldMainTransaction was captured before the assignment, and MainTransaction now returns
        // the new one, so these two messages name the previous and the new main transaction.
        Messenger.Send(PublicMessages.TransactionChanged, oldMainTransaction);
        Messenger.Send(PublicMessages.TransactionChanged, MainTransaction);
      }
    }

    /// <summary>
    /// Nothing is loaded when the tab is selected; data is read lazily by the property getters.
    /// </summary>
    protected override void OnSelected()
    {
    }

    public ICommand ShowSupplierMetadataCommand => _showSupplierMetadataCommand ??
                                                   (_showSupplierMetadataCommand =
                                                     new RelayCommand(ShowSupplierMetadataCommandExecuted,
                                                       ShowSupplierMetadataCommandCanExecute));

    private void ShowSupplierMetadataCommandExecuted(object param)
    {
      // Each entry is wrapped in a SupplierMetadataViewModel. The lazy Select is handed to the
      // selector together with three column definitions.
      var customFields = _transactionUnion.SupplierMetadata.Select(o => new SupplierMetadataViewModel(o));
      Services.Get<IObjectSelector>()
        .Show(typeof(SupplierMetadataViewModel), customFields,
          new List<DataGridColumnViewModel>
          {
            new DataGridColumnViewModel
            {
              // Column bindings go through the wrapper's SupplierMetadata property, while the
              // FilterField paths are given without that prefix.
              Binding = new Binding("SupplierMetadata.Supplier.Name"),
              Header = LanguageDictionary.Current.Translate<string>("Loc.Sales.ColumnSupplierName", "Header", "Supplier"),
              FilterField = "Supplier.Name",
              FilterType = FilterType.Checkboxes,
            },
            new DataGridColumnViewModel
            {
              Binding = new Binding("SupplierMetadata.Display"),
              Header = LanguageDictionary.Current.Translate<string>("Loc.Sales.ColumnSupplierMetadataName", "Header", "Name"),
              FilterField = "Display",
              FilterType = FilterType.Checkboxes,
            },
            new DataGridColumnViewModel
            {
              Binding = new Binding("Value"),
              Header = LanguageDictionary.Current.Translate<string>("Loc.Sales.ColumnSupplierMetadataValue", "Header", "Value"),
              Width = new DataGridLength(1, DataGridLengthUnitType.Star),
              Type = DataGridColumnViewModel.ColumnType.DataTemplate,
              CellTemplateKey = "ShowSupplierMetadata_TermsTemplate",
            },
          });
    }

    private bool ShowSupplierMetadataCommandCanExecute(object param)
    {
      // Disabled when the union has no supplier metadata.
      return _transactionUnion.SupplierMetadata.Any();
    }

    private ICommand _showSupplierMetadataCommand;

    public ICommand ShowLogCommand => _showLogCommand ??
                                       (_showLogCommand = new RelayCommand(ShowLogCommandExecuted, ShowLogCommandCanExecute));

    private void ShowLogCommandExecuted(object param)
    {
      // Shows the union's log in a dialog sized 300 by 300.
      var dialogViewModel = new LogViewModel(_transactionUnion.Log);
      Services.Get<IDialog>()
        .ShowDialog(dialogViewModel, 300, 300);
    }

    private bool ShowLogCommandCanExecute(object param)
    {
      return true;
    }

    private ICommand _showLogCommand;

    /// <summary>
    /// Row for one member transaction. Setting Order writes to the transaction and saves the shared
    /// context at once.
    /// </summary>
    public class TransactionInUnionEditorViewModel : ViewModelBase
    {
      private readonly Transaction _transaction;
      private readonly ISalesDataContext _context;

      public TransactionInUnionEditorViewModel(Transaction transaction, ISalesDataContext context)
      {
        if (transaction == null)
        {
          throw new ArgumentNullException(nameof(transaction));
        }
        if (context == null)
        {
          throw new ArgumentNullException(nameof(context));
        }

        _transaction = transaction;
        _context = context;
      }

      public override string Display => _transaction.Display;

      public int Order
      {
        get => _transaction.Order;
        set
        {
          // The property change is raised before the save, so if SaveChanges throws, the
          // transaction already holds the new order.
          _transaction.Order = value;
          OnPropertyChanged(nameof(Order));
          _context.SaveChanges();
        }
      }
    }
  }
}
