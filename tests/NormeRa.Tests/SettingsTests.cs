/*
 * Drives the settings view models the way the UI does: rows are added to their collections, edits
 * are begun and committed, tabs are activated and deactivated, and EndEdit is called as on saving;
 * the tests then check the object state of the entity context. TrackedObjectsContext puts
 * ISalesDataContext over a NormeRaEntities context, answering queries and repositories from the
 * objects that context tracks and passing every other call on to it. Private command handlers and
 * helpers are reached by reflection. The rest covers the report manager's saved settings, the
 * catalogue ini detector, VAT typed under the Finnish culture, user import, and the creation
 * script's admin row.
 */
using System;
using System.Data.Entity;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using NormeRa.Helpers.Settings;
using NormeRa.PelviVan.Data;
using NormeRa.ViewModels.SettingViewModels;
using NormeRa.ViewModels.SettingViewModels.Auxiliary;
using Xunit;
using ZALRIRO.Common.Utils;

namespace NormeRa.Tests
{
	/// <summary>
	/// The settings tabs as SettingsViewModel builds them, edited and ended as on saving. There is no
	/// database here: the program's context answers its queries and repositories from the objects
	/// it tracks.
	/// </summary>
	public class SettingsTests
	{
		private sealed class TrackedObjectsContext : RealProxy
		{
			private readonly NormeRaEntities _entities;

			/// <summary>
			/// The constructor is private, so callers only get the transparent proxy, through Over.
			/// </summary>
			private TrackedObjectsContext(NormeRaEntities entities) : base(typeof(ISalesDataContext)) { _entities = entities; }

			public static ISalesDataContext Over(NormeRaEntities entities) => (ISalesDataContext)new TrackedObjectsContext(entities).GetTransparentProxy();

			/// <summary>
			/// Added, Modified and Unchanged entries only, so Deleted and Detached objects are left
			/// out; ToList makes a snapshot, so objects attached later do not show up in a
			/// queryable that was already returned.
			/// </summary>
			private IQueryable<T> Tracked<T>() => _entities.ObjectStateManager
				.GetObjectStateEntries(EntityState.Added | EntityState.Modified | EntityState.Unchanged)
				.Select(o => o.Entity).OfType<T>().ToList().AsQueryable();

			/// <summary>
			/// Calls Tracked with a runtime Type as its generic argument; GetType() here is this
			/// proxy class, which declares Tracked.
			/// </summary>
			private object Query(Type type) => GetType().GetMethod("Tracked", BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(type).Invoke(this, null);

			/// <summary>
			/// GetQuery&lt;T&gt; is answered from the tracked objects; any method whose name ends
			/// in Repository gets a repository from the in-memory helper, built over Query and this
			/// proxy; anything else is the interface method invoked on the entities object with the
			/// call's arguments.
			/// </summary>
			public override IMessage Invoke(IMessage msg)
			{
				var call = (IMethodCallMessage)msg;
				var method = (MethodInfo)call.MethodBase;
				object result;
				if (method.Name == "GetQuery")
					result = Query(method.GetGenericArguments()[0]);
				else if (method.Name.EndsWith("Repository"))
					result = ArchiveAndSendTests.InMemory.OwnRepository(method.ReturnType, Query, GetTransparentProxy());
				else
					result = method.Invoke(_entities, call.Args);
				// An exception from method.Invoke is not caught here, so it comes out wrapped in a
				// TargetInvocationException.
				return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
			}
		}

		/// <summary>
		/// Returns a user in a new Administrators group that holds one privilege, with the key used
		/// as its name too; each test passes the key for the settings it edits.
		/// </summary>
		private static User Administrator(string privilegeKey)
		{
			var group = new UserGroup { Id = Guid.NewGuid(), Name = "Administrators" };
			group.Privileges.Add(new UserPrivilege { Key = privilegeKey, Name = privilegeKey });
			return new User { Id = Guid.NewGuid(), Username = "admin", UserGroup = group };
		}

