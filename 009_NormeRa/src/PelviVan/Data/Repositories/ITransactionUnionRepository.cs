using System;
using System.Collections.Generic;

using Common.UI.ServiceLocator;

using NormeRa.UserManagement;

namespace NormeRa.PelviVan.Data.Repositories
{
    /// <summary>
    /// Include paths on GetById are used only when lazy loading is disabled.
    /// </summary>
    public interface ITransactionUnionRepository : IRepository<TransactionUnion>
    {
        /// <summary>
        /// Gets a transaction union with the given primary key.
        /// </summary>
        /// <param name="id">The primary key of the transaction union.</param>
        /// <param name="includes">Any includes to do, remember these are only used if the context uses eager
        /// loading and disables lazy loading, which is how NormeRa works</param>
        /// <returns>The found transaction union or null.</returns>
        TransactionUnion GetById(Guid id, params string[] includes);

        /// <summary>
        /// Creates a new transaction union without adding it to the database.
        /// </summary>
        /// <param name="messageService">for messaging stuff</param>
        /// <param name="user"> the user who wants to create the transaction union </param>
        /// <param name="name"> the name of the transaction union </param>
        /// <param name="transactions"> transactions of the union </param>
        /// <returns> the created transaction union or null</returns>
        TransactionUnion CreateTransactionUnion(IMessage messageService, IUser user, string name, IEnumerable<Transaction> transactions);
    }
}
