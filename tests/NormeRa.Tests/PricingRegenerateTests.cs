using System;
using System.Linq;
using System.Reflection;
using NormeRa.Pricing;
using NormeRa.Pricing.Database;
using NormeRa.Pricing.ViewModels;
using NormeRa.PelviVan.Data;
using NormeRa.UserManagement;
using NormeRa.ViewModels.OrderSettings.TransactionUnionEditor;
using Xunit;
using ZALRIRO.Common.Utils;

namespace NormeRa.Tests
{
	/// <summary>
	/// 010's Regenerate and union pricing on orders built from the entities in memory (see
	/// EntityPricingTests): typed totals and modifiers surviving Regenerate, unit totals, group
	/// scripts, the union's Fusion check and a read-only union's pricing tab. The providers'
	/// commands build WPF buttons, so their handlers are called by name.
	/// </summary>
	public class PricingRegenerateTests
	{
		private readonly EntityPricingTests _orders = new EntityPricingTests();

		private static void Regenerate(object provider) =>
			provider.GetType().GetMethod("RegenerateRowsCommandExecuted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(provider, new object[] { null });

		private Transaction Kitchen()
		{
			var kitchen = _orders.CreateTransaction(1001, ("Base cabinet", 2, 10000, true), ("Wall cabinet", 1, 5000, true), ("Worktop", 1, 20000, false));
			kitchen.Customer = Customer.CreateCustomer(); // scripts are handed the postal code
			return kitchen;
		}

		/// <summary>Union "House" of the two orders, the first its main order, attached to the context.</summary>
		internal static TransactionUnion Union(NormeRaEntities context, Transaction main, Transaction other)
		{
			var union = new TransactionUnion { Id = Guid.NewGuid(), Name = "House", DateCreated = DateTime.Now, MainTransaction = main };
			main.TransactionUnion = union;
			other.TransactionUnion = union;
			union.PriceRows.IsLoaded = true;
			context.TransactionUnionSet.Attach(union);
			return union;
		}

		private static AdditionalPricingRow AddSettingsRow(Transaction room, string name, AdditionalRowCalcMode mode, double price, string script = null) =>
			new AdditionalPricingRow { Id = Guid.NewGuid(), Name = name, IsEnabled = true, VatPercent = 24, DefaultPrice = price, CalculationMode = mode, PythonScript = script, TransactionSettingsSnapshotId = room.TransactionSettingsSnapshot.Id, TransactionSettingsSnapshot = room.TransactionSettingsSnapshot };

		private static PriceRowAdditionalViewModel Row(IRowProvider provider, string header) =>
			provider.PriceRows.OfType<PriceRowAdditionalViewModel>().Single(o => o.Header == header);

		// A typed total on the union's own additional row (Freight, 10 % = 64.55) survives Regenerate.
		[Fact]
		public void UnionRegenerateKeepsATypedTotalOnTheUnionsAdditionalRow()
		{
			using (var context = EntityPricingTests.CreateContext())
			{
				var kitchen = Kitchen();
				var union = Union(context, kitchen, _orders.CreateTransaction(1002, ("Mirror cabinet", 1, 8000, true)));
				var database = new EntityPricingTests.CountingPricingDatabase(context);
				new UnionRowGenerator(union, database, null, false).Generate();
				var provider = new UnionRowProvider(union, database);
				provider.ProvideRows();

				Row(provider, "Freight").Total = 100;
				Regenerate(provider);

				Assert.Equal(100, Row(provider, "Freight").Total.Value, 6);
				Assert.Equal(537.5 + 108 + 100, provider.GetUnionTotal(), 6);
			}
		}

		// A hand-added additional row ("Crane" 100 typed to 120) keeps its total and VAT on
		// Regenerate, in a room and in a union.
		[Fact]
		public void RegenerateKeepsAHandAddedRowsTypedTotalAndVat()
		{
			using (var context = EntityPricingTests.CreateContext())
			{
				var kitchen = Kitchen();
				var union = Union(context, _orders.CreateTransaction(1002, ("Mirror cabinet", 1, 8000, true)), _orders.CreateTransaction(1003, ("Drawer", 1, 4000, true)));
				context.TransactionSet.Attach(kitchen);
				var database = new EntityPricingTests.CountingPricingDatabase(context);
				new RoomRowGenerator(kitchen, database, null, true, false).Generate();
				new UnionRowGenerator(union, database, null, false).Generate();
				var room = new RoomRowProvider(kitchen, database);
				var unionProvider = new UnionRowProvider(union, database);

				foreach (IRowProvider provider in new IRowProvider[] { room, unionProvider })
				{
					provider.ProvideRows();
					provider.AddAdditionalRow("Crane", 100);
					Row(provider, "Crane").Total = 120;
					Regenerate(provider);

					var crane = Row(provider, "Crane");
					Assert.Equal(120, crane.Total.Value, 6);
					Assert.Equal(24, crane.PriceRowAdditional.Vat);
					Assert.Equal(120 * 24 / 124.0, crane.VatAmount.Value, 6);
				}
			}
		}

		// A row added by hand under a group of a union is no Fusion-price difference.
		[Fact]
		public void UnionGivesNoFusionWarningForARowAddedByHand()
		{
			using (var context = EntityPricingTests.CreateContext())
			{
				var union = Union(context, Kitchen(), _orders.CreateTransaction(1002, ("Mirror cabinet", 1, 8000, true)));
				var database = new EntityPricingTests.CountingPricingDatabase(context);
				new UnionRowGenerator(union, database, null, false).Generate();
				var provider = new UnionRowProvider(union, database);
				provider.ProvideRows();
				Assert.Empty(provider.Warnings);

				provider.ActiveItem = provider.PriceRows.OfType<PriceRowGroupViewModel>().First(o => o.Header == "Cabinets");
				provider.AddRow("Extra panel", 100);
				provider.ValidatePricing();

				Assert.Empty(provider.Warnings);
			}
		}

		// A union's pricing tab opened read-only (archive) gives a read-only row provider.
		[Fact]
		public void UnionPricingTabOpenedReadOnlyIsReadOnly()
		{
			Services.OverrideSingleton(Answering<IPublicSettings>.Create(call => null));
			Services.OverrideSingleton(Answering<ILoginService>.Create(call => call.MethodName == "get_LoggedInUser" ? new User() : null));
			Services.OverrideSingleton(Answering<Common.UI.ServiceLocator.IMessage>.Create(call => null));
			using (var context = EntityPricingTests.CreateContext())
			{
				var union = Union(context, Kitchen(), _orders.CreateTransaction(1002, ("Mirror cabinet", 1, 8000, true)));
				var database = new EntityPricingTests.CountingPricingDatabase(context);
				new UnionRowGenerator(union, database, null, false).Generate();
				// Priced once with saves counted, so the tab's own pricing finds the totals cached.
				new UnionRowProvider(union, database).ProvideRows();

				var tab = new TransactionUnionPricingViewModel(union, context, true);
				typeof(TransactionUnionPricingViewModel).GetMethod("CreateUnionRowProvider", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tab, null);

				Assert.True(tab.RowProvider.IsReadOnly);
			}
		}

		// A new additional row (Crane) and a new ungrouped unit (Worktop 310) take no stored
		// modifier of the other kind on Regenerate.
		[Fact]
		public void RegenerateGivesNewRowsNoModifierOfAnotherKind()
		{
			using (var context = EntityPricingTests.CreateContext())
			{
				var kitchen = Kitchen();
				var bathroom = _orders.CreateTransaction(1002, ("Mirror cabinet", 1, 8000, true));
				context.TransactionSet.Attach(kitchen);
				context.TransactionSet.Attach(bathroom);
				var database = new EntityPricingTests.CountingPricingDatabase(context);
				new RoomRowGenerator(kitchen, database, null, true, false).Generate();
				new RoomRowGenerator(bathroom, database, null, true, false).Generate();

				AddSettingsRow(kitchen, "Crane", AdditionalRowCalcMode.Absolute, 80);
				// The new unit is attached as if loaded, then put into the bathroom.
				var worktop = new Unit { Id = Guid.NewGuid(), Name = "Worktop", Qty = 1, StructureNumber = NormeRaEntities.DefaultStructureNumber, Price = new UnitPrice { Retail = 31000 }, NeedsSeparatePricingRow = true };
				context.UnitSet.Attach(worktop);
				worktop.Transaction = bathroom;
				var kitchenProvider = new RoomRowProvider(kitchen, database);
				var bathroomProvider = new RoomRowProvider(bathroom, database);
				Regenerate(kitchenProvider);
				Regenerate(bathroomProvider);

				Assert.Equal(80, Row(kitchenProvider, "Crane").Total.Value, 6);
				Assert.Equal(591.25 + 80, kitchenProvider.GetRoomTotal(), 6);
				Assert.Equal(310, bathroomProvider.PriceRows.OfType<PriceRowUnitViewModel>().Single(o => o.Header == "Worktop").Total.Value, 6);
			}
		}

		// A new Subtotal 1 spread over the adjustable Worktop (200 to 300) keeps the change typed on
		// Freight (60 for 53.75) rather than resetting it.
		[Fact]
		public void SubtotalSpreadKeepsATypedPercentageRow()
		{
			using (var context = EntityPricingTests.CreateContext())
			{
				var kitchen = Kitchen();
				context.TransactionSet.Attach(kitchen);
				var database = new EntityPricingTests.CountingPricingDatabase(context);
				new RoomRowGenerator(kitchen, database, null, true, false).Generate();
				var provider = new RoomRowProvider(kitchen, database);
				provider.ProvideRows();
				Row(provider, "Freight").Total = 60;
				var worktop = provider.PriceRows.OfType<PriceRowUnitViewModel>().Single(o => o.Header == "Worktop");
				worktop.IsAdjustable = true;

				provider.PriceRows.OfType<PriceRowTotalViewModel>().First().Total = 637.5;

				Assert.Equal(300, worktop.Total.Value, 6);
				Assert.Equal(60 / 53.75, Row(provider, "Freight").PriceRowAdditional.UserModifier, 6);
			}
		}

		// Cargo, install and manufacturing unit totals count the quantity (3 x 2 cargo units = 6;
		// 2 cabinets x 1.5 = 3 in the Cabinets group).
		[Fact]
		public void UnitTotalsCountTheQuantity()
		{
			using (var context = EntityPricingTests.CreateContext())
			{
				var room = _orders.CreateTransaction(1001, ("Base cabinet", 2, 10000, true), ("Crate", 3, 5000, false));
				room.Customer = Customer.CreateCustomer();
				var crate = room.Unit.Single(o => o.Name == "Crate");
				crate.CargoUnits = 2;
				crate.InstallUnits = 1;
				crate.ManufacturingUnits = 4;
				room.Unit.Single(o => o.Name == "Base cabinet").CargoUnits = 1.5;
				AddSettingsRow(room, "Freight by cargo", AdditionalRowCalcMode.Python, 0, "cargoUnitsTotal*10");
				context.TransactionSet.Attach(room);
				var database = new EntityPricingTests.CountingPricingDatabase(context);
				new RoomRowGenerator(room, database, null, true, false).Generate();
				var provider = new RoomRowProvider(room, database) { ThrowExceptions = true };
				provider.ProvideRows();

				var crateRow = provider.PriceRows.OfType<PriceRowUnitViewModel>().Single(o => o.Header == "Crate");
				Assert.Equal(new double?[] { 6, 3, 12 }, new[] { crateRow.CargoUnitTotal, crateRow.InstallUnitTotal, crateRow.ManufacturingUnitTotal });
				Assert.Equal(3, provider.GetPythonGroupCargoUnitsTotal("Cabinets"), 6);
				Assert.Equal(90, Row(provider, "Freight by cargo").Total.Value, 6);
			}
		}

		// A script on the Ungrouped total (Worktop 200) prices in a room and in a union.
		[Fact]
		public void ScriptReadsTheUngroupedGroupsTotal()
		{
			using (var context = EntityPricingTests.CreateContext())
			{
				var kitchen = Kitchen();
				AddSettingsRow(kitchen, "Worktop fitting", AdditionalRowCalcMode.Python, 0, "groupFusionTotals[\"Ungrouped\"]*0.1");
				var union = Union(context, Kitchen(), _orders.CreateTransaction(1002, ("Mirror cabinet", 1, 8000, true)));
				context.TransactionSet.Attach(kitchen);
				var database = new EntityPricingTests.CountingPricingDatabase(context);
				new RoomRowGenerator(kitchen, database, null, true, false).Generate();
				new UnionRowGenerator(union, database, null, false).Generate();
				var room = new RoomRowProvider(kitchen, database) { ThrowExceptions = true };
				var unionProvider = new UnionRowProvider(union, database) { ThrowExceptions = true };
				room.ProvideRows();
				unionProvider.ProvideRows();

				Assert.Equal(20, Row(room, "Worktop fitting").Total.Value, 6);
				Assert.Equal(20, Row(unionProvider, "Worktop fitting").Total.Value, 6);
			}
		}
	}
}
