using System;
using System.Collections.Generic;
using System.Linq.Expressions;

using NormeRa.PelviVan.Data.Helpers;

namespace NormeRa.PelviVan.Data.Repositories
{
    /// <summary>
    /// Query options for queries about retrieving ids and transactions
    /// </summary>
    public enum TransactionQueryOptions
    {
        /// <summary>
        /// return single transactions
        /// </summary>
        SingleTransactions,

        /// <summary>
        /// return single and main union transactions
        /// </summary>
        SingleAndMainUnionTransactions,

        /// <summary>
        /// return single and union transactions
        /// </summary>
        SingleAndUnionTransactions,

        /// <summary>
        /// return single and union transactions (the same as SingleAndUnionTransactions)
        /// </summary>
        All = SingleAndUnionTransactions,

        /// <summary>
        /// return single and union transactions, deleted ones included
        /// </summary>
        IncludeDeleted,

        /// <summary>
        /// return single and union transactions with every revision, not only the newest revision
        /// of each transaction number
        /// </summary>
        IncludeHidden
    }

    /// <summary>
    /// Lookups here use the include paths only when lazy loading is disabled. Otherwise the paths
    /// have no effect.
    /// </summary>
    public interface ITransactionRepository : IRepository<Transaction>
    {
        /// <summary>
        /// Gets a transaction with the given primary key.
        /// </summary>
        /// <param name="id">The primary key of the transaction.</param>
        /// <param name="includes">Any includes to do, remember these are only used if the context uses eager
        /// loading and disables lazy loading, which is how NormeRa works</param>
        /// <returns>The found transaction or null.</returns>
        Transaction GetById(Guid id, params string[] includes);

        /// <summary>
        /// Gets all transactions given the restrictions the user has.
        /// </summary>
        /// <param name="options">Options for the query</param>
        /// <param name="ownerUsername">The username of the user to filter by.</param>
        /// <param name="whereFunc">Last where-function, if provided</param>
        /// <returns>The transactions the user may see</returns>
        List<Guid> GetAllTransactionIds(TransactionQueryOptions options, string ownerUsername, Expression<Func<TransactionMetadata, bool>> whereFunc = null);

        /// <summary>
        /// Gets all transactions.
        /// </summary>
        /// <param name="options">Options for the query</param>
        /// <param name="ownerUsername">The username of the user to filter by.</param>
        /// <param name="whereFunc">Last where-function, if provided</param>
        /// <returns>The transactions the user may see</returns>
        List<Transaction> GetAllTransactions(TransactionQueryOptions options, string ownerUsername, Expression<Func<TransactionMetadata, bool>> whereFunc = null);
    }
}
