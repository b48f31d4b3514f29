/*
 * Produces a trade agreement report for a single transaction, exported through MEF both as a
 * report and as a data-set resolver. PopulateReportDataSourcePool stores a customer and dealer
 * proxy and two general-text entries in the data-source pool under the transaction Id, then writes
 * price-row variables into StringTemplate. ResolveDataSets later reads the same pool entries back
 * by name, so population must happen first for that transaction. GetReportStream loads an embedded
 * layout from this assembly and processes it with StringTemplate, which is how the price variables
 * reach the output. TradeAgreementSettings narrows the report's settings to the detailed-structure
 * option.
 */
namespace NormeRa.Reports.Extra.MixedReports
{
    using ZALRIRO.Common.Utils.Extensions;
    using NormeRa.PelviVan.Data;
    using NormeRa.Pricing;
    using NormeRa.Reporting;
    using NormeRa.Reports.Extra.SingleReports;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Holds the customer, address and dealer strings for the general-data section; only the
    /// salesperson name is computed, and it is read from the constructor's user on each access.
    /// </summary>
    public class TradeAgreementGeneralDataProxy
    {
        public TradeAgreementGeneralDataProxy(User user)
        {
            User = user;
        }

        protected User User { get; set; }

        public string DeliveryWeek { get; set; }

        /// <summary>
        /// Evaluated at each read, so the user passed to the constructor must be usable whenever
        /// the layout asks for this value; WithFallbackValue supplies "-" in place of a missing
        /// name.
        /// </summary>
        public string SalespersonName { get { return User.SalespersonName.WithFallbackValue("-"); } }

        public string CustomerPhone1 { get; set; }

        public string CustomerPhone2 { get; set; }

        public string CustomerEmail { get; set; }

        public string CustomerName1 { get; set; }

        public string CustomerName2 { get; set; }

        public string CustomerDeliveryAddressLine1 { get; set; }

        public string CustomerDeliveryAddressLine2 { get; set; }
        public string CustomerDeliveryAddressLine3 { get; set; }

        public string CustomerBillingAddressLine1 { get; set; }

        public string CustomerBillingAddressLine2 { get; set; }
        public string CustomerBillingAddressLine3 { get; set; }

        public string ResellerName { get; set; }
    }
}

