using System.Collections.Generic;

namespace NormeRa.PelviVan.Data.Repositories
{
    /// <summary>
    /// Public interface to the transaction state repository
    /// </summary>
    public interface ITransactionStateRepository : IRepository<TransactionState>
    {
        /// <summary>
        /// Gets all transaction states from the database.
        /// </summary>
        /// <returns>all transaction states from the database</returns>
        IEnumerable<TransactionState> GetAllTransactionStates();

        /// <summary>
        /// Gets the default transaction state from the database.
        /// </summary>
        /// <returns>the default transaction state</returns>
        TransactionState GetDefaultTransactionState();
    }
}
