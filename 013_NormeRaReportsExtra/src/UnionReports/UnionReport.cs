/*
 * Provides the exported report titled "Tarjous (koonti)", built on the multi-order report base.
 * LoadSettings creates and loads UnionReportSettings, which the other members read back by casting
 * Settings. Before display, CanShowReport checks that mandatory general texts have values and that
 * general text 603's version is not barred while room prices are shown, then defers to the base.
 * PopulateReportDataSourcePool derives a report version from text 603 to build the PriceRows data
 * source and adds a room-price variable to the string template, and ResolveDataSets adds a cover
 * image data set. GetReportStream processes the named definition with that same template.
 */
using Common.UI.ServiceLocator;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.PelviVan.Data;
using NormeRa.Helpers;
using NormeRa.Pricing;
using NormeRa.Reporting;
using NormeRa.Reporting.Proxies;
using NormeRa.Reporting.RdlcReports;
using NormeRa.Reports.Extra.Union;
using NormeRa.Reports.Extra.SingleReports;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Tomers.WPF.Localization;

namespace NormeRa.Reports.Extra.UnionReports
{
    [Export(typeof(IReport))]
    public class UnionReport : MultiOrderReport
    {
        /// <summary>
        /// Assigned at the end of PopulateReportDataSourcePool.
        /// </summary>
        protected NormeRaDataProvider _normeRaDataProvider;
        public UnionReport()
        {
            // Relabels the inherited additional-text setting for this report.
            AdditionalText1TransactionSetting.Name = "Lisäteksti (tulostuu etusivulle myyjän tietojen jälkeen)";
        }

        #region Public Properties
        /// <summary>
        /// Fixed identifier that LoadSettings passes to UnionReportSettings.
        /// </summary>
        public override Guid ReportGuid => new Guid("A14E1901-3941-402C-867B-5ECD973D0711");

        public override string Title => "Tarjous (koonti)";

        /// <summary>
        /// Places this report one step after the base report in the ordering hint.
        /// </summary>
        public override int OrderHint => base.OrderHint + 1;

        public override bool IsLicensed => true;

        public override ReportGroup Group
        {
            get
            {
                return ExtraReportGroups.Customer;
            }
        }
        #endregion Public Properties

        #region Protected Methods

        protected override IReportSettingsBase LoadSettings(INormeRaDataProvider dataProvider)
        {
            UnionReportSettings result;
            // Settings are loaded from the provider's report manager before being returned.
            result = new UnionReportSettings(dataProvider, ReportGuid, false);
            ((ReportSettingsBase)result).Load(dataProvider.ReportManager);
            return result;
        }

        #endregion Protected Methods

        #region Public Methods

        public override Stream GetReportStream()
        {
            //In normal case we use UnionReport.rdlc
            return GetReportStream("UnionReport");
        }
        /// <summary>
        /// Reads the named definition from this class's assembly and applies the shared
        /// StringTemplate, so the variable added in PopulateReportDataSourcePool is present only if
        /// that method ran first.
        /// </summary>
        public override Stream GetReportStream(string report)
        {
            return ReportProcessor.ProcessReportFromStream(ReportProcessor.GetReportStream(typeof(UnionReport).Assembly, report), base.StringTemplate);
        }
        protected override void PopulateReportDataSourcePool(INormeRaDataProvider dataProvider)
        {
            base.PopulateReportDataSourcePool(dataProvider);

            //Check union report for general text 603
            int reportVersion = 0;
            // The version is the part of general text 603 before the first dot, e.g. "5.2" gives
            // 5; a missing text or a non-numeric prefix leaves 0.
            GeneralTextValue gtv603 = base.TransactionUnionData.TransactionUnion.MainTransaction.GeneralTexts.FirstOrDefault(o => o.GeneralText.Number == 603);
            if (gtv603 != null && gtv603.Value != null)
            {
                string[] splitted = gtv603.Value.Split('.');
                int.TryParse(splitted[0], out reportVersion);
            }

            // Keyed by the main transaction's Id, this replaces any PriceRows source already
            // registered under that name.
            ReportDataSourcePool.AddOrReplaceDataSource(base.TransactionUnionData.TransactionUnion.MainTransaction.Id, "PriceRows", SingleTransaction.GetPriceRows(base.TransactionUnionData.UnionRowProvider, reportVersion));

            // The template variable carries the setting's DefaultValueT.
            base.StringTemplate.AddVariable("ShowRoomPricesAfterStructureNumberListings", ((UnionReportSettings)(object)((RdlcReportBase)this).Settings).ShowRoomPricesAfterStructureNumberListings.DefaultValueT);
            // Kept only when the provider is the concrete NormeRaDataProvider; otherwise it is
            // null.
            this._normeRaDataProvider = dataProvider as NormeRaDataProvider;
        }

