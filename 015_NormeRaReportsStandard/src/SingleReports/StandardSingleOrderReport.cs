/*
 * Builds the standard order report for one transaction. After the base class fills the data source
 * pool, it adds grouped price totals as "PriceRows" and trims the descriptions and colors of the
 * existing "Rows" source in place. Its static GetStructureNumberListings is shared with the other
 * single order reports, each of which passes its own report GUID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using ZALRIRO.Common.Utils;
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
    public class StandardSingleOrderReport : SingleOrderReport
    {
        private readonly Guid _reportGuid = new Guid("86be7de1-5771-43c0-af09-130ea593f61e");

        public override Guid ReportGuid
        {
            get { return _reportGuid; }
        }

        public override string Title
        {
            get { return LanguageDictionary.Current.Translate<string>("Loc.Sales.Reports.Order", "Text", "Order"); }
        }

        protected override void PopulateReportDataSourcePool(INormeRaDataProvider dataProvider)
        {
            base.PopulateReportDataSourcePool(dataProvider);

            var defaultText = LanguageDictionary.Current.Translate<string>("Loc.Reports.Standard.Pricing.OtherPricingRows", "Report", "Muut");
            // Price rows are built from the room row provider, with the translated label as the
            // default text.
            var priceRows = FrontPagePriceGenerator.GetUnifiedGroupTotalsPriceRows(TransactionData.RoomRowProvider, false, defaultText, true, null, false, false);

            ReportDataSourcePool.AddOrReplaceDataSource(TransactionData.Transaction.Id, "PriceRows", priceRows);

            // The as-cast yields null when there is no "Rows" source or it is not a
            // List<OrderRowProxy>, and trimming is then skipped.
            var orderRowsList = ReportDataSourcePool.GetDataSource(TransactionData.Transaction.Id, "Rows") as List<OrderRowProxy>;
            if (orderRowsList != null)
            {
                // Each row keeps its description text before the first '@', and each color keeps
                // its part before the first ';'.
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
        /// Structure numbers are read from a collection setting keyed by reportGuid + "
        /// {report_structure_numbers}", so each calling report gets its own list.
        /// </summary>
        internal static IEnumerable<TableHelper> GetStructureNumberListings(Transaction transaction, Guid reportGuid)
        {
            var structureNumbers = Services.Get<IReportManager>().GetCollectionSetting<int>(reportGuid + " {report_structure_numbers}");
            return StructureNumberListingGenerator.GetStructureNumberListings(transaction, structureNumbers);
        }

        protected override IEnumerable<TableHelper> GetStructureNumberListings()
        {
            return GetStructureNumberListings(TransactionData.Transaction, ReportGuid);
        }
    }
}
