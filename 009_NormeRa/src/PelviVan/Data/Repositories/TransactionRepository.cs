/*
 * Lists transaction ids and transactions under a query option, an optional owner and an optional
 * caller filter. GetAllTransactionIds loads light metadata for every transaction and marks which
 * ones are the main transaction of their union. It then narrows them to the newest revision per
 * number and applies the caller's filter, the deleted filter, the owner and the option.
 * GetAllTransactions runs that id pass first and then fetches the full entities for those ids.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Linq.Expressions;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data.Helpers;


namespace NormeRa.PelviVan.Data.Repositories
{
    internal class TransactionRepository : RepositoryBase<Transaction>, ITransactionRepository
    {
        public TransactionRepository(IObjectSet<Transaction> objectSet, ISalesDataContext context)
            : base(objectSet, context)
        {
        }

        public Transaction GetById(Guid id, params string[] includes)
        {
            // SingleOrDefault gives null when no row has the id and throws if more than one does.
            return Query.Include(includes).SingleOrDefault(o => o.Id == id);
        }

        public List<Guid> GetAllTransactionIds(TransactionQueryOptions options, string ownerUsername, Expression<Func<TransactionMetadata, bool>> whereFunc = null)
        {
            StopwatchHelper.StartNew("TIMER", StopwatchHelper.PrintDestination.Log, "+++>");

            // Without a filter every revision passes, so the predicate can be compiled
            // unconditionally below.
            if (whereFunc == null){ whereFunc = transaction => true; }

            // Only the listed scalar columns are projected and loaded into memory. The flagging
            // and grouping below run on that list, not in the store.
            var metaTransactions = Query.Select(
                o => new TransactionMetadata
                {
                    Id = o.Id,
                    TransactionNumber = o.TransactionNumber,
                    DateAdded = o.DateAdded,
                    OwnerUsername = o.Owner == null? null : o.Owner.Username,
                    IsDeleted = o.IsDeleted,
                    TransactionUnionId = o.TransactionUnion == null ? null : (Guid?)o.TransactionUnion.Id,
                    FusionId = o.FusionId,
                    Status = o.Status
                }).ToList();

            var transactionUnions = Context.GetQuery<TransactionUnion>()
                .Select(o => new {
                    TransactionUnionId = o.Id,
                    MainTransactionId = o.MainTransaction.Id
                }).ToList();

            // metaTransactions - flag isMainInTransactionUnion, ktery naznacuje jestli transakce je master v nejake unii
            foreach (var mainTransactionUnion in transactionUnions)
            {
                // A transaction is flagged only when both its own union id and its id match the
                // union's main transaction.
                var mainTransaction = metaTransactions.FirstOrDefault(o => o.TransactionUnionId == mainTransactionUnion.TransactionUnionId && o.Id == mainTransactionUnion.MainTransactionId);
                if (mainTransaction != null)
                {
                    mainTransaction.IsMainInTransactionUnion = true;
                }
            }


            // Keeps only the newest revision per transaction number, chosen by DateAdded among the
            // rows not deleted (unless IncludeDeleted), before the caller's filter. So a number
            // archived again lists its current copy, not the earlier copy it replaced.
            // IncludeHidden keeps the older revisions too.
            var revisions = options == TransactionQueryOptions.IncludeHidden
                ? metaTransactions
                : metaTransactions.Where(o => options == TransactionQueryOptions.IncludeDeleted || !o.IsDeleted)
                    .GroupBy(o => o.TransactionNumber).Select
                        (o => o.OrderByDescending(o2 => o2.DateAdded).FirstOrDefault())
                    .ToList();
            // The deleted check at the end of this chain also applies under IncludeHidden, so that
            // option keeps older revisions but still drops deleted rows. Only IncludeDeleted keeps
            // them.
            var ids = revisions
                .Where(whereFunc.Compile())
                .Select(
                    o => new
                    {

                        o.Id,
                        o.IsDeleted,
                        Username = o.OwnerUsername,
                        o.TransactionUnionId,
                        o.IsMainInTransactionUnion
                    })
                    .Where(o => options == TransactionQueryOptions.IncludeDeleted || !o.IsDeleted);

            // An empty or whitespace owner name means no owner filtering.
            if (!string.IsNullOrWhiteSpace(ownerUsername))
            {
                ids = ids.Where(o => o.Username == ownerUsername);
            }


            // SingleTransactions keeps rows outside any union. SingleAndMainUnionTransactions also
            // keeps union members flagged as main, so a union of three transactions contributes
            // only its main one. The other listed options keep every remaining row, and an
            // unlisted value throws.
            switch (options)
            {
                case TransactionQueryOptions.SingleTransactions:
                    return ids.Where(o => o.TransactionUnionId == null).Select(o => o.Id).ToList();
                case TransactionQueryOptions.SingleAndUnionTransactions:
                case TransactionQueryOptions.IncludeDeleted:
                case TransactionQueryOptions.IncludeHidden:
                    return ids.Select(o => o.Id).ToList();
                case TransactionQueryOptions.SingleAndMainUnionTransactions:
                    return ids.Where(o => o.TransactionUnionId == null || o.IsMainInTransactionUnion).Select(o => o.Id).ToList();
                default:
                    throw new InvalidOperationException("Unknown transaction query option");
            }

        }

        public List<Transaction> GetAllTransactions(TransactionQueryOptions options, string ownerUsername, Expression<Func<TransactionMetadata, bool>> whereFunc = null)
        {
            var ids = GetAllTransactionIds(options, ownerUsername, whereFunc);

            // The query provider turns the id list into a membership test in the store query, so
            // only the chosen transactions are loaded in full.
            return Query.Where(o => ids.Contains(o.Id)).ToList();
        }
    }
}
