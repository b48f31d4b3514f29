/*
 * Exports a transaction state for XML and writes it back into a database entity. Export keeps the
 * name, the order, the send flag and the GUIDs of reports whose CanExecute is true.
 * CopyGeneralTextProperties copies those values onto an existing state and turns execution on for
 * each listed report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary {
    public class ExportedTransactionState {
        public ExportedTransactionState() { }

        public ExportedTransactionState(TransactionState transactionState) {
            Name = transactionState.Name;
            Order = transactionState.Order;
            CanSend = transactionState.CanSend;
            ExecutableReports = transactionState.TransactionStateReports.Where(o => o.CanExecute).Select(o => o.ReportGuid).ToList();
        }

        public string Name { get; set; }
        public int Order { get; set; }
        public bool CanSend { get; set; }
        public List<Guid> ExecutableReports { get; set; }

        internal static void CopyGeneralTextProperties(ExportedTransactionState exportedTransactionState, TransactionState dbTransactionState) {
            dbTransactionState.Name = exportedTransactionState.Name;
            dbTransactionState.Order = exportedTransactionState.Order;
            dbTransactionState.CanSend = exportedTransactionState.CanSend;
            // With no list, only the three scalar fields are copied. Reports not in the list keep
            // their current CanExecute value.
            if (exportedTransactionState.ExecutableReports != null) {
                foreach (var reportGuid in exportedTransactionState.ExecutableReports) {
                    // SingleOrDefault expects at most one report per GUID on this state. A missing
                    // report is created with a fresh Id and linked to the state.
                    TransactionStateReport transactionStateReport = dbTransactionState.TransactionStateReports.SingleOrDefault(o => o.ReportGuid == reportGuid);
                    if (transactionStateReport == null) {
                        transactionStateReport = TransactionStateReport.CreateTransactionStateReport(Guid.NewGuid(), reportGuid, true);
                        transactionStateReport.TransactionState = dbTransactionState;
                    }
                    transactionStateReport.CanExecute = true;
                }
            }
        }
    }
}
