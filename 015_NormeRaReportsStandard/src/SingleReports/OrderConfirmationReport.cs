/*
 * Defines the single-order confirmation report. It uses the standard single-order main layout but
 * swaps in its own general-data subreport. A translated upper-case title and the customer-price
 * setting are passed as report parameters. After the base pool fill it replaces the transaction's
 * price rows and trims text in each order row, and structure number listings come from the shared
 * StandardSingleOrderReport helper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using NormeRa.PelviVan.Data;
using NormeRa.Pricing;
using NormeRa.Reporting;
using NormeRa.Reporting.Proxies;
using Microsoft.Reporting.WinForms;
using Tomers.WPF.Localization;

namespace NormeRa.Reports.Standard.SingleReports
{
    [Export(typeof (IReport))]
    [Export(typeof(IReportDataSourceResolver))] //We must specify this in each derived instance
    public class OrderConfirmationReport : Reporting.SingleOrderReport
    {
        #region Constructor and overrides

        /// <summary>
        /// Fixed identity of this report; it is also passed to the structure-number helper.
        /// </summary>
        private readonly Guid _reportGuid = new Guid("8e022023-3883-4ea6-8fcc-a12005f0688e");

        public override Guid ReportGuid => _reportGuid;

        public override string Title => LanguageDictionary.Current.Translate<string>(
            "Loc.Sales.Reports.OrderConfirmation", "Text", "Order confirmation");

        /// <summary>
        /// ShowCustomerPrices is sent as the text of the setting's default value; the cast throws
        /// if Settings isn't a SingleOrderReportSettings.
        /// </summary>
        public override IEnumerable<ReportParameter> GetParameters()
        {
            yield return new ReportParameter("ReportTitle", LanguageDictionary.Current.Translate<string>(
                "Loc.Sales.Reports.OrderConfirmation",
                "Text", "Order confirmation").ToUpper());
            yield return new ReportParameter("ShowCustomerPrices",
                ((SingleOrderReportSettings)Settings).ShowCustomerPrices.DefaultValueT.ToString());
        }

        #endregion

        #region Datasource pool

        protected override void PopulateReportDataSourcePool(INormeRaDataProvider dataProvider)
        {
            // The base fill runs first, so the price rows stored below and the row edits act on
            // what it leaves in the pool for this transaction.
            base.PopulateReportDataSourcePool(dataProvider);
            var otherPricingRowsText = LanguageDictionary.Current.Translate<string>("Loc.Reports.Standard.Pricing.OtherPricingRows","Report", "Muut");
            // Stores the unified group-total price rows under "PriceRows" for this transaction,
            // passing the translated label for other pricing rows.
            ReportDataSourcePool.AddOrReplaceDataSource(TransactionData.Transaction.Id, "PriceRows", FrontPagePriceGenerator.GetUnifiedGroupTotalsPriceRows(TransactionData.RoomRowProvider, false, otherPricingRowsText, true, null, false, false));
            var rows = ReportDataSourcePool.GetDataSource(TransactionData.Transaction.Id, "Rows") as List<OrderRowProxy>;
            // The as-cast gives null when there is no "Rows" entry or it has another type, and the
            // trimming is then skipped.
            if (rows != null)
            {
                foreach (OrderRowProxy orderRowProxy in rows)
                {
                    // Keeps only the text before the first '@': "Door@12" becomes "Door", while
                    // text without '@' stays unchanged.
                    orderRowProxy.Description = orderRowProxy.Description.Split('@')[0];
                    // Each colour keeps the part before its first ';', e.g. "White;x" becomes
                    // "White". ToList must run before Clear because Select is lazy and would
                    // otherwise read the emptied list.
                    var colors = orderRowProxy.Colors.Select(o => o.Split(';')[0]).ToList();
                    orderRowProxy.Colors.Clear();
                    orderRowProxy.Colors.AddRange(colors);
                }
            }
        }

        #endregion

        /// <summary>
        /// Override this if you don't want the structure number listings
        /// </summary>
        protected override IEnumerable<TableHelper> GetStructureNumberListings()
        {
            return StandardSingleOrderReport.GetStructureNumberListings(TransactionData.Transaction, ReportGuid);
        }

        /// <summary>
        /// The main layout is the standard single-order one; the overload below swaps its
        /// general-data subreport.
        /// </summary>
        public override Stream GetReportStream()
        {
            return GetReportStream("StandardSingleOrderReport");
        }

        public override Stream GetReportStream(string report)
        {
            // The recursive call passes a different name, so on that pass it falls through to the
            // base loader.
            if (report == "OrderGeneralData")
            {
                return GetReportStream("OrderConfirmation_OrderGeneralData");
            }

            return base.GetReportStream(report);
        }

        public override int OrderHint
        {
            get
            {
                return base.OrderHint + 50; // This report should be at the bottom
            }
        }
    }
}
