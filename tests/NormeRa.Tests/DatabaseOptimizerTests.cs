/*
 * Tests SnapshotSimplifier, which finds settings snapshots with equal content and merges them. The
 * analysis file lists each set of equal snapshots with the one to keep, and Merge moves
 * transactions, units and price rows from the dropped snapshot onto the matching entities of the
 * kept one, then deletes the dropped snapshot. The fixture builds one snapshot and two clones, and
 * renames a group in the second clone, so only the first two compare equal.
 */
using System;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NormeRa.DatabaseOptimizer.Utils;
using NormeRa.PelviVan.Data;
using Xunit;

namespace NormeRa.Tests
{
	public class DatabaseOptimizerTests
	{
		// Snapshot "a" holds a group tree, a structure number whose settings point at the child group,
		// and an additional row; "b" is its copy made by the program's Clone, "c" a copy with one
		// group renamed.
		private static TransactionSettingsSnapshot[] ThreeSnapshots()
		{
			var a = TransactionSettingsSnapshot.CreateTransactionSettingsSnapshot(Guid.NewGuid(), new DateTime(2020, 1, 1));
			var cabinets = Group.CreateGroup(Guid.NewGuid(), "Cabinets", new PriceModifiers { SellerMultiplier = 1.5 }, 1, a.Id);
			var doors = Group.CreateGroup(Guid.NewGuid(), "Doors", new PriceModifiers(), 2, a.Id);
			cabinets.Children.Add(doors);
			a.Groups.Add(cabinets);
			a.Groups.Add(doors);
			// The structure number uses the default number, and its settings link it to the Doors
			// child group.
			var number = StructureNumber.CreateStructureNumber(Guid.NewGuid(), NormeRaEntities.DefaultStructureNumber, "Default", a.Id);
			var settings = StructureNumberSettings.CreateStructureNumberSettings(Guid.NewGuid(), number.Id, new PriceModifiers());
			settings.StructureNumber = number;
			settings.Group = doors;
			a.StructureNumbers.Add(number);
			a.AdditionalPricingRows.Add(AdditionalPricingRow.CreateAdditionalPricingRow(Guid.NewGuid(), "Freight", 100, true, false, 0, a.Id));

			var b = (TransactionSettingsSnapshot)a.Clone();
			// The copy gets a later creation date than the original, which makes it the one to
			// keep.
			b.CreatedOn = new DateTime(2021, 1, 1);
			var c = (TransactionSettingsSnapshot)a.Clone();
			// Renaming one group makes c differ from a and b.
			c.Groups.Single(o => o.Name == "Doors").Name = "Drawers";
			return new[] { a, b, c };
		}

		[Fact]
		public void AnalysisKeepsTheNewestOfEqualSnapshots()
		{
			var s = ThreeSnapshots();
			var file = Path.GetTempFileName();

			SnapshotSimplifier.WriteAnalysis(s, file);

			// Exactly one Set is expected, because only a and b are equal.
			var set = XDocument.Load(file).Root.Elements("Set").Single();
			// b, created in 2021, is kept over a from 2020, and a is the only snapshot listed for
			// removal.
			Assert.Equal(s[1].Id, (Guid)set.Attribute("Keep"));
			Assert.Equal(s[0].Id, (Guid)set.Elements("Snapshot").Single().Attribute("Id"));
		}

		[Fact]
		public void MergeMovesTransactionsUnitsAndPriceRowsToTheKeptSnapshot()
		{
			var s = ThreeSnapshots();
			var transaction = new Transaction { Id = Guid.NewGuid(), TransactionSettingsSnapshot = s[0] };
			var unit = new Unit { Id = Guid.NewGuid(), Transaction = transaction, PricingGroup = s[0].Groups.Single(o => o.Name == "Doors") };
			var priceRow = PriceRowAdditional.CreatePriceRowAdditional(Guid.NewGuid(), "Freight", false, DateTime.Now);
			priceRow.AdditionalPricingRow = s[0].AdditionalPricingRows.Single();
			// The context targets a server that is never reached; the test only adds objects to it
			// and never saves them.
			NormeRaEntities.Setup("System.Data.SqlClient", "Data Source=nowhere;Initial Catalog=NormeRa");
			var db = NormeRaEntities.GetContext();
			// With lazy loading off, reading navigation properties does not try to load from the
			// unreachable server.
			db.LazyLoadingEnabled = false;
			// The price row and the transaction with its unit are added through the first snapshot.
			foreach (var snapshot in s)
			{
				// Adding each snapshot puts it in the Added state together with what hangs off it.
				db.TransactionSettingsSnapshotSet.AddObject(snapshot);
			}

			// The first argument is the snapshot kept and the second the one merged into it; true
			// reports a merge that went through.
			Assert.True(new SnapshotSimplifier(db).Merge(s[1], s[0]));

			Assert.Same(s[1], transaction.TransactionSettingsSnapshot);
			Assert.Same(s[1].Groups.Single(o => o.Name == "Doors"), unit.PricingGroup);
			Assert.Same(s[1].AdditionalPricingRows.Single(), priceRow.AdditionalPricingRow);
			// Deleting what was only added takes it out of the context.
			Assert.Equal(EntityState.Detached, s[0].EntityState);
			// The transaction stays Added; only its snapshot reference has changed.
			Assert.Equal(EntityState.Added, transaction.EntityState);
			// c differs from b by a renamed group, so this merge is refused and returns false.
			Assert.False(new SnapshotSimplifier(db).Merge(s[1], s[2]));
		}
	}
}
