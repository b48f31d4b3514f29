using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Common.Utils;
using Microsoft.Reporting.WinForms;
using NormeRa.PelviVan.Data;
using NormeRa.Pricing;
using NormeRa.Reporting;
using NormeRa.Reporting.Proxies;
using NormeRa.Reporting.RdlcReports;
using OfficeOpenXml;
using Xunit;

namespace NormeRa.Tests
{
	// Report jobs as the program runs them: a report's data through the ReportViewer stand-in, the
	// commission workbooks, and which selection enables which report button.
	public class ReportJobTests
	{
		// ReportView's join: the main definition and its subreports are loaded, the report resolves the
		// main data sets, and each subreport asks the resolver named by its definition.
		private static string Render(IRdlcReport report, INormeRaDataProvider provider, params IReportDataSourceResolver[] resolvers)
		{
			using (var localReport = new LocalReport())
			{
				localReport.LoadReportDefinition(report.GetReportStream());
				foreach (var name in report.GetSubreports())
					localReport.LoadSubreportDefinition(name, report.GetReportStream(name));
				foreach (var dataSet in report.ResolveDataSets(new List<string>(), provider, null))
					localReport.DataSources.Add(new ReportDataSource(dataSet.Key, dataSet.Value));
				// The parameters the report hands over with its settings at their defaults.
				localReport.SetParameters(new[] { new ReportParameter("ReportTitle", "OFFER"), new ReportParameter("ShowCustomerPrices", "False") });
				localReport.SubreportProcessing += (sender, e) =>
				{
					var parameters = e.Parameters.ToDictionary(o => o.Name, o => (object)o.Values);
					foreach (var dataSet in resolvers.Single(o => o.RdlcName == e.ReportPath).ResolveDataSets(e.DataSourceNames, provider, parameters))
						e.DataSources.Add(new ReportDataSource(dataSet.Key, dataSet.Value));
				};
				return Encoding.UTF8.GetString(localReport.Render("PDF"));
			}
		}

		[Fact]
		public void SingleOrderReport_FillsItsSubreportsFromTheOrder()
		{
			var order = new EntityPricingTests().CreateTransaction(1001, ("Base cabinet", 2, 10000, true), ("Worktop", 1, 20000, false));
			// The pool as the report's CacheData leaves it for this order.
			ReportDataSourcePool.AddOrReplaceDataSource(order.Id, "OrderGuid", new[] { new GuidWrapper(order.Id) });
			ReportDataSourcePool.AddOrReplaceDataSource(order.Id, "Rows", SingleOrderReport.GetRows(order.Unit, "{name}", false, false, false));
			ReportDataSourcePool.AddOrReplaceDataSource(order.Id, "StructureNumberListings", new List<TableHelper>());
			ReportDataSourcePool.AddOrReplaceDataSource(order.Id, "TotalPrice", new[] { new DoubleWrapper(400) });
			ReportDataSourcePool.AddOrReplaceDataSource(order.Id, "OrderGeneralDataProxy", new OrderGeneralData.DummyGeneralDataProxy());
			var report = new NormeRa.Reports.Standard.SingleReports.StandardSingleOrderReport();
			typeof(SingleOrderReport).GetProperty("StringTemplate").SetValue(report, new StringTemplate());

			var text = Render(report, new ReportPluginTests.DataProvider { Transaction = order }, new OrderRows(), new OrderGeneralData());

			Assert.Contains("  OrderRows\n    @OrderGuid = " + order.Id, text.Replace("\r", ""));
			Assert.Contains("UnitDisplay=Base cabinet;", text);
			Assert.Contains("UnitDisplay=Worktop;", text);
			Assert.Contains("CustomerName=CustName;", text);
		}

