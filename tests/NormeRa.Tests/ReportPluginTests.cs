using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Common.Utils;
using NormeRa.PelviVan.Data;
using NormeRa.Reporting;
using NormeRa.Reporting.RdlcReports;
using Xunit;

namespace NormeRa.Tests
{
	// Report plug-ins 012-017. Report settings derive from Common.UI's ViewModelBase (a WPF Window field), so
	// they cannot load under Mono: Execute/CacheData/CanShowReport of the reports are not run here.
	public class ReportPluginTests
	{
		private sealed class DataProvider : INormeRaDataProvider
		{
			public Transaction Transaction;
			public ISalesDataContext Context => null;
			public IReportManager ReportManager => null;
			public TransactionData GetOneTransaction(bool isSingleAndUnionReport = false, bool showDialog = true) => new TransactionData(Transaction, null);
			public TransactionData GetOneTransaction(Guid transactionGuid) => null;
			public TransactionUnionData GetOneTransactionUnion(bool showDialog = true) => null;
			public TransactionUnionData GetOneTransactionUnion(Guid transactionUnionGuid) => null;
			public User GetUser() => null;
		}

		private static XDocument Load(Stream stream)
		{
			using (stream)
			{
				return XDocument.Load(stream);
			}
		}

		private static List<string> Declared(XDocument definition, string element, string child = null)
		{
			return definition.Descendants().Where(o => o.Name.LocalName == element)
				.Select(o => child == null ? (string)o.Attribute("Name") : o.Elements().Single(e => e.Name.LocalName == child).Value)
				.Distinct().OrderBy(o => o).ToList();
		}

		private static Dictionary<string, object> Parameters(Guid orderGuid)
		{
			return new Dictionary<string, object>
			{
				{ "OrderGuid", new List<string> { orderGuid.ToString() } },
				{ "TransactionUnionGuid", new List<string> { null } }
			};
		}

		[Theory]
		[InlineData(typeof(NormeRa.Reports.Extra.OrderRows.TilausReportOrderRows))]
		[InlineData(typeof(NormeRa.Reports.Extra.OrderGeneralData.TilausReportOrderGeneralData))]
		[InlineData(typeof(NormeRa.Reports.Extra.OrderGeneralData.TilausvahvistusOrderGeneralData))]
		[InlineData(typeof(NormeRa.Reports.Extra.OrderGeneralData.TradeAgreementOrderGeneralData))]
		[InlineData(typeof(NormeRa.Reports.Standard.OrderRows.ProductOrderOrderRows))]
		[InlineData(typeof(NormeRa.Reports.Standard.OrderGeneralData.ProductOrderOrderGeneralData))]
		[InlineData(typeof(NormeRa.Reports.Standard.OrderGeneralData.OrderGeneralDataSorwp))]
		[InlineData(typeof(NormeRa.Reports.StandardZeroALV.OrderGeneralData.OrderGeneralDataSorwpZeroALV))]
		[InlineData(typeof(NormeRa.Reports.Standard.OtherReports.TransactionStatesReport))]
		public void SubreportDefinition_DeclaresTheDataSetsItsResolverAnswers(Type resolverType)
		{
			var resolver = (IReportDataSourceResolver)Activator.CreateInstance(resolverType);
			var definition = Load(ReportProcessor.GetReportStream(resolverType.Assembly, resolver.RdlcName));

			var answered = resolver.ResolveDataSets(new List<string>(), new DataProvider(), Parameters(Guid.NewGuid()));

			Assert.Equal(answered.Keys.OrderBy(o => o), Declared(definition, "DataSet"));
		}

