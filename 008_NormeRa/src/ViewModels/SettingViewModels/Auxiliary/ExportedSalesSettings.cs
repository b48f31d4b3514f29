/*
 * Turns the sales-related settings of a database into an XML-serializable object, and writes such
 * an object back into a data context. Create reads the public settings service, the default
 * transaction settings snapshot and several entity queries, and converts each item into an
 * Exported* counterpart. Import picks a settings snapshot to modify, loads shared lists of general
 * texts, fusion catalogues and user groups, and runs a fixed sequence of steps that pass those
 * lists and a supplier map from one step to the next. It then calls SaveChanges once at the end.
 * ImportValidate is a separate check that returns an error message or null, and it is meant to run
 * before Import. Each import step matches incoming items to existing rows by a natural key such as
 * a name or a number, creates a row where none matches and otherwise updates the row in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using Common.UI.ServiceLocator;
using Common.UI.Windows;
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Models;
using NormeRa.Pricing;
using NormeRa.Pricing.Database;
using NormeRa.UserManagement;
using Tomers.WPF.Localization;
using Common.Licensing;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    /// <summary>
    /// Root object of the settings file. Properties marked XmlArray/XmlArrayItem serialize as a
    /// wrapper element holding one named child element per list item. When an element is absent
    /// from an older file, the XmlSerializer leaves that list property null, and some import steps
    /// check for that.
    /// </summary>
    [Serializable]
    public class ExportedSalesSettings
    {
        #region Id

        /// <summary>
        /// Written as an XML attribute of the root element. Create sets it to the local time of the
        /// export, and Import does not read it.
        /// </summary>
        [XmlAttribute]
        public DateTime CreatedOn { get; set; }

        #endregion

        #region General

        /// <summary>
        /// Import writes this value only when it is greater than 0, so a file with 0 keeps the
        /// database's current VAT.
        /// </summary>
        public Double Vat { get; set; }
        /// <summary>
        /// Import skips a null currency and keeps the existing one.
        /// </summary>
        public String Currency { get; set; }
        public String FuturaPlanUri { get; set; }
        public Boolean ShowTransactionErpStatus { get; set; }
        /// <summary>
        /// Holds the integer value of SendAttachmentsWithTransactionOption. Create casts the enum
        /// to int and Import casts it back, so the numeric enum values must stay stable between
        /// versions of the file.
        /// </summary>
        public Int32 SendAttachmentsWithTransaction { get; set; }
        /// <summary>
        /// Integer form of ProfitCalculationBase, cast back to the enum on import with no range
        /// check.
        /// </summary>
        public Int32 ProfitCalculationBase { get; set; }
        public Int32 ZeroPriceUnitsAction { get; set; }
        public Int32 GraphicalUnitsAction { get; set; }
        public String ReportFooterText { get; set; }
        public String ReportAdditionalText1 { get; set; }
        public String ReportAdditionalText2 { get; set; }
        public String ReportUnitDisplayFormat { get; set; }
        /// <summary>
        /// Import applies this only when it is greater than 0.
        /// </summary>
        public Int32 OfferValidUntilDays { get; set; }
        public Int16 OwnDeliveryTimeDays { get; set; }
        public Boolean ShowDeliveryTimeDaysAsWeeksInReports { get; set; }
        public Boolean HideDeliveryTimeDayInReports { get; set; }
        /// <summary>
        /// Import applies this and the four Import...Regex strings only when they are not null,
        /// empty or whitespace. A blank value therefore never clears an existing setting.
        /// </summary>
        public String SendButtonText { get; set; }
        public String ImportIgnoreUnitsByNameRegex { get; set; }
        public String ImportIgnoreUnitsByOrderCodeRegex { get; set; }
        public String ImportIgnoreUnitsByDltEntryRegex { get; set; }
        public String ImportIgnoreUnitsByDescriptionRegex { get; set; }
        public Boolean AdjustSellerPriceToMatchFusionPrice { get; set; }
        public Boolean SendingDoesNotLockTransactions { get; set; }
        /// <summary>
        /// Import only adds names that are missing from the database and never removes any entry,
        /// so the ignore list can only grow.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("DltEntry")]
        public List<String> IgnoredDltEntries { get; set; }
        
        #endregion

        #region Pricing settings

        /// <summary>
        /// Exported from the default settings snapshot. Import matches them by Number within the
        /// snapshot chosen for the import.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("StructureNumber")]
        public List<ExportedStructureNumber> StructureNumbers { get; set; }
        [XmlArray]
        [XmlArrayItem("Group")]
        public List<ExportedGroup> Groups { get; set; }
        /// <summary>
        /// Import matches catalogues by FusionId. Structure number settings refer to catalogues by
        /// that same FusionId rather than by database Id.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("FusionCatalogue")]
        public List<ExportedFusionCatalogue> FusionCatalogues { get; set; }
        [XmlArray]
        [XmlArrayItem("ExtraToolbarButton")]
        public List<ExportedExtraToolbarButton> ExtraToolbarButtons { get; set; }
        [XmlArray]
        [XmlArrayItem("GeneralText")]
        public List<ExportedGeneralText> GeneralTexts { get; set; }
        [XmlArray]
        [XmlArrayItem("TransactionStates")]
        public List<ExportedTransactionState> TransactionStates { get; set; }
        [XmlArray]
        [XmlArrayItem("ReportTextTemplate")]
        public List<ExportedReportTextTemplate> ReportTextTemplates { get; set; }
        /// <summary>
        /// Column settings are stored as lists of key/value objects because XmlSerializer cannot
        /// serialize dictionaries. Import turns each list back into a dictionary with ToDictionary,
        /// which throws if a key appears twice.
        /// </summary>
        public List<KeyValue> PricingColumnVisibilitySettings { get; set; }
        public List<KeyValue> PricingColumnEnabledSettings { get; set; }
        public List<KeyValueString> PricingColumnHeaderSettings { get; set; }
        public Boolean ResetPricingColumns { get; set; }
        /// <summary>
        /// Contains only the users picked in the export wizard, or is empty. UserGroups holds the
        /// distinct groups of those users.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("User")]
        public List<ExportedUser> Users { get; set; }
        [XmlArray]
        [XmlArrayItem("AdditionalPricingRow")]
        public List<ExportedAdditionalPricingRow> AdditionalPricingRows { get; set; }
        [XmlArray]
        [XmlArrayItem("UserGroup")]
        public List<ExportedUserGroup> UserGroups { get; set; }
        
        #endregion

        #region Suppliers

        /// <summary>
        /// Has no XmlArray attributes, so the XmlSerializer uses its default element names for this
        /// list.
        /// </summary>
        public List<ExportedSupplier> Suppliers { get; set; }

        #endregion

        /// <summary>
        /// Checks the file against the current database before anything is written. Returns the
        /// first localized error message it finds, or null when the import may go ahead. Each check
        /// runs only when the matching option is selected in the wizard.
        /// </summary>
        internal static String ImportValidate(ISalesDataContext context, ImportSettingsWizardViewModel importSettings, ExportedSalesSettings settings)
        {
            // The user-count check runs against the users already in the database and the
            // license's MaxDatabaseUsers. See CanImportAllThoseUsers.
            if (importSettings.ImportUsers &&
               !CanImportAllThoseUsers(settings.Users, new UserManager(context), ZALRIRO.Common.Utils.Services.Get<ILicenseService>()))
            {
                return LanguageDictionary.Current.Translate<String>("Loc.Sales.ImportSettingsWizardView.ErrorUserCountExceedsLicenseMaxUserCount",
                                                                    "Text",
                                                                    "Cannot import users as their amount will exceed the maximum allowed user count in NormeRa specified by the installed license. Either uncheck the option to import users or make sure that the settings file has an appropriate amount of users to import/update.");
            }

            if (importSettings.ImportPricingOptions)
            {
                // Finds additional pricing row names that occur more than once in the file. For
                // example, rows named A, B and A give one group, A, with a count of 2, and the
                // message then lists "A". Import matches these rows to database rows by name, so
                // names must be unique.
                var duplicateAdditionalRowNames = settings.AdditionalPricingRows.Select(o => o.Name).GroupBy(o => o).Where(o => o.Count() > 1).ToList();
                if (duplicateAdditionalRowNames.Any())
                {
                    return LanguageDictionary.Current.Translate<String>("Loc.Sales.ImportSettingsWizardView.ErrorDuplicateAdditionalRowName",
                                                                        "Text",
                                                                        "Cannot import additional prices because there are duplicate names present ({0}). Either uncheck the option to import pricing options or make sure that the settings file does not contain any additional prices with duplicate names.").FormatEx(String.Join(", ", duplicateAdditionalRowNames.Select(o => o.Key)));
                }
            }

            return null;
        }

        /// <summary>
        /// Returns whether the active users in the file would fit into the license. Only names that
        /// are new among the currently active database users count against the free slots. For
        /// example, with a license for 10 and 7 active users there are 3 free slots, and a file
        /// holding active users a (already active), b, c and d adds 3 new names, so the method
        /// returns true. If the database already holds more active users than the license allows,
        /// the number of free slots is negative and the method returns false even when no new names
        /// are imported.
        /// </summary>
        internal static Boolean CanImportAllThoseUsers(IEnumerable<ExportedUser> exportedUsers, IUserManager userManager, ILicenseService licenseService)
        {
            // Despite its name, this holds the exported user objects themselves, not their user
            // names.
            var inputNonDeactivatedUsernames = exportedUsers.Where(o => !o.IsDeactivated).ToList();

            var alreadyExistingNonDeactivatedUsernames = userManager.GetAllUsers().Where(o => !o.IsDeactivated).Select(o => o.Username).ToList();
            
            var maxAllowedUsers = licenseService.LicenseAuthDataParameters.MaxDatabaseUsers;
            // Except removes duplicates, so a name repeated in the file counts once. A user who
            // exists in the database but is deactivated there counts as new if the file has that
            // user active.
            var newlyAddedNonDeactivatedUserCount = inputNonDeactivatedUsernames.Select(o => o.UserName).Except(alreadyExistingNonDeactivatedUsernames).Count();
            var canBeAddedNonDeactivatedUserCount = maxAllowedUsers - alreadyExistingNonDeactivatedUsernames.Count;

            return newlyAddedNonDeactivatedUserCount <= canBeAddedNonDeactivatedUserCount;
        }

        /// <summary>
        /// Writes the selected parts of the file into the context and saves once. Nothing is
        /// persisted if any step throws. The order of steps matters: general texts come before
        /// users because user settings resolve general texts from the shared list, and users come
        /// before groups because new user groups are added to dbUserGroups, where group settings
        /// look them up by name. Fusion catalogues and suppliers come before structure numbers
        /// because structure number settings resolve both.
        /// </summary>
        internal static void Import(ISalesDataContext context, ImportSettingsWizardViewModel importSettings, ExportedSalesSettings settings)
        {
            TransactionSettingsSnapshot settingsSnapshotToWorkWith = null;
            // When the current default snapshot is already referenced by any transaction, groups,
            // structure numbers and additional rows are written into a newly created default
            // snapshot. Otherwise the existing default snapshot is modified directly.
            var defaultSettingsSnapshot = context.TransactionSettingsSnapshotRepository.GetDefaultSettingsSnapshot();
            if (defaultSettingsSnapshot.Transactions.Any())
            {
                settingsSnapshotToWorkWith = context.TransactionSettingsSnapshotRepository.CreateNewDefaultSettingsSnapshot();
            }
            else
            {
                settingsSnapshotToWorkWith = defaultSettingsSnapshot;
            }

            // These lists are loaded once and shared between the steps. Steps that create entities
            // append them to the lists, so later steps find the new objects by plain list lookup.
            var dbGeneralTexts = context.GetQuery<GeneralText>().ToList();
            var dbFusionCatalogues = context.GetQuery<FusionCatalogue>().ToList();
            var dbUserGroups = context.GetQuery<UserGroup>().ToList();

            ImportGeneralTextSettings(context, importSettings, settings, dbGeneralTexts);
            ImportUsers(context, importSettings, settings, dbGeneralTexts, dbUserGroups);
            ImportGeneralSettings(context, importSettings, settings);
            ImportReportTextTemplates(context, settings);
            ImportExtraToolbarButtons(context, settings);
            ImportGeneralReportSettings(context, importSettings, settings);
            ImportTransactionStates(context, importSettings, settings);
            var supplierMap = ImportFusionCataloguesAndSuppliers(context, importSettings, settings, dbFusionCatalogues);
            ImportGroupsAndStructureNumbers(context, importSettings, settings, settingsSnapshotToWorkWith, dbFusionCatalogues, dbUserGroups, supplierMap);
            ImportPricingOptions(context, importSettings, settings, settingsSnapshotToWorkWith);

            context.SaveChanges();
        }

        /// <summary>
        /// Matches each imported general text by the pair Scope and Number. SingleOrDefault throws
        /// if two database texts share that pair. A newly created text is appended to
        /// dbGeneralTexts, so a second file entry with the same key updates that text instead of
        /// creating another one.
        /// </summary>
        private static void ImportGeneralTextSettings(ISalesDataContext context, ImportSettingsWizardViewModel importSettings, ExportedSalesSettings settings, List<GeneralText> dbGeneralTexts)
        {
            if (importSettings.ImportGeneralTextSettings)
            {
                foreach (var generalText in settings.GeneralTexts)
                {
                    var dbGeneralText = dbGeneralTexts.SingleOrDefault(o => o.Scope == generalText.Scope && o.Number == generalText.Number);
                    if (dbGeneralText == null)
                    {
                        dbGeneralText = context.CreateObject<GeneralText>();
                        dbGeneralText.Id = Guid.NewGuid();
                        context.AddObject(dbGeneralText);
                        dbGeneralTexts.Add(dbGeneralText);
                    }
                    ExportedGeneralText.CopyGeneralTextProperties(generalText, dbGeneralText);
                }
            }
        }

        /// <summary>
        /// Writes each general setting through the IPublicSettings service, which is resolved on
        /// each call. The flags, the enum settings and the delivery-time settings are always
        /// written. VAT, currency, offer validity, send button text and the four ignore regexes are
        /// written only when the file holds a usable value.
        /// </summary>
        private static void ImportGeneralSettings(ISalesDataContext context, ImportSettingsWizardViewModel importSettings, ExportedSalesSettings settings)
        {
            if (importSettings.ImportGeneralSettings)
            {
                if (settings.Vat > 0d)
                {
                    ZALRIRO.Common.Utils.Services.Get<IPublicSettings>().SetVat(context, settings.Vat);
                }
                if (settings.Currency != null)
                {
                    ZALRIRO.Common.Utils.Services.Get<IPublicSettings>().SetCurrency(context, settings.Currency);
                }
                // The integers from the file are cast straight to their enums. A value outside the
                // defined members is passed on unchanged.
                ZALRIRO.Common.Utils.Services.Get<IPublicSettings>().SetProfitCalculationBase(context, (ProfitCalculationBase)settings.ProfitCalculationBase);
                ZALRIRO.Common.Utils.Services.Get<IPublicSettings>().SetZeroPriceUnitsAction(context, (ZeroPriceUnitsAction)settings.ZeroPriceUnitsAction);
                ZALRIRO.Common.Utils.Services.Get<IPublicSettings>().SetGraphicalUnitsAction(context, (GraphicalUnitsAction)settings.GraphicalUnitsAction);
                ZALRIRO.Common.Utils.Services.Get<IPublicSettings>().SetSendAttachmentsWithTransaction(context, (SendAttachmentsWithTransactionOption)settings.SendAttachmentsWithTransaction);
                ZALRIRO.Common.Utils.Services.Get<IPublicSettings>().SetShowTransactionErpStatus(context, settings.ShowTransactionErpStatus);
                ZALRIRO.Common.Utils.Services.Get<IPublicSettings>().SetSendingDoesNotLockTransactions(context, settings.SendingDoesNotLockTransactions);
                ZALRIRO.Common.Utils.Services.Get<IPublicSettings>().SetAdjustSellerPriceToMatchFusionPrice(context, settings.AdjustSellerPriceToMatchFusionPrice);
                ZALRIRO.Common.Utils.Services.Get<IPublicSettings>().SetOwnDeliveryTimeDays(context, settings.OwnDeliveryTimeDays);
                ZALRIRO.Common.Utils.Services.Get<IPublicSettings>().SetShowDeliveryTimeDaysAsWeeksInReports(context, settings.ShowDeliveryTimeDaysAsWeeksInReports);
                ZALRIRO.Common.Utils.Services.Get<IPublicSettings>().SetHideDeliveryTimeDayInReports(context, settings.HideDeliveryTimeDayInReports);
                if (settings.OfferValidUntilDays > 0)
                {
                    ZALRIRO.Common.Utils.Services.Get<IPublicSettings>().SetOfferValidUntilDays(context, settings.OfferValidUntilDays);
                }
                if (!String.IsNullOrWhiteSpace(settings.SendButtonText))
                {
                    ZALRIRO.Common.Utils.Services.Get<IPublicSettings>().SetSendButtonText(context, settings.SendButtonText);
                }

                if (!String.IsNullOrWhiteSpace(settings.ImportIgnoreUnitsByOrderCodeRegex))
                {
                    ZALRIRO.Common.Utils.Services.Get<IPublicSettings>().SetImportIgnoreUnitsByOrderCodeRegex(context, settings.ImportIgnoreUnitsByOrderCodeRegex);
                }

                if (!String.IsNullOrWhiteSpace(settings.ImportIgnoreUnitsByNameRegex))
                {
                    ZALRIRO.Common.Utils.Services.Get<IPublicSettings>().SetImportIgnoreUnitsByNameRegex(context, settings.ImportIgnoreUnitsByNameRegex);
                }

                if (!String.IsNullOrWhiteSpace(settings.ImportIgnoreUnitsByDltEntryRegex))
                {
                    ZALRIRO.Common.Utils.Services.Get<IPublicSettings>().SetImportIgnoreUnitsByDltEntryRegex(context, settings.ImportIgnoreUnitsByDltEntryRegex);
                }

                if (!String.IsNullOrWhiteSpace(settings.ImportIgnoreUnitsByDescriptionRegex))
                {
                    ZALRIRO.Common.Utils.Services.Get<IPublicSettings>().SetImportIgnoreUnitsByDescriptionRegex(context, settings.ImportIgnoreUnitsByDescriptionRegex);
                }
            }
        }

        /// <summary>
        /// Runs whenever the file has a ReportTextTemplates element, independent of the wizard
        /// options. Templates are matched by Name. Only Text is updated on an existing template,
        /// while a new template gets both its name and its text.
        /// </summary>
        private static void ImportReportTextTemplates(ISalesDataContext context, ExportedSalesSettings settings)
        {
            if (settings.ReportTextTemplates != null)
            {
                var dbTemplates = context.GetQuery<ReportTextTemplate>().ToList();
                foreach (var importedTemplate in settings.ReportTextTemplates)
                {
                    var dbTemplate = dbTemplates.FirstOrDefault(o => o.Name == importedTemplate.Name);
                    if (dbTemplate == null)
                    {
                        dbTemplate = context.CreateObject<ReportTextTemplate>();
                        dbTemplate.Id = Guid.NewGuid();
                        dbTemplate.Name = importedTemplate.Name;
                        context.AddObject(dbTemplate);
                    }
                    dbTemplate.Text = importedTemplate.Text;
                }
            }
        }

        /// <summary>
        /// Also runs whenever the element is present, independent of the wizard options. Buttons
        /// are matched by DisplayName, and their script is overwritten.
        /// </summary>
        private static void ImportExtraToolbarButtons(ISalesDataContext context, ExportedSalesSettings settings)
        {
            if (settings.ExtraToolbarButtons != null)
            {
                var dbButtons = context.GetQuery<ExtraToolbarButton>().ToList();
                foreach (var importedButton in settings.ExtraToolbarButtons)
                {
                    var dbButton = dbButtons.FirstOrDefault(o => o.DisplayName == importedButton.DisplayName);
                    if (dbButton == null)
                    {
                        dbButton = context.CreateObject<ExtraToolbarButton>();
                        dbButton.Id = Guid.NewGuid();
                        dbButton.DisplayName = importedButton.DisplayName;
                        context.AddObject(dbButton);
                    }
                    dbButton.PythonScript = importedButton.PythonScript;
                    // The variables of a button are replaced completely: every existing variable
                    // is deleted and then recreated from the file. The loop iterates a copy of the
                    // collection so that deleting does not change the collection being enumerated.
                    // A button whose Variables list is null ends up with no variables.
                    foreach (var dbVar in dbButton.ExtraToolbarButtonVariables.ToList())
                    {
                        context.DeleteObject(dbVar);
                    }
                    if (importedButton.Variables != null)
                    {
                        foreach (var exportedVar in importedButton.Variables)
                        {
                            var dbVar = context.CreateObject<ExtraToolbarButtonVariable>();
                            dbVar.Id = Guid.NewGuid();
                            dbButton.ExtraToolbarButtonVariables.Add(dbVar);
                            dbVar.DisplayName = exportedVar.DisplayName;
                            dbVar.PythonName = exportedVar.PythonName;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when the general report settings option is selected and the list is present.
        /// Except against the existing names also removes duplicates within the file, so each
        /// missing name is added once.
        /// </summary>
        private static void ImportGeneralReportSettings(ISalesDataContext context, ImportSettingsWizardViewModel importSettings, ExportedSalesSettings settings)
        {
            if (importSettings.ImportGeneralReportSettings && settings.IgnoredDltEntries != null)
            {
                var existingDltEntries = context.GetQuery<IgnoredDltEntry>().Select(o => o.Name).ToList();
                foreach (var dltEntry in settings.IgnoredDltEntries.Except(existingDltEntries))
                {
                    var newObject = context.CreateObject<IgnoredDltEntry>();
                    newObject.Id = Guid.NewGuid();
                    newObject.Name = dltEntry;

                    context.AddObject(newObject);
                }
            }
        }

        /// <summary>
        /// Controlled by the general settings option, not by a separate option for states. A state
        /// is matched by name first and, failing that, by Order. For example, an imported "Closed"
        /// with order 3 updates the database state with order 3 if no state is named "Closed". A
        /// new state is created only when both lookups fail.
        /// </summary>
        private static void ImportTransactionStates(ISalesDataContext context, ImportSettingsWizardViewModel importSettings, ExportedSalesSettings settings)
        {
            if (importSettings.ImportGeneralSettings)
            {
                var dbStates = context.TransactionStateRepository.GetAllTransactionStates().ToList();
                foreach (var exportedState in settings.TransactionStates)
                {
                    var dbState = dbStates.FirstOrDefault(o => o.Name == exportedState.Name) ??
                                  dbStates.FirstOrDefault(o => o.Order == exportedState.Order);
                    if (dbState == null)
                    {
                        dbState = context.CreateObject<TransactionState>();
                        dbState.Id = Guid.NewGuid();
                        context.AddObject(dbState);
                    }
                    ExportedTransactionState.CopyGeneralTextProperties(exportedState, dbState);
                }
            }
        }

        /// <summary>
        /// Returns a map from exported supplier Ids to database suppliers, or null when fusion
        /// catalogues are not being imported. Later steps must accept a null map. Suppliers are
        /// matched by name, and Dictionary.Add throws if the file repeats a supplier Id.
        /// </summary>
        private static Dictionary<Guid, Supplier> ImportFusionCataloguesAndSuppliers(ISalesDataContext context, ImportSettingsWizardViewModel importSettings, ExportedSalesSettings settings, List<FusionCatalogue> dbFusionCatalogues)
        {
            var dbSuppliers = context.SupplierRepository.GetAllSupplierDefinitions().ToList();
            if (importSettings.ImportFusionCatalogues)
            {
                var supplierMap = new Dictionary<Guid, Supplier>();
                foreach (var exportedSupplier in settings.Suppliers)
                {
                    var dbSupplier = dbSuppliers.FirstOrDefault(o => o.Name == exportedSupplier.Name);
                    if (dbSupplier == null)
                    {
                        dbSupplier = context.CreateObject<Supplier>();
                        dbSupplier.Id = Guid.NewGuid();
                        dbSuppliers.Add(dbSupplier);
                        context.AddObject(dbSupplier);
                    }
                    supplierMap.Add(exportedSupplier.Id, dbSupplier);
                    CopySupplierProperties(exportedSupplier, dbSupplier);
                }
                // CopySupplierProperties has already copied each imported supplier's IsDefault
                // flag. When the file marks a supplier as default, every database supplier is
                // cleared and only that one is set, with the first flagged supplier winning. When
                // none is flagged, the suppliers that were not imported keep their current flags.
                var defaultSupplier = settings.Suppliers.FirstOrDefault(o => o.IsDefault);
                if (defaultSupplier != null && supplierMap.ContainsKey(defaultSupplier.Id))
                {
                    dbSuppliers.ForEach(o => o.IsDefault = false);
                    supplierMap[defaultSupplier.Id].IsDefault = true;
                }
                foreach (var exportedFusionCatalogue in settings.FusionCatalogues)
                {
                    // Catalogues are matched by FusionId, and new ones are appended to the shared
                    // list so that structure number settings can resolve them later in the same
                    // import.
                    var dbFc = dbFusionCatalogues.SingleOrDefault(o => o.FusionId == exportedFusionCatalogue.FusionId);
                    if (dbFc == null)
                    {
                        dbFc = context.CreateObject<FusionCatalogue>();
                        dbFc.Id = Guid.NewGuid();
                        dbFusionCatalogues.Add(dbFc);
                        context.AddObject(dbFc);
                    }
                    // The supplier link is changed only when the file names a supplier that is
                    // present in the map. Otherwise the catalogue's current supplier is left as it
                    // is.
                    if (exportedFusionCatalogue.SupplierId.HasValue)
                    {
                        if (supplierMap.ContainsKey(exportedFusionCatalogue.SupplierId.Value))
                        {
                            dbFc.Supplier = supplierMap[exportedFusionCatalogue.SupplierId.Value];
                        }
                    }
                    CopyFusionCatalogueProperties(exportedFusionCatalogue, dbFc);
                }
                return supplierMap;
            }
            return null;
        }

        /// <summary>
        /// Builds the group map first, then fixes the parent links, then imports structure numbers
        /// whose settings refer to those groups. Everything is written into the snapshot chosen in
        /// Import.
        /// </summary>
        private static void ImportGroupsAndStructureNumbers(ISalesDataContext context, ImportSettingsWizardViewModel importSettings, ExportedSalesSettings settings, TransactionSettingsSnapshot settingsSnapshotToWorkWith, List<FusionCatalogue> dbFusionCatalogues, List<UserGroup> dbUserGroups, Dictionary<Guid, Supplier> supplierMap)
        {
            if (importSettings.ImportGroupsAndStructureNumbers)
            {
                //Let's create the groups first
                var groupMap = GenerateGroupMap(settingsSnapshotToWorkWith, settings.Groups, context, dbUserGroups);
                foreach (var kvp in groupMap)
                {
                    // Groups that are roots in the file become roots in the database, even if they
                    // had a parent before.
                    if (!kvp.Key.ParentGroup.HasValue)
                    {
                        kvp.Value.Parent = null;
                    }
                    else
                    {
                        // One exported group can correspond to several database groups, so the
                        // parent candidates form a list. A group keeps its current parent when
                        // that parent is one of the candidates; otherwise it gets the first
                        // candidate. First throws if the parent Id does not appear in the map.
                        var parentGroups = groupMap.Where(o => o.Key.Id == kvp.Key.ParentGroup).Select(o => o.Value).ToList();
                        kvp.Value.Parent = parentGroups.Contains(kvp.Value.Parent) ? kvp.Value.Parent : parentGroups.First();
                    }
                }

                // Structure numbers are matched by Number within the working snapshot only.
                // SingleOrDefault throws if that snapshot holds the same number twice.
                var dbStructureNumbers = settingsSnapshotToWorkWith.StructureNumbers.ToList();
                foreach (var esn in settings.StructureNumbers)
                {
                    var dbStructureNumber = dbStructureNumbers.SingleOrDefault(o => o.Number == esn.Number);
                    if (dbStructureNumber == null)
                    {
                        dbStructureNumber = context.CreateObject<StructureNumber>();
                        dbStructureNumber.Id = Guid.NewGuid();
                        dbStructureNumber.TransactionSettingsSnapshot = settingsSnapshotToWorkWith;
                        context.AddObject(dbStructureNumber);
                    }
                    // The factory passed in creates each new StructureNumberSettings through the
                    // context and registers it there, so settings added below are tracked like the
                    // other new entities.
                    CopyStructureNumberProperties(esn, dbStructureNumber, () =>
                    {
                        var x = context.CreateObject<StructureNumberSettings>();
                        context.AddObject(x);
                        return x;
                    }, dbFusionCatalogues, groupMap, supplierMap);
                }
            }
        }

        /// <summary>
        /// Runs only for the pricing options choice. The three column setting dictionaries are
        /// rebuilt from the file and passed whole to the settings service. The additional rows are
        /// then matched by name within the working snapshot.
        /// </summary>
        private static void ImportPricingOptions(ISalesDataContext context, ImportSettingsWizardViewModel importSettings, ExportedSalesSettings settings, TransactionSettingsSnapshot settingsSnapshotToWorkWith)
        {
            if (importSettings.ImportPricingOptions)
            {
                ZALRIRO.Common.Utils.Services.Get<IPublicSettings>().SetResetPricingColumns(context, settings.ResetPricingColumns);
                var importedSettings = settings.PricingColumnEnabledSettings.ToDictionary(setting => setting.Key, setting => setting.Value);
                ZALRIRO.Common.Utils.Services.Get<IPublicSettings>().SetPricingColumnEnabledSettings(context, importedSettings);

                var importedSettings2 = settings.PricingColumnVisibilitySettings.ToDictionary(setting => setting.Key, setting => setting.Value);
                ZALRIRO.Common.Utils.Services.Get<IPublicSettings>().SetPricingColumnVisibilitySettings(context, importedSettings2);

                var importedSettings3 = settings.PricingColumnHeaderSettings.ToDictionary(setting => setting.Key, setting => setting.Value);
                ZALRIRO.Common.Utils.Services.Get<IPublicSettings>().SetPricingColumnHeaderSettings(context, importedSettings3);
                var additionalRows = settingsSnapshotToWorkWith.AdditionalPricingRows.ToList();
                foreach (var additionalRow in settings.AdditionalPricingRows)
                {
                    var dbRow = additionalRows.SingleOrDefault(o => additionalRow.Name == o.Name);
                    if (dbRow == null)
                    {
                        dbRow = context.CreateObject<AdditionalPricingRow>();
                        dbRow.Id = Guid.NewGuid();
                        dbRow.TransactionSettingsSnapshot = settingsSnapshotToWorkWith;
                        context.AddObject(dbRow);
                    }
                    CopyAdditionalRowProperties(additionalRow, dbRow);
                }
            }
        }

        /// <summary>
        /// Imports user groups and users when selected, and then, independently, applies the
        /// wizard's selected user to chosen database users. userGroupMap resolves the group Ids
        /// that users carry: imported groups are keyed by their Id in the file, and all other
        /// database groups by their database Id.
        /// </summary>
        private static void ImportUsers(ISalesDataContext context, ImportSettingsWizardViewModel importSettings, ExportedSalesSettings settings, List<GeneralText> dbGeneralTexts, List<UserGroup> dbUserGroups)
        {
            var dbUsers = context.GetQuery<User>().ToList();
            var userGroupMap = new Dictionary<Guid, UserGroup>();

            if (importSettings.ImportUsers)
            {
                var dbUserPrivileges = context.GetQuery<UserPrivilege>().ToList();

                //Import user groups
                foreach (var userGroup in settings.UserGroups)
                {
                    // User groups are matched by name. New groups are appended to dbUserGroups,
                    // which later lets group-specific pricing settings find them by name.
                    var dbUserGroup = dbUserGroups.SingleOrDefault(o => o.Name == userGroup.Name);
                    if (dbUserGroup == null)
                    {
                        dbUserGroup = context.CreateObject<UserGroup>();
                        dbUserGroup.Id = Guid.NewGuid();
                        context.AddObject(dbUserGroup);
                        dbUserGroups.Add(dbUserGroup);
                    }

                    userGroupMap.Add(userGroup.Id, dbUserGroup);
                    ExportedUserGroup.CopyUserGroupProperties(userGroup, dbUserGroup, dbUserPrivileges, dbGeneralTexts);
                }

                //Fill the group map with the remaining db user groups
                foreach (var dbUserGroup in dbUserGroups)
                {
                    if (!userGroupMap.ContainsKey(dbUserGroup.Id))
                    {
                        userGroupMap.Add(dbUserGroup.Id, dbUserGroup);
                    }
                }

                //Import users
                foreach (var user in settings.Users)
                {
                    // A user whose GroupId resolves neither to an imported group nor to a database
                    // group is skipped, and the user is told so through a warning dialog.
                    if (!userGroupMap.ContainsKey(user.GroupId))
                    {
                        var message = LanguageDictionary.Current.Translate<String>("Loc.Sales.ExportedSalesSettings.CannotFindUserGroup",
                                                                                   "Text",
                                                                                   "Cannot find user group for user '{0}' - this user will not be imported.");
                        ZALRIRO.Common.Utils.Services.Get<IMessage>().ShowDialog(String.Format(message, user.UserName), MessageType.Warning);
                        continue;
                    }
                    var dbUser = dbUsers.SingleOrDefault(o => o.Username == user.UserName);
                    if (dbUser == null)
                    {
                        dbUser = User.CreateUser();
                        dbUser.Id = Guid.NewGuid();
                        context.AddObject(dbUser);
                    }
                    else
                    {
                        // A matched user is taken out of the candidate list, so each database user
                        // is paired with at most one entry from the file.
                        dbUsers.Remove(dbUser);
                    }
                    
                    // Copies the user's own properties. When the wizard has a SelectedUser, that
                    // user's settings are copied onto every imported user in place of each user's
                    // own settings.
                    user.CopyUserProperties(dbUser, userGroupMap, false);
                    (importSettings.SelectedUser ?? user).CopyUserSettings(dbUser, dbGeneralTexts, context.CreateObject<UserSetting>, context.CreateObject<ReportSpecificValue>);
                }
            }

            // Runs even when the import of users is switched off, in which case userGroupMap is
            // empty. It copies the selected user onto the database users that are ticked in the
            // wizard, or onto all listed database users when none is ticked.
            if (importSettings.SelectedUser != null)
            {
                //Just update the active/selected users
                var dbUsersToUpdate = importSettings.DbUsers.Where(x => x.IsSelected).Select(x => (User)x.User).ToList();
                if (!dbUsersToUpdate.Any())
                {
                    dbUsersToUpdate = importSettings.DbUsers.Select(x => (User)x.User).ToList();
                }
                foreach (var dbUser in dbUsersToUpdate)
                {
                    importSettings.SelectedUser.CopyUserProperties(dbUser, userGroupMap, true);
                    importSettings.SelectedUser.CopyUserSettings(dbUser, dbGeneralTexts, context.CreateObject<UserSetting>, context.CreateObject<ReportSpecificValue>);
                }
            }
        }

        /// <summary>
        /// Copies the supplier fields one by one. A null reseller number becomes an empty string,
        /// and the integer delivery address type is cast to its enum.
        /// </summary>
        private static void CopySupplierProperties(ExportedSupplier from, Supplier to)
        {
            to.Name = from.Name;
            to.IsDefault = from.IsDefault;
            to.SupplierTypeCode = from.SupplierTypeCode;
            to.DeliveryAddressType = (SupplierDeliveryAddressType)from.DeliveryAddressType;
            to.Username = from.Username;
            to.Password = from.Password;
            to.ServiceUrl = from.ServiceUrl;
            to.UseCurrentUserCredentials = from.UseCurrentUserCredentials;
            to.ResellerNumber = from.ResellerNumber ?? string.Empty;
            to.EnableSecurity = from.EnableSecurity;
        }

        /// <summary>
        /// Returns pairs rather than a dictionary because one exported group can match several
        /// database groups. A root group matches database groups with the same name and no parent.
        /// A child group matches groups with the same name whose parent has the name of the
        /// exported parent. For example, exported "Doors" under "Wood" matches every database group
        /// "Doors" whose parent is named "Wood". When nothing matches, a new group is created in
        /// the working snapshot. Parent links are not set here.
        /// </summary>
        internal static List<KeyValuePair<ExportedGroup, Group>> GenerateGroupMap(TransactionSettingsSnapshot settingsSnapshotToWorkWith, List<ExportedGroup> exportedGroups, ISalesDataContext context, List<UserGroup> dbUserGroups)
        {
            var dbGroups = settingsSnapshotToWorkWith.Groups.ToList();
            var groupMap = new List<KeyValuePair<ExportedGroup, Group>>();
            foreach (var exportedGroup in exportedGroups)
            {
                var groupsToAddSettingsTo = new List<Group>();
                if (!exportedGroup.ParentGroup.HasValue)
                {
                    groupsToAddSettingsTo = dbGroups.Where(o => o.Name == exportedGroup.Name && o.Parent == null).ToList();                    
                } 
                else
                {
                    // Single throws if the parent Id is missing from the file or appears more than
                    // once.
                    var exportedGroupParent = exportedGroups.Single(o => o.Id == exportedGroup.ParentGroup);
                    groupsToAddSettingsTo = dbGroups.Where(o => o.Name == exportedGroup.Name && o.Parent != null && o.Parent.Name == exportedGroupParent.Name).ToList();                    
                }
                if (groupsToAddSettingsTo.Count == 0)
                {
                    //Let's create a new group
                    var group = context.CreateObject<Group>();
                    group.Id = Guid.NewGuid();
                    group.TransactionSettingsSnapshot = settingsSnapshotToWorkWith;
                    context.AddObject(group);
                    groupsToAddSettingsTo.Add(group);
                }

                foreach (var group in groupsToAddSettingsTo)
                {
                    CopyGroupProperties(exportedGroup, group, dbUserGroups);
                    groupMap.Add(new KeyValuePair<ExportedGroup, Group>(exportedGroup, group));
                }
            }
            return groupMap;
        }

        /// <summary>
        /// Copies every field of an additional pricing row. The integer calculation mode is cast to
        /// AdditionalRowCalcMode.
        /// </summary>
        internal static void CopyAdditionalRowProperties(ExportedAdditionalPricingRow additionalRow, AdditionalPricingRow dbRow)
        {
            dbRow.Name = additionalRow.Name;
            dbRow.CalculationMode = (AdditionalRowCalcMode)additionalRow.CalculationMode;
            dbRow.DefaultPrice = additionalRow.DefaultPrice;
            dbRow.IsEnabled = additionalRow.IsEnabled;
            dbRow.IsLocked = additionalRow.IsLocked;
            dbRow.PercentCalculationBase = additionalRow.PercentCalculationBase;
            dbRow.PythonScript = additionalRow.PythonScript;
            dbRow.VatPercent = additionalRow.VatPercent;
            dbRow.GroupScope = additionalRow.GroupScope;
        }

        internal static void CopyFusionCatalogueProperties(ExportedFusionCatalogue exportedFusionCatalogue, FusionCatalogue dbFc)
        {
            dbFc.FusionId = exportedFusionCatalogue.FusionId;
            dbFc.Name = exportedFusionCatalogue.Name;
        }

        /// <summary>
        /// Copies name and number, then merges the per-catalogue settings. Settings for a FusionId
        /// that has no catalogue in the list are skipped. Existing settings are matched by
        /// catalogue, and an entry without a catalogue matches the database entry without one.
        /// </summary>
        internal static void CopyStructureNumberProperties(ExportedStructureNumber exportedStructureNumber, StructureNumber dbStructureNumber, Func<StructureNumberSettings> createStructureNumberSettingsInstance, IEnumerable<FusionCatalogue> fusionCatalogues, List<KeyValuePair<ExportedGroup, Group>> groups, Dictionary<Guid, Supplier> supplierMap)
        {
            dbStructureNumber.Name = exportedStructureNumber.Name;
            dbStructureNumber.Number = exportedStructureNumber.Number;
            foreach (var esnSettings in exportedStructureNumber.Settings)
            {
                if (esnSettings.FusionCatalogue.HasValue &&
                    !fusionCatalogues.Any(o => o.FusionId == esnSettings.FusionCatalogue))
                {
                    continue;
                }
                // && binds tighter than ||, so this reads as "both have no catalogue" or "the
                // database entry has a catalogue whose FusionId equals the file's".
                var structureNumberSettings = dbStructureNumber.StructureNumberSettings.SingleOrDefault(o => esnSettings.FusionCatalogue == null && o.FusionCatalogue == null ||
                                                                                                             o.FusionCatalogue != null && o.FusionCatalogue.FusionId == esnSettings.FusionCatalogue);
                if (structureNumberSettings == null)
                {
                    structureNumberSettings = createStructureNumberSettingsInstance();
                    structureNumberSettings.Id = Guid.NewGuid();
                    dbStructureNumber.StructureNumberSettings.Add(structureNumberSettings);
                }
                CopyStructureNumberSettingsProperties(esnSettings, structureNumberSettings, fusionCatalogues, groups, supplierMap);
            }
        }

        /// <summary>
        /// Copies flags, discounts, multiplier, order and pricing type, then resolves references.
        /// The catalogue is found by FusionId and throws if it is absent. The group is the first
        /// mapped database group for the exported GroupId, and First throws when there is none. The
        /// supplier is set only when a supplier map exists; Single then throws if the Id is not in
        /// it.
        /// </summary>
        internal static void CopyStructureNumberSettingsProperties(ExportedStructureNumberSettings esnSettings, StructureNumberSettings structureNumberSettings, IEnumerable<FusionCatalogue> fusionCatalogues, List<KeyValuePair<ExportedGroup, Group>> groups, Dictionary<Guid, Supplier> supplierMap)
        {
            structureNumberSettings.DefaultShowCode = esnSettings.DefaultShowCode;
            structureNumberSettings.DefaultRemoved = esnSettings.DefaultRemoved;
            structureNumberSettings.DefaultPrinted = esnSettings.DefaultPrinted;
            structureNumberSettings.PriceModifiers.FactoryDiscount1 = esnSettings.FactoryDiscountPercent;
            structureNumberSettings.PriceModifiers.FactoryDiscount2 = esnSettings.FactoryDiscountPercent2;
            structureNumberSettings.PriceModifiers.FactoryDiscount3 = esnSettings.FactoryDiscountPercent3;
            structureNumberSettings.PriceModifiers.SellerMultiplier = esnSettings.SellerMultiplier;
            structureNumberSettings.IgnoreOnImport = esnSettings.IgnoreOnImport;
            structureNumberSettings.Order = esnSettings.Order;
            structureNumberSettings.PricingTypeCode = esnSettings.PricingTypeCode;
            if (esnSettings.FusionCatalogue.HasValue)
            {
                structureNumberSettings.FusionCatalogue = fusionCatalogues.SingleOrDefault(o => o.FusionId == esnSettings.FusionCatalogue) ??
                                                          throw new InvalidOperationException("Fusion catalogue does not exist in DB: {0}".FormatEx(esnSettings.FusionCatalogue));
            }
            if (esnSettings.GroupId.HasValue)
            {
                structureNumberSettings.Group = groups.First(o => o.Key.Id == esnSettings.GroupId).Value;
            }
            if (esnSettings.SupplierId.HasValue && supplierMap != null)
            {
                structureNumberSettings.Supplier = supplierMap.Single(o => o.Key == esnSettings.SupplierId).Value;
            }
        }

        /// <summary>
        /// Copies name, order and price modifiers, then merges user-group-specific modifiers,
        /// matching them by user group name. An entry naming a user group that is not in
        /// dbUserGroups is skipped. Otherwise a new settings object is created that points to the
        /// group and the user group, and it receives the modifiers.
        /// </summary>
        internal static void CopyGroupProperties(ExportedGroup exportedGroup, Group dbGroup, List<UserGroup> dbUserGroups)
        {
            dbGroup.Name = exportedGroup.Name;
            dbGroup.Order = exportedGroup.Order;
            dbGroup.PriceModifiers = PriceModifiers.Duplicate(exportedGroup.PriceModifiers);
            if (exportedGroup.UserGroupSpecificSettings != null)
            {
                foreach (var userGroupSpecificSettings in exportedGroup.UserGroupSpecificSettings)
                {
                    var dbUserGroupSpecificSettings = dbGroup.UserGroupSpecificGroupSettings.FirstOrDefault(o => o.UserGroup != null && o.UserGroup.Name == userGroupSpecificSettings.UserGroupName);
                    if (dbUserGroupSpecificSettings == null)
                    {
                        var userGroup = dbUserGroups.FirstOrDefault(o => o.Name == userGroupSpecificSettings.UserGroupName);
                        if (userGroup == null)
                        {
                            continue;
                        }
                        dbUserGroupSpecificSettings = new UserGroupSpecificGroupSettings
                        {
                            Id = Guid.NewGuid(),
                            Group = dbGroup,
                            UserGroup = userGroup
                        };
                    }
                    dbUserGroupSpecificSettings.PriceModifiers = PriceModifiers.Duplicate(userGroupSpecificSettings.PriceModifiers);
                }
            }
        }

        /// <summary>
        /// Builds a new export from the current state. It reads the public settings service, the
        /// default settings snapshot, the suppliers and several entity tables, and fills the user
        /// lists from the export wizard.
        /// </summary>
        internal static ExportedSalesSettings Create(ISalesDataContext context, IPublicSettings publicSettings, ExportSettingsWizardViewModel exportSettingsWizardViewModel)
        {
            var result = new ExportedSalesSettings
            {
                CreatedOn = DateTime.Now,
            };

            var defaultSettingsSnapshot = context.TransactionSettingsSnapshotRepository.GetDefaultSettingsSnapshot();
            result.Vat = publicSettings.Vat;
            result.Currency = publicSettings.Currency;
            result.ShowTransactionErpStatus = publicSettings.ShowTransactionErpStatus;
            result.ProfitCalculationBase = (int)publicSettings.ProfitCalculationBase;
            result.ZeroPriceUnitsAction = (int)publicSettings.ZeroPriceUnitsAction;
            result.GraphicalUnitsAction = (int)publicSettings.GraphicalUnitsAction;
            result.SendAttachmentsWithTransaction = (int)publicSettings.SendAttachmentsWithTransaction;
            result.SendingDoesNotLockTransactions = publicSettings.SendingDoesNotLockTransactions;
            result.AdjustSellerPriceToMatchFusionPrice = publicSettings.AdjustSellerPriceToMatchFusionPrice;

            result.OfferValidUntilDays = publicSettings.OfferValidUntilDays;
            result.SendButtonText = publicSettings.SendButtonText;
            result.ImportIgnoreUnitsByDescriptionRegex = publicSettings.ImportIgnoreUnitsByDescriptionRegex;
            result.ImportIgnoreUnitsByDltEntryRegex = publicSettings.ImportIgnoreUnitsByDltEntryRegex;
            result.ImportIgnoreUnitsByNameRegex = publicSettings.ImportIgnoreUnitsByNameRegex;
            result.ImportIgnoreUnitsByOrderCodeRegex = publicSettings.ImportIgnoreUnitsByOrderCodeRegex;

            result.OwnDeliveryTimeDays = publicSettings.OwnDeliveryTimeDays;
            result.ShowDeliveryTimeDaysAsWeeksInReports = publicSettings.ShowDeliveryTimeDaysAsWeeksInReports;
            result.HideDeliveryTimeDayInReports = publicSettings.HideDeliveryTimeDayInReports;
            result.ReportFooterText = publicSettings.ReportFooterText;
            result.ReportUnitDisplayFormat = publicSettings.ReportUnitDisplayFormat;
            result.IgnoredDltEntries = publicSettings.IgnoredDltEntries.ToList();

            // Each query is materialized with ToList before Select, so the Exported* constructors
            // run in memory on loaded entities.
            result.StructureNumbers = defaultSettingsSnapshot.StructureNumbers.ToList().Select(o => new ExportedStructureNumber(o)).ToList();
            result.Groups = defaultSettingsSnapshot.Groups.ToList().Select(o => new ExportedGroup(o)).ToList();
            result.FusionCatalogues = context.GetQuery<FusionCatalogue>().ToList().Select(o => new ExportedFusionCatalogue(o)).ToList();

            result.PricingColumnEnabledSettings = publicSettings.PricingColumnEnabledSettings.Select(o => new KeyValue
            {
                Key = o.Key,
                Value = o.Value
            }).ToList();
            result.PricingColumnVisibilitySettings = publicSettings.PricingColumnVisibilitySettings.Select(o => new KeyValue
            {
                Key = o.Key,
                Value = o.Value
            }).ToList();
            result.PricingColumnHeaderSettings = publicSettings.PricingColumnHeaderSettings.Select(o => new KeyValueString
            {
                Key = o.Key,
                Value = o.Value
            }).ToList();
            result.ResetPricingColumns = publicSettings.ResetPricingColumns;

            result.AdditionalPricingRows = defaultSettingsSnapshot.AdditionalPricingRows.ToList().Select(o => new ExportedAdditionalPricingRow(o)).ToList();
            // With no selected users, both lists are empty rather than null, so import loops over
            // them without a null check.
            if (exportSettingsWizardViewModel.SelectedUsers != null)
            {
                result.Users = exportSettingsWizardViewModel.SelectedUsers.ToList();
                // Distinct collapses users that share a group, so each of their groups is exported
                // once.
                result.UserGroups = exportSettingsWizardViewModel.SelectedUsers.Select(o => o.Group).Distinct().Select(o => new ExportedUserGroup((UserGroup)o)).ToList();
            }
            else
            {
                result.Users = new List<ExportedUser>();
                result.UserGroups = new List<ExportedUserGroup>();
            }

            result.Suppliers = context.SupplierRepository.GetAllSupplierDefinitions().Select(o => new ExportedSupplier(o)).ToList();

            result.GeneralTexts = context.GetQuery<GeneralText>().ToList().Select(o => new ExportedGeneralText(o)).ToList();
            result.TransactionStates = context.GetQuery<TransactionState>().ToList().Select(o => new ExportedTransactionState(o)).ToList();
            result.ExtraToolbarButtons = context.GetQuery<ExtraToolbarButton>().ToList().Select(o => new ExportedExtraToolbarButton(o)).ToList();

            result.ReportTextTemplates = context.GetQuery<ReportTextTemplate>().ToList().Select(o => new ExportedReportTextTemplate(o)).ToList();

            return result;
        }

        /// <summary>
        /// One boolean column setting serialized as an element with Key and Value attributes, used
        /// in place of a dictionary entry.
        /// </summary>
        [Serializable]
        public class KeyValue
        {
            [XmlAttribute]
            public String Key { get; set; }
            [XmlAttribute]
            public Boolean Value { get; set; }

            /// <summary>
            /// Readable form for debugging, for example "K: Price; V: True".
            /// </summary>
            public override String ToString()
            {
                return String.Format("K: {0}; V: {1}", Key, Value);
            }
        }

        /// <summary>
        /// Same shape as KeyValue but with a string value, used for column header texts.
        /// </summary>
        [Serializable]
        public class KeyValueString
        {
            [XmlAttribute]
            public String Key { get; set; }
            [XmlAttribute]
            public String Value { get; set; }

            public override String ToString()
            {
                return String.Format("K: {0}; V: {1}", Key, Value);
            }
        }
    }
}
