using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using Common.Licensing;
using Microsoft.Reporting.WinForms;
using NormeRa.Helpers;
using NormeRa.Licencing;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Repositories;
using NormeRa.PelviVan.NormeRaService;
using NormeRa.PelviVan.ReportBasedSupplier;
using NormeRa.Pricing;
using NormeRa.Pricing.ViewModels;
using NormeRa.Reporting;
using NormeRa.Reporting.Proxies;
using NormeRa.Reporting.RdlcReports;
using ZALRIRO.Common.Utils;
using Xunit;

namespace NormeRa.Tests
{
	/// <summary>Outside services answering only the calls a test names; anything else gets its type's default.</summary>
	internal sealed class Answering<T> : RealProxy
	{
		private readonly Func<IMethodCallMessage, object> _answer;
		public Answering(Func<IMethodCallMessage, object> answer) : base(typeof(T)) { _answer = answer; }
		public static T Create(Func<IMethodCallMessage, object> answer) => (T)new Answering<T>(answer).GetTransparentProxy();
		public override IMessage Invoke(IMessage msg)
		{
			var call = (IMethodCallMessage)msg;
			var type = ((MethodInfo)call.MethodBase).ReturnType;
			var result = _answer(call) ?? (type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null);
			return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
		}
	}

	/// <summary>
	/// Report figures and the report list: the plug-ins are composed as App.CreateReportManager composes
	/// them; a report's data is cached as the program caches it and read as ReportView reads it, through
	/// the ReportViewer stand-in or the subreport resolvers the report manager finds.
	/// </summary>
	public class ReportFigureTests
	{
		private static readonly Guid TradeAgreementGuid = new Guid("8676c81f-8e6c-41c1-ae54-fb82827fd8ec");

		// Grants the features the test names, in the test's own call; the licence stand-in still refuses.
		private sealed class GrantedLicence : ILicenseService
		{
			public GrantedLicence(params Guid[] features) { LicenseAuthDataParameters = new LicenseAuthDataParameters("features=" + string.Join(",", features)); }
			public LicenseAuthDataParameters LicenseAuthDataParameters { get; }
			public bool IsFeatureEnabled(Guid featureId) => LicenseAuthDataParameters.IsFeatureEnabled(featureId);
			public LicenseStatus GetLicenseStatus() => throw new NotSupportedException();
			public void ShowLicenseDetailsDialog() => throw new NotSupportedException();
			public bool CheckLicense() => throw new NotSupportedException();
			public void ReleaseLicense() => throw new NotSupportedException();
		}


		// The data context answers its queries from the given rows in memory.
		private static ISalesDataContext Context(params object[] rows)
		{
			return Answering<ISalesDataContext>.Create(call =>
			{
				switch (call.MethodName)
				{
					case "Dispose": return null;
					case "SaveChanges": case "SaveChangesSilent": return 0;
					case "get_GeneralTextRepository": return Answering<IGeneralTextRepository>.Create(c => rows.OfType<GeneralText>().AsQueryable());
					case "get_TransactionRepository": return Answering<ITransactionRepository>.Create(c => rows.OfType<Transaction>().Single(o => o.Id == (Guid)c.Args[0]));
					case "GetQuery":
						var type = ((MethodInfo)call.MethodBase).GetGenericArguments()[0];
						return Queryable.AsQueryable((System.Collections.IEnumerable)typeof(Enumerable).GetMethod("OfType").MakeGenericMethod(type).Invoke(null, new object[] { rows }));
					default: throw new NotSupportedException(call.MethodName);
				}
			});
		}

		private static void PublicSettings()
		{
			Services.OverrideSingleton(Answering<IPublicSettings>.Create(call =>
			{
				switch (call.MethodName)
				{
					case "get_Currency": return "EUR";
					case "get_ReportUnitDisplayFormat": return "";
					case "get_IgnoredDltEntries": return new List<string>().AsReadOnly();
					case "get_ReportFooterText": return "";
					default: throw new NotSupportedException(call.MethodName);
				}
			}));
		}

