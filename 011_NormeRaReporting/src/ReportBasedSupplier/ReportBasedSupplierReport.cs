/*
 * Builds a supplier report that is exported through MEF both as an IReport and as an
 * IReportDataSourceResolver. CacheData builds a StringTemplate holding the supplier, delivery
 * address and reseller number. It also turns the supplier's unit tree into flat, ordered, merged
 * rows kept in _cachedUnitRows, which ResolveDataSets hands to the RDLC under the name UnitRows.
 * GetReportStream runs the embedded RDLC through ReportProcessor with whichever StringTemplate was
 * built last, so the order of CacheData and ResolveDataSets decides which variables the template
 * holds. Settings is created on first use and shared by Title and CacheData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Common.Utils;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.PelviVan;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.ReportBasedSupplier;
using NormeRa.PelviVan.NormeRaService;
using NormeRa.Reporting.RdlcReports;
using Microsoft.Reporting.WinForms;
using Tomers.WPF.Localization;

namespace NormeRa.Reporting.ReportBasedSupplier
{
    [Export(typeof (IReport)), Export(typeof (IReportDataSourceResolver))]
    internal class ReportBasedSupplierReport : RdlcReportBase
    {
        /// <summary>
        /// Stays null until Settings is first read; Title checks it to tell whether settings exist
        /// yet.
        /// </summary>
        private ReportBasedSupplierReportSettings _settings;
        /// <summary>
        /// Stays null until CacheData has run; ResolveDataSets returns it as it is.
        /// </summary>
        private IEnumerable<ReportBasedSupplierReportUnitRow> _cachedUnitRows;
        public override Dictionary<string, object> ResolveDataSets(IList<string> dataSetNames, INormeRaDataProvider dataProvider, Dictionary<string, object> parameters)
        {
            // Replaces the template built by CacheData with one holding only the supplier
            // variable, so after this call GetReportStream sees no deliveryAddress or
            // resellerNumber.
            var settings = Settings as ReportBasedSupplierReportSettings;
            StringTemplate = new StringTemplate();
            StringTemplate.AddVariable("supplier", settings.Supplier);
            return new Dictionary<string, object>
            {
                {"UnitRows", _cachedUnitRows}
            };
        }
        public StringTemplate StringTemplate { get; private set; }
        public override string RdlcName
        {
            get { return "ReportBasedSupplierReport"; }
        }
        public override Guid ReportGuid
        {
            get { return ReportBasedSupplierImpl.ReportGuid; }
        }
        public override bool IsLicensed
        {
            get { return false; }
        }
        public override bool ShowInUserInterface
        {
            get { return false; }
        }
        public override int OrderHint
        {
            get { return 0; }
        }
        public override ReportType ReportType
        {
            get { return ReportType.TransactionAndMiscReports; }
        }
        public override ReportGroup Group
        {
            get { return WellKnownReportGroups.MiscReports; }
        }
        public override string Title
        {
            get
            {
                // Reads the field rather than Settings, so asking for the title never creates
                // settings. Before settings exist it returns the fixed report name; afterwards it
                // returns the translated "Supplier - " followed by the supplier's name, or the
                // translated Unknown when no supplier is set.
                if (_settings == null)
                    return "ReportBasedSupplierReport";
                var unknown = LanguageDictionary.Current.Translate("Loc.Reports.ReportBasedSupplierReport.Unknown", "Text", "Unknown");
                var supplierName = _settings.Supplier == null ? unknown : _settings.Supplier.Name;
                var supplier = LanguageDictionary.Current.Translate("Loc.Reports.ReportBasedSupplierReport.Supplier", "Text", "Supplier");
                return string.Format("{0} - {1}", supplier, supplierName);
                
            }
        }       
        public override void Initialize(INormeRaDataProvider dataProvider)
        {
        }
        public override bool CacheData(INormeRaDataProvider dataProvider)
        {     
            
            var settings = Settings as ReportBasedSupplierReportSettings;
            StringTemplate = new StringTemplate();
            StringTemplate.AddVariable("supplier", settings.Supplier);
            
            // Both lookups go through the supplier with the user from the data provider; the
            // delivery address also needs one transaction fetched from the provider.
            var deliveryAddress = settings.Supplier.GetReportDeliveryAddress(dataProvider.GetOneTransaction(true, true).Transaction, dataProvider.GetUser());
            StringTemplate.AddVariable("deliveryAddress", deliveryAddress);
            var resellerNumber = settings.Supplier.GetCalculatedResellerNumber(dataProvider.GetUser());
            StringTemplate.AddVariable("resellerNumber", resellerNumber);


            // Read from the service locator rather than from the publicSettings given to Prepare,
            // because CacheData receives only the data provider.
            var unitDisplayFormat = Services.Get<IPublicSettings>().ReportUnitDisplayFormat;

            // Top-level units of every UnitWrappers entry are sorted by Index with a
            // StringIndexPathComparer using '.', and children are sorted the same way. Each unit
            // becomes a row carrying its depth as Level, and GroupUnitRows is passed as the
            // grouping step. ToList runs the chain once, so the cache holds finished rows instead
            // of a query that would rebuild them on each read.
            var unitRows = settings.UnitWrappers
                .SelectMany(o => o.Value.OrderBy(o2 => o2.Unit.Index, new StringIndexPathComparer('.')))
                .FlattenAndTransformAndGroupMany(o => o.Children.OrderBy(o2 => o2.Unit.Index, new StringIndexPathComparer('.')), (o, level) => new ReportBasedSupplierReportUnitRow(o, unitDisplayFormat) { Level = level }, GroupUnitRows)
                .ToList();

            _cachedUnitRows = unitRows;
           
            return true;
        }

        /// <summary>
        /// Runs lazily: groups are formed and the first row of each is changed only as the result
        /// is enumerated.
        /// </summary>
        private IEnumerable<ReportBasedSupplierReportUnitRow> GroupUnitRows(IEnumerable<ReportBasedSupplierReportUnitRow> rows)
        {
            // The key joins every displayed field plus Level and Transaction with '|', so rows
            // merge only when they match on all of them, depth and transaction included. For
            // example, two otherwise equal rows with TotalQty 2 and 3 yield one row with TotalQty
            // 5.
            var list = rows.GroupBy(o => string.Join("|", o.UnitDisplay, o.Name, o.OrderCode, o.Description, o.Color, o.Dimensions, o.Handedness, o.Level, o.Transaction));
            foreach (var r in list)
            {
                // The first row of each group is reused and changed in place, so its other values
                // stand for the whole group; CustomerPrice is per unit and stays as it is.
                var newItem = r.First();
                newItem.TotalQty = r.Sum(o => o.TotalQty);
                yield return newItem;
            }
        }
        public override bool CanShowReport(INormeRaDataProvider dataProvider, out string message)
        {
            message = null;
            return true;
        }
        public override IReportSettingsBase Settings
        {
            // Created on first read and kept, so every caller shares one settings object.
            get { return _settings ?? (_settings = new ReportBasedSupplierReportSettings()); }
        }

        public override IEnumerable<TransactionReportSetting> TransactionReportSettings
        {
            get
            {
                yield break;
            }
        }
        public override void CleanUp()
        {
        }
        public override Stream GetReportStream()
        {
            return GetReportStream(RdlcName);
        }
        public override Stream GetReportStream(string report)
        {
            // Looks up the named RDLC resource in this class's assembly. If neither CacheData nor
            // ResolveDataSets has run yet, StringTemplate is still null when it is passed on.
            return ReportProcessor.ProcessReportFromStream(ReportProcessor.GetReportStream(GetType().Assembly, report), StringTemplate);
        }
        public override IEnumerable<ReportParameter> GetParameters()
        {
            yield break;
        }
        public override IEnumerable<string> GetSubreports()
        {
            yield break;
        }
    }
}