namespace NormeRa.Reports.Extra.MixedReports
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.ComponentModel.Composition;
    using NormeRa.Pricing;
    using NormeRa.Pricing.ViewModels;
    using NormeRa.Reporting;
    using NormeRa.Reporting.Proxies;
    using NormeRa.Reports.Extra.SingleReports;
    using NormeRa.PelviVan.Data;
    using ZALRIRO.Common.Utils.Extensions;

    #region Exports

    // Both exports point at this one class, so the composition container can supply it as a report
    // and as the resolver whose ResolveDataSets fills its data sets.
    [Export(typeof(IReport))]
    [Export(typeof(IReportDataSourceResolver))]

    #endregion

    public class TradeAgreement : SingleOrderReport
    {
        #region Private Fields

        private static readonly Guid _reportGuid = new Guid("8676c81f-8e6c-41c1-ae54-fb82827fd8ec");

        #endregion

        #region Properties
        public override Guid ReportGuid
        {
            get { return _reportGuid; }
        }

        public override string Title
        {
            get { return "Kauppasopimus"; }
        }

        /// <summary>
        /// Structure number listings come from the shared SingleTransaction helper, keyed by this
        /// report's Guid.
        /// </summary>
        protected override IEnumerable<TableHelper> GetStructureNumberListings()
        {
            return SingleTransaction.GetStructureNumberListings(TransactionData.Transaction, ReportGuid);
        }
        #endregion

        #region Public Methods

        public override int OrderHint { get { return 300; } }

        public override bool IsLicensed { get { return true; } }

        /// <summary>
        /// Yields nothing, so this report offers no per-transaction report settings.
        /// </summary>
        public override IEnumerable<TransactionReportSetting> TransactionReportSettings
        {
            get
            {
                yield break;
            }
        }

        public override System.IO.Stream GetReportStream()
        {
            return GetReportStream("SingleTransaction");
        }

        /// <summary>
        /// The subreport name is already a resource name, so GetReportStream passes it through its
        /// default branch unchanged.
        /// </summary>
        public override IEnumerable<string> GetSubreports()
        {
            yield return "TradeAgreement_OrderGeneralData";
        }

        /// <summary>
        /// Maps logical names to resource names: "SingleTransaction" becomes "TradeAgreement",
        /// "OrderGeneralData" becomes "TradeAgreement_OrderGeneralData", and any other name is used
        /// as given.
        /// </summary>
        public override Stream GetReportStream(string report)
        {
            switch (report)
            {
                case "SingleTransaction":
                    report = "TradeAgreement";
                    break;
                case "OrderGeneralData":
                    report = "TradeAgreement_OrderGeneralData";
                    break;
                default:
                    break;
            }

            // The resource is looked up in this class's assembly and processed with
            // StringTemplate, so variables added in ProcessPriceRows appear only if they were set
            // before this call.
            return ReportProcessor.ProcessReportFromStream(ReportProcessor.GetReportStream(typeof(TradeAgreement).Assembly, report),
                this.StringTemplate);
        }

        public override ReportGroup Group
        {
            get { return ExtraReportGroups.Misc; }
        }

        public override ReportType ReportType
        {
            get { return ReportType.MixedReport; }
        }

        /// <summary>
        /// Settings are built for this report's Guid and loaded against the provider's report
        /// manager before being returned.
        /// </summary>
        protected override IReportSettingsBase LoadSettings(INormeRaDataProvider dataProvider)
        {
            var settingsData = new TradeAgreementSettings(dataProvider, ReportGuid);
            settingsData.Load(dataProvider.ReportManager);
            return settingsData;
        }

        /// <summary>
        /// Base population runs first; entries below use AddOrReplaceDataSource under the
        /// transaction Id, so a repeated run overwrites them rather than adding duplicates.
        /// </summary>
        protected override void PopulateReportDataSourcePool(INormeRaDataProvider dataProvider)
        {
            base.PopulateReportDataSourcePool(dataProvider);

            var structureListing = TransactionData.Transaction;

            var dataProxy = new TradeAgreementGeneralDataProxy(dataProvider.GetUser())
            {
                CustomerName1 = structureListing.Customer.Name1,
                CustomerName2 = structureListing.Customer.Name2,
                CustomerPhone1 = string.IsNullOrWhiteSpace(structureListing.Customer.HomePhone)
                    ? structureListing.Customer.Mobile
                    : structureListing.Customer.HomePhone,
                CustomerPhone2 = string.IsNullOrWhiteSpace(structureListing.Customer.HomePhone)
                    ? string.Empty
                    : structureListing.Customer.Mobile,
                CustomerEmail = structureListing.Customer.Email,
                CustomerBillingAddressLine1 = structureListing.Customer.Address.Street,
                CustomerBillingAddressLine2 = $@"{structureListing.Customer.Address.Index} {structureListing.Customer.Address.City}",
                CustomerBillingAddressLine3 = structureListing.Customer.Address.Country,
                CustomerDeliveryAddressLine1 = structureListing.Customer.DeliveryAddress.Street,
                CustomerDeliveryAddressLine2 = $@"{structureListing.Customer.DeliveryAddress.Index} {structureListing.Customer.DeliveryAddress.City}",
                CustomerDeliveryAddressLine3 = structureListing.Customer.DeliveryAddress.Country,
                ResellerName = structureListing.Dealer.Name.WithFallbackValue("-")
            };

            ReportDataSourcePool.AddOrReplaceDataSource(TransactionData.Transaction.Id, "TradeAgreementGeneralDataProxy", dataProxy);

            // FirstOrDefault takes the first general text numbered 605 or 606; when none exists,
            // null is stored, and ResolveDataSets still wraps and returns it.
            var guaranteeText = TransactionData.Transaction.GeneralTexts.FirstOrDefault(o => o.GeneralText.Number == 605);
            var deliveryText = TransactionData.Transaction.GeneralTexts.FirstOrDefault(o => o.GeneralText.Number == 606);
            ReportDataSourcePool.AddOrReplaceDataSource(TransactionData.Transaction.Id, "guaranteeText", guaranteeText);
            ReportDataSourcePool.AddOrReplaceDataSource(TransactionData.Transaction.Id, "deliveryText", deliveryText);

            // Price rows are handled last and write template variables, not pool entries.
            this.ProcessPriceRows(dataProvider);
        }

        /// <summary>
        /// Builds up to five displayed additional rows plus products and grand totals as formatted
        /// strings, added to StringTemplate as "priceRows", "priceProductsTotal" and "priceTotal".
        /// </summary>
        private void ProcessPriceRows(INormeRaDataProvider dataProvider)
        {
            var versionNumber = 0;

            var reportVersionText = TransactionData.Transaction.GeneralTexts.FirstOrDefault(o => o.GeneralText.Number == 603);
            // Only the part before the first dot counts: "3.2" gives 3. An empty or unparseable
            // part leaves versionNumber at 0, because TryParse writes 0 on failure.
            if (reportVersionText != null && reportVersionText.Value != null)
            {
                // Split version string
                int.TryParse(reportVersionText.Value.Split('.')[0], out versionNumber);
            }

            var priceRowOptions = SingleTransaction.PriceRowOptions.GetOptionsFromReportVersionNumber(versionNumber);

            // Version 0, whether absent or unparseable, forces the extra-group mode regardless of
            // the options returned for it.
            if (versionNumber == 0)
            {
                priceRowOptions.IncludeAdditionalRowsInExtraGroup = true;
            }
            
            IRowProvider rowProvider = null;

            // A transaction in a union takes its rows from the union's row provider; otherwise the
            // room row provider is used.
            if (TransactionData.Transaction.TransactionUnion == null)
            {
                rowProvider = TransactionData.RoomRowProvider;
            }
            else
            {
                rowProvider = dataProvider.GetOneTransactionUnion(TransactionData.Transaction.TransactionUnion.Id).UnionRowProvider;
            }

            // Rows whose total is null or within 0.005 of zero are dropped, so they never occupy
            // one of the five display slots.
            var additionalRows = rowProvider.PriceRows
                .OfType<PriceRowAdditionalViewModel>().Where(o => Math.Abs(o.Total.GetValueOrDefault()) > 0.005)
                .ToList();

            var priceRows = new List<NameValuePair<string, string>>();
            
            // In extra-group mode each row shows the fixed "Sisältyy hintaan" text instead of an
            // amount; otherwise its total is printed with two decimals, e.g. 49.5 as "49.50", with
            // the current culture's separator.
            foreach (var additionalRow in additionalRows)
            {
                priceRows.Add(new NameValuePair<string, string>(
                    additionalRow.Header,
                    priceRowOptions.IncludeAdditionalRowsInExtraGroup
                        ? "Sisältyy hintaan"
                        : $"{additionalRow.Total.GetValueOrDefault():F2}")
                );
            }

            // Only the first five rows go to the template; in the other mode the remaining rows
            // are folded into the products total below.
            StringTemplate.AddVariable("priceRows", priceRows.Take(5).ToList());

            // Reversing puts the last total row first: additionalRowsTotal is the final total row,
            // and firstAdditionalRow is the one just before it, or null when fewer than two exist.
            var totalRows = rowProvider.PriceRows.OfType<PriceRowTotalViewModel>().Reverse().ToList();
            var additionalRowsTotal = totalRows.FirstOrDefault();
            var firstAdditionalRow = totalRows.Count > 1 ? totalRows.Skip(1).FirstOrDefault() : null;

            // Example: total rows ending 1000 then 1200, with seven additional rows. In
            // extra-group mode all seven totals are added to 1000; otherwise only rows six and
            // seven are. A null Total on that row keeps the sum null, which F2 interpolation
            // prints as an empty string.
            double? priceProductsTotal = firstAdditionalRow == null ? 0 : firstAdditionalRow.Total;

            if (priceRowOptions.IncludeAdditionalRowsInExtraGroup)
            {
                priceProductsTotal += additionalRows.Sum(o => o.Total.GetValueOrDefault());
            }
            else
            {
                // skip the first 5 rows that are already above
                priceProductsTotal += additionalRows.Skip(5).Sum(o => o.Total.GetValueOrDefault());
            }

            // The grand total is the last total row's value, or 0 when there are no total rows.
            double? priceTotal = additionalRowsTotal == null ? 0 : additionalRowsTotal.Total;

            StringTemplate.AddVariable("priceProductsTotal", $"{priceProductsTotal:F2}");
            StringTemplate.AddVariable("priceTotal", $"{priceTotal:F2}");
        }

        /// <summary>
        /// Adds three single-element arrays built from the pool entries stored under the
        /// transaction Id; Dictionary.Add throws if the base result already holds one of these
        /// names.
        /// </summary>
        public override Dictionary<string, object> ResolveDataSets(IList<string> dataSetNames, INormeRaDataProvider dataProvider, Dictionary<string, object> parameters)
        {
            var mixedResult = base.ResolveDataSets(dataSetNames, dataProvider, parameters);
            mixedResult.Add("TradeAgreementGeneralDataProxy", new object[]
                {
                    ReportDataSourcePool.GetDataSource(TransactionData.Transaction.Id, "TradeAgreementGeneralDataProxy")
                });

            mixedResult.Add("guaranteeText", new object[]
            {
                ReportDataSourcePool.GetDataSource(TransactionData.Transaction.Id, "guaranteeText")
            });

            mixedResult.Add("deliveryText", new object[]
            {
                ReportDataSourcePool.GetDataSource(TransactionData.Transaction.Id, "deliveryText")
            });

            return mixedResult;
        }

        /// <summary>
        /// Name and value pair used for the template's price row list; the parameterless
        /// constructor allows creation through property setters.
        /// </summary>
        public class NameValuePair<TName, TValue>
        {
            public NameValuePair()
            {
            }

            public NameValuePair(TName name, TValue value)
            {
                this.Name = name;
                this.Value = value;
            }

            public TName Name { get; set; }
            public TValue Value { get; set; }
        }
        #endregion
    }

    #region Settings

    /// <summary>
    /// Exposes ShowDetailedStructure as the only setting and the only quick setting.
    /// </summary>
    public class TradeAgreementSettings : SingleOrderReportSettings
    {
        public TradeAgreementSettings(INormeRaDataProvider dataProvider, Guid reportGuid) : base(dataProvider, reportGuid)
        {
            // IsEnabled is cleared here, while Load below sets the option's default to true.
            ShowDetailedStructure.IsEnabled = false;
        }

        public override IEnumerable<ReportSettingBase> AllSettings
        {
            get
            {
                yield return ShowDetailedStructure;                
            }
        }

        public override IEnumerable<ReportSettingBase> AllQuickSettings
        {
            get
            {
                yield return ShowDetailedStructure;                
            }
        }

        /// <summary>
        /// Reads nothing from the report manager; only the default of ShowDetailedStructure is set.
        /// </summary>
        public override void Load(IReportManager reportSettingManager)
        {

            ShowDetailedStructure.DefaultValueT = true;
        }
    }

    #endregion
}