		// The room's units are already in memory; no database is there to preload them from.
		private static void Preloaded(Transaction transaction)
		{
			typeof(Transaction).GetField("_isPreloaded", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(transaction, true);
		}

		private static User CreateUser(params (string Key, string Value)[] settings)
		{
			var user = new User { Id = Guid.NewGuid() };
			foreach (var s in settings)
			{
				user.UserSetting.Add(new UserSetting { Id = Guid.NewGuid(), Key = s.Key, Value = s.Value, IsSingle = true });
			}
			return user;
		}

		private sealed class DataProvider : INormeRaDataProvider
		{
			public Transaction Transaction;
			public RoomRowProvider RoomRowProvider;
			public TransactionUnion Union;
			public UnionRowProvider UnionRowProvider;
			public ISalesDataContext Context { get; set; }
			public IReportManager ReportManager { get; set; }
			public User User;
			// As NormeRaDataProvider: on a union row, the union's main transaction only for reports asking for it.
			public TransactionData GetOneTransaction(bool isSingleAndUnionReport = false, bool showDialog = true) => Transaction != null ? new TransactionData(Transaction, RoomRowProvider) : isSingleAndUnionReport && Union != null ? new TransactionData(Union.MainTransaction, null) : null;
			public TransactionData GetOneTransaction(Guid transactionGuid) => null;
			public TransactionUnionData GetOneTransactionUnion(bool showDialog = true) => Union == null ? null : new TransactionUnionData(Union, UnionRowProvider);
			public TransactionUnionData GetOneTransactionUnion(Guid transactionUnionGuid) => null;
			public User GetUser() => User;
		}

		private static DLTType Dlt(string entry, string colour)
		{
			var type = new DLTType { Id = Guid.NewGuid(), DLTEntry = new DLTEntry { Id = 1, Name = entry } };
			type.Colors.Add(new Color { Id = Guid.NewGuid(), Name = colour, Type = "Front" });
			return type;
		}

		// A printed front-page amount, read back as the current culture wrote it.
		private static double Amount(TableHelper row) => double.Parse(row.Column02);

		// As App.CreateReportManager: the manager loads the user's settings, the NormeRa.Report*.dll files
		// beside the program are composed into it, and it becomes the program's report manager. Only the
		// classes that carry an export are listed: Mono can't read the WPF views' member signatures.
		private static ReportManager Compose(ILicenseService licence, User user)
		{
			var manager = new ReportManager(user.Id, licence);
			manager.Load(Context(user));
			var catalog = new AggregateCatalog();
			foreach (var file in new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).EnumerateFiles("NormeRa.Report*.dll"))
			{
				var types = Assembly.LoadFile(file.FullName).GetTypes().Where(o => o.IsDefined(typeof(ExportAttribute), false));
				catalog.Catalogs.Add(new TypeCatalog(types));
			}
			var batch = new CompositionBatch();
			batch.AddPart(manager);
			new CompositionContainer(catalog).Compose(batch);
			Services.OverrideSingleton<IReportManager>(manager);
			return manager;
		}

		// As ReportView: the report's definition and data sets, rendered.
		private static string Render(IRdlcReport report, INormeRaDataProvider provider)
		{
			using (var local = new LocalReport())
			{
				local.LoadReportDefinition(report.GetReportStream());
				foreach (var dataSet in report.ResolveDataSets(new List<string>(), provider, null))
				{
					local.DataSources.Add(new ReportDataSource(dataSet.Key, dataSet.Value));
				}
				return Encoding.UTF8.GetString(local.Render("PDF"));
			}
		}

		// A subreport's data sets as ReportView's SubreportProcessing asks the resolver for them, for one order.
		private static Dictionary<string, object> Subreport(string name, Guid orderGuid, INormeRaDataProvider provider)
		{
			var parameters = new Dictionary<string, object> { { "OrderGuid", new List<string> { orderGuid.ToString() } }, { "TransactionUnionGuid", new List<string> { null } } };
			return Services.Get<IReportManager>().GetDataSourceResolver(name).ResolveDataSets(new List<string>(), provider, parameters);
		}

		// A report whose licence conditions hold more than once is listed once; one the licence
		// does not grant stays out.
		[Fact]
		public void ReportManager_ListsEachGrantedReportOnce()
		{
			var manager = Compose(new GrantedLicence(TradeAgreementGuid, Features.GarretraExtraReports), CreateUser());

			var reports = manager.Reports.ToList();

			Assert.Single(reports, o => o.ReportGuid == TradeAgreementGuid);
			Assert.Equal(reports.Count, reports.Distinct().Count());
			Assert.DoesNotContain(reports, o => o is NormeRa.Reports.Extra.SingleReports.SingleTransaction);
			Assert.Contains(reports, o => o is NormeRa.Reports.Standard.SingleReports.ProductOrder);
		}

