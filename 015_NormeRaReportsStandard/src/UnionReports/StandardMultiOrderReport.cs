/*
 * Defines the standard multi-order report for a transaction union, with its own main layout
 * "StandardMultiOrderReport". After the base pool fill it trims each child transaction's order
 * rows: descriptions lose everything from the first '@', and colours everything from the first
 * ';'. Structure number listings come from the StandardSingleOrderReport helper, and OrderHint
 * keeps the base value.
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
using Tomers.WPF.Localization;

namespace NormeRa.Reports.Standard.UnionReports
{
    [Export(typeof(IReport))]
    [Export(typeof(IReportDataSourceResolver))] //We must specify this in each derived instance
    public class StandardMultiOrderReport : MultiOrderReport
    {
        /// <summary>
        /// Static, so one GUID is shared by all instances.
        /// </summary>
        private static readonly Guid _reportGuid = new Guid("d3b4c1b3-bb87-4119-8635-6317e428395f");

        public override Guid ReportGuid => _reportGuid;

        public override string Title => LanguageDictionary.Current.Translate<string>("Loc.Sales.Reports.MultiOrder", "Text",
                                                                                     "Multi-order");

        public override Stream GetReportStream()
        {
            return GetReportStream("StandardMultiOrderReport");
        }

        #region Datasource pool

        protected override void PopulateReportDataSourcePool(INormeRaDataProvider dataProvider)
        {
            base.PopulateReportDataSourcePool(dataProvider);
            // Rows are pooled per child transaction Id; a missing or differently typed entry gives
            // null and that child is skipped.
            foreach (var child in TransactionUnionData.TransactionUnion.CalculatedChildren)
            {
                var rows = ReportDataSourcePool.GetDataSource(child.Id, "Rows") as List<OrderRowProxy>;

                if (rows != null)
                {
                    foreach (OrderRowProxy orderRowProxy in rows)
                    {
                        orderRowProxy.Description = orderRowProxy.Description.Split('@')[0];

                        // Materialized before Clear since Select is lazy; e.g. "White;x" becomes
                        // "White".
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
            return StandardSingleOrderReport.GetStructureNumberListings(transaction, ReportGuid);
        }
    }
}
