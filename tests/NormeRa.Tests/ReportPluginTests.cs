/*
 * Checks the report plug-ins' definitions against what their code supplies, and the layouts of the
 * front-page price table. Load reads a definition as XML, and Declared pulls out the sorted names
 * it declares, so each test compares one name list with another: the data sets a subreport
 * resolver answers against the DataSet elements, and the subreports a report lists against the
 * ReportName values of its main definition. DataProvider stands in for the program's data provider
 * and hands out the fields set on it. CurrencySettings answers the public settings' currency for
 * the price-table test, which prices a room in an entity context before it calls the private table
 * builder by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Xml.Linq;
using Common.Utils;
using NormeRa.PelviVan.Data;
using NormeRa.Pricing;
using NormeRa.Reporting;
using NormeRa.Reporting.Proxies;
using NormeRa.Reporting.RdlcReports;
using NormeRa.Reports.Extra.SingleReports;
using ZALRIRO.Common.Utils;
using Xunit;

namespace NormeRa.Tests
{
	// Report plug-ins 012-017: their definitions and data-set resolvers. CacheData and Execute need the
	// database, so the reports' own jobs are run in ReportJobTests and ReportFigureTests on pooled data.
	public class ReportPluginTests
	{
		/// <summary>
		/// GetOneTransaction ignores both flags and wraps whatever Transaction and Rows hold, even
		/// when they are null; the Guid overload of the transaction lookup and the dialog overload
		/// of the union lookup always return null.
		/// </summary>
		internal sealed class DataProvider : INormeRaDataProvider
		{
			public Transaction Transaction;
			public TransactionUnion Union;
			public RoomRowProvider Rows;
			public ISalesDataContext Context { get; set; }
			public IReportManager ReportManager => null;
			public TransactionData GetOneTransaction(bool isSingleAndUnionReport = false, bool showDialog = true) => new TransactionData(Transaction, Rows);
			public TransactionData GetOneTransaction(Guid transactionGuid) => null;
			public TransactionUnionData GetOneTransactionUnion(bool showDialog = true) => null;
			/// <summary>
			/// When Union is unset, Union?.Id is a null Guid?, which never equals a Guid, so the
			/// lookup returns null.
			/// </summary>
			public TransactionUnionData GetOneTransactionUnion(Guid transactionUnionGuid) => Union?.Id == transactionUnionGuid ? new TransactionUnionData(Union, null) : null;
			public User GetUser() => null;
		}

		// The public settings answer only the currency, the one setting the price tables name.
		private sealed class CurrencySettings : RealProxy
		{
			/// <summary>
			/// Built over IPublicSettings, so GetTransparentProxy can be cast to that interface and
			/// every member call on it arrives in Invoke.
			/// </summary>
			public CurrencySettings() : base(typeof(IPublicSettings)) { }
			/// <summary>
			/// Property getters reach Invoke as methods named get_ plus the property name; any
			/// other member throws NotSupportedException naming it.
			/// </summary>
			public override IMessage Invoke(IMessage msg)
			{
				var call = (IMethodCallMessage)msg;
				if (call.MethodName != "get_Currency") throw new NotSupportedException(call.MethodName);
				// With no out arguments (null, 0), the ReturnMessage carries "EUR" back as the
				// getter's value.
				return new ReturnMessage("EUR", null, 0, call.LogicalCallContext, call);
			}
		}

		/// <summary>
		/// Takes ownership of the stream and disposes of it after reading, so a caller can pass
		/// GetReportStream's result inline.
		/// </summary>
		private static XDocument Load(Stream stream)
		{
			using (stream)
			{
				return XDocument.Load(stream);
			}
		}

		/// <summary>
		/// For every element whose local name is element, in any namespace, takes its Name
		/// attribute, or the text of its single child named child; an element without that
		/// attribute gives null, and Single throws if the child is missing or repeated. Duplicates
		/// are dropped and the result is sorted, so two Subreport elements that both name OrderRows
		/// yield just ["OrderRows"].
		/// </summary>
		private static List<string> Declared(XDocument definition, string element, string child = null)
		{
			return definition.Descendants().Where(o => o.Name.LocalName == element)
				.Select(o => child == null ? (string)o.Attribute("Name") : o.Elements().Single(e => e.Name.LocalName == child).Value)
				.Distinct().OrderBy(o => o).ToList();
		}

		/// <summary>
		/// Each parameter name maps to a list of string values; the union Guid's list holds a
		/// single null, as for an order outside a union.
		/// </summary>
		private static Dictionary<string, object> Parameters(Guid orderGuid)
		{
			return new Dictionary<string, object>
			{
				{ "OrderGuid", new List<string> { orderGuid.ToString() } },
				{ "TransactionUnionGuid", new List<string> { null } }
			};
		}

		/// <summary>
		/// Each resolver is created through its parameterless constructor, and its .rdlc is looked
		/// up in the resolver's own assembly by RdlcName.
		/// </summary>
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

			// No names are requested, the provider has no transaction and the Guid matches
			// nothing, so only the names of the data sets the resolver answers are under test, not
			// their contents.
			var answered = resolver.ResolveDataSets(new List<string>(), new DataProvider(), Parameters(Guid.NewGuid()));

			// Both sides are sorted, so a data set that is missing from either side, or extra on
			// either side, fails the assert.
			Assert.Equal(answered.Keys.OrderBy(o => o), Declared(definition, "DataSet"));
		}

		/// <summary>
		/// Each report is yielded as a new instance in its own argument array, which gives xUnit
		/// one test case per report.
		/// </summary>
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
			// The property is set through the type that declares it, because a PropertyInfo taken
			// from a derived type may not reach a private setter declared in its base.
			template.DeclaringType.GetProperty("StringTemplate").SetValue(report, new StringTemplate());

			var main = Load(report.GetReportStream());
			var subreports = report.GetSubreports().ToList();

			// A main definition that declares no data set fails here.
			Assert.NotEmpty(Declared(main, "DataSet"));
			// Assert.Subset takes the expected subset first, so every name GetSubreports gives
			// must appear as some Subreport's ReportName in the main definition.
			Assert.Subset(new HashSet<string>(subreports), new HashSet<string>(Declared(main, "Subreport", "ReportName")));
			foreach (var name in subreports)
			{
				// Every subreport definition, loaded by the name GetSubreports gives, must declare
				// OrderGuid, the parameter that Parameters above supplies to the resolvers.
				Assert.Contains("OrderGuid", Declared(Load(report.GetReportStream(name)), "ReportParameter"));
			}
			Assert.Contains("ReportTitle", Declared(main, "ReportParameter"));
		}

		// 013's front-page price table of one priced room: Cabinets (group, 337.5), Worktop (own row,
		// 200) and Freight (10 % additional row, 53.75), laid out by the version in general text 603.
		[Fact]
		public void SingleTransactionPriceTable_IsLaidOutByTheReportVersion()
		{
			// Installed before the rows are priced and the table is built, so every currency
			// lookup along the way gets "EUR".
			Services.OverrideSingleton((IPublicSettings)new CurrencySettings().GetTransparentProxy());
			using (var context = EntityPricingTests.CreateContext())
			{
				// The base cabinets (two at 10000) and the wall cabinet (5000) have true and sum
				// into the Cabinets row; the worktop has false and lands in Ungrouped.
				var transaction = new EntityPricingTests().CreateTransaction(1001, ("Base cabinet", 2, 10000, true), ("Wall cabinet", 1, 5000, true), ("Worktop", 1, 20000, false));
				context.TransactionSet.Attach(transaction);
				var database = new EntityPricingTests.CountingPricingDatabase(context);
				// Generating the room rows and then providing them prices the transaction;
				// GetPriceRows reads the result only through the provider.
				new RoomRowGenerator(transaction, database, null, true, false).Generate();
				var provider = new RoomRowProvider(transaction, database);
				provider.ProvideRows();
				// GetPriceRows is private, static and picked out by its parameter types
				// (IRowProvider, int), with no binder and no modifiers.
				var getPriceRows = typeof(SingleTransaction).GetMethod("GetPriceRows", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(IRowProvider), typeof(int) }, null);

				Func<int, List<TableHelper>> table = version => (List<TableHelper>)getPriceRows.Invoke(null, new object[] { provider, version });
				// A null first column reads as "", so the blank separator rows show up in the name
				// lists.
				Func<List<TableHelper>, IEnumerable<string>> names = rows => rows.Select(o => o.Column01 ?? "");

				// 0 (no version) is the legacy table: a row a group, the additional rows summed, no retail prices.
				var legacy = table(0);
				Assert.Equal(new[] { "Cabinets", "Ungrouped", "Lisärivit", "", "<b>Yhteensä</b>" }, names(legacy));
				Assert.All(legacy, o => Assert.True(string.IsNullOrEmpty(o.Column06)));
				// 337.5 for the cabinets plus 200 for the worktop plus 53.75 freight gives 591.25,
				// formatted with the current culture and the currency the proxy answers.
				Assert.Contains(591.25.ToString("F2") + " EUR", legacy.Last().Column04);
				// 2 adds the recommended retail prices (the units' list prices) beside the customer prices.
				var retail = table(2);
				Assert.Equal(names(legacy), names(retail));
				// 2 × 10000 + 5000 = 25000 in list prices, shown as 250.00.
				Assert.Equal(250.ToString("F2"), retail[0].Column06);
				// The retail total 503.75 is 250 + 200 for the worktop + 53.75 for the freight.
				Assert.Equal("<b>" + 503.75.ToString("F2") + " EUR</b>", retail.Last().Column06);
				// 3 closes the goods with a subtotal and lists each additional row after it.
				var separate = table(3);
				Assert.Equal(new[] { "Cabinets", "Ungrouped", "<b>Tavararivit yhteensä</b>", "", "Freight", "", "<b>Yhteensä</b>" }, names(separate));
				// The third row is the subtotal of the goods, 337.5 + 200 = 537.5, without the
				// freight.
				Assert.Equal("<b>" + 537.5.ToString("F2") + "</b>", separate[2].Column04);
				// 5 sums the groups into one accessories row.
				var accessories = table(5);
				Assert.Equal(new[] { "Oheistuotteet", "Lisärivit", "", "<b>Yhteensä</b>" }, names(accessories));
				Assert.Equal(537.5.ToString("F2"), accessories[0].Column04);

				// Groups that sum below zero (a credit) keep their accessories row, as the total counts them.
				var credit = new EntityPricingTests().CreateTransaction(1002, ("Credit", 1, -10000, true));
				context.TransactionSet.Attach(credit);
				new RoomRowGenerator(credit, database, null, true, false).Generate();
				// The table closure captured the provider variable, not its value, so after this
				// assignment table(5) reads the credit room.
				provider = new RoomRowProvider(credit, database);
				provider.ProvideRows();
				Assert.Equal("Oheistuotteet", table(5)[0].Column01);
			}
		}
	}
}