		// The Doors list can be chosen, and the saved choices replace the defaults on the next start.
		[Fact]
		public void ProductOrderSettings_OfferDoorsAndLoadTheSavedChoices()
		{
			var guid = new NormeRa.Reports.Standard.SingleReports.ProductOrder().ReportGuid;
			var user = CreateUser((guid + " {show_descriptions}", "False"), (guid + " {show_doors}", "True"));
			var manager = Compose(new GrantedLicence(), user);
			var report = manager.Reports.Single(o => o.ReportGuid == guid);

			report.Initialize(new DataProvider { ReportManager = manager });

			var settings = (NormeRa.Reports.Standard.SingleReports.ProductOrderSettings)report.Settings;
			Assert.False(settings.ShowDescriptions.DefaultValueT);
			Assert.True(settings.ShowDoors.DefaultValueT);
			Assert.Contains(settings.ShowDoors, settings.AllQuickSettings);
			Assert.Contains(settings.ShowDoors, settings.AllSettings);
		}

		// A cabinet's two equal drawers, 2 pieces each at 68.40 a piece, print as one line of 4 at
		// 68.40 a piece.
		[Fact]
		public void SupplierOrderReport_MergedLineKeepsThePiecePrice()
		{
			PublicSettings();
			var user = CreateUser();
			var manager = Compose(new GrantedLicence(), user);
			using (var context = EntityPricingTests.CreateContext())
			{
				var transaction = new EntityPricingTests().CreateTransaction(1001, ("Cabinet", 1, 10000, true), ("Drawer", 2, 6840, false), ("Drawer", 2, 6840, false));
				var units = transaction.Unit.ToList();
				var cabinet = new UnitWrapper { Unit = units[0] };
				for (int i = 0; i < units.Count; i++)
				{
					units[i].Index = i == 0 ? "1" : "1." + i;
					units[i].OrderCode = i == 0 ? "C-60" : "D-40";
					units[i].DLTType = Dlt("Oak", "White");
					if (i == 0) continue;
					units[i].Parent = units[0];
					cabinet.AddChild(new UnitWrapper { Unit = units[i] });
				}
				context.TransactionSet.Attach(transaction);
				var database = new EntityPricingTests.CountingPricingDatabase(context);
				new RoomRowGenerator(transaction, database, null, true, false).Generate();
				new RoomRowProvider(transaction, database).ProvideRows();
				var report = (RdlcReportBase)manager.Reports.Single(o => o.ReportGuid == ReportBasedSupplierImpl.ReportGuid);
				var settings = (ReportBasedSupplierReportSettings)report.Settings;
				settings.Supplier = new Supplier { Name = "Nord", ResellerNumber = "R-1", DeliveryAddressType = SupplierDeliveryAddressType.ResellerAddress };
				settings.UnitWrappers = new Dictionary<Transaction, IList<UnitWrapper>> { { transaction, new List<UnitWrapper> { cabinet } } };
				var provider = new DataProvider { Transaction = transaction, User = user, ReportManager = manager };

				Assert.True(report.CacheData(provider));
				var text = Render(report, provider);

				var line = Assert.Single(text.Split('\n'), o => o.Contains("OrderCode=D-40"));
				Assert.Contains("TotalQty=4;", line);
				Assert.Contains("CustomerPrice=68.4;", line);
			}
		}