        /// <summary>
        /// This older type of PriceRows is needed when rendering report to excel!!! Dont delete it.
        /// </summary>
        /// <returns></returns>
        public  List<TableHelper> GetPriceRows(int reportVersion)
        {
            SingleTransaction.PriceRowOptions priceRowOptions = SingleTransaction.PriceRowOptions.GetOptionsFromReportVersionNumber(reportVersion);

            // Uses the same helper and union row provider as the PriceRows data source, but with a
            // caller-supplied version.
            return SingleTransaction.GetPriceRows(base.TransactionUnionData.UnionRowProvider, reportVersion);
        }
        #endregion Public Methods

        public override Dictionary<string, object> ResolveDataSets(IList<string> dataSetNames, INormeRaDataProvider dataProvider, Dictionary<string, object> parameters)
        {
            // The CoverImage set is added to the base result; Add throws if the base already
            // returned a set with that name.
            Dictionary<string, object> dataSets = base.ResolveDataSets(dataSetNames, dataProvider, parameters);

            UnionReportSettings settings = (UnionReportSettings)(object)((RdlcReportBase)this).Settings;

            byte[] imageBuffer;

            // The image is fetched by the file id from the global cover image setting even when
            // the cover page is off; the show flag travels with the image inside the proxy.
            Guid globalCoverImageDbFileId = settings.GlobalCoverImageDbFileId.DefaultValueT;
            using (var context = Services.Get<ISalesDataContext>())
            {
                imageBuffer = context.DbFileRepository.GetFile(globalCoverImageDbFileId);
            }
            // A one-element array, so CoverImage is a data set with a single row.
            dataSets.Add("CoverImage", new CoverImageProxy[]
            {
                new CoverImageProxy(imageBuffer, settings.ShowCoverPage.DefaultValueT)
            });

            return dataSets;
        }

        protected override IEnumerable<TableHelper> GetStructureNumberListings(Transaction transaction)
        {
            // Delegates to the shared helper, passing this report's guid.
            return SingleTransaction.GetStructureNumberListings(transaction, ((RdlcReportBase)this).ReportGuid);
        }

        /// <summary>
        /// Returns false with a localized message at the first failed check; an exception is shown
        /// in a dialog and reported with a generic message; only when every check passes does the
        /// base decide.
        /// </summary>
        public override bool CanShowReport(INormeRaDataProvider dataProvider, out string message)
        {
            try
            {
                if (dataProvider != null)
                {
                    // Only one transaction is checked: on a union row the union's main transaction.
                    TransactionData transactionData = dataProvider.GetOneTransaction(true, showDialog: true);
                    // Each key is a general text number; a missing value or an empty DisplayValue
                    // blocks the report, e.g. key 601 gives "General text number '601' must have
                    // value…". SingleOrDefault throws on two values for one number, which ends in
                    // the catch block.
                    foreach (var kvp in (((RdlcReportBase)this).Settings as UnionReportSettings).MandatoryGeneralTextFields.ActualValues)
                    {
                        var gtNumber = kvp.Key;
                        var gtv = transactionData.Transaction.GeneralTexts.SingleOrDefault(o => o.GeneralText.Number == gtNumber);
                        if (gtv == null || string.IsNullOrEmpty(gtv.DisplayValue))
                        {
                            message = LanguageDictionary.Current.Translate<string>("Loc.Reports.Extra.TilausReport.GeneralTextMissing", "Text", "General text number '{0}' must have value before displaying this report");
                            message = string.Format(message, kvp.Key);
                            return false;
                        }
                    }
                }

                //#608706 paljon ylihintakohteita. lisätty ylihintojen kentän sisältävä version numeron varmistus

                #region Validate required general texts
                var settings = (UnionReportSettings)(object)((RdlcReportBase)this).Settings;

                // The version check applies only when either room-price option is on.
                if (settings.ShowRoomPricesAfterStructureNumberListings.DefaultValueT || settings.ShowRoomTotals.DefaultValueT)
                {
                    var gt603 = dataProvider.GetOneTransactionUnion(true).TransactionUnion.MainTransaction.GeneralTexts.FirstOrDefault(o => o.GeneralText.Number == 603);
                    if (gt603 != null && gt603.Value != null)
                    {
                        // Only the trimmed part before the first dot is compared: "5.1" is refused
                        // as version 5, "3.0" passes; the message shows the whole trimmed value.
                        string rawVersionNumber = gt603.Value.Split('.')[0].Trim();
                        if (new[] { "1", "2", "5", "6" }.Contains(rawVersionNumber))
                        {
                            string text = LanguageDictionary.Current.Translate<string>("Loc.Reports.NonStandard.CannotShowReportVersionBecauseRoomPricesAreVisible", "Text", "Cannot show report version '{0}' with separate room prices visible. Turn off options for showing separate room prices and render the report again.");
                            message = text.FormatEx(gt603.Value.Trim());
                            return false;
                        }
                    }
                }

                #endregion Validate required general texts

            }
            catch (Exception ex)
            {
                // The exception is shown to the user instead of being rethrown, and the report is
                // refused.
                Services.Get<IMessage>().ShowDialog(ex);
                message = "Error occurred, cannot show report";
                return false;
            }

            // Reached only when the mandatory texts and the version check have passed.
            return base.CanShowReport(dataProvider, out message);
        }

        public override void CleanUp()
        {
            base.CleanUp();
        }
    }
}