		[Fact]
		public void SupplierAddedOnTheSuppliersTabIsAddedToTheContext()
		{
			using (var entities = EntityPricingTests.CreateContext())
			{
				// This tab is given the raw entities context, not the proxy.
				var tab = new SupplierSettingsViewModel(entities);
				// What the add command does (Common.UI's RelayCommand holds a WPF InputGesture, so it
				// can't load here).
				var row = new SupplierViewModel { Name = "Valvaro", IsDefault = true };
				tab.Suppliers.Add(row);

				tab.EndEdit();

				// The row's Supplier must now be tracked as Added.
				Assert.Contains(row.Supplier, entities.ObjectStateManager.GetObjectStateEntries(EntityState.Added).Select(o => o.Entity));
			}
		}

		[Fact]
		public void StructureNumberAddedOnItsTabIsSavedNotRemoved()
		{
			using (var entities = EntityPricingTests.CreateContext())
			{
				var snapshot = TransactionSettingsSnapshot.CreateTransactionSettingsSnapshot(Guid.NewGuid(), DateTime.Now);
				new StructureNumber { Id = Guid.NewGuid(), Number = NormeRaEntities.DefaultStructureNumber, Name = "Default", TransactionSettingsSnapshotId = snapshot.Id, TransactionSettingsSnapshot = snapshot };
				var doors = new Group { Id = Guid.NewGuid(), Name = "Doors", TransactionSettingsSnapshotId = snapshot.Id, TransactionSettingsSnapshot = snapshot };
				// Attaching the snapshot brings the whole object graph along, so the default
				// structure number and the Doors group are tracked as Unchanged, and the proxy's
				// queries can see them.
				entities.TransactionSettingsSnapshotSet.Attach(snapshot);
				var tab = new StructureNumbersSettingsViewModel(TrackedObjectsContext.Over(entities), Administrator("Settings_StructureNumberEditing"), null, snapshot);
				tab.IsActive = true;

				// What the add command does, then the grid: a cell entering edit mode begins the row's
				// edit, the cells are typed and the row is committed; the group is chosen in its combo.
				var row = new StructureNumberViewModel();
				tab.Tree.AddRoot(row);
				// The order follows the grid: BeginEdit before any cell is typed and EndEdit to
				// commit the row; the group is set after the commit, and the tab's EndEdit comes
				// last.
				row.BeginEdit();
				row.Number.Value = 120;
				row.Name.Value = "Doors";
				row.EndEdit();
				row.Group.CalculatedValue = doors;
				tab.EndEdit();

				// Single requires that exactly one StructureNumber is Added; the default number
				// stays Unchanged.
				var number = entities.ObjectStateManager.GetObjectStateEntries(EntityState.Added).Select(o => o.Entity).OfType<StructureNumber>().Single();
				Assert.Equal(120, number.Number);
				Assert.NotEqual(Guid.Empty, number.Id);
				// Passing null reads each calculated value without a catalogue: the number must be
				// in Doors, not removed and printed.
				Assert.Same(doors, number.CalculatedGroup(null).CalculatedValue);
				Assert.False(number.CalculatedRemoved(null).CalculatedValue);
				Assert.True(number.CalculatedPrinted(null).CalculatedValue);
			}
		}

		// Structure number 120 "Doors" opened on its catalogue's row, which is edited and saved.
		[Fact]
		public void StructureNumberKeepsItsNameWhenItsCatalogueRowIsSaved()
		{
			using (var entities = EntityPricingTests.CreateContext())
			{
				var snapshot = TransactionSettingsSnapshot.CreateTransactionSettingsSnapshot(Guid.NewGuid(), DateTime.Now);
				var number = new StructureNumber { Id = Guid.NewGuid(), Number = 120, Name = "Doors", TransactionSettingsSnapshotId = snapshot.Id, TransactionSettingsSnapshot = snapshot };
				var catalogue = new FusionCatalogue { Id = Guid.NewGuid(), FusionId = 1001, Name = "Kitchen" };
				entities.TransactionSettingsSnapshotSet.Attach(snapshot);
				entities.FusionCatalogueSet.Attach(catalogue);
				// The row is opened at Level 1 for the catalogue, so the edit applies to that
				// catalogue.
				var row = new StructureNumberViewModel(number, catalogue, TrackedObjectsContext.Over(entities)) { Level = 1 };

				row.BeginEdit();
				row.Removed.CalculatedValue = true;
				// Only Removed is changed before Commit; the name must stay as it was, and the
				// removed flag must read true for this catalogue.
				row.Commit();

				Assert.Equal("Doors", number.Name);
				Assert.True(number.CalculatedRemoved(catalogue).CalculatedValue);
			}
		}