		// The 0 % union front page (room totals) prints rooms, freight and the "Misc" line all
		// without VAT, so the printed lines add up to the printed total.
		[Fact]
		public void ZeroVatUnionFrontPage_PrintsEveryLineWithoutVat()
		{
			PublicSettings();
			using (var context = EntityPricingTests.CreateContext())
			{
				var pricing = new EntityPricingTests();
				var bathroom = pricing.CreateTransaction(1001, ("Mirror cabinet", 1, 8000, true));
				var laundry = pricing.CreateTransaction(1002, ("Tall cabinet", 1, 20000, true));
				var union = PricingRegenerateTests.Union(context, bathroom, laundry);
				var database = new EntityPricingTests.CountingPricingDatabase(context);
				new UnionRowGenerator(union, database, null, false).Generate();
				var provider = new UnionRowProvider(union, database);
				provider.ProvideRows();

				foreach (var grouped in new[] { false, true })
				{
					// As TransactionUnionGeneralDataProxy builds the room totals of a report that leaves VAT out.
					var rows = FrontPagePriceGenerator.GetRoomTotalsPriceRows(provider, true, true, grouped, "Misc").ToList();
					var lines = rows.TakeWhile(o => !string.IsNullOrEmpty(o.Column01)).ToList();

					Assert.Equal(3, lines.Count);
					Assert.Equal(FrontPagePriceGenerator.ExcludeVat(provider.GetAdditionalRowsTotal(), 24), Amount(lines[2]), 2);
					Assert.Equal(Amount(rows.Last()), lines.Sum(Amount), 2);
					Assert.Equal(FrontPagePriceGenerator.ExcludeVat(provider.GetUnionTotal(), 24), Amount(rows.Last()), 2);
				}
			}
		}

		// A credit group stays on the front page and in its total; without VAT every printed amount is net.
		[Fact]
		public void FrontPage_KeepsACreditGroup()
		{
			PublicSettings();
			using (var context = EntityPricingTests.CreateContext())
			{
				var transaction = new EntityPricingTests().CreateTransaction(1001, ("Base cabinet", 2, 10000, true), ("Credit", 1, -30000, true));
				var snapshot = transaction.TransactionSettingsSnapshot;
				var credit = new Group { Id = Guid.NewGuid(), Name = "Hyvitys", Order = 2, TransactionSettingsSnapshotId = snapshot.Id, TransactionSettingsSnapshot = snapshot, PriceModifiers = new PriceModifiers { SellerMultiplier = 1 } };
				transaction.Unit.Single(o => o.Name == "Credit").PricingGroup = credit;
				transaction.Unit.Single(o => o.Name == "Base cabinet").NeedsSeparatePricingRow = true;
				context.TransactionSet.Attach(transaction);
				var database = new EntityPricingTests.CountingPricingDatabase(context);
				new RoomRowGenerator(transaction, database, null, true, false).Generate();
				var provider = new RoomRowProvider(transaction, database);
				provider.ProvideRows();

				// As the single-order reports build their unified group totals.
				var rows = FrontPagePriceGenerator.GetUnifiedGroupTotalsPriceRows(provider, false, "Muut", true, null, false, false);

				Assert.Equal(-300, Amount(rows.Single(o => o.Column01 == "Hyvitys")), 2);
				Assert.Equal(provider.GetRoomTotal(), Amount(rows.Single(o => o.Column01.Contains("Yhteensä"))), 2);

				// Without VAT and with the units as their own rows, those rows and the total are without VAT too.
				rows = FrontPagePriceGenerator.GetUnifiedGroupTotalsPriceRows(provider, false, "Muut", true, null, true, true);

				Assert.Equal(FrontPagePriceGenerator.ExcludeVat(provider.GetRoomTotal(), 24), Amount(rows.Single(o => o.Column01.Contains("Yhteensä"))), 2);
			}
		}

		// With bulk doors (15) chosen, 013's listing gives the bulk-door colours, not the doors' (5).
		[Fact]
		public void ExtraStructureListing_ListsBulkDoorsUnderBulkDoors()
		{
			PublicSettings();
			var reportGuid = new NormeRa.Reports.Extra.SingleReports.SingleTransaction().ReportGuid;
			Compose(new GrantedLicence(), CreateUser((reportGuid + " {report_structure_numbers}", "15")));
			var snapshot = TransactionSettingsSnapshot.CreateTransactionSettingsSnapshot(Guid.NewGuid(), DateTime.Now);
			foreach (var number in new[] { 5, 15 })
			{
				new StructureNumber { Id = Guid.NewGuid(), Number = number, Name = number == 5 ? "Ovet" : "Massaovet", TransactionSettingsSnapshotId = snapshot.Id, TransactionSettingsSnapshot = snapshot };
			}
			var units = new List<Unit>
			{
				new Unit { Id = Guid.NewGuid(), Name = "OVIVÄRI 1", StructureNumber = 5, DLTType = Dlt("Oak", "White") },
				new Unit { Id = Guid.NewGuid(), Name = "OVIVÄRI 2", StructureNumber = 15, DLTType = Dlt("Birch", "Black") }
			};
			var listings = typeof(NormeRa.Reports.Extra.SingleReports.SingleTransaction).GetMethod("GetStructureNumberListings", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(ICollection<Unit>), typeof(TransactionSettingsSnapshot), typeof(Guid) }, null);

