/*
 * Builds a printable report for a union of transactions, with one section per child transaction
 * and shared general data from the union's main transaction. Initialize loads the settings.
 * CacheData then fetches the union and fills ReportDataSourcePool. Entries for the main
 * transaction and for each calculated child are keyed by that transaction's Id. ResolveDataSets,
 * GetParameters and GetReportStream all read the cached union, the pool or the StringTemplate
 * captured during population, so they depend on Initialize and a successful CacheData having run
 * first. CleanUp drops this state. MultiOrderReportSettings adds a room-totals switch and a
 * three-way choice of front-page prices to the single-order settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using NormeRa.PelviVan;
using NormeRa.PelviVan.Data;
using System.Windows;
using ZALRIRO.Common.Utils;
using NormeRa.Reporting.Proxies;
using NormeRa.Reporting.RdlcReports;
using Microsoft.Reporting.WinForms;
using TemplateEngine.Docx;
using Tomers.WPF.Localization;

namespace NormeRa.Reporting
{
    /// <summary>
    /// Abstract base for union reports; a concrete subclass must supply the structure number
    /// listings for each child transaction.
    /// </summary>
    public abstract class MultiOrderReport : RdlcReportBase
    {
        /// <summary>
        /// Set by Initialize and returned by Settings; it stays null until Initialize runs.
        /// </summary>
        protected IReportSettingsBase _settings;

        /// <summary>
        /// Called once per calculated child, and only when the ShowStructureNumberListings setting
        /// is on.
        /// </summary>
        protected abstract IEnumerable<TableHelper> GetStructureNumberListings(Transaction transaction);

        public override bool IsLicensed
        {
            get
            {
                return false;
            }
        }

        public override bool ShowInUserInterface
        {
            get { return true; }
        }

        /// <summary>
        /// Creates the three free-text settings with translated descriptions, each identified by
        /// its own key string ("additionalText1", "additionalText2", "additionalTextOwnPage").
        /// </summary>
        public MultiOrderReport()
        {
            var additionalText1Description =
                LanguageDictionary.Current.Translate<string>("Loc.Reports.Standard.AdditionalText1", "Text",
                    "Additional text 1 (printed on the first pages after seller details)");
            var additionalText2Description =
                LanguageDictionary.Current.Translate<string>("Loc.Reports.Standard.AdditionalText2", "Text",
                    "Additional text 2");
            var additionalTextOwnPageDescription =
                LanguageDictionary.Current.Translate<string>("Loc.Reports.Standard.AdditionalTextOwnPage", "Text",
                    "Additional text for separate page (printed as the second page of the report)");
            AdditionalText1TransactionSetting =
                new TransactionReportSetting(additionalText1Description, "additionalText1");
            AdditionalText2TransactionSetting =
                new TransactionReportSetting(additionalText2Description, "additionalText2");
            AdditionalTextOwnPageTransactionSetting =
                new TransactionReportSetting(additionalTextOwnPageDescription, "additionalTextOwnPage");
        }

        /// <summary>
        /// The properties are read at enumeration time, so a replacement assigned through a setter
        /// appears in later enumerations, always in the order text 1, text 2, own page.
        /// </summary>
        public override IEnumerable<TransactionReportSetting> TransactionReportSettings
        {
            get
            {
                yield return AdditionalText1TransactionSetting;
                yield return AdditionalText2TransactionSetting;
                yield return AdditionalTextOwnPageTransactionSetting;
            }
        }

        public override ReportType ReportType
        {
            get { return ReportType.Offer; }
        }

        public bool ExcludeVat { get; set; }

        public TransactionReportSetting AdditionalText1TransactionSetting { get; set; }
        public TransactionReportSetting AdditionalText2TransactionSetting { get; set; }
        public TransactionReportSetting AdditionalTextOwnPageTransactionSetting { get; set; }

        public override void Initialize(INormeRaDataProvider dataProvider)
        {
            _settings = LoadSettings(dataProvider);
        }

        /// <summary>
        /// Other members cast Settings to MultiOrderReportSettings, so an override must return that
        /// type or a subclass of it, or those casts throw InvalidCastException.
        /// </summary>
        protected virtual IReportSettingsBase LoadSettings(INormeRaDataProvider dataProvider)
        {
            MultiOrderReportSettings settings = new MultiOrderReportSettings(dataProvider, ReportGuid);
            settings.Load(dataProvider.ReportManager);
            return settings;
        }

        /// <summary>
        /// Needs TransactionUnionData from CacheData. The title is the main transaction's state
        /// name upper-cased with the current culture. ShowCustomerPrices is passed as
        /// bool.ToString(), giving "True" or "False".
        /// </summary>
        public override IEnumerable<ReportParameter> GetParameters()
        {
            yield return new ReportParameter("ReportTitle",
                TransactionUnionData.TransactionUnion.MainTransaction.State.Name.ToUpper(CultureInfo.CurrentCulture));
            yield return new ReportParameter("ShowCustomerPrices",
                ((MultiOrderReportSettings)Settings).ShowCustomerPrices.DefaultValueT.ToString());
        }

        public override Stream GetReportStream()
        {
            return GetReportStream("StandardMultiOrderReport");
        }

        public global::Common.Utils.StringTemplate StringTemplate { get; private set; }

        /// <summary>
        /// The template resource is looked up in the assembly of the concrete runtime type, so a
        /// subclass can ship its own templates. It is processed with StringTemplate, which only
        /// PopulateReportDataSourcePool assigns.
        /// </summary>
        public override Stream GetReportStream(string report)
        {
            return ReportProcessor.ProcessReportFromStream(ReportProcessor.GetReportStream(GetType().Assembly, report),
                StringTemplate);
        }

        public override IEnumerable<string> GetSubreports()
        {
            yield return "OrderGeneralData";
            yield return "OrderRows";
        }

        /// <summary>
        /// If no union is returned, this reports false and leaves TransactionUnionData null and the
        /// pool as it was.
        /// </summary>
        public override bool CacheData(INormeRaDataProvider dataProvider)
        {
            this.TransactionUnionData = dataProvider.GetOneTransactionUnion(true);
            if (this.TransactionUnionData == null)
            {
                return false;
            }

            PopulateReportDataSourcePool(dataProvider);

            return true;
        }

        public override bool CanShowReport(INormeRaDataProvider dataProvider, out string message)
        {
            message = null;
            return true;
        }

        protected TransactionUnionData TransactionUnionData { get; private set; }

        protected virtual string AdditionalRowGroupName
        {
            get
            {
                return
                    LanguageDictionary.Current.Translate<string>("Loc.Reports.Standard.Pricing.OtherPricingRows", "Report",
                        "Muut");
            }
        }

        /// <summary>
        /// Fills the pool in two tiers. General data, the proxies, price rows and the list of all
        /// children are keyed by the main transaction's Id. Totals, rows and listings are keyed by
        /// each child's Id.
        /// </summary>
        protected virtual void PopulateReportDataSourcePool(INormeRaDataProvider dataProvider)
        {
            // Clearing first keeps entries from a previously cached union from surviving under
            // stale transaction ids.
            ReportDataSourcePool.Clear();

            var settings = (MultiOrderReportSettings)Settings;

            // The cast to ReportSetting<FrontPagePriceOption> is what lets DefaultValueT be read
            // as the enum value.
            TransactionUnionGeneralDataProxy generalDataProxy =
                new TransactionUnionGeneralDataProxy(this.TransactionUnionData.TransactionUnion,
                    ((ReportSetting<MultiOrderReportSettings.FrontPagePriceOption>)settings.FrontPagePrices).DefaultValueT,
                    this.TransactionUnionData.UnionRowProvider, dataProvider.Context, ReportGuid,
                    dataProvider.GetUser(), this.ExcludeVat);
            MultiOrderReportProxy multiOrderReportProxy = new MultiOrderReportProxy(ReportGuid.ToString(),
                TransactionUnionData.TransactionUnion.Id.ToString(), settings.ShowProducts.DefaultValueT,
                settings.ShowStructureNumberListings.DefaultValueT, settings.ShowDetailedStructure.DefaultValueT,
                settings.ShowRoomTotals.DefaultValueT,
                ((ReportSetting<MultiOrderReportSettings.FrontPagePriceOption>)settings.FrontPagePrices).DefaultValueT,
                TransactionUnionData.TransactionUnion.MainTransaction.TransactionNumber,
                settings.ShowIndex.DefaultValueT);

            // The template comes from the general-data proxy, and the whole union is exposed to
            // template expressions under the variable name "tu". GetReportStream later uses this
            // template.
            StringTemplate = generalDataProxy.StringTemplate;
            StringTemplate.AddVariable("tu", TransactionUnionData.TransactionUnion);

            // Both lists are materialized once and shared by every child in the loop below, rather
            // than queried per child.
            List<GeneralText> generalTexts = dataProvider.Context.GeneralTextRepository.GetGeneralTexts(GeneralTextScope.Transaction).ToList();
            List<FusionCatalogue> fusionCatalogueList = dataProvider.Context.GetQuery<FusionCatalogue>().ToList();

            ReportDataSourcePool.AddOrReplaceDataSource(TransactionUnionData.TransactionUnion.MainTransaction.Id, "GeneralReportDataProxy",
                new GeneralReportDataProxy(TransactionUnionData.TransactionUnion.MainTransaction, this.ReportGuid, generalTexts, Services.Get<IPublicSettings>(), Services.Get<global::Common.UI.ServiceLocator.IMessage>()));
            ReportDataSourcePool.AddOrReplaceDataSource(TransactionUnionData.TransactionUnion.MainTransaction.Id, "OrderGeneralDataProxy", generalDataProxy);
            ReportDataSourcePool.AddOrReplaceDataSource(TransactionUnionData.TransactionUnion.MainTransaction.Id, "MultiOrderReportProxy", multiOrderReportProxy);
            // The single Guid is wrapped in a one-element array so it can be handed out as a data
            // set like the other collections.
            ReportDataSourcePool.AddOrReplaceDataSource(TransactionUnionData.TransactionUnion.MainTransaction.Id, "MainTransactionGuid", new GuidWrapper[] { new GuidWrapper(TransactionUnionData.TransactionUnion.MainTransaction.Id) });
            ReportDataSourcePool.AddOrReplaceDataSource(TransactionUnionData.TransactionUnion.MainTransaction.Id, "PriceRows", generalDataProxy.PriceRows);
            // Holds one TransactionProxy per calculated child, in the union's child order.
            ReportDataSourcePool.AddOrReplaceDataSource(TransactionUnionData.TransactionUnion.MainTransaction.Id, "AllTransactions", TransactionUnionData.TransactionUnion.CalculatedChildren.Select(o => new TransactionProxy(o)).ToList());

            foreach (Transaction grouptransaction in TransactionUnionData.TransactionUnion.CalculatedChildren)
            {
                // Expects RoomTotals to hold an entry for each child's Id. The total is wrapped in
                // a one-element array like the main transaction Guid.
                ReportDataSourcePool.AddOrReplaceDataSource(grouptransaction.Id, "TotalPrice", new DoubleWrapper[] { new DoubleWrapper(generalDataProxy.RoomTotals[grouptransaction.Id]) });

                // When products are hidden, an empty list is still registered, so each child
                // always has a "Rows" entry.
                if (multiOrderReportProxy.ShowProducts)
                {
                    List<OrderRowProxy> rows = SingleOrderReport.GetTransactionRows(grouptransaction, fusionCatalogueList,
                        settings.ShowDetailedStructure.DefaultValueT,
                        settings.ShowCustomerPrices.DefaultValueT, null, ExcludeVat);
                    ReportDataSourcePool.AddOrReplaceDataSource(grouptransaction.Id, "Rows", rows);
                }
                else
                {
                    ReportDataSourcePool.AddOrReplaceDataSource(grouptransaction.Id, "Rows", new List<OrderRowProxy>());
                }

                // As with rows, an empty list stands in when listings are switched off, so the
                // "StructureNumberListings" key exists for every child.
                if (multiOrderReportProxy.ShowStructureNumberListings)
                {
                    ReportDataSourcePool.AddOrReplaceDataSource(grouptransaction.Id, "StructureNumberListings", GetStructureNumberListings(grouptransaction));
                }
                else
                {
                    ReportDataSourcePool.AddOrReplaceDataSource(grouptransaction.Id, "StructureNumberListings", new List<TableHelper>());
                }
            }
        }

        public override IReportSettingsBase Settings
        {
            get { return _settings; }
        }

        public override string RdlcName
        {
            get { return "MultiOrderReport"; }
        }

        public override int OrderHint
        {
            get { return 100; }
        }

        /// <summary>
        /// Ignores dataSetNames and parameters and returns the same four main-transaction data sets
        /// on each call. The two single proxies are wrapped in one-element arrays, while the other
        /// two entries are already collections. Throws if the union has not been cached, because
        /// TransactionUnionData is dereferenced.
        /// </summary>
        public override Dictionary<string, object> ResolveDataSets(IList<string> dataSetNames, INormeRaDataProvider dataProvider, Dictionary<string, object> parameters)
        {
            Dictionary<string, object> dataSets = new Dictionary<string, object>();
            dataSets.Add("MultiOrderReportProxy", new object[] { ReportDataSourcePool.GetDataSource(this.TransactionUnionData.TransactionUnion.MainTransaction.Id, "MultiOrderReportProxy") });
            dataSets.Add("MainTransactionGuid", ReportDataSourcePool.GetDataSource(this.TransactionUnionData.TransactionUnion.MainTransaction.Id, "MainTransactionGuid"));
            dataSets.Add("AllTransactions", ReportDataSourcePool.GetDataSource(this.TransactionUnionData.TransactionUnion.MainTransaction.Id, "AllTransactions"));
            dataSets.Add("GeneralReportDataProxy", new object[] { ReportDataSourcePool.GetDataSource(this.TransactionUnionData.TransactionUnion.MainTransaction.Id, "GeneralReportDataProxy") });

            return dataSets;
        }

        public override ReportGroup Group
        {
            get { return WellKnownReportGroups.UnionReports; }
        }

        /// <summary>
        /// After this, members that read TransactionUnionData, StringTemplate or the pool need a
        /// new CacheData call first.
        /// </summary>
        public override void CleanUp()
        {
            this.TransactionUnionData = null;
            StringTemplate = null;
            ReportDataSourcePool.Clear();
        }
    }

    /// <summary>
    /// Extends the single-order settings with a room-totals flag and the front-page price choice.
    /// Both are stored under keys derived from ReportGuid, so each report keeps its own values.
    /// </summary>
    public class MultiOrderReportSettings : SingleOrderReportSettings
    {
        public MultiOrderReportSettings(INormeRaDataProvider dataProvider, Guid reportGuid) : base(dataProvider, reportGuid)
        {
            // The key is ReportGuid followed by " {show_room_totals}", e.g. a report GUID g gives
            // "g {show_room_totals}". The choice is shown as radio buttons.
            ShowRoomTotals = new ReportSetting<bool>(LanguageDictionary.Current.Translate<string>("Loc.Sales.MultiOrderReport.ShowRoomTotals", "Text", "Room totals in listings"), ReportGuid + " {show_room_totals}", SettingDisplayType.RadioButtons, true);
            CreateFrontPageOptionsSetting();
        }

        /// <summary>
        /// Builds one radio option per enum value, each pairing the stored DatabaseValue with
        /// translated display text. RoomTotals is passed as the initially selected option.
        /// </summary>
        private void CreateFrontPageOptionsSetting()
        {
            var optionRoomTotals = new ReportSettingRadioOption<FrontPagePriceOption>()
            {
                DatabaseValue = FrontPagePriceOption.RoomTotals,
                Display = LanguageDictionary.Current.Translate<string>("Loc.Sales.MultiOrderReport.FrontPagePrices.RoomTotalsOnly", "Text",
                    "Show room totals")
            };

            var optionUnifiedGroupTotals = new ReportSettingRadioOption<FrontPagePriceOption>()
            {
                DatabaseValue = FrontPagePriceOption.UnifiedGroupTotals,
                Display =
                    LanguageDictionary.Current.Translate<string>("Loc.Sales.MultiOrderReport.FrontPagePrices.UnifiedGroupTotals", "Text",
                        "Show unified group totals")
            };

            var optionGroupTotalsByRoom = new ReportSettingRadioOption<FrontPagePriceOption>()
            {
                DatabaseValue = FrontPagePriceOption.GroupTotalsByRoom,
                Display =
                    LanguageDictionary.Current.Translate<string>("Loc.Sales.MultiOrderReport.FrontPagePrices.GroupTotalsByRoom", "Text",
                        "Show group totals by room")
            };

            FrontPagePrices =
               new ReportSettingChoice<FrontPagePriceOption>(LanguageDictionary.Current.Translate<string>("Loc.Sales.MultiOrderReport.FrontPagePrices", "Text",
                        "Prices on front page"), ReportGuid + " {front_page_prices}",
                        new[] { optionRoomTotals, optionUnifiedGroupTotals, optionGroupTotalsByRoom }, optionRoomTotals);
        }

        /// <summary>
        /// Builds a new list on each call: the inherited settings first, then ShowRoomTotals and
        /// FrontPagePrices.
        /// </summary>
        public override IEnumerable<ReportSettingBase> AllSettings
        {
            get
            {
                var settings = base.AllSettings.ToList();
                settings.Add(ShowRoomTotals);
                settings.Add(FrontPagePrices);
                return settings;
            }
        }

        /// <summary>
        /// Uses the same ordering as AllSettings, so both new settings are also offered among the
        /// quick settings.
        /// </summary>
        public override IEnumerable<ReportSettingBase> AllQuickSettings
        {
            get
            {
                var settings = base.AllQuickSettings.ToList();
                settings.Add(ShowRoomTotals);
                settings.Add(FrontPagePrices);
                return settings;
            }
        }

        /// <summary>
        /// The members have the implicit values 0, 1 and 2, in the same order as the radio options.
        /// RoomTotals is both the enum's default value and the setting's initial choice.
        /// </summary>
        public enum FrontPagePriceOption
        {
            RoomTotals,
            UnifiedGroupTotals,
            GroupTotalsByRoom,
        }

        /// <summary>
        /// Assigned once in the constructor; the private setter prevents outside replacement.
        /// </summary>
        public ReportSetting<bool> ShowRoomTotals { get; private set; }

        /// <summary>
        /// Assigned by CreateFrontPageOptionsSetting during construction. The report reads its
        /// DefaultValueT through a cast to ReportSetting&lt;FrontPagePriceOption&gt;.
        /// </summary>
        public ReportSettingChoice<FrontPagePriceOption> FrontPagePrices { get; private set; }
    }
}
