/*
 * Builds the order report with a picture for one transaction, loading its own settings and report
 * definition. Population runs the base class and computes grouped price totals. When
 * ShowOnlyTotalPrice is set, it drops rows tagged "excluded_SORWP" in Column11 and clears Column02
 * on rows tagged "modifiable_SORWP". The price rows are stored as "PriceRows", and the order rows
 * are then trimmed in place as in the other single order reports.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using NormeRa.PelviVan.Data;
using NormeRa.Pricing;
using NormeRa.Reporting;
using NormeRa.Reporting.Helpers;
using NormeRa.Reporting.Proxies;
using Tomers.WPF.Localization;

namespace NormeRa.Reports.Standard.SingleReports
{
    [Export(typeof (IReport))]
    [Export(typeof (IReportDataSourceResolver))]
    public class StandardSingleOrderReportWithPic : SingleOrderReport
    {
        private static readonly Guid _reportGuid = new Guid("f5ef213b-4bb8-43f9-8dbd-41a2b4451820");

        public override Guid ReportGuid
        {
            get { return _reportGuid; }
        }

        public override string Title
        {
            get { return LanguageDictionary.Current.Translate<string>("Loc.Sales.Reports.OrderWithPic", "Text", "Order with picture"); }
        }

        public override IEnumerable<string> GetSubreports()
        {
            yield return "OrderRows";
            yield return "OrderGeneralDataSORWP";
        }

        /// <summary>
        /// "SingleTransaction" maps to this report's main definition; subreports such as
        /// "OrderRows" and "OrderGeneralDataSORWP" load by their own names from this assembly.
        /// </summary>
        public override Stream GetReportStream(string report)
        {
            if (report == "SingleTransaction")
                report = "StandardSingleOrderReportWithPic";

            var stream = ReportProcessor.GetReportStream(typeof (StandardSingleOrderReportWithPic).Assembly, report);
            return ReportProcessor.ProcessReportFromStream(stream, StringTemplate);
        }

        public override Stream GetReportStream()
        {
            return GetReportStream("StandardSingleOrderReportWithPic");
        }

        protected override IReportSettingsBase LoadSettings(INormeRaDataProvider dataProvider)
        {
            var settings = new StandardSingleOrderReportWithPicSettings(dataProvider, ReportGuid);
            settings.Load(dataProvider.ReportManager);
            return settings;
        }

        protected override void PopulateReportDataSourcePool(INormeRaDataProvider dataProvider)
        {
            // The cast relies on LoadSettings having produced a
            // StandardSingleOrderReportWithPicSettings.
            var settings = (StandardSingleOrderReportWithPicSettings) Settings;
            base.PopulateReportDataSourcePool(dataProvider);

            var defaultText = LanguageDictionary.Current.Translate<string>("Loc.Reports.Standard.Pricing.OtherPricingRows", "Report", "Muut");
            var priceRows = FrontPagePriceGenerator.GetUnifiedGroupTotalsPriceRows(TransactionData.RoomRowProvider, false, defaultText, true, null, false, false);

            if (settings.ShowOnlyTotalPrice.DefaultValueT)
            {
                // Walking backwards lets RemoveAt drop a row without shifting rows not yet
                // visited; rows whose Column11 is null are always kept.
                for (var i = priceRows.Count - 1; i >= 0; i--)
                {
                    if (priceRows[i].Column11 != null)
                    {
                        if (priceRows[i].Column11.Contains("excluded_SORWP"))
                        {
                            priceRows.RemoveAt(i);
                        }
                    }
                }

                // For example, with rows A (excluded), B and C (modifiable), A is removed above
                // and C's Column02 is cleared here, leaving B and C.
                foreach (var item in priceRows)
                {
                    if (item.Column11 != null)
                    {
                        if (item.Column11.Contains("modifiable_SORWP"))
                        {
                            ChangeColumnValue(item, null);
                        }
                    }
                }
            }

            // The list, filtered or not, replaces any "PriceRows" source for this transaction.
            ReportDataSourcePool.AddOrReplaceDataSource(TransactionData.Transaction.Id, "PriceRows", priceRows);

            // Skipped when there is no "Rows" list of OrderRowProxy; otherwise each row keeps its
            // description before the first '@' and each color its part before the first ';'.
            var orderRowsList = ReportDataSourcePool.GetDataSource(TransactionData.Transaction.Id, "Rows") as List<OrderRowProxy>;
            if (orderRowsList != null)
            {
                foreach (var orderRowProxy in orderRowsList)
                {
                    // Huomautuksiin pysymää inline-kuvaa (standardi)
                    orderRowProxy.Description = orderRowProxy.Description.Split('@')[0];

                    // Ei tilauspyyntöjä inline-kuvaa
                    var justAllColors = orderRowProxy.Colors.Select(o => o.Split(';')[0]).ToList();
                    orderRowProxy.Colors.Clear();
                    orderRowProxy.Colors.AddRange(justAllColors);
                }
            }
        }

        /// <summary>
        /// Sets the given row's Column02 to null.
        /// </summary>
        private void ChangeColumnValue(TableHelper item, string value)
        {
            item.Column02 = null;
        }

        protected override IEnumerable<TableHelper> GetStructureNumberListings()
        {
            return StandardSingleOrderReport.GetStructureNumberListings(TransactionData.Transaction, ReportGuid);
        }
    }
}