			var rows = ((IEnumerable<TableHelper>)listings.Invoke(null, new object[] { units, snapshot, reportGuid })).ToList();

			var row = Assert.Single(rows);
			Assert.Equal("Massaovet", row.Column01);
			Assert.Equal("Birch (Black)", row.Column02);
		}

		// An order logo that GDI+ can't read (an SVG) gives the blank placeholder, not a failed report.
		[Fact]
		public void OrderLogoThatIsNoBitmap_GivesThePlaceholder()
		{
			PublicSettings();
			Services.OverrideSingleton(Answering<Common.UI.ServiceLocator.IMessage>.Create(call => null));
			var order = new EntityPricingTests().CreateTransaction(1001, ("Worktop", 1, 20000, false));
			order.Image = Encoding.UTF8.GetBytes("<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"10\" height=\"10\"/>");
			var proxy = new TransactionGeneralDataProxy(order, new RoomRowProvider(order, Answering<NormeRa.Pricing.Database.IPricingDatabase>.Create(call => null)), Context(new GeneralText { Id = Guid.NewGuid(), Number = 1, Name = "Note" }), Guid.NewGuid(), CreateUser());

			Assert.NotEmpty(proxy.TransactionImageByte);
		}

		// With show codes on, 015's structure-number listing leaves out a unit set not to print.
		[Fact]
		public void StandardStructureListing_LeavesOutUnitsNotPrinted()
		{
			var report = new NormeRa.Reports.Standard.SingleReports.StandardSingleOrderReport();
			ComposeForCaching(CreateUser((report.ReportGuid + " {report_structure_numbers}", "30")));
			var snapshot = TransactionSettingsSnapshot.CreateTransactionSettingsSnapshot(Guid.NewGuid(), DateTime.Now);
			var handles = new StructureNumber { Id = Guid.NewGuid(), Number = 30, Name = "Handles", TransactionSettingsSnapshotId = snapshot.Id, TransactionSettingsSnapshot = snapshot };
			handles.StructureNumberSettings.Add(new StructureNumberSettings { Id = Guid.NewGuid(), StructureNumber_Id = handles.Id, DefaultShowCode = true });
			var order = new Transaction { Id = Guid.NewGuid(), TransactionSettingsSnapshot = snapshot };
			new Unit { Id = Guid.NewGuid(), OrderCode = "KV128", Description = "Handle bar 128 mm", StructureNumber = 30, Printed = true, Transaction = order };
			new Unit { Id = Guid.NewGuid(), OrderCode = "AS10", Description = "Assembly screws", StructureNumber = 30, Printed = false, Transaction = order };
			var listings = report.GetType().GetMethod("GetStructureNumberListings", BindingFlags.NonPublic | BindingFlags.Static);

			var rows = (IEnumerable<TableHelper>)listings.Invoke(null, new object[] { order, report.ReportGuid });

			Assert.Equal(new[] { "Handles: KV128 - Handle bar 128 mm" }, rows.Select(o => o.Column01 + ": " + o.Column02));
		}
		// A printed unit without a DLT type is listed on the single-order rows, with no colours.
		[Fact]
		public void PrintedUnitWithoutADltType_IsListedWithoutColours()
		{
			PublicSettings();
			using (var context = EntityPricingTests.CreateContext())
			{
				var transaction = new EntityPricingTests().CreateTransaction(1001, ("Worktop", 1, 20000, false));
				transaction.Unit.Single().Index = "1";
				context.TransactionSet.Attach(transaction);
				Preloaded(transaction);
				var getRows = typeof(SingleOrderReport).GetMethod("GetTransactionRows", BindingFlags.NonPublic | BindingFlags.Static);

				var rows = (List<OrderRowProxy>)getRows.Invoke(null, new object[] { transaction, new List<FusionCatalogue>(), false, false, null, false });

				Assert.Empty(Assert.Single(rows).Colors);
			}
		}

