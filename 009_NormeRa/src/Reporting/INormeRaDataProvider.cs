using System;

using NormeRa.PelviVan.Data;

namespace NormeRa.Reporting
{
    /// <summary>
    /// Interface for data providers used when running reports. The report implementation may ask the data provider for resources needed when generating the report,
    /// because it is not available at the time the report is generated.
    /// </summary>
    public interface INormeRaDataProvider
    {
        /// <summary>
        /// Gets the data context.
        /// </summary>
        ISalesDataContext Context { get; }

        /// <summary>
        /// Opens a dialog to let the user select a single transaction to report on.
        /// </summary>
        /// <returns>A data object with the selected transaction.</returns>
        TransactionData GetOneTransaction(bool isSingleAndUnionReport = false, bool showDialog = true);

        /// <summary>
        /// Returns a transaction object given the input guid from the database if it exists
        /// </summary>
        /// <param name="transactionGuid">The id of the transaction</param>
        /// <returns></returns>
        TransactionData GetOneTransaction(Guid transactionGuid);

        /// <summary>
        /// Opens a dialog to let the user select one transaction union to report on.
        /// </summary>
        /// <returns></returns>
        TransactionUnionData GetOneTransactionUnion(bool showDialog = true);

        /// <summary>
        /// Returns a transaction union object given the input guid from the database if it exists
        /// </summary>
        /// <param name="transactionUnionGuid">The id of the transaction union</param>
        /// <returns></returns>
        TransactionUnionData GetOneTransactionUnion(Guid transactionUnionGuid);

        /// <summary>
        /// report manager
        /// </summary>
        IReportManager ReportManager { get; }

        /// <summary>
        /// Returns the user object of the current user
        /// </summary>
        /// <returns></returns>
        User GetUser();
    }
}