		// Grouped children of different sizes stay apart when prices are hidden, and children of
		// different prices when prices are shown.
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void GroupedChildRows_AreKeptApartBySizeOrShownPrice(bool showCustomerPrices)
		{
			var cabinet = new Unit { Id = Guid.NewGuid(), Name = "Cabinet", Qty = 1 };
			foreach (var (width, price) in new[] { (600, 40.0), (900, 55.0) })
			{
				var panel = new Unit { Id = Guid.NewGuid(), Name = "Side panel", OrderCode = "SP19", Description = "Side panel", Qty = 1, Dimensions = new Dimensions { X = width, Y = 720, Z = 19 }, Parent = cabinet };
				panel.PriceRowStandard.Add(new PriceRowStandard { Id = Guid.NewGuid(), OnePiecePrice = price, Amount = 1, PriceModifiers = new PriceModifiers() });
			}

			var rows = SingleOrderReport.GetRows(new[] { cabinet }, "{code}", true, showCustomerPrices, true);

			Assert.Equal(new[] { "600 x 720 x 19", "900 x 720 x 19" }, rows.Skip(1).Select(o => o.Dimensions));
			Assert.All(rows, o => Assert.Equal(1, o.Qty));
		}

		// A room with Cabinets > Drawers > Handles, Cabinets > Doors and a unit without a group, priced
		// by 010 and written by the report's Execute into the user group's template, whose marker row
		// carries a formula and which has a placeholder below the pricing.
		[Theory]
		[InlineData(typeof(NormeRa.Reports.Commission.ExcelReports.CommissionCalculationReport))]
		[InlineData(typeof(NormeRa.Reports.Extra.ExcelReports.ExtraCommissionCalculationReport))]
		public void CommissionReport_WritesThePricingIntoTheTemplate(Type reportType)
		{
			using (var context = EntityPricingTests.CreateContext())
			{
				var room = new EntityPricingTests().CreateTransaction(1001, ("Base cabinet", 1, 10000, true), ("Worktop", 1, 20000, false));
				var snapshot = room.TransactionSettingsSnapshot;
				var cabinets = snapshot.Groups.Single();
				Func<string, Group, int, Group> group = (name, parent, order) => new Group { Id = Guid.NewGuid(), Name = name, Order = order, Parent = parent, TransactionSettingsSnapshotId = snapshot.Id, TransactionSettingsSnapshot = snapshot, PriceModifiers = new PriceModifiers() };
				var drawers = group("Drawers", cabinets, 2);
				var handles = group("Handles", drawers, 3);
				var doors = group("Doors", cabinets, 4);
				foreach (var g in new[] { (handles, "Handle"), (doors, "Door"), (drawers, "Drawer") })
					new Unit { Id = Guid.NewGuid(), Name = g.Item2, Qty = 1, StructureNumber = NormeRaEntities.DefaultStructureNumber, Price = new UnitPrice { Retail = 1000 }, Transaction = room, PricingGroup = g.Item1 };
				// The owner's user group names the template in its general text 1.
				var templatePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
				room.OwnerReference.Value = new User { Id = Guid.NewGuid(), Username = "seller", UserGroup = new UserGroup { Id = Guid.NewGuid(), Name = "Sellers" } };
				room.Owner.UserGroup.UserGroupGeneralTextValues.Add(new UserGroupGeneralTextValue { Id = Guid.NewGuid(), Value = templatePath, GeneralText = new GeneralText { Id = Guid.NewGuid(), Number = 1, Name = "Excel template" } });
				context.TransactionSet.Attach(room);
				var database = new EntityPricingTests.CountingPricingDatabase(context);
				new RoomRowGenerator(room, database, null, true, false).Generate();
				var rows = new RoomRowProvider(room, database);
				rows.ProvideRows();
				var users = ArchiveAndSendTests.InMemory.Context();
				users.Set<User>().Add(room.Owner);

				var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
				try
				{
					using (var template = new ExcelPackage())
					{
						var sheet = template.Workbook.Worksheets.Add("Commission");
						sheet.Cells["A1"].Value = "Commission";
						sheet.Cells["B3"].Value = "{pricing}";
						sheet.Cells["R3"].Formula = "C3*2";
						sheet.Cells["A5"].Value = "End";
						sheet.Cells["A6"].Value = "{dealDate}";
						template.SaveAs(new FileInfo(templatePath));
					}
					var report = (IReport)Activator.CreateInstance(reportType);
					((ReportSetting<bool>)report.Settings.GetType().GetProperty("OpenAfterCreating").GetValue(report.Settings)).DefaultValueT = false;
					ZALRIRO.Common.Utils.Services.OverrideSingleton(Answering<Common.UI.ServiceLocator.IFileChooser>.Create(call => path));
					var shown = new ArchiveAndSendTests.InMemory(typeof(Common.UI.ServiceLocator.IMessage));

					report.Execute(new ReportPluginTests.DataProvider { Transaction = room, Rows = rows, Context = users.As<ISalesDataContext>() }, null, shown.As<Common.UI.ServiceLocator.IMessage>());

					Assert.Empty(shown.Calls);
					using (var written = new ExcelPackage(new FileInfo(path)))
					{
						var sheet = written.Workbook.Worksheets[1];
						var headers = Enumerable.Range(3, 9).Select(o => sheet.Cells[o, 2].Text.Trim()).ToList();
						Assert.Equal(new[] { "Cabinets", "Drawers", "Handles", "Doors", "Ungrouped", "Worktop", "", "Freight", "" }, headers);
						Assert.Equal("C4*2", sheet.Cells[4, 18].Formula);
						Assert.Equal("End", sheet.Cells[14, 1].Text);
						// The placeholder that the pricing rows pushed down is filled too.
						Assert.Equal("-", sheet.Cells[15, 1].Text);
						// The computed columns are formulas that Excel can work out, and a marker-row
						// cell without a formula gets none in the rows below.
						var pricing = sheet.Cells[3, 1, 11, 17];
						Assert.DoesNotContain(pricing, o => o.Value is string text && text.StartsWith("="));
						Assert.Equal("", sheet.Cells[4, 19].Formula);
						sheet.Calculate();
						Assert.Contains(pricing, o => o.Formula != "" && o.Value is double);
						Assert.DoesNotContain(pricing, o => o.Value is ExcelErrorValue || o.Value is double number && (double.IsNaN(number) || double.IsInfinity(number)));
					}
				}
				finally
				{
					File.Delete(path);
					File.Delete(templatePath);
				}
			}
		}

