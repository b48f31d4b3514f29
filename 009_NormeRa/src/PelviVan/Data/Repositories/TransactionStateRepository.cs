/*
 * Reads transaction states in their Order sequence, fetches the default by its fixed id, and
 * deletes a state only when no transaction uses it.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Linq;

namespace NormeRa.PelviVan.Data.Repositories
{
    internal class TransactionStateRepository : RepositoryBase<TransactionState>, ITransactionStateRepository
    {
        public TransactionStateRepository(ObjectSet<TransactionState> objectSet, ISalesDataContext context)
            : base(objectSet, context)
        {
        }

        public IEnumerable<TransactionState> GetAllTransactionStates()
        {
            return Query.OrderBy(o => o.Order).ToList();
        }

        public TransactionState GetDefaultTransactionState()
        {
            // Single throws if the default id is missing.
            return Query.Single(o => o.Id == TransactionState.DefaultStateId);
        }


        public override void Delete(TransactionState obj)
        {
            if (obj.Transactions.Any())
            {
                throw new InvalidOperationException("Cannot delete transaction state - at least one transaction is still using it!");
            }

            foreach (var report in obj.TransactionStateReports.ToList())
            {
                Context.DeleteObject(report);
            }

            // Change log messages are kept but lose their link to the state being deleted, while
            // reports are deleted outright.
            foreach (var message in obj.TransactionStateChangeLogMessages.ToList())
            {
                message.NewState = null;
            }

            base.Delete(obj);
        }
    }
}
