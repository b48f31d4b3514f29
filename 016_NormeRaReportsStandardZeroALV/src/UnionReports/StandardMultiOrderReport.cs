/*
 * Two exported 0% ALV multi-order reports over a transaction union, with and without pictures,
 * plus their shared settings class. Both set ExcludeVat before the base class fills
 * ReportDataSourcePool. They then trim the order rows of each calculated child transaction in
 * place, cutting descriptions at '@' and colors at ';'. The picture variant also filters each
 * child's "PriceRows" when ShowOnlyTotalPrice is on. Structure-number listings come from the
 * single-order report's static helper, keyed by each report's own guid.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using Tomers.WPF.Localization;

using NormeRa.PelviVan.Data;
using NormeRa.Reporting;
using NormeRa.Reporting.Proxies;
using NormeRa.Reporting.Helpers;
using NormeRa.Reports.StandardZeroALV.SingleReports;

namespace NormeRa.Reports.StandardZeroALV.UnionReports
{
    [Export(typeof(IReport))]
    [Export(typeof(IReportDataSourceResolver))]
    public class StandardMultiOrderReportZeroALV : MultiOrderReport
    {
        /// <summary>
        /// Fixed identity of this report; its setting keys are built from it.
        /// </summary>
        private static readonly Guid _reportGuid = new Guid("e3cdd07b-6254-4424-9c94-ec017ad5dd6d");

        public override Guid ReportGuid
        {
            get { return _reportGuid; }
        }

        public override string Title
        {
            get
            {
                return LanguageDictionary.Current.Translate<string>("Loc.Sales.Reports.MultiOrderZeroALV", "Text", "Multi-order 0% ALV");
            }
        }

        public override Stream GetReportStream()
        {
            // GetReportStream(string) is not overridden here, so the base loads the named
            // template.
            return GetReportStream("StandardMultiOrderReportZeroALV");
        }

        protected override IReportSettingsBase LoadSettings(INormeRaDataProvider dataProvider)
        {
            // Uses the picture variant's settings class, so this report's settings list also lacks
            // ShowCustomerPrices and ShowIndex and includes ShowOnlyTotalPrice.
            var reportSettings = new StandardMultiOrderReportWithPicZeroALVSettings(dataProvider, ReportGuid);
            reportSettings.Load(dataProvider.ReportManager);
            return reportSettings;
        }

        protected override void PopulateReportDataSourcePool(INormeRaDataProvider dataProvider)
        {
            // Set before the base call so that the pool the base builds already reflects excluding
            // VAT.
            ExcludeVat = true;
            base.PopulateReportDataSourcePool(dataProvider);
            // Pool entries are keyed per child transaction id, so each child's rows are looked up
            // and trimmed separately.
            foreach (Transaction transaction in TransactionUnionData.TransactionUnion.CalculatedChildren)
            {
                var orderRows = ReportDataSourcePool.GetDataSource(transaction.Id, "Rows") as List<OrderRowProxy>;

                if (orderRows != null)
                {
                    foreach (OrderRowProxy ora in orderRows)
                    {
                        // "Door@A12" becomes "Door"; a null Description would throw here.
                        ora.Description = ora.Description.Split('@')[0];

                        // The list is materialized before Clear so the new values are not read
                        // from an emptied list.
                        var newList = ora.Colors.Select(o => o.Split(';')[0]).ToList();
                        ora.Colors.Clear();
                        ora.Colors.AddRange(newList);
                    }
                }
            }

        }

        protected override IEnumerable<TableHelper> GetStructureNumberListings(Transaction transaction)
        {
            return StandardSingleOrderReportZeroALV.GetStructureNumberListings(transaction, ReportGuid);
        }
    }

    [Export(typeof(IReport))]
    [Export(typeof(IReportDataSourceResolver))]
    public class StandardMultiOrderReportWithPicZeroALV : MultiOrderReport
    {
        private static readonly Guid _reportGuid = new Guid("715fb80d-a07a-4417-a406-7117cf5789e7");

        public override Guid ReportGuid
        {
            get { return _reportGuid; }
        }

        public override string Title
        {
            get
            {
                return LanguageDictionary.Current.Translate<string>("Loc.Sales.Reports.MultiOrderWithPicZeroALV", "Text", "Multi-order with picture 0% ALV");
            }
        }

        public override IEnumerable<string> GetSubreports()
        {
            yield return "OrderRows";
            yield return "OrderGeneralDataSORWPZeroALV";
        }

        public override Stream GetReportStream(string report)
        {
            return ReportProcessor.ProcessReportFromStream(ReportProcessor.GetReportStream(typeof(StandardMultiOrderReportWithPicZeroALV).Assembly, report), StringTemplate);
        }

        protected override void PopulateReportDataSourcePool(INormeRaDataProvider dataProvider)
        {
            // The cast relies on LoadSettings below having produced this settings type.
            var settings = (StandardMultiOrderReportWithPicZeroALVSettings)Settings;
            ExcludeVat = true;
            base.PopulateReportDataSourcePool(dataProvider);
            foreach (Transaction transaction in TransactionUnionData.TransactionUnion.CalculatedChildren)
            {
                var orderRows = ReportDataSourcePool.GetDataSource(transaction.Id, "Rows") as List<OrderRowProxy>;

                if (orderRows != null)
                {
                    foreach (OrderRowProxy ora in orderRows)
                    {
                        ora.Description = ora.Description.Split('@')[0];

                        var newList = ora.Colors.Select(o => o.Split(';')[0]).ToList();
                        ora.Colors.Clear();
                        ora.Colors.AddRange(newList);
                    }
                }

                // The as-cast yields null unless the base stored "PriceRows" as a
                // Collection<TableHelper>; in that case no filtering happens for this child.
                var rows = ReportDataSourcePool.GetDataSource(transaction.Id, "PriceRows") as Collection<TableHelper>;
                if (rows != null)
                {
                    if(settings.ShowOnlyTotalPrice.DefaultValueT)
                    {
                        // Backwards iteration keeps the indices of the unchecked rows valid while
                        // RemoveAt shifts later rows down.
                        for (int i = rows.Count - 1; i >= 0; i--)
                        {
                            if (rows[i].Column11 != null && rows[i].Column11.Contains("excluded_SORWP"))
                                rows.RemoveAt(i);
                        }

                        foreach (var item in rows)
                        {
                            // Tags are matched as substrings, so a tag only has to appear
                            // somewhere in Column11.
                            if (item.Column11 != null && item.Column11.Contains("modifiable_SORWP"))
                            {
                                ChangeColumnValue(item, null);
                            }
                        }
                    }
                }
            }
        }

        private void ChangeColumnValue(TableHelper item, string value)
        {
            // Clears Column02 of the given price row in place.
            item.Column02 = null;
        }

        protected override IReportSettingsBase LoadSettings(INormeRaDataProvider dataProvider)
        {
            var reportSettings = new StandardMultiOrderReportWithPicZeroALVSettings(dataProvider, ReportGuid);
            reportSettings.Load(dataProvider.ReportManager);
            return reportSettings;
        }

        protected override IEnumerable<TableHelper> GetStructureNumberListings(Transaction transaction)
        {
            return StandardSingleOrderReportZeroALV.GetStructureNumberListings(transaction, ReportGuid);
        }

        public override Stream GetReportStream()
        {
            return GetReportStream("StandardMultiOrderReportWithPicZeroALV");
        }

        public override int OrderHint
        {
            get
            {
                // One above the base hint, so this report's hint differs from the plain
                // multi-order report, which keeps the base value.
                return base.OrderHint + 1;
            }
        }
    }

    internal class StandardMultiOrderReportWithPicZeroALVSettings : MultiOrderReportSettings
    {
        public StandardMultiOrderReportWithPicZeroALVSettings(INormeRaDataProvider dataProvider, Guid reportGuid)
            : base(dataProvider, reportGuid)
        {
            // Stored under the report guid plus " {show_only_total_price}", defaults to false, and
            // is shown as a quick setting.
            ShowOnlyTotalPrice = new ReportSetting<bool>
                (
                    LanguageDictionary.Current.Translate<string>("Loc.Sales.ReportSettings.ShowOnlyTotalPrice", "Text", "Show only total price"),
                    ReportGuid + " {show_only_total_price}",
                    SettingDisplayType.QuickSetting, defaultValue: false, tag: null
                );
        }

        public ReportSetting<bool> ShowOnlyTotalPrice { get; private set; }

        public override IEnumerable<ReportSettingBase> AllSettings
        {
            // Except removes the two settings from the base list, and Union appends
            // ShowOnlyTotalPrice; Union also drops any duplicate entries already present in the
            // base sequence.
            get { return base.AllSettings.Except(new ReportSettingBase[] { ShowCustomerPrices, ShowIndex }).Union(new ReportSettingBase[] { ShowOnlyTotalPrice }); } //show_only_total_price
        }

        public override IEnumerable<ReportSettingBase> AllQuickSettings
        {
            get { return base.AllQuickSettings.Except(new ReportSettingBase[] { ShowCustomerPrices, ShowIndex }).Union(new ReportSettingBase[] { ShowOnlyTotalPrice }); }//show_only_total_price
        }
    }
}
