using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Linq;
using Common.UI.ServiceLocator;
using NormeRa.UserManagement;

namespace NormeRa.PelviVan.Data.Repositories
{
	internal class TransactionUnionRepository : RepositoryBase<TransactionUnion>, ITransactionUnionRepository
	{
		public TransactionUnionRepository(ObjectSet<TransactionUnion> objectSet, ISalesDataContext context)
			: base(objectSet, context)
		{

		}

		public TransactionUnion GetById(Guid id, params string[] includes)
		{
			return Query.Include(includes).SingleOrDefault(o => o.Id == id);
		}

		public TransactionUnion CreateTransactionUnion(IMessage messageService, IUser user, string name, IEnumerable<Transaction> transactions)
		{
			// The input is materialised once so the loop and the later number list both read the
			// same transactions, even if the caller passes a lazy sequence.
			var transactionsCopy = transactions.ToList();
			var union = Context.CreateObject<TransactionUnion>();
			union.Id = Guid.NewGuid();
			union.DateCreated = DateTime.Now;

			// ToList takes a snapshot of the price rows; they are deleted only after every
			// transaction was added, so the collections are not changed during the loop.
			var priceRowsToDelete = transactionsCopy.SelectMany(o => o.PriceRows).ToList();

			foreach (var transaction in transactionsCopy)
			{
				try
				{
					union.PrivateAddTransaction(transaction, false, true);
				}
				catch (Exception ex)
				{
					// On failure the dialog is shown and null returned; nothing is saved, and
					// no price rows have been marked for deletion yet.
					messageService.ShowDialog(ex);
					return null;
				}
			}

			foreach (var pr in priceRowsToDelete)
				Context.DeleteObject(pr);

			// First throws if no child was added, so an empty transaction list fails here.
			union.MainTransaction = union.CalculatedChildren.First();
			union.Name = name;

			union.CreateRowProvider(Context, user).RegenerateRowsCommand.Execute(null);
			var transactionsNumbers = transactionsCopy.Select(o => o.TransactionNumber);
			union.AddTransactionCreatedMessage(transactionsNumbers);

			// Single save point: the union, its regenerated rows and the deleted price rows are
			// all committed together.
			Context.SaveChanges();
			return union;
		}
	}
}
