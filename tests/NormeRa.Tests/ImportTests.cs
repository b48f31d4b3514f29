/*
 * Runs the importer's private file handler by reflection against an in-memory context that holds
 * one settings snapshot, the default transaction state and the given users. The service locator is
 * pointed at in-memory implementations. Import sets the logged-in user on each call and, unless
 * given a file, exports the example room afresh, so calling it twice on one database makes a
 * second revision of the same order. Tests change the database or the first import between the two
 * calls, then check what the revision, or the merge done afterwards, carries over.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Common.Licensing;
using Common.UI.ServiceLocator;
using Common.UI.Windows;
using Fusion.Scripting;
using NormeRa.Helpers;
using NormeRa.PelviVan.Data;
using NormeRa.UserManagement;
using ZALRIRO.Common.Utils;
using Xunit;

namespace NormeRa.Tests
{
	/// <summary>
	/// The script's order file imported by NormeRa's TransactionImporter into a database held in
	/// memory (the default settings snapshot, the default state and the users), the program's
	/// services answering Yes to every question.
	/// </summary>
	public partial class FusionScriptingTests
	{
		/// <summary>
		/// Privileges are attached by key to a group of the user's own; transaction numbers start
		/// at 1 in a range that ends at 999.
		/// </summary>
		private static User ImportingUser(string name, params string[] privileges)
		{
			var group = new UserGroup { Id = Guid.NewGuid(), Name = name };
			foreach (var key in privileges)
				group.Privileges.Add(new UserPrivilege { Key = key, Name = key });
			return new User { Id = Guid.NewGuid(), Username = name, UserGroup = group, NextTransactionNumber = 1, NumberRangeEnd = 999, ResellerAddress = new Address() };
		}

		private static ArchiveAndSendTests.InMemory ImportDatabase(TransactionSettingsSnapshot snapshot, params User[] users)
		{
			var database = ArchiveAndSendTests.InMemory.Context();
			database.Set<User>().AddRange(users);
			database.Set<TransactionSettingsSnapshot>().Add(snapshot);
			// The default state's id is a private static field, read by reflection so that the
			// state added here has exactly that id.
			var defaultState = (Guid)typeof(TransactionState).GetField("DefaultStateId", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			database.Set<TransactionState>().Add(TransactionState.CreateTransactionState(defaultState, "Open", 0, true));
			var message = new ArchiveAndSendTests.InMemory(typeof(IMessage));
			message.Answers["ShowDialog"] = MessageWindowResult.Yes;
			Services.OverrideSingleton(message.As<IMessage>());
			// Each service the import may ask for gets an in-memory answerer. The context is
			// registered too, so lookups through the locator reach this database.
			Services.OverrideSingleton(new ArchiveAndSendTests.InMemory(typeof(IPublicSettings)).As<IPublicSettings>());
			Services.OverrideSingleton(new ArchiveAndSendTests.InMemory(typeof(ILicenseService)).As<ILicenseService>());
			Services.OverrideSingleton(new ArchiveAndSendTests.InMemory(typeof(ILogWriter)).As<ILogWriter>());
			Services.OverrideSingleton(database.As<ISalesDataContext>());
			return database;
		}

		private static Transaction Import(ArchiveAndSendTests.InMemory database, User user, string file = null)
		{
			// Set on each call, so two imports on one database can run as different users.
			var login = new ArchiveAndSendTests.InMemory(typeof(ILoginService));
			login.Answers["LoggedInUser"] = user;
			Services.OverrideSingleton(login.As<ILoginService>());
			// HandleFileSilent is private and static; it takes the file, the context and a third
			// argument that is left null.
			var import = typeof(TransactionImporter).GetMethod("HandleFileSilent", BindingFlags.NonPublic | BindingFlags.Static);
			return (Transaction)import.Invoke(null, new object[] { file ?? ExportExampleRoom(), database.As<ISalesDataContext>(), null });
		}

		private static TransactionSettingsSnapshot NewSnapshot() => TransactionSettingsSnapshot.CreateTransactionSettingsSnapshot(Guid.NewGuid(), DateTime.Now);

		// 29.2: order 1 of admin's, the main order of union House with admin's 9000, updated by seller.
		[Fact]
		public void UpdateTakenOverGivesTheUnionAndHistoryToTheNewOwner()
		{
			var admin = ImportingUser("admin");
			// Only the seller holds the privilege to override a transaction's owner on import.
			var seller = ImportingUser("seller", "General_OverrideTransactionOwnerOnImport");
			var database = ImportDatabase(NewSnapshot(), admin, seller);
			var order = Import(database, admin);
			var other = new Transaction { Id = Guid.NewGuid(), TransactionNumber = 9000 };
			// Set through the reference so that admin owns the other order before the update.
			other.OwnerReference.Value = admin;
			var union = new TransactionUnion { Id = Guid.NewGuid(), Name = "House", MainTransaction = order };
			order.TransactionUnion = other.TransactionUnion = union;
			database.Set<Transaction>().Add(other);
			database.Set<TransactionUnion>().Add(union);

			// The seller's import of the same file updates admin's order. The assertions show the
			// union passes to the revision and every order in it becomes seller's.
			var revision = Import(database, seller);

			Assert.Same(union, revision.TransactionUnion);
			Assert.Equal(new[] { "seller", "seller", "seller" }, new[] { revision, order, other }.Select(o => o.Owner.Username));
		}

		// 30.1: structure number 1 (A60) removed on its common row; catalogue 1001's row sets only a group.
		[Fact]
		public void UnitImportedRemovedWhenItsCatalogueRowLeavesRemovedUnset()
		{
			var snapshot = NewSnapshot();
			var catalogue = new FusionCatalogue { Id = Guid.NewGuid(), FusionId = 1001 };
			var number = StructureNumber.CreateStructureNumber(Guid.NewGuid(), 1, "Base units", snapshot.Id);
			snapshot.StructureNumbers.Add(number);
			// The common row marks units of this number removed. The catalogue's row leaves
			// DefaultRemoved unset and sets only a group, yet A60 still ends up removed.
			number.StructureNumberSettings.Add(new StructureNumberSettings { Id = Guid.NewGuid(), DefaultRemoved = true });
			number.StructureNumberSettings.Add(new StructureNumberSettings { Id = Guid.NewGuid(), FusionCatalogue = catalogue, Group = new Group { Id = Guid.NewGuid(), Name = "Cabinets" } });
			var seller = ImportingUser("seller");
			var database = ImportDatabase(snapshot, seller);
			// 1001 is the catalogue id the exported order carries.
			database.Set<FusionCatalogue>().Add(catalogue);

			var order = Import(database, seller);

			Assert.True(order.Unit.Single(o => o.Name == "A60").IsRemoved);
			Assert.False(order.Unit.Single(o => o.Name == "Y40").IsRemoved);
		}

		// Y40's DLT type sent without a DLT entry, which the import stores as entry -1, while the
		// DLT entry filter is set.
		[Fact]
		public void UnitWithoutADltEntryImportsWhileTheDltEntryFilterIsSet()
		{
			var seller = ImportingUser("seller");
			var database = ImportDatabase(NewSnapshot(), seller);
			var settings = new ArchiveAndSendTests.InMemory(typeof(IPublicSettings));
			// Replaces the settings answerer that ImportDatabase registered, so only this test has
			// the DLT entry filter set.
			settings.Answers["ImportIgnoreUnitsByDltEntryRegex"] = "^Tammi$";
			Services.OverrideSingleton(settings.As<IPublicSettings>());
			string file = ExportExampleRoom();
			var xml = XDocument.Parse(FusionDecoder.FusionDecoder.ReadFusionFile(file));
			xml.Descendants("Unit").Single(o => (string)o.Attribute("Name") == "Y40").Element("DLTType").Element("DLTEntry").Remove();
			// Re-encoded with the script's own Encode and written in code page 1252, so the file
			// is read like an exported one. The declaration is added by hand because
			// XDocument.ToString leaves it out.
			File.WriteAllText(file, NormeRaOrderExport.Encode(null, xml.Declaration + xml.ToString(SaveOptions.DisableFormatting)), Encoding.GetEncoding(1252));

			var order = Import(database, seller, file);

			// The missing entry is stored as -1, and the filter does not reject the unit.
			Assert.Equal(-1, order.Unit.Single(o => o.Name == "Y40").DLTType.DLTEntry.Id);
		}

		// 30.2: Y40 removed in the order as the unit editor removes it, then "Update existing".
		[Fact]
		public void UnitRemovedInTheOrderStaysRemovedAfterUpdate()
		{
			var seller = ImportingUser("seller");
			var database = ImportDatabase(NewSnapshot(), seller);
			var order = Import(database, seller);
			var unit = order.Unit.Single(o => o.Name == "Y40");
			// Changes made on the first import, the way the unit editor would make them.
			unit.IsRemoved = true;
			unit.Printed = false;
			unit.Qty = 3;

			var revision = Import(database, seller);
			// The merge HandleFileSafelyInternal does once the new revision is saved.
			typeof(TransactionImporter).GetMethod("CopyTransactionUnitSettings", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { order, revision });

			// After the merge, the revision's Y40 carries all three changes.
			var copy = revision.Unit.Single(o => o.Name == "Y40");
			Assert.True(copy.IsRemoved);
			Assert.False(copy.Printed);
			Assert.Equal(3, copy.Qty);
		}
	}
}
