/*
 * Builds the product list report for one order, together with its settings. When data is filled,
 * the report reads ProductOrderSettings and may limit rows to the structure numbers in Doors. It
 * then gathers order rows from the transaction, or from each calculated child of its union, and
 * flattens and trims every row before storing them as the "Rows" data source. The filter list is
 * instance state that PopulateReportDataSourcePool rebuilds before AcceptUnit is handed to
 * GetTransactionRows, so that order of steps matters. ProductOrderSettings defines three quick
 * settings with keys derived from the report GUID and saves only those that changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using NormeRa.PelviVan.Data;
using NormeRa.Pricing;
using NormeRa.Reporting;
using NormeRa.Reporting.Helpers;
using NormeRa.Reporting.Proxies;
using Tomers.WPF.Localization;

namespace NormeRa.Reports.Standard.SingleReports
{
    /// <summary>
    /// Exported through MEF under both interfaces, so the type is found both as a report and as a
    /// data source resolver.
    /// </summary>
    [Export(typeof(IReport))]
    [Export(typeof(IReportDataSourceResolver))]
    public class ProductOrder : SingleOrderReport
    {
        public ProductOrder()
        {

        }
        
        /// <summary>
        /// Structure numbers a unit must have to pass AcceptUnit; an empty list lets every unit
        /// pass. It is rebuilt at the start of each PopulateReportDataSourcePool call.
        /// </summary>
        private readonly List<int> _acceptedStructNums = new List<int>();
        private static readonly Guid _reportGuid = new Guid("F5612EB1-E8FD-40DD-A27A-8C6862B13BA0");

       
        /// <summary>
        /// Structure numbers copied into _acceptedStructNums when the ShowDoors setting is on.
        /// </summary>
        private static readonly List<int> Doors = new List<int> { 5, 15, 67, 150 };

     


        public override Guid ReportGuid => _reportGuid;

        public override string Title
        {
            get { return LanguageDictionary.Current.Translate<string>("Loc.Sales.Reports.ProductOrder", "Text", "Product list"); }
        }

        /// <summary>
        /// Yields nothing, so this report offers no transaction report settings.
        /// </summary>
        public override IEnumerable<TransactionReportSetting> TransactionReportSettings
        {
            get
            {
                yield break;
            }
        }

        public override int OrderHint
        {
            get
            {
                return 300;
            }
        }

        public override Stream GetReportStream()
        {
            return GetReportStream("ProductOrder");
        }

        public override IEnumerable<Microsoft.Reporting.WinForms.ReportParameter> GetParameters()
        {
            var list = base.GetParameters().ToList();
            // The report receives the flag as bool.ToString text, "True" or "False"; the cast
            // relies on LoadSettings having produced a ProductOrderSettings.
            list.Add(new Microsoft.Reporting.WinForms.ReportParameter("ShowDescriptions", ((ProductOrderSettings)Settings).ShowDescriptions.DefaultValueT.ToString()));
            return list;
        }

        protected override void PopulateReportDataSourcePool(INormeRaDataProvider dataProvider)
        {
            // Clearing first keeps a filter from an earlier run from carrying over after ShowDoors
            // has been turned off.
            _acceptedStructNums.Clear();
            var settings = (ProductOrderSettings) Settings;

            if (settings.ShowDoors.DefaultValueT)
            {
                _acceptedStructNums.AddRange(Doors);
            }

            // The base class fills the pool first; any "Rows" source it leaves is replaced at the
            // end of this method.
            base.PopulateReportDataSourcePool(dataProvider);
            
           
            // Tuoteluettelo
            var tuoteluettelNtTransactions = new List<Guid>();
            // Without a union only this transaction is listed; with one, rows come from each
            // calculated child in that order, and the union's own Id is not added.
            if (TransactionData.Transaction.TransactionUnion == null)
            {
                // Ei union, joten tehdään normaalilla tavalla
                tuoteluettelNtTransactions.Add(TransactionData.Transaction.Id);
            }
            else
            {
                tuoteluettelNtTransactions = TransactionData.Transaction.TransactionUnion.CalculatedChildren.Select(o => o.Id).ToList();
            }

            // The catalogue is loaded once and shared by every GetTransactionRows call below.
            var activeItems = dataProvider.Context.GetQuery<FusionCatalogue>().ToList();
          
            var orderRowProxies = new List<OrderRowProxy>();
            foreach (var t in tuoteluettelNtTransactions)
            {
                // Each id is fetched again from the repository; rows are filtered through
                // AcceptUnit and use customer prices when ShowCustomerPrices is on.
                var orderRowProxiesTransaction = GetTransactionRows(
                    dataProvider.Context.TransactionRepository.GetById(t),
                    activeItems,
                    true,
                    settings.ShowCustomerPrices.DefaultValueT,
                    AcceptUnit,
                    false);

                orderRowProxies.AddRange(orderRowProxiesTransaction);
            }

            // Rows are changed in place: Description keeps only its text before the first '@', so
            // "Oak panel@pic" becomes "Oak panel", while text without '@' stays whole; each color
            // keeps only its part before the first ';'.
            foreach (var orderRowProxy in orderRowProxies)
            {
                // The name lookup falls back to the number as text, and IndentPt 0 flattens the
                // listing.
                orderRowProxy.StructureName = GetStructName(orderRowProxy.StructureNumber, dataProvider);
                // Ei sisennyksiä
                orderRowProxy.IndentPt = 0;

                // Huomautuksiin pysymää inline-kuvaa (standardi)
                orderRowProxy.Description = orderRowProxy.Description.Split('@')[0];

                // Ei tilauspyyntöjä inline-kuvaa
                var justAllColors = orderRowProxy.Colors.Select(o => o.Split(';')[0]).ToList();
                // The list is refilled in place rather than reassigned, so the row keeps the same
                // Colors instance.
                orderRowProxy.Colors.Clear();
                orderRowProxy.Colors.AddRange(justAllColors);
            }


            // Stored under the main transaction's Id even when rows came from union children,
            // replacing any "Rows" source from the base population.
            ReportDataSourcePool.AddOrReplaceDataSource(TransactionData.Transaction.Id, "Rows", orderRowProxies);
        }

        

        protected override IEnumerable<TableHelper> GetStructureNumberListings()
        {
            return StandardSingleOrderReport.GetStructureNumberListings(TransactionData.Transaction, ReportGuid);
        }

        public override IEnumerable<string> GetSubreports()
        {
            yield return "ProductOrder_OrderRows";
            yield return "ProductOrder_OrderGeneralData";
        }

        /// <summary>
        /// "SingleTransaction" is redirected to this report's main definition; subreport names such
        /// as "ProductOrder_OrderRows" pass through unchanged, are read from this assembly and are
        /// then processed with StringTemplate.
        /// </summary>
        public override System.IO.Stream GetReportStream(string report)
        {
            if (report == "SingleTransaction")
                report = "ProductOrder";

            var stream = ReportProcessor.GetReportStream(typeof(ProductOrder).Assembly, report);
            return ReportProcessor.ProcessReportFromStream(stream, StringTemplate);
        }

        /// <summary>
        /// The saved values replace the constructor defaults.
        /// </summary>
        protected override IReportSettingsBase LoadSettings(INormeRaDataProvider dataProvider)
        {
            // The settings build their keys from ReportGuid, so the stored values belong to this
            // report.
            var settings = new ProductOrderSettings(dataProvider, ReportGuid);
            settings.Load(dataProvider.ReportManager);
            return settings;
        }


        protected override bool AcceptUnit(Unit unit)
        {

            // With an empty list every unit passes; with ShowDoors on, a unit with StructureNumber
            // 15 passes and one with 16 does not.
            if(_acceptedStructNums.Count >0)
            {
                return _acceptedStructNums.Contains(unit.StructureNumber);
            }
            return true;
        }

        public string GetStructName(int structNumber, INormeRaDataProvider dataProvider)
        {
            // The default settings snapshot is fetched on every call, and this method runs once
            // per row.
            var data = dataProvider.Context.TransactionSettingsSnapshotRepository.GetDefaultSettingsSnapshot();

            // SingleOrDefault throws if two structures share the number; with no match, say 42,
            // the method returns "42".
            var struc = data.StructureNumbers.SingleOrDefault(o => o.Number == structNumber);

            if (struc != null)
                return struc.Name;

            return structNumber.ToString();

        }

        public override ReportGroup Group
        {
            get
            {
                return WellKnownReportGroups.MiscReports;
            }
        }

        public override ReportType ReportType
        {
            get
            {
                return ReportType.Renlabex;
            }
        }
    }



    /// <summary>
    /// Adds three boolean settings for the product list report to those of
    /// SingleOrderReportSettings.
    /// </summary>
    public class ProductOrderSettings : SingleOrderReportSettings
    {
        public ProductOrderSettings(INormeRaDataProvider dataProvider, Guid reportGuid) : base(dataProvider, reportGuid)
        {
           
            // Each key is the report GUID followed by a fixed suffix such as " {show_all}", so the
            // stored values are kept per report.
            ShowAll = new ReportSetting<bool>(LanguageDictionary.Current.Translate<string>("Loc.Sales.ReportSettings.ShowAll", "Text", "All"), ReportGuid + " {show_all}", SettingDisplayType.Quick, true);
            ShowDoors = new ReportSetting<bool>(LanguageDictionary.Current.Translate<string>("Loc.Sales.ReportSettings.ShowDoors", "Text", "Doors"), ReportGuid + " {show_doors}", SettingDisplayType.Quick, false);
            ShowDescriptions = new ReportSetting<bool>(LanguageDictionary.Current.Translate<string>("Loc.Sales.ReportSettings.ShowDescriptions", "Text", "Show descriptions"), ReportGuid + " {show_descriptions}", SettingDisplayType.Quick, true);

            // After construction, the inherited detailed structure, product and structure-number
            // listing settings default to on.
            ShowDetailedStructure.DefaultValue = true;
            ShowProducts.DefaultValue = true;
            ShowStructureNumberListings.DefaultValue = true;
            ShowAll.DefaultValue = true;

            // ShowAll defaults to true and is marked disabled.
            ShowAll.IsEnabled = false;

            ShowDoors.DefaultValue = false;
            ShowDescriptions.DefaultValue = true;

        }

        public ReportSetting<bool> ShowDoors { get; private set; }

        public ReportSetting<bool> ShowAll { get; protected set; }

        public ReportSetting<bool> ShowDescriptions { get; protected set; }

        /// <summary>
        /// Settingsien kategoria
        /// </summary>
        /// <remarks>Tällä määritellään mikä on NormeRain raportin kategoria</remarks>
        public override string Category
        {
            get { return "Product order report"; }
        }

        /// <summary>
        /// Lists the same three settings in the same order as AllQuickSettings; Save iterates this
        /// list.
        /// </summary>
        public override IEnumerable<ReportSettingBase> AllSettings
        {
            get
            {
                yield return ShowAll;
                yield return ShowDoors;
                yield return ShowDescriptions;
            }
        }

        public override IEnumerable<ReportSettingBase> AllQuickSettings
        {
            get
            {
                yield return ShowAll;
                yield return ShowDoors;
                yield return ShowDescriptions;
            }
        }


        public override void Save(IReportManager reportSettingManager)
        {
           
            // Base settings are saved first; among these three only changed ones are saved, and
            // the manager's Save(null) runs only when at least one changed.
            base.Save(reportSettingManager);

            if (AllSettings.Any(o => o.IsChanged))
            {
                foreach (var setting in AllSettings)
                {
                    if (setting.IsChanged)
                        setting.Save(reportSettingManager);
                }

                reportSettingManager.Save(null);
            }
        }
    }




}
