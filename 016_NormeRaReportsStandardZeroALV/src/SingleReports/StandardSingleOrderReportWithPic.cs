/*
 * Two exported 0% ALV single-order reports, one with pictures and one without, plus the settings
 * class they share. Each report first lets the base class fill ReportDataSourcePool. It then
 * stores unified group-total price rows under "PriceRows" for the transaction id and shortens each
 * order row's description and colors in place. When ShowOnlyTotalPrice is on, the picture variant
 * also drops price rows tagged "excluded_SORWP" and clears Column02 on rows tagged
 * "modifiable_SORWP". Both reports load their settings and structure-number listings through the
 * same helpers, so setting keys are built from each report's own guid.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Tomers.WPF.Localization;

using NormeRa.PelviVan.Data;
using NormeRa.Reporting;
using NormeRa.Reporting.Helpers;
using NormeRa.Reporting.Proxies;
using Common.Utils;
using ZALRIRO.Common.Utils;
using NormeRa.Pricing;
using System.Collections.ObjectModel;
using NormeRa.Reporting.RdlcReports;

namespace NormeRa.Reports.StandardZeroALV.SingleReports
{
    [Export(typeof(IReport))]
    [Export(typeof(IReportDataSourceResolver))]
    public class StandardSingleOrderReportWithPicZeroALV : SingleOrderReport
    {
        /// <summary>
        /// Fixed identity of this report; setting keys such as "{show_only_total_price}" and
        /// "{report_structure_numbers}" are built by appending to it, so changing it changes which
        /// stored settings are read.
        /// </summary>
        private static readonly Guid _reportGuid = new Guid("b5f06ad2-74e9-4da4-a2b1-85e4c70ddc0d");

        public override Guid ReportGuid
        {
            get { return _reportGuid; }
        }

        public override string Title
        {
            get
            {
                return LanguageDictionary.Current.Translate<string>("Loc.Sales.Reports.OrderWithPicZeroALV", "Text", "Order with picture ALV 0%");
            }
        }

        /// <summary>
        /// The second name matches the RdlcName of OrderGeneralDataSorwpZeroALV, which is how that
        /// resolver's data sets reach this report.
        /// </summary>
        public override IEnumerable<string> GetSubreports()
        {
            yield return "OrderRows";
            yield return "OrderGeneralDataSORWPZeroALV";
        }

        /// <summary>
        /// Only "SingleTransaction" is renamed, to this report's main template; every other name,
        /// such as a subreport, is loaded unchanged from this class's assembly and run through
        /// StringTemplate.
        /// </summary>
        public override Stream GetReportStream(string report)
        {
            if (report == "SingleTransaction")
            {
                report = "StandardSingleOrderReportWithPicZeroALV";
            }

            return ReportProcessor.ProcessReportFromStream(ReportProcessor.GetReportStream(typeof(StandardSingleOrderReportWithPicZeroALV).Assembly, report), StringTemplate);
        }

        public override Stream GetReportStream()
        {
            return GetReportStream("StandardSingleOrderReportWithPicZeroALV");
        }

        protected override IReportSettingsBase LoadSettings(INormeRaDataProvider dataProvider)
        {
            // The settings are built with this report's guid and loaded from the ReportManager
            // before being returned.
            var reportSettings = new StandardSingleOrderReportZeroALVSettings(dataProvider, ReportGuid);
            reportSettings.Load(dataProvider.ReportManager);
            return reportSettings;
        }

        protected override void PopulateReportDataSourcePool(INormeRaDataProvider dataProvider)
        {
            // The cast relies on Settings having come from LoadSettings above; any other settings
            // type would throw InvalidCastException here.
            var settings = (StandardSingleOrderReportZeroALVSettings)Settings;
            // The base call comes first because it fills the pool, including the "Rows" entry read
            // further down.
            base.PopulateReportDataSourcePool(dataProvider);

            var priceRowsString = LanguageDictionary.Current.Translate<string>("Loc.Reports.Standard.Pricing.OtherPricingRows", "Report", "Muut");
            var priceRows = FrontPagePriceGenerator.GetUnifiedGroupTotalsPriceRows(TransactionData.RoomRowProvider, false, priceRowsString, true, null, false, true);

            if (settings.ShowOnlyTotalPrice.DefaultValueT)
            {
                // The loop runs backwards so RemoveAt never shifts a row that is still to be
                // checked; with rows [a, b(excluded), c], c is checked at index 2 before b is
                // removed at index 1.
                for (int i = priceRows.Count - 1; i >= 0; i--)
                {
                    if (priceRows[i].Column11 != null && priceRows[i].Column11.Contains("excluded_SORWP"))
                        priceRows.RemoveAt(i);
                }

                // Matching uses Contains, so a tag only has to appear somewhere in Column11; rows
                // without Column11 are left unchanged.
                foreach(var item in priceRows)
                {
                    if (item.Column11 != null)
                    {
                        if(item.Column11.Contains("modifiable_SORWP"))
                        {
                            ChangeColumnValue(item, null);
                        }
                    }
                }

            }

            // AddOrReplace overwrites any "PriceRows" entry for this transaction, so the resolver
            // reads this filtered list rather than an earlier one.
            ReportDataSourcePool.AddOrReplaceDataSource(TransactionData.Transaction.Id, "PriceRows", priceRows);

            // The as-cast gives null if "Rows" is missing or is not a List<OrderRowProxy>, and the
            // trimming is then skipped.
            var orderRows = ReportDataSourcePool.GetDataSource(TransactionData.Transaction.Id, "Rows") as List<OrderRowProxy>;

            if (orderRows != null)
            {
                foreach (OrderRowProxy ora in orderRows)
                {
                    // Keeps only the text before the first '@': "Door@A12" becomes "Door", and
                    // text without '@' stays the same.
                    ora.Description = ora.Description.Split('@')[0];

                    // ToList is needed here because Select is lazy; without it, Clear would empty
                    // the source before the new values were read. Each color keeps its text before
                    // the first ';'.
                    var newList = ora.Colors.Select(o => o.Split(';')[0]).ToList();
                    ora.Colors.Clear();
                    ora.Colors.AddRange(newList);
                }
            }
        }

        /// <summary>
        /// Clears Column02 of the given price row in place.
        /// </summary>
        private void ChangeColumnValue(TableHelper item, string value)
        {
            item.Column02 = null;
        }

        protected override IEnumerable<TableHelper> GetStructureNumberListings()
        {
            return StandardSingleOrderReportZeroALV.GetStructureNumberListings(TransactionData.Transaction, ReportGuid);
        }

        /// <summary>
        /// Both 0% ALV single reports show row prices without VAT.
        /// </summary>
        protected override bool ShowRowPriceWithoutVat
        {
            get
            {
                return true;
            }
        }
    }

    /// <summary>
    /// Settings shared by both single-order reports; on top of the base settings, it adds the
    /// ShowOnlyTotalPrice flag.
    /// </summary>
    internal class StandardSingleOrderReportZeroALVSettings : SingleOrderReportSettings
    {
        public StandardSingleOrderReportZeroALVSettings(INormeRaDataProvider dataProvider, Guid reportGuid)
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

        /// <summary>
        /// ReportStructureNumbers appears here but not in AllQuickSettings, so it can be edited
        /// only in the full settings list.
        /// </summary>
        public override IEnumerable<ReportSettingBase> AllSettings
        {
            get
            {
                yield return ShowStructureNumberListings;
                yield return ShowProducts;
                yield return ShowDetailedStructure;
                yield return ShowCustomerPrices;
                yield return ReportStructureNumbers;
                yield return ShowOnlyTotalPrice;
            }
        }

        public override IEnumerable<ReportSettingBase> AllQuickSettings
        {
            get
            {
                yield return ShowStructureNumberListings;
                yield return ShowProducts;
                yield return ShowDetailedStructure;
                yield return ShowCustomerPrices;
                yield return ShowOnlyTotalPrice;
            }
        }
    }

    [Export(typeof(IReport))]
    [Export(typeof(IReportDataSourceResolver))]
    public class StandardSingleOrderReportZeroALV : SingleOrderReport
    {
        public override Guid ReportGuid { get; } = new Guid("0f3a606b-256a-465a-83bc-600dd3287837");

        public override string Title
        {
            get
            {
                return LanguageDictionary.Current.Translate<string>("Loc.Sales.Reports.OrderZeroALV", "Text", "Order 0% ALV");
            }
        }

        /// <summary>
        /// Fills the pool the same way as the picture variant, except that no ShowOnlyTotalPrice
        /// filtering is applied to the price rows.
        /// </summary>
        protected override void PopulateReportDataSourcePool(INormeRaDataProvider dataProvider)
        {
            base.PopulateReportDataSourcePool(dataProvider);

            var priceRowsString = LanguageDictionary.Current.Translate<string>("Loc.Reports.Standard.Pricing.OtherPricingRows", "Report", "Muut");
            ReportDataSourcePool.AddOrReplaceDataSource(TransactionData.Transaction.Id, "PriceRows", FrontPagePriceGenerator.GetUnifiedGroupTotalsPriceRows(TransactionData.RoomRowProvider, false, priceRowsString, true, null, false, true));
            var orderRows = ReportDataSourcePool.GetDataSource(TransactionData.Transaction.Id, "Rows") as List<OrderRowProxy>;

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
        }

        public override Stream GetReportStream()
        {
            // "StandardSingleOrderReport" is redirected by the overload below to the 0% ALV
            // template.
            return GetReportStream("StandardSingleOrderReport");
        }

        public override Stream GetReportStream(string report)
        {
            // The recursion ends because the replacement name no longer matches; any other name
            // goes to the base implementation.
            if (report == "StandardSingleOrderReport")
            {
                return GetReportStream("StandardSingleOrderReportZeroALV");
            }

            return base.GetReportStream(report);
        }

        protected override IReportSettingsBase LoadSettings(INormeRaDataProvider dataProvider)
        {
            var reportSettings = new StandardSingleOrderReportZeroALVSettings(dataProvider, ReportGuid);
            reportSettings.Load(dataProvider.ReportManager);
            return reportSettings;
        }

        /// <summary>
        /// Static so that the picture and multi-order reports can share it. It reads the int
        /// collection stored under reportGuid + " {report_structure_numbers}" from the
        /// IReportManager service, not from a loaded settings object.
        /// </summary>
        internal static IEnumerable<TableHelper> GetStructureNumberListings(Transaction transaction, Guid reportGuid)
        {
            Collection<int> structureNumbersSettingCollection = Services.Get<IReportManager>().GetCollectionSetting<int>(reportGuid + " {report_structure_numbers}");
            return StructureNumberListingGenerator.GetStructureNumberListings(transaction, structureNumbersSettingCollection);
        }

        protected override IEnumerable<TableHelper> GetStructureNumberListings()
        {
            return GetStructureNumberListings(TransactionData.Transaction, ReportGuid);
        }

        protected override bool ShowRowPriceWithoutVat
        {
            get
            {
                return true;
            }
        }
    }
}