		// The settings, message and log services a report's CacheData reaches, and every report granted.
		private static ReportManager ComposeForCaching(User user, params Guid[] features)
		{
			PublicSettings();
			Services.OverrideSingleton(Answering<Common.UI.ServiceLocator.IMessage>.Create(call => null));
			Services.OverrideSingleton(Answering<ILogWriter>.Create(call => null));
			return Compose(new GrantedLicence(features), user);
		}

		// A single-order 0 % report leaves VAT out of its total as it does of its rows and front page.
		[Fact]
		public void ZeroVatSingleOrderReport_TotalsWithoutVat()
		{
			var user = CreateUser();
			var manager = ComposeForCaching(user);
			using (var context = EntityPricingTests.CreateContext())
			{
				var transaction = new EntityPricingTests().CreateTransaction(1001, ("Base cabinet", 2, 10000, true), ("Worktop", 1, 20000, false));
				transaction.StateReference.Value = new TransactionState { Id = Guid.NewGuid(), Name = "Tarjous" };
				foreach (var unit in transaction.Unit)
				{
					unit.Index = unit.Name == "Worktop" ? "2" : "1";
					unit.Description = unit.Name;
					unit.DLTType = Dlt("Oak", "White");
				}
				context.TransactionSet.Attach(transaction);
				Preloaded(transaction);
				var database = new EntityPricingTests.CountingPricingDatabase(context);
				new RoomRowGenerator(transaction, database, null, true, false).Generate();
				var rowProvider = new RoomRowProvider(transaction, database);
				rowProvider.ProvideRows();
				var report = (RdlcReportBase)manager.Reports.Single(o => o is NormeRa.Reports.StandardZeroALV.SingleReports.StandardSingleOrderReportZeroALV);
				var provider = new DataProvider { Transaction = transaction, RoomRowProvider = rowProvider, User = user, ReportManager = manager, Context = Context(new GeneralText { Id = Guid.NewGuid(), Number = 1, Name = "Note" }) };
				report.Initialize(provider);

				Assert.True(report.CacheData(provider));

				var total = ((DoubleWrapper[])Subreport("OrderRows", transaction.Id, provider)["TotalPrice"]).Single().Value;
				var frontPage = (IEnumerable<TableHelper>)Subreport("OrderGeneralData", transaction.Id, provider)["PriceRows"];
				Assert.Equal(FrontPagePriceGenerator.ExcludeVat(rowProvider.GetRoomTotal(), 24), total, 6);
				Assert.Equal(Amount(frontPage.Single(o => o.Column01 == "<b>Yhteensä sis. alv 0%</b>")), total, 2);
			}
		}
		// A union 0 % report gives each room's product rows without VAT, as its room total.
		[Fact]
		public void ZeroVatUnionReport_GivesRoomRowsWithoutVat()
		{
			var user = CreateUser();
			var manager = ComposeForCaching(user);
			using (var context = EntityPricingTests.CreateContext())
			{
				var pricing = new EntityPricingTests();
				var bathroom = pricing.CreateTransaction(1001, ("Basin", 1, 13365, false), ("Mirror cabinet", 1, 33600, false));
				var laundry = pricing.CreateTransaction(1002, ("Tall cabinet", 1, 20000, false));
				var union = PricingRegenerateTests.Union(context, bathroom, laundry);
				foreach (var room in new[] { bathroom, laundry })
				{
					room.StateReference.Value = new TransactionState { Id = Guid.NewGuid(), Name = "Tarjous" };
					foreach (var unit in room.Unit)
					{
						unit.Index = unit.Name;
						unit.Description = unit.Name;
						unit.DLTType = Dlt("Oak", "White");
					}
				}
				Preloaded(bathroom);
				Preloaded(laundry);
				var database = new EntityPricingTests.CountingPricingDatabase(context);
				new UnionRowGenerator(union, database, null, false).Generate();
				var rowProvider = new UnionRowProvider(union, database);
				rowProvider.ProvideRows();
				var report = (RdlcReportBase)manager.Reports.Single(o => o is NormeRa.Reports.StandardZeroALV.UnionReports.StandardMultiOrderReportZeroALV);
				var provider = new DataProvider { Union = union, UnionRowProvider = rowProvider, User = user, ReportManager = manager, Context = Context(bathroom, new GeneralText { Id = Guid.NewGuid(), Number = 1, Name = "Note" }) };
				report.Initialize(provider);

				Assert.True(report.CacheData(provider));

				foreach (var room in new[] { bathroom, laundry })
				{
					var rows = Subreport("OrderRows", room.Id, provider);
					var total = ((DoubleWrapper[])rows["TotalPrice"]).Single().Value;
					Assert.Equal(FrontPagePriceGenerator.ExcludeVat(rowProvider.GetRoomTotal(room), 24), total, 6);
					Assert.Equal(total, ((IEnumerable<OrderRowProxy>)rows["Rows"]).Sum(o => o.CustomerPriceWithSubunitsTotal.Value), 6);
				}
			}
		}