		// A variable taken off a saved button, then the button itself: both variables go with it.
		[Fact]
		public void RemovedButtonTakesAlongAVariableRemovedBeforeIt()
		{
			using (var entities = EntityPricingTests.CreateContext())
			{
				var button = new ExtraToolbarButton { Id = Guid.NewGuid(), DisplayName = "Export", PythonScript = "print(width)" };
				var width = new ExtraToolbarButtonVariable { Id = Guid.NewGuid(), DisplayName = "Width", PythonName = "width", ExtraToolbarButtonId = button.Id, ExtraToolbarButton = button };
				var depth = new ExtraToolbarButtonVariable { Id = Guid.NewGuid(), DisplayName = "Depth", PythonName = "depth", ExtraToolbarButtonId = button.Id, ExtraToolbarButton = button };
				// Attaching the button brings both of its variables into the context.
				entities.ExtraToolbarButtonSet.Attach(button);
				var tab = new ExtraToolbarButtonSettingsViewModel(TrackedObjectsContext.Over(entities)) { IsActive = true };
				// What the two delete commands do.
				var row = tab.SelectedExtraToolbarButton = tab.ExtraToolbarButtons.Single();
				row.SelectedVariable = row.Variables.Single(o => o.Entity == width);
				typeof(ExtraToolbarButtonViewModel).GetMethod("DeleteVariableCommandExecuted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(row, new object[] { null });
				typeof(ExtraToolbarButtonSettingsViewModel).GetMethod("DeleteButtonCommandExecuted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tab, new object[] { null });

				tab.EndEdit();

				// After EndEdit the button and both variables must be Deleted, including depth,
				// which was never selected.
				Assert.All(new System.Data.Entity.Core.Objects.DataClasses.EntityObject[] { button, width, depth }, o => Assert.Equal(EntityState.Deleted, o.EntityState));
			}
		}

		// The General page holds a BitmapImage (its account page's logo), which can't load under Mono;
		// the Transaction states page has the same guard on activation.
		[Fact]
		public void TransactionStateAddedBeforeATabSwitchIsKept()
		{
			using (var entities = EntityPricingTests.CreateContext())
			{
				// The default state, which the page reads on loading.
				entities.TransactionStateSet.Attach(new TransactionState { Id = new Guid("f2b89856-2b52-48a8-8407-2ea88ab4c74d"), Name = "Offer" });
				// The report manager answers every call with an empty report list, and the message
				// service answers every call with null.
				var page = new TransactionStateSettingsViewModel(TrackedObjectsContext.Over(entities), Answering<NormeRa.Reporting.IReportManager>.Create(call => new System.Collections.Generic.List<NormeRa.Reporting.IReport>()),
					Answering<Common.UI.ServiceLocator.IMessage>.Create(call => null)) { IsActive = true };
				// What the add command does.
				var state = new TransactionStateViewModel { Name = "Delivered" };
				page.TransactionStateViewModels.Add(state);

				// Deactivating and then reactivating the page must not drop the unsaved row.
				page.IsActive = false; // another tab shown, then this one again
				page.IsActive = true;

				Assert.Contains(state, page.TransactionStateViewModels);
			}
		}

		[Fact]
		public void UserGroupTextAddedOnTheGeneralTextsTabIsInserted()
		{
			using (var entities = EntityPricingTests.CreateContext())
			{
				// The public settings answer every member with null.
				Services.OverrideSingleton(Answering<IPublicSettings>.Create(call => null));
				var tab = new GeneralTextSettingsManagerViewModel(TrackedObjectsContext.Over(entities), Administrator("Settings_GeneralTextEditing")) { IsActive = true };

				// What the User groups tab's add command does.
				var text = new GeneralTextViewModel(GeneralTextScope.UserGroup) { Name = "Discount class" };
				// Added to the user-group texts, so the new text must get the UserGroup scope.
				tab.UserGroupGeneralTexts.GeneralTexts.Add(text);
				tab.EndEdit();

				Assert.Contains(text.GeneralText, entities.ObjectStateManager.GetObjectStateEntries(EntityState.Added).Select(o => o.Entity));
				Assert.Same(GeneralTextScope.UserGroup, text.GeneralText.FieldScope);
			}
		}

		[Fact]
		public void GeneralTextAddedBeforeATabSwitchIsInserted()
		{
			using (var entities = EntityPricingTests.CreateContext())
			{
				Services.OverrideSingleton(Answering<IPublicSettings>.Create(call => null));
				// The public settings and the tab are set up as in the previous test; this time
				// the row goes to the transaction texts and the tab is deactivated and reactivated
				// before saving.
				var tab = new GeneralTextSettingsManagerViewModel(TrackedObjectsContext.Over(entities), Administrator("Settings_GeneralTextEditing")) { IsActive = true };
				var text = new GeneralTextViewModel(GeneralTextScope.Transaction) { Name = "Delivery floor" };
				tab.TransactionGeneralTexts.GeneralTexts.Add(text);

				tab.IsActive = false; // another tab shown, then this one again
				tab.IsActive = true;
				tab.EndEdit();

				Assert.Contains(text.GeneralText, entities.ObjectStateManager.GetObjectStateEntries(EntityState.Added).Select(o => o.Entity));
			}
		}

		// A report's settings: a list value added and taken back again before saving, and a single value.
		[Fact]
		public void ReportSettingsAddedBeforeSavingAreSavedBesideOneTakenBack()
		{
			var database = ArchiveAndSendTests.InMemory.Context();
			var user = Administrator("Settings_GlobalSettingsEditing");
			database.Set<User>().Add(user);
			// The manager is created for this user's Id, with null as its second argument, then
			// loaded from the in-memory database.
			var manager = new NormeRa.Helpers.ReportManager(user.Id, null);
			manager.Load(database.As<ISalesDataContext>());

			manager.SetCollectionSetting("columns", new[] { "Price", "Qty" });
			// A second SetCollectionSetting for the same key replaces the first list, so Price is
			// dropped and Qty is saved only once.
			manager.SetCollectionSetting("columns", new[] { "Qty" });
			manager.SetSetting("paper", "A4");
			manager.Save(database.As<ISalesDataContext>());

			// The values are compared in order, so the collection setting must be stored before
			// the single paper setting.
			Assert.Equal(new[] { "Qty", "A4" }, database.Set<UserSetting>().Select(o => o.Value));
		}

		[Fact]
		public void DetectCataloguesActivatesEveryIdOfAGroupLine()
		{
			var ini = Path.GetTempFileName();
			// The second field of each File line is its id (5, 7, 9), and the Groups line names 5
			// and 7.
			File.WriteAllLines(ini, new[] { "[Files]", "File1=\"C:\\Kitchen\",5,\"Kitchen\",0,0,0", "File2=\"C:\\Bathroom\",7,\"Bathroom\",0,0,0",
				"File3=\"C:\\Wardrobe\",9,\"Wardrobe\",1,0,0", "[Groups]", "Group1=5,7" });
			// The detector type is looked up by its full name in the view models' assembly;
			// GetFusionCatalogues is private, static and takes the ini path.
			var detect = typeof(FusionCatalogueSettingsViewModel).Assembly.GetType("NormeRa.ViewModels.SettingViewModels.Auxiliary.FusionCatalogueDetector").GetMethod("GetFusionCatalogues", BindingFlags.NonPublic | BindingFlags.Static);
			var catalogues = ((System.Collections.Generic.IEnumerable<object>)detect.Invoke(null, new object[] { ini })).ToList();
			File.Delete(ini);

			// The elements are read through reflection, by property name; exactly ids 5 and 7 must
			// be activated, in that order.
			Assert.Equal(new[] { 5, 7 }, catalogues.Where(o => (bool)o.GetType().GetProperty("IsActivatedInConfig").GetValue(o)).Select(o => (int)o.GetType().GetProperty("Id").GetValue(o)));
		}

		[Fact]
		public void VatWithDecimalsTypedInFinnishReadsBackTheSame()
		{
			var culture = Thread.CurrentThread.CurrentCulture;
			// In fi-FI the decimal separator is a comma; the finally block puts the thread's
			// culture back even when an assert fails.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("fi-FI");
			try
			{
				using (var entities = EntityPricingTests.CreateContext())
				{
					entities.GlobalSettingSet.Attach(new GlobalSetting { Id = Guid.NewGuid(), Key = "vat", Value = "24" });
					var context = TrackedObjectsContext.Over(entities);
					// The setting for key vat is guarded by the privilege that this user holds.
					var vat = new DatabaseGlobalSetting("vat", "Settings_GlobalSettingsEditing", Administrator("Settings_GlobalSettingsEditing"), context);
					vat.Load();

					vat.Value = "25,5";
					vat.Save();

					// 25,5 typed under fi-FI must be stored as 25.5 with a dot, and the typed read
					// with default 24 must give 25.5, not the default.
					Assert.Equal("25.5", context.GlobalSettingRepository.GetValueByKey("vat"));
					Assert.Equal(25.5, context.GlobalSettingRepository.GetValueByKey("vat", 24d));
				}
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		// A user exported and imported back over the same user gets its exported reseller number and
		// salesperson back, as the settings import hands it on.
		[Fact]
		public void ImportedUserGetsItsExportedResellerAndSalespersonBack()
		{
			var user = Administrator("General_Settings");
			user.PasswordHash = "D0A5FEC832A1855B8EE7277EB83B466CA7D31D24";
			user.ResellerAddress = new Address { Id = Guid.NewGuid() };
			user.ResellerNumber = "R-1";
			user.SalespersonName = "Ann";
			// The export captures the first reseller number and salesperson name; both are changed
			// on the user afterwards.
			var exported = new ExportedUser(user);
			user.ResellerNumber = "R-9";
			user.SalespersonName = "Bob";

			// CopyUserProperties is private; it gets the target user, a map from group Id to
			// group, and false.
			typeof(ExportedUser).GetMethod("CopyUserProperties", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(exported, new object[] { user, new System.Collections.Generic.Dictionary<Guid, UserGroup> { { user.UserGroup.Id, user.UserGroup } }, false });

			Assert.Equal(new[] { "R-1", "Ann" }, new[] { user.ResellerNumber, user.SalespersonName });
		}

		// The creation script's admin, the user the README logs in as, gets a reseller address as
		// the user manager's users do (the import, the settings export and sending use it).
		[Fact]
		public void CreationScriptsAdminHasAResellerAddress()
		{
			string script;
			using (var reader = new StreamReader(typeof(NormeRaEntities).Assembly.GetManifestResourceStream("NormeRa.PelviVan.Data.NormeRa_database_Creation.sql")))
			{
				script = reader.ReadToEnd();
			}
			// Matches the first INSERT INTO [UserSet] statement written on one line: group 1 holds
			// its column list and group 2 its values.
			var admin = System.Text.RegularExpressions.Regex.Match(script, @"INSERT INTO \[UserSet\] \((.*)\) VALUES \((.*)\);");
			var columns = admin.Groups[1].Value.Split(',').Select(o => o.Trim()).ToList();
			// The value in the same position as the [ResellerAddress_Id] column is the admin's
			// address id.
			var address = admin.Groups[2].Value.Split(',').Select(o => o.Trim()).ElementAt(columns.IndexOf("[ResellerAddress_Id]"));

			// An INSERT into AddressSet with that id as its first value must come before the user
			// insert in the script, so the address row exists when the admin row refers to it.
			Assert.Matches(@"INSERT INTO \[AddressSet\] \(\[Id\][^)]*\) VALUES \(" + address + ",", script.Substring(0, admin.Index));
		}
	}
}
