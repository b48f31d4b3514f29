/*
 * Builds entity graphs in memory, attaches them to a context that never connects, and checks the
 * totals that the row generators and providers compute from them. Each test runs a generator over
 * an attached transaction or union first, then a provider over the same counting database, so the
 * provider prices the rows the generator added. The snapshot, the default structure number, the
 * discounted cabinets group and the 10 % freight row built in the constructor are shared by every
 * transaction a test builds, and xUnit rebuilds them for each test.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Runtime.Caching;
using NormeRa.Pricing;
using NormeRa.Pricing.Database;
using NormeRa.Pricing.ViewModels;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Helpers;
using Xunit;

namespace NormeRa.Tests
{
	/// <summary>
	/// 010's row generators and providers pricing the program's own entities. The entities are
	/// attached to a context as if loaded (no database here): lazy loading is off and the price rows
	/// count as loaded. New rows go through the program's PricingDatabase; saving is only counted.
	/// </summary>
	public class EntityPricingTests
	{
		/// <summary>
		/// Creating and deleting rows goes to the program's PricingDatabase over the same context,
		/// so new rows are tracked there as Added. Both save methods only count, so nothing is
		/// written to the unreachable database.
		/// </summary>
		internal class CountingPricingDatabase : IPricingDatabase
		{
			private readonly PricingDatabase _database;
			public int Saves;

			public CountingPricingDatabase(ISalesDataContext context) { _database = new PricingDatabase(context); }
			public IPriceRowGroup CreatePriceRowGroup() => _database.CreatePriceRowGroup();
			public IPriceRowUnit CreatePriceRowUnit() => _database.CreatePriceRowUnit();
			public IPriceRowAdditional CreatePriceRowAdditional() => _database.CreatePriceRowAdditional();
			public IPythonDatabaseFactory CreatePythonDatabaseFactory() => _database.CreatePythonDatabaseFactory();
			public void DeletePriceRow(IPriceRowBase priceRow) => _database.DeletePriceRow(priceRow);
			public void SaveChanges() => Saves++;
			public void SaveChangesSilent() => Saves++;
		}

		/// <summary>
		/// One snapshot per test instance: every transaction, group, structure number and
		/// additional row below points to it.
		/// </summary>
		private readonly TransactionSettingsSnapshot _snapshot = TransactionSettingsSnapshot.CreateTransactionSettingsSnapshot(Guid.NewGuid(), DateTime.Now);
		private readonly Group _cabinets;

		public EntityPricingTests()
		{
			// The catalogue list that units look up is cached program-wide; here the database has none.
			MemoryCache.Default.Set("FusionCatalogues", new List<FusionCatalogue>(), ObjectCache.InfiniteAbsoluteExpiration);
			var defaultNumber = new StructureNumber { Id = Guid.NewGuid(), Number = NormeRaEntities.DefaultStructureNumber, Name = "Default", TransactionSettingsSnapshotId = _snapshot.Id, TransactionSettingsSnapshot = _snapshot };
			// Every unit built below gets the default structure number, so this setting's
			// IncludedInGroup pricing type applies to all of them.
			defaultNumber.StructureNumberSettings.Add(new StructureNumberSettings { Id = Guid.NewGuid(), StructureNumber_Id = defaultNumber.Id, PricingTypeCode = PricingType.IncludedInGroup.Code });
			// These are the modifiers in the expected totals: 10 % off, then times 1.5, so 100
			// becomes 90 and then 135.
			_cabinets = new Group { Id = Guid.NewGuid(), Name = "Cabinets", Order = 1, TransactionSettingsSnapshotId = _snapshot.Id, TransactionSettingsSnapshot = _snapshot, PriceModifiers = new PriceModifiers { FactoryDiscount1 = 10, SellerMultiplier = 1.5 } };
			// No variable holds this row; its snapshot reference is its only link. It is the 10 %
			// customer-price row that both tests expect, for example 53.75 on a 537.5 room.
			new AdditionalPricingRow { Id = Guid.NewGuid(), Name = "Freight", IsEnabled = true, VatPercent = 24, DefaultPrice = 10, CalculationMode = AdditionalRowCalcMode.Percentage, PercentCalculationBaseHelper = AdditionalRowCalcBase.CustomerPrice, TransactionSettingsSnapshotId = _snapshot.Id, TransactionSettingsSnapshot = _snapshot };
		}

		internal Transaction CreateTransaction(long number, params (string Name, int Qty, double RetailCents, bool InGroup)[] units)
		{
			var transaction = new Transaction { Id = Guid.NewGuid(), Name = "Room " + number, TransactionNumber = number, Vat = 24, TransactionSettingsSnapshot = _snapshot };
			foreach (var u in units)
			{
				// The expected totals read Retail as hundredths, so 10000 prices at 100. Setting
				// Transaction links the unit into the transaction's units, so it needs no other
				// reference.
				var unit = new Unit { Id = Guid.NewGuid(), Name = u.Name, Qty = u.Qty, StructureNumber = NormeRaEntities.DefaultStructureNumber, Price = new UnitPrice { Retail = u.RetailCents }, Transaction = transaction };
				// Grouped units are summed into the Cabinets row, and the rest are flagged for a
				// row of their own, as the worktop's 200 shows.
				if (u.InGroup) unit.PricingGroup = _cabinets;
				else unit.NeedsSeparatePricingRow = true;
			}
			transaction.PriceRows.IsLoaded = true;
			return transaction;
		}

		internal static NormeRaEntities CreateContext()
		{
			// The connection string names no reachable server; the tests use attached entities and
			// counted saves instead.
			NormeRaEntities.Setup("System.Data.SqlClient", "Data Source=nowhere;Initial Catalog=NormeRa");
			var context = NormeRaEntities.GetContext();
			// With lazy loading off, reading a navigation property returns what is attached
			// instead of querying.
			context.ContextOptions.LazyLoadingEnabled = false;
			return context;
		}

		[Fact]
		public void RoomRowProviderPricesGroupsUnitsAndAPercentageRow()
		{
			using (var context = CreateContext())
			{
				var transaction = CreateTransaction(1001, ("Base cabinet", 2, 10000, true), ("Wall cabinet", 1, 5000, true), ("Worktop", 1, 20000, false));
				// Attaching the transaction also brings in its units and the group and snapshot
				// they reference, all as Unchanged.
				context.TransactionSet.Attach(transaction);
				var database = new CountingPricingDatabase(context);
				// The generator runs before the provider so that the provider finds the group,
				// unit and additional rows in transaction.PriceRows.
				new RoomRowGenerator(transaction, database, null, true, false).Generate();

				var provider = new RoomRowProvider(transaction, database);
				provider.ProvideRows();

				// Cabinets: (2 * 100 + 50) less 10 % factory discount, times 1.5 = 337.5; the worktop has its own row.
				Assert.Equal(337.5, provider.PriceRows.OfType<PriceRowMultipleUnits>().Single().Total.Value, 6);
				Assert.Equal(200, provider.PriceRows.OfType<PriceRowUnitViewModel>().Single(o => o.Header == "Worktop").Total.Value, 6);
				// 337.5 for the cabinets plus 200 for the worktop, with the freight row left out.
				Assert.Equal(537.5, provider.GetRoomTotalWithoutAdditionalRows(), 6);
				// 10 % of the 537.5 customer price.
				Assert.Equal(53.75, provider.PriceRows.OfType<PriceRowAdditionalViewModel>().Single().Total.Value, 6);
				// 537.5 + 53.75; the provider also stores this sum as the transaction's cached
				// total.
				Assert.Equal(591.25, provider.GetRoomTotal(), 6);
				Assert.Equal(591.25, transaction.CachedTotal);
				// The generator and the provider together save once.
				Assert.Equal(1, database.Saves);
				// The freight row was created through PricingDatabase, so it is new to the
				// context, unlike the attached entities.
				Assert.Equal(EntityState.Added, transaction.PriceRows.OfType<PriceRowAdditional>().Single().EntityState);
			}
		}

		[Fact]
		public void UnionRowProviderPricesTwoTransactionsWithTheMainTransactionsAdditionalRow()
		{
			using (var context = CreateContext())
			{
				var kitchen = CreateTransaction(1001, ("Base cabinet", 2, 10000, true), ("Wall cabinet", 1, 5000, true), ("Worktop", 1, 20000, false));
				var bathroom = CreateTransaction(1002, ("Mirror cabinet", 1, 8000, true));
				var union = new TransactionUnion { Id = Guid.NewGuid(), Name = "House", DateCreated = DateTime.Now, MainTransaction = kitchen };
				kitchen.TransactionUnion = union;
				bathroom.TransactionUnion = union;
				union.PriceRows.IsLoaded = true;
				// Attaching the union brings in both rooms through their union references, and
				// their units with them.
				context.TransactionUnionSet.Attach(union);
				var database = new CountingPricingDatabase(context);
				new UnionRowGenerator(union, database, null, false).Generate();

				var provider = new UnionRowProvider(union, database);
				provider.ProvideRows();

				Assert.Equal(537.5, provider.GetRoomTotal(kitchen), 6);
				Assert.Equal(108, provider.GetRoomTotal(bathroom), 6); // 80 less 10 %, times 1.5
				Assert.Equal(64.55, provider.GetAdditionalRowsTotal(), 6); // 10 % of both rooms
				// 537.5 + 108 = 645.5 for the rooms, plus 64.55 freight.
				Assert.Equal(710.05, provider.GetUnionTotal(), 6);
				// Exactly one additional row has no transaction: the union's own row, not a copy
				// for each room.
				Assert.Single(union.PriceRows.OfType<PriceRowAdditional>(), o => o.Transaction == null);
			}
		}
	}
}
