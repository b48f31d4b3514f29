/*
 * Copies transactions from a source context into an archive context, together with their history,
 * union and price rows. Before copying, earlier archived copies with the same transaction number
 * are flagged deleted. ArchiveWithoutHistory first finds or creates the matching user, snapshot
 * and state in the archive, so clones point at archive objects. Price rows are rebuilt from
 * row-provider view models and turned into archive entities. A source-to-archive transaction map
 * links each row to its cloned transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Utils;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.PelviVan;
using NormeRa.PelviVan.Data.Repositories;
using System.Data.SqlClient;
using System.Data;
using Tomers.WPF.Localization;
using NormeRa.Pricing;
using NormeRa.Pricing.Database;
using NormeRa.Pricing.ViewModels;
using System.Linq.Expressions;
using System.Data.Common;
using System.Transactions;

namespace NormeRa.PelviVan.Data.Helpers
{
	/// <summary>
	/// Archives transactions.
	/// </summary>
	public class TransactionArchiver
	{
		/// <summary>
		/// Read side: history lookups and clone sources come from here.
		/// </summary>
		private ISalesDataContext _contextFrom;
		/// <summary>
		/// Archive side: every clone, lookup entity and deletion flag goes here, and it is saved
		/// after each step.
		/// </summary>
		private ISalesDataContext _contextTo;

		/// <summary>
		/// Initializes a new instance of the <see cref="TransactionArchiver"/> class.
		/// </summary>
		/// <param name="from">From context.</param>
		/// <param name="to">To context.</param>
		public TransactionArchiver(ISalesDataContext from, ISalesDataContext to)
		{
			_contextFrom = from;
			_contextTo = to;
		}

		/// <summary>
		/// Archives specified transaction union.
		/// </summary>
		/// <param name="transactionUnion">The transaction union.</param>
		public void Archive(TransactionUnion transactionUnion)
		{
			// Earlier archived copies under the main transaction's number are flagged deleted
			// first, so only the new copy stays active.
			this.DeleteWithNumber(transactionUnion.MainTransaction.TransactionNumber);

			// Links each source child to its archived clone. ClonePriceRows uses it to point union
			// price rows at the clones.
			Dictionary<Transaction, Transaction> map = new Dictionary<Transaction, Transaction>();
			Transaction newMainTransaction = null;

			var newTransactions = new List<Transaction>();
			foreach(var transaction in transactionUnion.CalculatedChildren)
			{
				// Passes false, so no deletion by each child's own number happens here.
				var result = this.Archive(transaction, false);
				if(result == null)
				{
					// something got wrong... continue
				}
				else
				{
					// A null result gets no map entry and no place in the new union.
					newTransactions.Add(result);

					map.Add(transaction, result);
					// Saves after each child, so every clone is persisted before the next child is
					// archived.
					_contextTo.SaveChangesSilent();

					// check if current archived transaction is main one in union
					if(transactionUnion.MainTransaction == transaction)
					{
						// If the main transaction is missing from CalculatedChildren,
						// newMainTransaction stays null and the new union has no main transaction.
						newMainTransaction = result;
					}
				}
			}

			// clone transaction union:
			var newUnion = transactionUnion.ArchiveClone();
			_contextTo.AddObject(newUnion);

			// set up union
			foreach(var newTransaction in newTransactions.OrderBy(o => o.Order))
			{
				// Transactions are attached in ascending Order.
				newUnion.PrivateAddTransaction(newTransaction, false, false);
			}

			// ForceMainTransaction property here since AddTransaction might not set it properly.
			newUnion.MainTransaction = newMainTransaction;
			var db = new PricingDatabase(_contextTo);
			// Rows come from the source union, but new row objects are created through a
			// PricingDatabase over the archive context.
			var unionRowProvider = new UnionRowProvider(transactionUnion, db);
			unionRowProvider.ThrowExceptions = true;
			unionRowProvider.ProvideRows();
			// displayError is false: a row whose room has no mapping gets no transaction instead
			// of causing an exception.
			ClonePriceRows(unionRowProvider, newUnion, map, false);

			_contextTo.SaveChangesSilent();
		}

		/// <summary>
		/// Archives specified transaction.
		/// </summary>
		/// <param name="transaction">The transaction.</param>
		/// <returns>Archived transaction.</returns>
		public Transaction Archive(Transaction transaction, Boolean checkExisting)
		{
			if(checkExisting)
			{
				// With checkExisting true, earlier archived copies of this number are flagged
				// deleted before copying.
				this.DeleteWithNumber(transaction.TransactionNumber);
			}

			StopwatchHelper.StartNew("Archive transaction without history".FormatEx(transaction.Id));
			// History is materialized first. Each history entry is archived as its own transaction
			// before the current one, and its returned clone is not kept.
			var history = transaction.GetHistory(_contextFrom).ToList();
			foreach(var historyTransaction in history)
			{
				this.ArchiveWithoutHistory(historyTransaction);
			}

			var result = this.ArchiveWithoutHistory(transaction);

			_contextTo.SaveChangesSilent();

			return result;
		}

		/// <summary>
		/// Deletes transactions with specified transaction number.
		/// </summary>
		/// <param name="transactionNumber">The transaction number.</param>
		private void DeleteWithNumber(Int64 transactionNumber)
		{
			// Filters to the one number and keeps only the newest entry by DateAdded. Example: two
			// archived copies of number 1001 yield only the later one.
			var existingTransactions = _contextTo.TransactionRepository
				.GetAllTransactions(TransactionQueryOptions.SingleAndUnionTransactions, null, x => x.TransactionNumber == transactionNumber)
				.GroupBy(x => x.TransactionNumber)
				.ToDictionary(x => x.Key, x => x.OrderByDescending(y => y.DateAdded))
				.Select(x => x.Value.First())
				.ToList();

			var transactionUnions = new List<TransactionUnion>();
			foreach(var existingTransaction in existingTransactions)
			{
				// A transaction in a union is handled with the whole union below; only a
				// standalone transaction is marked deleted directly, together with its history.
				if(existingTransaction.TransactionUnion != null && !transactionUnions.Any(x => x.Id == existingTransaction.TransactionUnion.Id))
				{
					transactionUnions.Add(existingTransaction.TransactionUnion);
				}
				else
				{
					existingTransaction.IsDeleted = true;
					foreach(var transaction in existingTransaction.GetHistory(_contextTo))
						transaction.IsDeleted = true;
				}
			}

			// For each union, every member and each member's history is gathered, duplicates are
			// dropped, and all are flagged deleted. The rows are flagged, not removed.
			foreach(var transactionUnion in transactionUnions)
			{
				var transactions = new List<Transaction>();
				foreach(var transaction in transactionUnion.GetAllTransactions().ToArray())
				{
					transactions.Add(transaction);
					transactions.AddRange(transaction.GetHistory(_contextTo));
				}
				transactions = transactions.Distinct().ToList();

				foreach(var transaction in transactions)
				{
					transaction.IsDeleted = true;
				}
			}

			_contextTo.SaveChangesSilent();
		}

		/// <summary>
		/// Archives specified transaction without history.
		/// </summary>
		/// <param name="transaction">The transaction.</param>
		/// <returns>Transaction.</returns>
		internal Transaction ArchiveWithoutHistory(Transaction transaction)
		{
			// Note: We need to check if creation of user is not in transaction cloning below, otherwise a new user might be created - wrapping with ObjectContext attribute also didn't work.
			var user = this.FindOrCreateUser(transaction.Owner);
			// All archived transactions share one snapshot: the first one found, otherwise a new
			// one.
			var snap = this.FindOrCreateGlobalSnapshot();
			var state = this.FindOrCreateTransactionState(transaction.State);

			// The lookups run before cloning, so the clone references archive-side user, snapshot
			// and state.
			var newTransaction = transaction.ArchiveClone(user, snap, state, _contextFrom, _contextTo);
			_contextTo.AddObject(newTransaction);

			var db = new PricingDatabase(_contextTo);
			RoomRowProvider roomRowProvider = null;
			// Only standalone transactions build rows here. Rows of union members are cloned by
			// Archive(TransactionUnion) through the union provider.
			if(transaction.TransactionUnion == null)
			{
				roomRowProvider = new RoomRowProvider(transaction, db);
				roomRowProvider.ThrowExceptions = true;
				roomRowProvider.ProvideRows();
			}

			if(roomRowProvider != null)
			{
				// The map holds just this transaction, and displayError is true, so a row pointing
				// at any other room throws.
				var lines = ClonePriceRows(roomRowProvider, null, new Dictionary<Transaction, Transaction>() { { transaction, newTransaction } }, true);
				// Flattened so that every nested row, not only top-level ones, is added to
				// PriceRows.
				foreach(var line in HierarchyHelper.FlattenMany(lines, o => o.Children).ToList())
				{
					newTransaction.PriceRows.Add(line);
				}
			}

			return newTransaction;
		}

		/// <summary>
		/// Finds or creates global archive user group.
		/// </summary>
		/// <returns></returns>
		private UserGroup FindOrCreateGlobalArchiveUserGroup()
		{
			// The group is found by its fixed name and created only when absent.
			var ug = _contextTo.GetQuery<UserGroup>().FirstOrDefault(o => o.Name == "ArchiveDbUserGroup");
			if(ug != null) return ug;

			ug = new UserGroup() { Id = Guid.NewGuid(), Name = "ArchiveDbUserGroup" };
			_contextTo.AddObject(ug);
			return ug;
		}

		/// <summary>
		/// Finds or creates archive user with the username of specified user.
		/// </summary>
		/// <param name="sourceUser">The source user.</param>
		/// <returns></returns>
		private User FindOrCreateUser(User sourceUser)
		{
			// Users are matched by Username. A new archive user is cloned into the shared archive
			// group.
			var user = _contextTo.GetQuery<User>().FirstOrDefault(o => o.Username == sourceUser.Username);
			if(user != null) return user;

			user = sourceUser.ArchiveClone(this.FindOrCreateGlobalArchiveUserGroup());

			_contextTo.AddObject(user);
			return user;
		}

		/// <summary>
		/// Finds or creates global price row archive snapshot.
		/// </summary>
		/// <returns></returns>
		private TransactionSettingsSnapshot FindOrCreateGlobalSnapshot()
		{
			// Any existing snapshot is reused, whatever its date.
			var snap = _contextTo.GetQuery<TransactionSettingsSnapshot>().FirstOrDefault();
			if(snap != null) return snap;

			snap = TransactionSettingsSnapshot.CreateTransactionSettingsSnapshot(Guid.NewGuid(), DateTime.Now);
			_contextTo.AddObject(snap);
			return snap;
		}

		/// <summary>
		/// Finds or creates price row archive transaction state with same name as specified transaction state.
		/// </summary>
		/// <returns></returns>
		private TransactionState FindOrCreateTransactionState(TransactionState sourceTransactionState)
		{
			// States are matched by Name. An unknown name is cloned into the archive.
			TransactionState transactionState = _contextTo.GetQuery<TransactionState>().FirstOrDefault(o => o.Name == sourceTransactionState.Name);
			if(transactionState != null) return transactionState;

			transactionState = sourceTransactionState.ArchiveClone();
			_contextTo.AddObject(transactionState);
			return transactionState;
		}

		internal IEnumerable<PriceRowBasic> ClonePriceRows(IRowProvider rowProvider, TransactionUnion dstUnion, Dictionary<Transaction, Transaction> srcToDstTransactionMap, Boolean displayError)
		{
			// Rows are provided only if the provider has none yet.
			if(rowProvider.PriceRows == null) rowProvider.ProvideRows();
			var retList = new List<PriceRowBasic>();
			// Top-level rows are those with no parent or with an empty-row parent. Their children
			// are handled recursively.
			foreach(var row in rowProvider.PriceRows.Where(o => o.Parent == null || o.Parent.GetType() == typeof(PriceRowEmptyViewModel)))
			{
				var newRow = PriceRowViewModelToArchivePriceRow(rowProvider, row, srcToDstTransactionMap, displayError);
				if(newRow != null)
				{
					// dstUnion is null for standalone transactions.
					newRow.TransactionUnion = dstUnion; // union

					var trans = row.Room as Transaction; // room
					if(row.Room != null && trans != null)
					{
						if(srcToDstTransactionMap.ContainsKey(trans))
						{
							newRow.Transaction = srcToDstTransactionMap[trans];
						}
						else
						{
							if(displayError)
							{
								// Throws only when displayError is set. Otherwise the row is kept
								// without a transaction.
								throw new InvalidOperationException("srcToDstTransactionMap does not contain mapping for transaction {0} / {1}".FormatEx(trans.TransactionNumber, trans.Id));
							}
							else
							{
								// we do not need to display error
							}
						}
					}

					retList.Add(newRow);
				}
			}
			return retList;
		}

		/// <summary>
		/// Returns the archived clone for the row's room. It returns null when the room is not a
		/// Transaction, or when the room is unmapped and displayError is false.
		/// </summary>
		internal static Transaction GetTransaction(PriceRowViewModel row, Dictionary<Transaction, Transaction> srcToDstTransactionMap, Boolean displayError)
		{
			var trans = row.Room as Transaction; // room
			if(row.Room != null && trans != null)
			{
				if(srcToDstTransactionMap.ContainsKey(trans))
				{
					return srcToDstTransactionMap[trans];
				}
				else
				{
					if(displayError)
					{
						throw new InvalidOperationException("srcToDstTransactionMap does not contain mapping for transaction {0} / {1}".FormatEx(trans.TransactionNumber, trans.Id));
					}
					else
					{
						// we do not need to display error
					}
				}
			}
			return null;
		}

		internal static PriceRowBasic PriceRowViewModelToArchivePriceRow(IRowProvider rowProvider, PriceRowViewModel row, Dictionary<Transaction, Transaction> srcToDstTransactionMap, Boolean displayError)
		{
			// If this row yields null, its whole subtree is dropped.
			var newRow = PrivatePriceRowViewModelToArchivePriceRowWithoutChildren(rowProvider, row, srcToDstTransactionMap, displayError);
			if(newRow == null) return null;

			if(rowProvider.PriceRows == null) rowProvider.ProvideRows();
			// Children are the rows whose Parent is this row. Null results, such as empty or total
			// rows, are skipped.
			foreach(var childRow in rowProvider.PriceRows.Where(o => o.Parent == row))
			{
				var newChildRow = PriceRowViewModelToArchivePriceRow(rowProvider, childRow, srcToDstTransactionMap, displayError);
				if(newChildRow != null)
				{
					newRow.Children.Add(newChildRow);
				}
			}

			return newRow;
		}

		private static PriceRowBasic PrivatePriceRowViewModelToArchivePriceRowWithoutChildren(IRowProvider rowProvider, PriceRowViewModel row, Dictionary<Transaction, Transaction> srcToDstTransactionMap, Boolean displayError)
		{
			// Empty and total rows are display-only and produce no archive row.
			if(row is PriceRowEmptyViewModel) return null; // ignore

			if(row is PriceRowTotalViewModel) return null; // ignore

			var additionalRow = row as PriceRowAdditionalViewModel; // additional row
			if(additionalRow != null)
			{
				var priceRowAdditional = additionalRow.PriceRowAdditional as PriceRowAdditional;
				if(priceRowAdditional == null) throw new InvalidOperationException("PriceRowAdditionalViewModel is not PriceRowAdditional!");

				// Additional and group clones get no transaction here.
				return priceRowAdditional.ArchiveClone(null, null, rowProvider, null, null);
			}

			var groupRow = row as PriceRowGroupViewModel;
			if(groupRow != null)
			{
				var priceRowGroup = groupRow.GroupPriceRow as PriceRowWithGroup;
				if(priceRowGroup == null) throw new InvalidOperationException("PriceRowGroupViewModel is not PriceRowWithGroup!");

				return priceRowGroup.ArchiveClone(null, null, rowProvider, null, null);
			}

			// Checked before the unit-row case, so a row matching both types is collapsed rather
			// than cloned.
			var mulUnitsRow = row as PriceRowMultipleUnits;
			if(mulUnitsRow != null)
			{
				var tran = GetTransaction(row, srcToDstTransactionMap, displayError);
				// An unmapped room drops the row.
				if(tran == null) return null;

				// Pricing row should actually allow us to take with row, filtered by description and number of units, and return selected row...

				var newRow = new PriceRowStandard()
				{
					Id = Guid.NewGuid(),
					Header = mulUnitsRow.Header,
					Comment = mulUnitsRow.Comment,
					Amount = 1,
					OnePiecePrice = mulUnitsRow.FusionTotal,
					PriceModifiers = new PriceModifiers()
					{
						BuyingTerm1 = mulUnitsRow.BuyingTerm1,
						BuyingTerm2 = mulUnitsRow.BuyingTerm2,
						FactoryDiscount1 = mulUnitsRow.FactoryDiscount1,
						FactoryDiscount2 = mulUnitsRow.FactoryDiscount2,
						FactoryDiscount3 = mulUnitsRow.FactoryDiscount3,
						SellerMultiplier = mulUnitsRow.SellerMultiplier,
					},
					Discount = mulUnitsRow.CustomerDiscount,
					CargoUnits = mulUnitsRow.CargoUnitTotal,
					InstallUnits = mulUnitsRow.InstallUnitTotal,
					ManufacturingUnits = mulUnitsRow.ManufacturingUnitTotal,
					IsAdjustable = false,
					IsAutoGenerated = true,
					Transaction = tran,
					Vat = tran.Vat,
				};

				// The units collapse into one standard row with Amount 1 and OnePiecePrice equal
				// to FusionTotal. Example: FusionTotal 250 gives one piece at 250. Vat is taken
				// from the archive transaction.
				return newRow;
			}

			var unitRow = row as PriceRowUnitViewModel;
			if(unitRow != null)
			{
				// tran may be null here. Unlike the multi-unit case, the row is still cloned.
				var tran = GetTransaction(row, srcToDstTransactionMap, displayError);

				var priceRowUnit = unitRow.UnitPriceRow as PriceRowStandard;
				if(priceRowUnit == null) throw new InvalidOperationException("PriceRowUnitViewModel is not PriceRowStandard!");

				return priceRowUnit.ArchiveClone(null, tran, rowProvider, null, null);
			}

			// Any other view model type throws.
			throw new InvalidOperationException("Unknown price row view model type: {0}".FormatEx(row.GetType().Name));
		}
	}
}