		public static IEnumerable<object[]> Reports()
		{
			yield return new object[] { new NormeRa.Reports.Extra.SingleReports.SingleTransaction() };
			yield return new object[] { new NormeRa.Reports.Extra.SingleReports.Tilausvahvistus() };
			yield return new object[] { new NormeRa.Reports.Extra.SingleReports.TilausReport() };
			yield return new object[] { new NormeRa.Reports.Extra.MixedReports.TradeAgreement() };
			yield return new object[] { new NormeRa.Reports.Extra.UnionReports.UnionReport() };
			yield return new object[] { new NormeRa.Reports.Extra.UnionReports.TilausvahvistusUnion() };
			yield return new object[] { new NormeRa.Reports.Extra.UnionReports.TilausReportUnion() };
			yield return new object[] { new NormeRa.Reports.Standard.SingleReports.StandardSingleOrderReport() };
			yield return new object[] { new NormeRa.Reports.Standard.SingleReports.StandardSingleOrderReportWithPic() };
			yield return new object[] { new NormeRa.Reports.Standard.SingleReports.OrderConfirmationReport() };
			yield return new object[] { new NormeRa.Reports.Standard.SingleReports.ProductOrder() };
			yield return new object[] { new NormeRa.Reports.Standard.UnionReports.StandardMultiOrderReport() };
			yield return new object[] { new NormeRa.Reports.Standard.UnionReports.StandardMultiOrderReportWithPic() };
			yield return new object[] { new NormeRa.Reports.Standard.UnionReports.OrderConfirmationMiltiReport() };
			yield return new object[] { new NormeRa.Reports.StandardZeroALV.SingleReports.StandardSingleOrderReportZeroALV() };
			yield return new object[] { new NormeRa.Reports.StandardZeroALV.SingleReports.StandardSingleOrderReportWithPicZeroALV() };
			yield return new object[] { new NormeRa.Reports.StandardZeroALV.UnionReports.StandardMultiOrderReportZeroALV() };
			yield return new object[] { new NormeRa.Reports.StandardZeroALV.UnionReports.StandardMultiOrderReportWithPicZeroALV() };
		}

		// The definitions are loaded the way ReportView loads them: the main one, then every subreport by the
		// name GetSubreports gives (each report maps names to its own .rdlc); the main one may only name those.
		[Theory]
		[MemberData(nameof(Reports))]
		public void ReportDefinitions_LoadWithTheSubreportsTheReportNames(IRdlcReport report)
		{
			// The template is normally taken over from the report's data in CacheData.
			var template = report.GetType().GetProperty("StringTemplate");
			template.DeclaringType.GetProperty("StringTemplate").SetValue(report, new StringTemplate());

			var main = Load(report.GetReportStream());
			var subreports = report.GetSubreports().ToList();

			Assert.NotEmpty(Declared(main, "DataSet"));
			Assert.Subset(new HashSet<string>(subreports), new HashSet<string>(Declared(main, "Subreport", "ReportName")));
			foreach (var name in subreports)
			{
				Assert.Contains("OrderGuid", Declared(Load(report.GetReportStream(name)), "ReportParameter"));
			}
			Assert.Contains("ReportTitle", Declared(main, "ReportParameter"));
		}

		[Fact]
		public void SingleOrderReport_MainDefinitionDeclaresTheDataSetsTheReportResolves()
		{
			var report = new NormeRa.Reports.Standard.SingleReports.StandardSingleOrderReport();
			var provider = new DataProvider { Transaction = new Transaction { Id = Guid.NewGuid() } };

			var resolved = report.ResolveDataSets(new List<string>(), provider, null);
			var definition = Load(ReportProcessor.GetReportStream(report.GetType().Assembly, "StandardSingleOrderReport"));

			Assert.Equal(resolved.Keys.OrderBy(o => o), Declared(definition, "DataSet"));
		}

		[Fact]
		public void SorwpResolver_AnswersItsSubreportFromThePoolByOrderGuid()
		{
			var resolver = new NormeRa.Reports.Standard.OrderGeneralData.OrderGeneralDataSorwp();
			var orderGuid = Guid.NewGuid();
			var priceRows = new List<object>();
			var generalData = new object();
			ReportDataSourcePool.AddOrReplaceDataSource(orderGuid, "PriceRows", priceRows);
			ReportDataSourcePool.AddOrReplaceDataSource(orderGuid, "OrderGeneralDataProxy", generalData);

			var answered = resolver.ResolveDataSets(new List<string>(), new DataProvider(), Parameters(orderGuid));
			var unknown = resolver.ResolveDataSets(new List<string>(), new DataProvider(), Parameters(Guid.NewGuid()));

			Assert.Same(priceRows, answered["PriceRows"]);
			Assert.Same(generalData, ((object[])answered["OrderGeneralDataProxy"]).Single());
			Assert.Null(((object[])answered["GeneralReportDataProxy"]).Single());
			Assert.Null(unknown["PriceRows"]);
		}
	}
}
