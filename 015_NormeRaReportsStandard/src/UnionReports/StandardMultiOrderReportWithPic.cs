/*
 * Defines the multi-order report with pictures. It loads its main layout and subreports from this
 * assembly's resources and lists "OrderRows" and the "OrderGeneralDataSORWP" layout as subreports.
 * It uses its own settings type, which adds a ShowOnlyTotalPrice option. After the base pool fill,
 * each child's rows are trimmed as in the other multi-order reports, and when ShowOnlyTotalPrice
 * is set its pooled price rows are filtered and partly cleared. The pooled collections are changed
 * in place, so anything that later reads those pool entries sees the changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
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
    public class StandardMultiOrderReportWithPic : MultiOrderReport
    {
        private static readonly Guid _reportGuid = new Guid("c7e8e131-d560-4f9b-822c-d69134117556");

        public override Guid ReportGuid => _reportGuid;

        public override string Title => LanguageDictionary.Current.Translate<string>("Loc.Sales.Reports.MultiOrderWithPic", "Text",
                                                                                     "Multi-order with picture");

        /// <summary>
        /// The second name matches OrderGeneralDataSorwp.RdlcName.
        /// </summary>
        public override IEnumerable<string> GetSubreports()
        {
            yield return "OrderRows";
            yield return "OrderGeneralDataSORWP";
        }

        public override Stream GetReportStream(string report)
        {
            // Every layout name is loaded from resources of the assembly holding this class and
            // run through ReportProcessor with StringTemplate, without going through the base
            // loader.
            return ReportProcessor.ProcessReportFromStream(
                    ReportProcessor.GetReportStream(typeof(StandardMultiOrderReportWithPic).Assembly, report), StringTemplate);
        }

        #region Datasource pool

        protected override void PopulateReportDataSourcePool(INormeRaDataProvider dataProvider)
        {
            // The cast needs Settings to be the StandardMultiOrderReportWithPicSettings built by
            // LoadSettings and throws otherwise.
            var settings = (StandardMultiOrderReportWithPicSettings)Settings;
            base.PopulateReportDataSourcePool(dataProvider);
            foreach (var child in TransactionUnionData.TransactionUnion.CalculatedChildren)
            {
                var rows = ReportDataSourcePool.GetDataSource(child.Id, "Rows") as List<OrderRowProxy>;

                if (rows != null)
                {
                    foreach (OrderRowProxy orderRowProxy in rows)
                    {
                        orderRowProxy.Description = orderRowProxy.Description.Split('@')[0];

                        var colors = orderRowProxy.Colors.Select(o => o.Split(';')[0]).ToList();
                        orderRowProxy.Colors.Clear();
                        orderRowProxy.Colors.AddRange(colors);
                    }
                }

                // Filtering happens only when the entry is a Collection<TableHelper> and
                // ShowOnlyTotalPrice's default value is true.
                var priceRows = ReportDataSourcePool.GetDataSource(child.Id, "PriceRows") as Collection<TableHelper>;
                if (priceRows != null && settings.ShowOnlyTotalPrice.DefaultValueT)
                {
                    // Walks backwards so RemoveAt doesn't shift rows not yet checked: for [A,
                    // B(excluded), C], i=2 keeps C, i=1 removes B, i=0 keeps A. The match is a
                    // case-sensitive substring test on Column11.
                    for (int i = priceRows.Count - 1; i >= 0 ; i--)
                    {
                        if (priceRows[i].Column11 != null && priceRows[i].Column11.Contains("excluded_SORWP"))
                            priceRows.RemoveAt(i);
                    }
                    // Rows marked "modifiable_SORWP" stay in the list but lose their Column02
                    // value.
                    foreach (var tableHelper in priceRows)
                    {
                        if (tableHelper.Column11 != null && tableHelper.Column11.Contains("modifiable_SORWP"))
                            ChangeColumnValue(tableHelper, null);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the row's Column02 to null.
        /// </summary>
        private void ChangeColumnValue(TableHelper item, string value)
        {
            item.Column02 = null;
        }

        #endregion

        /// <summary>
        /// Builds the settings type that holds ShowOnlyTotalPrice, then loads stored values through
        /// the report manager before returning it.
        /// </summary>
        protected override IReportSettingsBase LoadSettings(INormeRaDataProvider dataProvider)
        {
            var settings = new StandardMultiOrderReportWithPicSettings(dataProvider, ReportGuid);
            settings.Load(dataProvider.ReportManager);
            return settings;
        }

        /// <summary>
        /// Override this if you don't want the structure number listings
        /// </summary>
        protected override IEnumerable<TableHelper> GetStructureNumberListings(Transaction transaction)
        {
            return StandardSingleOrderReport.GetStructureNumberListings(transaction, ReportGuid);
        }

        public override Stream GetReportStream()
        {
            return GetReportStream("StandardMultiOrderReportWithPic");
        }

        public override int OrderHint
        {
            get
            {
                return base.OrderHint + 1; // This report should be at secondth place after the other StandardMultiOrderReport
            }
        }
    }
}