		// Prepare shows a progress window that closes on Finish; caching that fails (here the provider
		// gives no logged-in user) must still finish it before the error comes out.
		[Fact]
		public void Prepare_FinishesTheProgressWhenCachingFails()
		{
			bool finished = false;
			var progress = Answering<ZALRIRO.Common.Utils.IProgressContext>.Create(call => { finished |= call.MethodName == "Finish"; return null; });
			var progressService = Answering<ZALRIRO.Common.Utils.IProgress>.Create(call => call.MethodName == "CreateNewProgress" ? progress : null);
			var order = new EntityPricingTests().CreateTransaction(1001, ("Worktop", 1, 20000, false));

			Assert.Throws<AggregateException>(() => new NormeRa.Reports.Standard.SingleReports.StandardSingleOrderReport().Prepare(new ReportPluginTests.DataProvider { Transaction = order }, null, progressService));
			Assert.True(finished);
		}

		// The main view enables a report's button by its type's category: 014 takes a union's main
		// order (GetOneTransaction(true, …)); TradeAgreement (through SingleOrderReport.CacheData) and
		// 013's Excel report (GetExcelTemplatePath) take only a selected order.
		[Theory]
		[InlineData(typeof(NormeRa.Reports.FactoryOrder.MixedReports.FactoryOrderReport), ReportType.SingleAndUnionTransactionReport)]
		[InlineData(typeof(NormeRa.Reports.Extra.MixedReports.TradeAgreement), ReportType.SingleTransactionReport)]
		[InlineData(typeof(NormeRa.Reports.Extra.ExcelReports.ExtraCommissionCalculationReport), ReportType.SingleTransactionReport)]
		public void ReportButton_IsEnabledForTheSelectionItsReportAccepts(Type reportType, ReportType category)
		{
			Assert.Equal(category, ((IReport)Activator.CreateInstance(reportType)).ReportType.GetCategory());
		}
	}
}
