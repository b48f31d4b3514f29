
namespace NormeRa.PelviVan.Data.Repositories
{
    /// <summary>
    /// Snapshots can be shared by transactions, so one may only be deleted while no transaction
    /// uses it.
    /// </summary>
    public interface ITransactionSettingsSnapshotRepository : IRepository<TransactionSettingsSnapshot>
    {
        /// <summary>
        /// Queries the database for a transaction settings snapshot that are to serve as
        /// default values in the transaction settings snapshot data.
        /// </summary>
        /// <returns>The transaction settings snapshot or null if nothing suitable was found.</returns>
        TransactionSettingsSnapshot GetDefaultSettingsSnapshot();

        /// <summary>
        /// Creates a new transaction settings snapshot that are to serve as
        /// default values in the transaction settings snapshot data.
        /// </summary>
        /// <returns>The transaction settings snapshot or null if nothing suitable was created.</returns>
        TransactionSettingsSnapshot CreateNewDefaultSettingsSnapshot();

        /// <summary>
        /// Checks if a given TransactionSettingsSnapshot object can be deleted.
        /// A transaction settings snapshot can only be deleted if the settings are
        /// not referenced by a transaction.
        /// </summary>
        /// <exception cref="CannotDeleteUsedSettingsException">This exception is thrown if the check fails</exception>
        /// <param name="obj">the TransactionSettingsSnapshot object to check for</param>
        /// <returns>A boolean indicating if the TransactionSettingsSnapshot can be deleted</returns>
        bool CanDeleteSnapshot(TransactionSettingsSnapshot obj);
    }
}
