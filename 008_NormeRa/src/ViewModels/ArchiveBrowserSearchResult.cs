/*
 * Wraps one archive search hit together with the archive database it came from, and opens it in a
 * dialog chosen by the row's concrete type. Open creates a data context from the archive database
 * before branching. A single transaction opens in a transaction editor loaded by its id, and a
 * transaction union opens in an order manager seeded with just that row. In both branches the
 * dialog's close callback disposes the context, so the context lives as long as the dialog.
 */
namespace NormeRa.ViewModels
{
    using Common.UI.ServiceLocator;
    using ZALRIRO.Common.Utils;
    using NormeRa.PelviVan.Data;
    using NormeRa.Reporting;
    using NormeRa.UserManagement;
    using NormeRa.ViewModels.OrderSettings;
    using NormeRa.ViewModels.OrderSettings.TransactionEditor;
    using System;

    public class ArchiveBrowserSearchResult
    {
        /// <summary>
        /// Both arguments are required; null for either throws ArgumentNullException.
        /// </summary>
        public ArchiveBrowserSearchResult(ArchiveDatabase archiveDatabase, IOrderDataGridItem item)
        {
            if (archiveDatabase == null)
                throw new ArgumentNullException(nameof(archiveDatabase));
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            ArchiveDatabase = archiveDatabase;
            Data = item;
        }

        public IOrderDataGridItem Data { get; set; }

        public ArchiveDatabase ArchiveDatabase { get; set; }

        public void Open(IDialog dialogService, ILoginService loginService, IReportManager reportManager, IProgress progressService, ILogWriter log)
        {
            ISalesDataContext archiveDbContext = this.ArchiveDatabase.Create();
            // Both casts use as, so each yields null for other types; a row that is neither type
            // opens no dialog.
            var transactionDataGridItem = Data as TransactionDataGridItem;
            var transactionUnionDataGridItem = Data as TransactionUnionDataGridItem;
            if (transactionDataGridItem != null)
            {
                var transactionEditorViewModel = new TransactionEditorViewModel(archiveDbContext.TransactionRepository.GetById(transactionDataGridItem.TransactionId), archiveDbContext, this.ArchiveDatabase, loginService.LoggedInUser, reportManager, false, OrderViewMode.Archive);
                // The context stays open while the editor is shown and is disposed only when the
                // dialog's callback runs.
                dialogService.Show(transactionEditorViewModel.Display, transactionEditorViewModel, (x, y) =>
                {
                    archiveDbContext.Dispose();
                }, 1000, 700);
            }
            if (transactionUnionDataGridItem != null)
            {
                var orderManagerViewModel = new OrderManagerViewModel(this.ArchiveDatabase, loginService, reportManager, progressService, log, OrderViewMode.Archive);
                orderManagerViewModel.SetOrders(new IOrderDataGridItem[] { transactionUnionDataGridItem });
                dialogService.Show(transactionUnionDataGridItem.Display, orderManagerViewModel, (x, y) =>
                {
                    archiveDbContext.Dispose();
                }, 1000, 700);
            }
        }
    }
}
