/*
 * Sends orders starting from the item selected in the order manager. The selection is resolved to
 * a transaction, either directly or through its union's main transaction. If that transaction has
 * a usable value in general text number 1001, every top-level order in the tree whose transaction
 * shares that value is sent. Otherwise the selected-order command is used instead. The data
 * context is held for the whole operation and disposed at the end.
 */
using System.Linq;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;
using NormeRa.Helpers;
using NormeRa.ViewModels.OrderSettings;

namespace NormeRa.Reports.Extra
{
    public static class ExtraReportHelpers
    {

        public static void SendAllOrders(Transaction.SendTransactionType sendType, NormeRaDataProvider dataProvider)
        {

            using (var context = Services.Get<ISalesDataContext>())
            {
                // The selected row can be a transaction row or a union row; the two casts decide
                // which lookup branch applies.
                var originalItem = dataProvider.NormeRaMainViewModel.OrderManager.SelectedOrder;
                var mainUnionItem = originalItem as TransactionDataGridItem;
                var originalOpportunity = originalItem as TransactionUnionDataGridItem;

                TransactionUnion transactionUnion = null;
                Transaction transaction = null;

                if (mainUnionItem != null && mainUnionItem.IsMainUnionTransaction)
                {
                    // A main-union transaction row is mapped to the union whose main transaction
                    // it is; SingleOrDefault throws if two unions match.
                    transactionUnion = context.GetQuery<TransactionUnion>()
                        .SingleOrDefault(o => o.MainTransaction.Id == mainUnionItem.TransactionId);

                }
                else if (mainUnionItem != null && !mainUnionItem.IsMainUnionTransaction)
                {
                    transaction = context.TransactionRepository.GetById(mainUnionItem.TransactionId);
                }
                else if (originalOpportunity != null)
                {
                    transactionUnion = context.TransactionUnionRepository.GetById(originalOpportunity.TransactionUnionId);
                }
                else
                {
                    // Neither row type matched, so the user is told and nothing is sent.
                    Services.Get<Common.UI.ServiceLocator.IMessage>()
                        .ShowDialog($"Could not get neither selected transaction nor union");
                    return;
                }

                // The union branches leave transaction null; the union's main transaction stands
                // in for it.
                if (transaction == null)
                {
                    transaction = transactionUnion.MainTransaction;
                }

                var mineFllyId = context.GetQuery<GeneralText>().FirstOrDefault(x => x.Number == 1001)?.Id;
                var generalText = transaction.GeneralTexts.FirstOrDefault(x => x.GeneralText.Id == mineFllyId);
                bool ordersSent = false;

                if (generalText != null)
                {
                    string opportunityId = generalText.Value;

                    // An empty value or "0" counts as no shared key and leads to the single-order
                    // fallback.
                    if (!string.IsNullOrEmpty(opportunityId) && opportunityId != "0")
                    {
                        // Distinct transaction numbers mean each order number is sent once, and
                        // the selected transaction itself is included.
                        var transactions = context.GetQuery<Transaction>().Where(x => x.GeneralTexts.Any(y => y.GeneralText.Id == mineFllyId && y.Value == opportunityId)).Select(x => x.TransactionNumber).Distinct().ToList();

                        foreach (long transactionNumber in transactions)
                        {
                            // Only level-0 tree items match; transactions not loaded in the tree
                            // are skipped silently.
                            var orderItem = dataProvider.NormeRaMainViewModel.OrderManager.OrderTree.Collection.FirstOrDefault(x => x.TransactionNumber == transactionNumber && x.Level == 0);
                            if (orderItem != null)
                            {
                                dataProvider.NormeRaMainViewModel.SendOrder(sendType, orderItem);
                            }

                        }

                        // Set once a shared key exists, even if no tree item matched, so the
                        // fallback does not run in that case.
                        ordersSent = true;
                    }
                }

                if (!ordersSent)
                {
                    // The send type is passed as the command parameter.
                    dataProvider.NormeRaMainViewModel.SendSelectedOrderCommand.Execute(sendType);
                }

            }

        }
    }
}
