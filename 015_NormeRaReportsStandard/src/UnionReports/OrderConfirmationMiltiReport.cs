/*
 * Defines the multi-order confirmation report for a transaction union. It swaps the general-data
 * subreport for the order-confirmation one and passes a translated upper-case title and the
 * customer-price setting as parameters. After the base pool fill it trims the description and
 * colour texts of every child transaction's order rows. Structure number listings for each
 * transaction come from the StandardSingleOrderReport helper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using NormeRa.PelviVan.Data;
using NormeRa.Reporting;
using NormeRa.Reporting.Proxies;
using NormeRa.Reports.Standard.SingleReports;
using Microsoft.Reporting.WinForms;
using Tomers.WPF.Localization;

namespace NormeRa.Reports.Standard.UnionReports
{
    [Export(typeof(IReport))]
    [Export(typeof(IReportDataSourceResolver))] //We must specify this in each derived instance
    public class OrderConfirmationMiltiReport : MultiOrderReport
    {
        private readonly Guid _reportGuid = new Guid("e7b1dd0f-7e42-4899-adc8-4662364cdd89");

        public override Guid ReportGuid => _reportGuid;

        public override string Title => LanguageDictionary.Current.Translate<string>(
                                                        "Loc.Sales.Reports.MultiOrderConfirmation", "Text", "Multi-order confirmation");

        /// <summary>
        /// Uses the same translation key for its title as the single-order confirmation, so both
        /// print the same heading; the cast throws if Settings isn't a MultiOrderReportSettings.
        /// </summary>
        public override IEnumerable<ReportParameter> GetParameters()
        {
            yield return new ReportParameter("ReportTitle", LanguageDictionary.Current.Translate<string>(
                                                        "Loc.Sales.Reports.OrderConfirmation",
                                                        "Text", "Order confirmation").ToUpper());
            yield return new ReportParameter("ShowCustomerPrices",
                                             ((MultiOrderReportSettings)Settings).ShowCustomerPrices.DefaultValueT.ToString());
        }

        public override Stream GetReportStream(string report)
        {

            // Only the general-data subreport is replaced; the recursive call with the new name
            // reaches the base loader.
            if (report == "OrderGeneralData")
            {
                return GetReportStream("OrderConfirmation_OrderGeneralData");
            }

            return base.GetReportStream(report);
        }

        #region Datasource pool

        protected override void PopulateReportDataSourcePool(INormeRaDataProvider dataProvider)
        {
            base.PopulateReportDataSourcePool(dataProvider);
            // Each calculated child has its own "Rows" entry keyed by the child's Id; a missing or
            // differently typed entry gives null and that child is skipped.
            foreach (var child in TransactionUnionData.TransactionUnion.CalculatedChildren)
            {
                var rows = ReportDataSourcePool.GetDataSource(child.Id, "Rows") as List<OrderRowProxy>;

                if (rows != null)
                {
                    foreach (OrderRowProxy orderRowProxy in rows)
                    {
                        // Same trimming as the single-order confirmation: text before the first
                        // '@' is kept, and each colour keeps the text before its first ';'. The
                        // colours are copied to a list before Clear because Select runs lazily.
                        orderRowProxy.Description = orderRowProxy.Description.Split('@')[0];

                        var colors = orderRowProxy.Colors.Select(o => o.Split(';')[0]).ToList();
                        orderRowProxy.Colors.Clear();
                        orderRowProxy.Colors.AddRange(colors);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Override this if you don't want the structure number listings
        /// </summary>
        protected override IEnumerable<TableHelper> GetStructureNumberListings(Transaction transaction)
        {
            // Called once per transaction, passing this report's GUID to the shared helper.
            return StandardSingleOrderReport.GetStructureNumberListings(transaction, ReportGuid);
        }

        public override int OrderHint
        {
            get
            {
                // Two above the base hint, one above StandardMultiOrderReportWithPic.
                return base.OrderHint + 2;
            }
        }
    }
}
