/*
 * Checks the reporting assembly's helpers: it fills placeholders into an embedded report
 * definition, looks definitions up by name, matches the supplier definition against its resolver
 * and row type, resolves pooled data for order subreports, and tests the Excel formula and
 * column-name helpers. The pool tests share the static ReportDataSourcePool but key every entry by
 * a fresh Guid, so they don't read each other's data. Resolvers get their parameters through
 * Parameters, in the shape the viewer uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Common.Utils;
using NormeRa.PelviVan.Data;
using NormeRa.Reporting;
using NormeRa.Reporting.ExcelReports;
using NormeRa.Reporting.Proxies;
using NormeRa.Reporting.ReportBasedSupplier;
using Xunit;

namespace NormeRa.Tests
{
    public class ReportingTests
    {
        /// <summary>
        /// The assembly of OrderRows is the one whose embedded report definitions these tests read.
        /// </summary>
        private static readonly System.Reflection.Assembly ReportingAssembly = typeof(OrderRows).Assembly;

        /// <summary>
        /// If unionGuid is left null, the union entry is a one-item list holding null, as the tests
        /// without a union use it.
        /// </summary>
        private static Dictionary<string, object> Parameters(string orderGuid, string unionGuid = null)
        {
            // The viewer hands each subreport parameter over as its list of string values.
            return new Dictionary<string, object>
            {
                { "OrderGuid", new List<string> { orderGuid } },
                { "TransactionUnionGuid", new List<string> { unionGuid } }
            };
        }

        [Fact]
        public void ProcessReportFromStream_FillsPlaceholdersAndLocTexts()
        {
            var template = new StringTemplate();
            template.AddVariable("supplier", new { Name = "Nord & Co" });
            template.AddVariable("resellerNumber", "R-42");
            template.AddVariable("deliveryAddress", "Main St 1");

            string text;
            // The stream from GetReportStream has the template's variables put into it by
            // ProcessReportFromStream before it is read back as text.
            using (var reader = new StreamReader(ReportProcessor.ProcessReportFromStream(ReportProcessor.GetReportStream(ReportingAssembly, "ReportBasedSupplierReport"), template)))
            {
                text = reader.ReadToEnd();
            }

            // The ampersand comes out as &amp;, so the filled-in values are XML-escaped and the
            // document still parses.
            Assert.Contains("Order - Nord &amp; Co", text);
            Assert.Contains("Reseller number: R-42", text);
            Assert.Contains("Delivery address: Main St 1", text);
            // No "{" may remain, so every placeholder, loc texts included, was replaced.
            Assert.DoesNotContain("{", text);
            XDocument.Parse(text);
        }

        [Fact]
        public void GetReportStream_UnknownReport_Throws()
        {
            // An unknown definition name throws KeyNotFoundException instead of giving a null
            // stream.
            Assert.Throws<KeyNotFoundException>(() => ReportProcessor.GetReportStream(ReportingAssembly, "NoSuchReport"));
        }

        [Fact]
        public void SupplierReportDefinition_DeclaresEveryResolvedDataSetAndRowField()
        {
            var reportType = ReportingAssembly.GetType("NormeRa.Reporting.ReportBasedSupplier.ReportBasedSupplierReport");
            var report = (IReportDataSourceResolver)Activator.CreateInstance(reportType);
            var definition = XDocument.Load(ReportProcessor.GetReportStream(ReportingAssembly, report.RdlcName));
            // The DataSet elements are matched by local name so the RDL namespace doesn't matter;
            // ToDictionary throws if two data sets share a name.
            var dataSets = definition.Descendants().Where(o => o.Name.LocalName == "DataSet").ToDictionary(o => (string)o.Attribute("Name"));

            // Resolving with no provider and no parameters is used here only to list the names of
            // the data sets the report returns.
            foreach (var name in report.ResolveDataSets(new List<string>(), null, null).Keys)
            {
                Assert.True(dataSets.ContainsKey(name), name);
            }
            // Every DataField of UnitRows must name a property of
            // ReportBasedSupplierReportUnitRow, so renaming a property fails this test.
            foreach (var field in dataSets["UnitRows"].Descendants().Where(o => o.Name.LocalName == "DataField"))
            {
                Assert.NotNull(typeof(ReportBasedSupplierReportUnitRow).GetProperty(field.Value));
            }
        }

        [Fact]
        public void OrderRows_AnswersFromPoolByOrderGuid()
        {
            var id = Guid.NewGuid();
            var rows = new List<OrderRowProxy>();
            var listings = new List<TableHelper>();
            var total = new[] { new DoubleWrapper(12.5) };
            ReportDataSourcePool.AddOrReplaceDataSource(id, "Rows", rows);
            ReportDataSourcePool.AddOrReplaceDataSource(id, "StructureNumberListings", listings);
            ReportDataSourcePool.AddOrReplaceDataSource(id, "TotalPrice", total);

            // OrderRows takes the first value of OrderGuid as the pool key.
            var result = new OrderRows().ResolveDataSets(new List<string>(), null, Parameters(id.ToString()));

            // Assert.Same shows that the pool returns the stored instances themselves.
            Assert.Same(rows, result["Rows"]);
            Assert.Same(listings, result["StructureNumberListings"]);
            Assert.Same(total, result["TotalPrice"]);
        }

        [Fact]
        public void OrderRows_UnknownGuid_GivesNoData()
        {
            var result = new OrderRows().ResolveDataSets(new List<string>(), null, Parameters(Guid.NewGuid().ToString()));

            // An unknown Guid still gives all three data set keys, each with a null value.
            Assert.Equal(3, result.Count);
            Assert.All(result.Values, Assert.Null);
        }

        [Fact]
        public void OrderGeneralData_WithoutUnion_AnswersByOrderGuid()
        {
            var id = Guid.NewGuid();
            var proxy = new OrderGeneralData.DummyGeneralDataProxy();
            var priceRows = proxy.PriceRows;
            ReportDataSourcePool.AddOrReplaceDataSource(id, "OrderGeneralDataProxy", proxy);
            ReportDataSourcePool.AddOrReplaceDataSource(id, "PriceRows", priceRows);

            var result = new OrderGeneralData().ResolveDataSets(new List<string>(), null, Parameters(id.ToString()));

            // The proxy comes wrapped in a one-item object array, while PriceRows is the stored
            // list itself.
            Assert.Same(proxy, ((object[])result["OrderGeneralDataProxy"]).Single());
            Assert.Same(priceRows, result["PriceRows"]);
            // Nothing was pooled for GeneralReportDataProxy, so its array holds a single null.
            Assert.Null(((object[])result["GeneralReportDataProxy"]).Single());
        }

        [Fact]
        public void OrderGeneralData_WithUnion_AnswersByTheUnionsMainOrder()
        {
            var main = new Transaction { Id = Guid.NewGuid() };
            var union = new TransactionUnion { Id = Guid.NewGuid(), MainTransaction = main };
            var otherOrder = Guid.NewGuid();
            var proxy = new OrderGeneralData.DummyGeneralDataProxy();
            ReportDataSourcePool.AddOrReplaceDataSource(main.Id, "OrderGeneralDataProxy", proxy);
            ReportDataSourcePool.AddOrReplaceDataSource(otherOrder, "OrderGeneralDataProxy", new OrderGeneralData.DummyGeneralDataProxy());

            // The subreport of any order of the union gets the union's general data.
            var result = new OrderGeneralData().ResolveDataSets(new List<string>(), new ReportPluginTests.DataProvider { Union = union }, Parameters(otherOrder.ToString(), union.Id.ToString()));

            // With a union on the provider, the lookup uses the main transaction's Id rather than
            // otherOrder from OrderGuid, so the decoy proxy is not returned.
            Assert.Same(proxy, ((object[])result["OrderGeneralDataProxy"]).Single());
        }

        [Theory]
        [InlineData("=A1+B2", 3, "=A4+B5")]
        [InlineData("=$A$1+A$2+$A3", 1, "=$A$1+A$2+$A4")]
        [InlineData("A1", 1, "A1")]
        public void ShiftFormula_ShiftsRelativeRows(string formula, int rows, string expected)
        {
            // For example, "=A1+B2" shifted by 3 gives "=A4+B5"; $-anchored rows stay, and text
            // without "=" is left as it is.
            Assert.Equal(expected, ExcelReportHelpers.ShiftFormula(formula, rows));
        }

        [Theory]
        [InlineData(26, "Z")]
        [InlineData(52, "AZ")]
        [InlineData(16384, "XFD")]
        [InlineData(16385, "#REF!")]
        public void ToColumnName_GivesExcelLetters(int column, string expected)
        {
            // Columns count from 1, so 52 gives "AZ"; 16384 gives "XFD", the last column, and
            // 16385 gives "#REF!".
            Assert.Equal(expected, ExcelReportHelpers.ToColumnName(column));
        }
    }
}
