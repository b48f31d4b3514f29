/*
 * Builds the transaction union editor as a general tab and a pricing tab. Both tabs share the same
 * union and data context, and Tabs yields them in that order. Both tabs get the same read-only
 * flag, computed once at construction.
 */
using System;
using System.Collections.Generic;
using Common.UI.MVVM;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.OrderSettings.TransactionUnionEditor
{
  public class TransactionUnionEditorViewModel : ViewModelBase
  {
    public TransactionUnionEditorViewModel(TransactionUnion transactionUnion, ISalesDataContext context, OrderViewMode orderViewMode)
    {
      if(transactionUnion == null)
        throw new ArgumentNullException(nameof(transactionUnion));

      if (context == null)
        throw new ArgumentNullException(nameof(context));

      OrderViewMode = orderViewMode;
      TransactionUnion = transactionUnion;
      CreateTabs(transactionUnion, context);
    }

    public TransactionUnion TransactionUnion { get; private set; }

    public OrderViewMode OrderViewMode { get; private set; }

    private void CreateTabs(TransactionUnion transactionUnion, ISalesDataContext context)
    {
      // Start from the main transaction's sent state, clear it when sending does not lock
      // transactions, then force it on for a read-only view mode. For example, a sent main
      // transaction with the setting on, in an editable mode, gives false. MainTransaction must
      // not be null here.
      var isSent = transactionUnion.MainTransaction.IsSent;

      if (Services.Get<IPublicSettings>().SendingDoesNotLockTransactions)
        isSent = false;

      if (OrderViewMode.IsReadOnly())
        isSent = true;
      
      GeneralTabViewModel = new TransactionUnionEditorGeneralViewModel(transactionUnion, context, isSent);
      PricingViewModel = new TransactionUnionPricingViewModel(transactionUnion, context, isSent);
    }

    public TransactionUnionEditorGeneralViewModel GeneralTabViewModel { get; set; }
    public TransactionUnionPricingViewModel PricingViewModel { get; set; }

    public bool IsSent => TransactionUnion.IsSent;

    public IEnumerable<TabViewModel> Tabs
    {
      get
      {
        yield return GeneralTabViewModel;
        yield return PricingViewModel;
      }
    }

    /// <summary>
    /// Only the general tab is refreshed; the pricing tab keeps its loaded row provider.
    /// </summary>
    public void Refresh()
    {
      GeneralTabViewModel.Refresh();
    }
  }
}
