/*
 * Defines the persisted options of the single order report: four checkboxes and a checklist of
 * structure numbers. Each option is stored under a key made from the report GUID plus a fixed tag.
 * AllSettings lists every option and drives both loading and saving. AllQuickSettings leaves out
 * the structure number list. The checklist options come from a delegate that, when invoked, reads
 * structure numbers from the default settings snapshot and reports duplicates. Saving writes only
 * the changed options and commits only when at least one of them changed.
 */
using System.Linq;
using Common.Utils;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan;
using NormeRa.PelviVan.Data;
using Tomers.WPF.Localization;

namespace NormeRa.Reporting
{
    public class SingleOrderReportSettings : ReportSettingsBase
    {
        public override System.Collections.Generic.IEnumerable<ReportSettingBase> AllSettings
        {
            get
            {
                // Load and Save visit the settings in the order listed here.
                yield return ShowStructureNumberListings;
                yield return ShowProducts;
                yield return ShowDetailedStructure;
                yield return ShowCustomerPrices;
                yield return ShowIndex;
                yield return ReportStructureNumbers;
            }
        }

        /// <summary>
        /// Lists the same settings as AllSettings except ReportStructureNumbers.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<ReportSettingBase> AllQuickSettings
        {
            get
            {
                yield return ShowStructureNumberListings;
                yield return ShowProducts;
                yield return ShowDetailedStructure;
                yield return ShowCustomerPrices;
                yield return ShowIndex;
            }
        }

        // Properties which is saved to database
        public ReportSetting<bool> ShowCustomerPrices { get; protected set; }
        public ReportSetting<bool> ShowDetailedStructure { get; private set; }
        public ReportSetting<bool> ShowProducts { get; protected set; }
        public ReportSetting<bool> ShowStructureNumberListings { get; private set; }
        public ReportSetting<bool> ShowIndex { get; private set; }

        // Structure numbers
        public ReportCollectionSetting<int> ReportStructureNumbers { get; private set; }

        public SingleOrderReportSettings(INormeRaDataProvider dataProvider, System.Guid reportGuid) : base(dataProvider.ReportManager, reportGuid)
        {
            // The GUID prefix keeps each report's values apart from those of other reports.
            // Products are shown by default.
            this.ShowProducts = new ReportSetting<bool>(
                Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.ReportSettings.ShowProducts", "Text", "Show products"),
                this.ReportGuid + " {show_products}", SettingDisplayType.CheckBox, true);

            // Detailed structure, index and customer prices start off, while structure number
            // listings start on.
            this.ShowDetailedStructure = new ReportSetting<bool>(
                Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.ReportSettings.ShowDetailedStructure", "Text", "Show detailed structure"),
                this.ReportGuid + " {show_detailed_structure}", SettingDisplayType.CheckBox, false);

            this.ShowStructureNumberListings = new ReportSetting<bool>(
                Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.ReportSettings.ShowStructureNumberListings", "Text", "Show structure number listings"),
                this.ReportGuid + " {show_structure_number_listings}", SettingDisplayType.CheckBox, true);

            this.ShowIndex = new ReportSetting<bool>(
                Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.ReportSettings.ShowIndex", "Text", "Show index"),
                this.ReportGuid + " {show_index}", SettingDisplayType.CheckBox, false);

            // Structure numbers
            System.Func<System.Collections.Generic.Dictionary<int, string>> options = () =>
            {
                // The body runs only when the delegate is invoked, not during construction. It
                // opens a fresh data context on each call, so the options follow the current
                // default snapshot.
                var structureOptions = new System.Collections.Generic.Dictionary<int, string>();
                using (var dataContext = Services.Get<ISalesDataContext>())
                {
                    // Entries are sorted by name before the duplicate check. When two structures
                    // share a number, the one whose name sorts first keeps the slot.
                    foreach (var structure in dataContext.TransactionSettingsSnapshotRepository
                        .GetDefaultSettingsSnapshot()
                        .StructureNumbers
                        .Select(o => new {Number = o.Number, Name = o.Name}).OrderBy(o => o.Name))
                    {
                        // Each label shows the name and the number, so structure 3 named "Walls"
                        // becomes "Walls (#3)".
                        var structureName = $"{structure.Name} (#{structure.Number})";
                        if (!structureOptions.ContainsKey(structure.Number))
                        {
                            structureOptions.Add(structure.Number, structureName);
                        }
                        else
                        {
                            // It is not intuitive for user why it shows duplicate settings,
                            // we need to notice the user that this setting contains duplicate structure numbers and therefore unexpected behaviour may occur.    
                            var existStructureName = structureOptions[structure.Number];

                            // A duplicate is never added. If "Floors (#3)" is already stored, a
                            // later "Walls (#3)" produces a message naming both and is dropped.
                            var errorMessage = string.Format(
                                Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.ReportSettings.SettingsContainIdenticalStructureNumbersFormat", "Text", "Settings contain identical structure numbers: {0} and {1}!"),
                                existStructureName, structureName);

                            // The message goes both to the critical log and to the error
                            // container, and the loop then moves on to the next structure.
                            Services.Get<ILogWriter>().Critical(errorMessage);
                            Services.Get<IErrorContainer>().AddError(errorMessage);
                        }
                    }
                }
                return structureOptions;
            };

            // This setting gets the option delegate as its last argument, in the place where the
            // checkboxes get their default value.
            this.ReportStructureNumbers = new ReportCollectionSetting<int>(
                Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.ReportSettings.ShowTransactionUniqueUnits", "Text", "Show transaction unique units of the following structure numbers"),
                this.ReportGuid + " {report_structure_numbers}",
                SettingDisplayType.CheckBoxList,
                options);

            this.ShowCustomerPrices = new ReportSetting<bool>(
                 Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Sales.ReportSettings.ShowCustomerPrices", "Text", "Show customer prices"),
                 this.ReportGuid + " {show_customer_prices}", SettingDisplayType.CheckBox, false);
        }

        public override string Category => "Single order report";

        public override void Load(IReportManager reportSettingManager)
        {
            // The base class loads first, and then each listed setting reads its own value through
            // the same manager.
            base.Load(reportSettingManager);
            foreach (var reportSetting in this.AllSettings)
            {
                reportSetting.Load(reportSettingManager);
            }
        }

        public override void Save(IReportManager reportSettingManager)
        {
            base.Save(reportSettingManager);

            // Save changed settings
            if (!this.AllSettings.Any(o => o.IsChanged))
            {
                // Returning here skips the final commit when no setting changed.
                return;
            }

            foreach (var reportSetting in this.AllSettings)
            {
                // Settings that did not change are not written again.
                if (reportSetting.IsChanged)
                {
                    reportSetting.Save(reportSettingManager);
                }
            }

            // A single commit follows all the individual saves.
            reportSettingManager.Save(null);
        }
    }
}