		// On a union row, 013's union factory order checks its mandatory text on the union's main transaction.
		// (013's union offer does the same, but its settings hold a WPF image, which Mono can't load.)
		[Fact]
		public void ExtraUnionReport_ChecksTheMainTransactionOnAUnionRow()
		{
			var user = CreateUser();
			var guid = new NormeRa.Reports.Extra.UnionReports.TilausReportUnion().ReportGuid;
			var manager = ComposeForCaching(user, guid);
			var text = new GeneralText { Id = Guid.NewGuid(), Number = 605, Name = "Delivery" };
			var bathroom = new EntityPricingTests().CreateTransaction(1002);
			bathroom.GeneralTexts.Add(new GeneralTextValue { Id = Guid.NewGuid(), GeneralText = text, Value = "Week 12" });
			Services.OverrideSingleton(Context(text));
			manager.SetGlobalCollectionSetting(guid + " {mandatory_general_text_field}", new[] { 605 });
			var provider = new DataProvider { Union = new TransactionUnion { Id = Guid.NewGuid(), MainTransaction = bathroom }, User = user, ReportManager = manager };
			var report = manager.Reports.Single(o => o.ReportGuid == guid);
			report.Initialize(provider);

			Assert.True(report.CanShowReport(provider, out var message), message);
		}

		// With the rooms not shown apart (versions 1-8), 013's union offer lists every room's own
		// rows and totals the whole union.
		[Fact]
		public void ExtraUnionPriceRows_ListEveryRoomsOwnRows()
		{
			PublicSettings();
			using (var context = EntityPricingTests.CreateContext())
			{
				var pricing = new EntityPricingTests();
				var bathroom = pricing.CreateTransaction(1002, ("Basin", 1, 13365, true));
				var laundry = pricing.CreateTransaction(1003, ("Tall cabinet", 1, 20000, true));
				var union = PricingRegenerateTests.Union(context, bathroom, laundry);
				var database = new EntityPricingTests.CountingPricingDatabase(context);
				new UnionRowGenerator(union, database, null, false).Generate();
				// In each room's pricing, "Subtotal 1" selected and a row added.
				foreach (var (room, name, price) in new[] { (bathroom, "Installation bathroom", 200.0), (laundry, "Installation laundry", 300.0) })
				{
					var roomRows = new RoomRowProvider(room, database, null, true);
					roomRows.ProvideRows();
					roomRows.ActiveItem = roomRows.PriceRows.OfType<PriceRowTotalViewModel>().First();
					roomRows.AddRow(name, price);
				}
				var provider = new UnionRowProvider(union, database);
				provider.ProvideRows();
				// As UnionReport builds its price rows for the version in general text 603.
				var getPriceRows = typeof(NormeRa.Reports.Extra.SingleReports.SingleTransaction).GetMethod("GetPriceRows", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(IRowProvider), typeof(int) }, null);

				for (int version = 1; version <= 8; version++)
				{
					var rows = (List<TableHelper>)getPriceRows.Invoke(null, new object[] { provider, version });

					Assert.Contains(rows, o => o.Column01 == "Installation laundry");
					Assert.Contains(provider.GetUnionTotal().ToString("F2") + " EUR", rows.Last().Column04);
				}
			}
		}
	}
}
