/*
 * A MEF-exported union order report in the factory group, also exported as a data source resolver.
 * It loads TilausReportUnionSettings and names two subreports. After the base data sources are
 * filled, it adds a "PriceRows" table built from the union's price rows and the main transaction's
 * VAT. CanShowReport refuses display until each mandatory general text has a value. Structure
 * number listings and price row conversion are delegated to SingleTransaction and TilausReport.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using NormeRa.PelviVan;
using NormeRa.PelviVan.Data;
using NormeRa.Helpers;
using NormeRa.Pricing.ViewModels;
using NormeRa.Reporting;
using NormeRa.Reporting.Proxies;
using NormeRa.Reports.Extra.SingleReports;
using Tomers.WPF.Localization;

namespace NormeRa.Reports.Extra.UnionReports
{
    [Export(typeof(IReport))]
    [Export(typeof(IReportDataSourceResolver))]
    public class TilausReportUnion : MultiOrderReport
    {
        /// <summary>
        /// Fixed identity of this report; it also prefixes its setting keys.
        /// </summary>
        private static readonly Guid _reportGuid = new Guid("b32e3551-1377-42f4-b251-c809e6f6d85f");

        /// <summary>
        /// Set only when the provider is a NormeRaDataProvider; otherwise it holds null.
        /// </summary>
        private NormeRaDataProvider _normeRaDataProvider;

        public override Guid ReportGuid => _reportGuid;

        public override string Title => "Tilaus (koonti)";

        public override int OrderHint => base.OrderHint + 50;

        public override bool IsLicensed => true;

        public override ReportGroup Group => ExtraReportGroups.Factory;

        public override IEnumerable<string> GetSubreports()
        {
            yield return "TilausReport_OrderRows";
            yield return "TilausReport_OrderGeneralData";
        }

        /// <summary>
        /// This report has no per-transaction settings.
        /// </summary>
        public override IEnumerable<TransactionReportSetting> TransactionReportSettings
        {
            get
            {
                yield break;
            }
        }

        protected override IReportSettingsBase LoadSettings(INormeRaDataProvider dataProvider)
        {
            var settings = new TilausReportUnionSettings(dataProvider, ReportGuid);
            settings.Load(dataProvider.ReportManager);
            return settings;
        }

        public override Stream GetReportStream()
        {
            return GetReportStream("TilausReportUnion");
        }

        public override Stream GetReportStream(string report)
        {
            // The report definition named by report is loaded from this assembly and then
            // processed with StringTemplate.
            return ReportProcessor.ProcessReportFromStream(ReportProcessor.GetReportStream(typeof(TilausReportUnion).Assembly, report), StringTemplate);
        }

        protected override void PopulateReportDataSourcePool(INormeRaDataProvider dataProvider)
        {
            base.PopulateReportDataSourcePool(dataProvider);

            // The source is keyed by the main transaction id and replaces any earlier "PriceRows"
            // source for that key.
            ReportDataSourcePool.AddOrReplaceDataSource(TransactionUnionData.TransactionUnion.MainTransaction.Id, "PriceRows", GetPriceRows());

            _normeRaDataProvider = dataProvider as NormeRaDataProvider;
        }

        public override bool CanShowReport(INormeRaDataProvider dataProvider, out string message)
        {
            bool retVal = true;
            message = null;
            if (dataProvider != null)
            {
                var transactionData = dataProvider.GetOneTransaction(true);

                // Throws InvalidCastException if Settings is not TilausReportUnionSettings.
                foreach (var generalTextMapping in ((TilausReportUnionSettings)Settings).MandatoryGeneralTextFields.ActualValues)
                {
                    int gtNumber = generalTextMapping.Key;
                    // SingleOrDefault throws if the transaction holds two values with the same
                    // number.
                    var gtValue = transactionData.Transaction.GeneralTexts.SingleOrDefault(o =>
                           o.GeneralText.Number == gtNumber);
                    if (gtValue == null || string.IsNullOrEmpty(gtValue.DisplayValue))
                    {
                        // The first missing field stops the check. For field 1001 the message
                        // becomes "General text number '1001' must have value before displaying
                        // this report".
                        message = LanguageDictionary.Current.Translate<string>("Loc.Reports.Extra.TilausReport.GeneralTextMissing",
                            "Text", "General text number '{0}' must have value before displaying this report");

                        message = string.Format(message, generalTextMapping.Key);
                        retVal = false;
                        break;
                    }
                }
            }
            else
            {
                // A null provider blocks the report and leaves message null.
                retVal = false;
            }
            return retVal;
        }

        public override void CleanUp()
        {
            base.CleanUp();
        }

        protected override IEnumerable<TableHelper> GetStructureNumberListings(Transaction transaction)
        {
            return SingleTransaction.GetStructureNumberListings(transaction, ReportGuid);
        }

        private IEnumerable<TableHelper> GetPriceRows()
        {
            var priceRows = TransactionUnionData.UnionRowProvider.PriceRows;
            // VAT is stored as a percentage: 24 becomes 0.24.
            double vat = TransactionUnionData.TransactionUnion.MainTransaction.Vat / 100d;

            return TilausReport.GetPriceRowsFromPricing(priceRows, vat);
        }
    }
}
