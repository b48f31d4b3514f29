/*
 * Archives the chosen order rows into an archive database one row at a time and collects the
 * messages to show the user. For each row it reports status and percentage to the progress
 * context. It then copies the transaction or union into the archive through one
 * TransactionArchiver bound to a source and a destination context. Last, it deletes the row with
 * its history from the working database. A failure on one row is logged and turned into a message,
 * and the loop goes on; a failure outside the loop adds only its message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Helpers;
using NormeRa.ViewModels.OrderSettings;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels
{
    public partial class NormeRaMainViewModel
    {
        /// <summary>
        /// Moves the chosen orders (transactions or unions, with their history) to the archive
        /// database: each is copied there by TransactionArchiver and then deleted from the working
        /// database. Runs off the UI thread; finishes the progress and returns the messages to show.
        /// </summary>
        internal IEnumerable<string> ArchiveTransactions(List<IOrderDataGridItem> items, ArchiveDatabase archiveDatabase, IProgressContext progressContext)
        {
            // Per-row failure messages collect here, followed by either the summary line or the
            // outer error message.
            var messages = new List<string>();
            // Counts rows whose branch finished without an exception; it feeds the summary's first
            // number.
            var archived = 0;
            try
            {
                // Both contexts are disposed when the loop ends, before the summary is built and
                // the orders are reloaded.
                using (var contextFrom = _dataContextFactory.Create())
                using (var contextTo = archiveDatabase.Create())
                {
                    // One archiver serves the whole loop, working with the same pair of contexts
                    // for every row.
                    var archiver = new TransactionArchiver(contextFrom, contextTo);
                    for (var i = 0; i < items.Count; i++)
                    {
                        var item = items[i];
                        progressContext.UpdateStatus(string.Format(CultureInfo.CurrentCulture,
                            LanguageDictionary.Current.Translate("Loc.Sales.ArchivingTransaction", "Text", "Archiving transaction {0}..."),
                            item.TransactionNumber));
                        // Progress is taken before the row is processed, so with 4 rows it reports
                        // 0, 25, 50 and 75; with 0 rows the loop never runs, so there is no
                        // division by zero.
                        progressContext.UpdateProgress(100d * i / items.Count);
                        try
                        {
                            // For a union, the union is copied first and then deleted with its
                            // transactions and history.
                            if (item is TransactionUnionDataGridItem unionItem)
                            {
                                var transactionUnion = contextFrom.TransactionUnionRepository.GetById(unionItem.TransactionUnionId);
                                archiver.Archive(transactionUnion);
                                TransactionUnion.DeleteWithTransactionsAndHistory(transactionUnion, null, contextFrom, true);
                            }
                            else if (item is TransactionDataGridItem transactionItem)
                            {
                                var transaction = contextFrom.TransactionRepository.GetById(transactionItem.TransactionId);
                                // A null result becomes an exception, so the delete below is
                                // skipped, the transaction stays in the working database and the
                                // row is reported as failed.
                                if (archiver.Archive(transaction, true) == null)
                                    throw new InvalidOperationException("The transaction could not be copied to the archive");
                                Transaction.DeleteWithHistory(transaction, null, contextFrom, true);
                            }
                            archived++;
                        }
                        catch (Exception ex)
                        {
                            // The exception is logged with the row's number, and its message goes
                            // to the user list.
                            _log.Error("Archiving transaction {0} failed".FormatEx(item.TransactionNumber), ex);
                            messages.Add(string.Format(CultureInfo.CurrentCulture,
                                LanguageDictionary.Current.Translate("Loc.Sales.ArchivingTransactionFailed", "Text", "Archiving transaction {0} failed: {1}"),
                                item.TransactionNumber, ex.Message));
                        }
                    }
                }

                // With 5 rows of which 2 failed, this reads 3 of 5, followed by the archive
                // database's Name.
                messages.Add(string.Format(CultureInfo.CurrentCulture,
                    LanguageDictionary.Current.Translate("Loc.Sales.TransactionsArchived", "Text", "{0} of {1} transactions were archived to '{2}'."),
                    archived, items.Count, archiveDatabase.Name));

                // Reached only when the loop and the summary completed; an exception while opening
                // either database jumps straight to the catch, and the orders are not reloaded.
                OrderManager.LoadOrders();
            }
            catch (Exception ex)
            {
                // Errors outside the per-row handling, such as creating a context, end the run,
                // and only the exception message is shown.
                _log.Error("Archiving failed", ex);
                messages.Add(ex.Message);
            }
            finally
            {
                // Called on success and on failure, so Finish has run before the messages are
                // returned.
                progressContext.Finish();
            }

            return messages;
        }
    }
}
