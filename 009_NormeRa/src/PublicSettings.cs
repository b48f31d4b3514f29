/*
 * Holds the application's settings in three groups and hands them out through getters: report
 * values for one user, copied from a User by LoadUserSettings; shared values, read from the
 * database's global setting rows by LoadGlobalSettings; and machine values, read from an
 * ApplicationSettingsBase or built from fixed folder names. Each user or global getter throws
 * until its Load method has run, so callers must load before they read. The Set methods write new
 * text into GlobalSetting entities fetched from the given context, and most of them also update
 * the cached field. Nothing here saves the context. Construction creates the common and private
 * application data folders if they are missing.
 */
using NormeRa.PelviVan.Data;
using NormeRa.PelviVan.Data.Models;
using NormeRa.Pricing.Database;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Configuration;
using static System.Environment;
using Common.UI.Helpers;

namespace NormeRa
{
    public class PublicSettings : IPublicSettings
    {
        /// <summary>
        /// Source of the machine-level values in the user-independent region. Each one is read by
        /// name through the indexer and cast to its type.
        /// </summary>
        private readonly ApplicationSettingsBase _settings;
        /// <summary>
        /// Set by LoadUserSettings and never cleared. CheckUserSettingsLoaded tests it before any
        /// user-specific getter returns.
        /// </summary>
        private bool _userSettingsLoaded;
        /// <summary>
        /// Set by LoadGlobalSettings and never cleared. CheckGlobalSettingsLoaded tests it before
        /// any global getter returns.
        /// </summary>
        private bool _globalSettingsLoaded;

        private byte[] _logo;
        private string _reportFooterText;
        private string _reportSubtitleFormat;
        private string _reportGeneralText;
        private string _reportUnitDisplayFormat;
        private ProfitCalculationBase _profitCalculationBase;
        private bool _overwriteFusionGeneralTextValues;
        private ZeroPriceUnitsAction _zeroPriceUnitsAction;
        private GraphicalUnitsAction _graphicalUnitsAction;
        private double _vat;
        private short _ownDeliveryTimeDays;
        private string _currency;
        private bool _resetPricingColumns;
        private bool _showTransactionErpStatus;
        /// <summary>
        /// Keyed by GlobalSetting key name. Only keys that are in the known key list and also have
        /// a database row appear, so callers must handle a missing key.
        /// </summary>
        private ReadOnlyDictionary<string, bool> _pricingColumnVisibilitySettings;
        private ReadOnlyDictionary<string, bool> _pricingColumnEnabledSettings;
        private ReadOnlyDictionary<string, string> _pricingColumnHeaderSettings;
        /// <summary>
        /// A snapshot of the IgnoredDltEntry names taken at load time. Rows added later appear only
        /// after LoadGlobalSettings runs again.
        /// </summary>
        private System.Collections.ObjectModel.ReadOnlyCollection<string> _ignoredDltEntries;
        private SendAttachmentsWithTransactionOption _sendAttachmentsWithTransaction;
        /// <summary>
        /// This starting value can never be seen, because the getter throws until
        /// LoadGlobalSettings has replaced it.
        /// </summary>
        private string _sendButtonText = "";
        /// <summary>
        /// Has no property setter. LoadGlobalSettings assigns it directly, and no Set method
        /// changes it.
        /// </summary>
        private bool _sendFunctionalityEnabled;
        private bool _sendingDoesNotLockTransactions;
        private int _offerValidUntilDays;
        private string _importIgnoreUnitsByNameRegex;
        private string _importIgnoreUnitsByDltEntryRegex;
        private string _importIgnoreUnitsByDescriptionRegex;
        private string _importIgnoreUnitsByOrderCodeRegex;
        private bool _adjustSellerPriceToMatchFusionPrice;
        private bool _showDeliveryTimeDaysAsWeeksInReports;
        private bool _hideDeliveryTimeDayInReports;


        /// <summary>
        /// The common folder is checked and created before the private one. Both paths depend only
        /// on the environment, so no settings need to be loaded for this.
        /// </summary>
        public PublicSettings(ApplicationSettingsBase settings)
        {
            _settings = settings;
            CheckCommonAppData();
            CheckPrivateAppData();
        }

        /// <summary>
        /// Reads every global value from the context. Call it before any global getter, and call it
        /// again to refresh the fields that Set methods only write to the database.
        /// </summary>
        public void LoadGlobalSettings(ISalesDataContext context)
        {
            // The flag is raised before any row is read. If a repository call or parse throws
            // partway through, the flag stays set and only some fields hold loaded values.
            _globalSettingsLoaded = true;
            var globalSettingRepository = context.GlobalSettingRepository;

            // The second argument fixes the generic type by inference. Here it is
            // ProfitCalculationBase; later, (short)0 reads a short and 24d reads a double.
            ProfitCalculationBase = globalSettingRepository.GetValueByKey("profit_calculation_base",
                ProfitCalculationBase.ProfitByCurrentSellerPrice);
            OverwriteFusionGeneralTextValues = globalSettingRepository.GetValueByKey("overwrite_fusion_general_text_values", false);
            // This value is read as an int and then cast. SetZeroPriceUnitsAction writes ValueInt
            // as invariant text, so the two agree. The graphical-units and attachments keys follow
            // the same pattern.
            ZeroPriceUnitsAction = (ZeroPriceUnitsAction) globalSettingRepository.GetValueByKey("zero_price_units_action", (int)ZeroPriceUnitsAction.Ask);
            GraphicalUnitsAction = (GraphicalUnitsAction)globalSettingRepository.GetValueByKey("graphical_units_action", (int)GraphicalUnitsAction.Import);
            SendAttachmentsWithTransaction = (SendAttachmentsWithTransactionOption)globalSettingRepository.GetValueByKey("send_attachments_with_transactions", (int)SendAttachmentsWithTransactionOption.SendNever);
            OfferValidUntilDays = globalSettingRepository.GetValueByKey("offer_valid_until_days", 14);
            SendButtonText = globalSettingRepository.GetValueByKey("send_button_text", "Lähetä");
            Vat = globalSettingRepository.GetValueByKey("vat", 24d);
            OwnDeliveryTimeDays = globalSettingRepository.GetValueByKey("own_delivery_time_days", (short)0);
            ShowDeliveryTimeDaysAsWeeksInReports = globalSettingRepository.GetValueByKey("show_delivery_time_days_as_weeks_in_reports", false);
            HideDeliveryTimeDayInReports = globalSettingRepository.GetValueByKey("hide_delivery_time_days_in_reports", false);
            Currency = globalSettingRepository.GetValueByKey("currency", "€");
            ShowTransactionErpStatus = globalSettingRepository.GetValueByKey("show_transaction_erp_status", true);
            ResetPricingColumns = globalSettingRepository.GetValueByKey("reset_pricing_columns", false);
            SendingDoesNotLockTransactions =
                globalSettingRepository.GetValueByKey("sending_does_not_lock_transactions", false);

            // Each of these three loaders runs its own query over the GlobalSetting rows and
            // filters it by a different key list.
            PricingColumnVisibilitySettings = LoadPricingColumnVisibilitySettings(context);
            PricingColumnEnabledSettings = LoadPricingColumnEnabledSettings(context);
            PricingColumnHeaderSettings = LoadPricingColumnHeaderSettings(context);
            // The query is turned into a list before it is wrapped, so the collection no longer
            // depends on the context.
            IgnoredDltEntries =
                new System.Collections.ObjectModel.ReadOnlyCollection<string>(
                    context.GetQuery<IgnoredDltEntry>().Select(o => o.Name).ToList());
            // These four calls give the type explicitly and pass no second argument, unlike the
            // calls above.
            ImportIgnoreUnitsByDescriptionRegex = globalSettingRepository.GetValueByKey<string>("import_ignore_units_by_description_regex");
            ImportIgnoreUnitsByOrderCodeRegex = globalSettingRepository.GetValueByKey<string>("import_ignore_units_by_order_code_regex");
            ImportIgnoreUnitsByNameRegex = globalSettingRepository.GetValueByKey<string>("import_ignore_units_by_name_regex");
            ImportIgnoreUnitsByDltEntryRegex = globalSettingRepository.GetValueByKey<string>("import_ignore_units_by_dlt_entry_regex");
            AdjustSellerPriceToMatchFusionPrice = globalSettingRepository.GetValueByKey("adjust_seller_price_to_match_fusion_price", false);

            // This value is computed from supplier definitions rather than read from a settings
            // row.
            _sendFunctionalityEnabled = IsSendFunctionalityEnabled(context);
        }

        /// <summary>
        /// True when at least one supplier definition reports itself active. With no definitions it
        /// is false.
        /// </summary>
        private bool IsSendFunctionalityEnabled(ISalesDataContext context)
        {
            return context.SupplierRepository.GetAllSupplierDefinitions().Any(o=>o.IsActiveSupplier());
        }

        /// <summary>
        /// Copies the five report fields from the user. The flag is set first, so a null user
        /// throws after the getters have been unlocked.
        /// </summary>
        public void LoadUserSettings(User loggedInUser)
        {
            _userSettingsLoaded = true;
            Logo = loggedInUser.Logo;
            ReportFooterText = loggedInUser.ReportFooterText;
            ReportSubtitleFormat = loggedInUser.ReportSubtitleFormat;
            ReportGeneralText = loggedInUser.ReportGeneralText;
            ReportUnitDisplayFormat = loggedInUser.UnitDisplayFormat;

        }

        #region user-specific settings

        public byte[] Logo
        {
            get
            {
                // Throws InvalidOperationException when LoadUserSettings has not run. The other
                // user-specific getters make the same check.
                CheckUserSettingsLoaded();
                return _logo;
            }
            private set { _logo = value; }
        }

        public string ReportFooterText
        {
            get
            {
                CheckUserSettingsLoaded();
                return _reportFooterText;
            }
            private set { _reportFooterText = value; }
        }

        public string ReportSubtitleFormat
        {
            get
            {
                CheckUserSettingsLoaded();
                return _reportSubtitleFormat;
            }
            private set { _reportSubtitleFormat = value; }
        }

        public string ReportGeneralText
        {
            get
            {
                CheckUserSettingsLoaded();
                return _reportGeneralText;
            }
            private set { _reportGeneralText = value; }
        }

        public string ReportUnitDisplayFormat
        {
            get
            {
                CheckUserSettingsLoaded();
                return _reportUnitDisplayFormat;
            }
            private set { _reportUnitDisplayFormat = value; }
        }
        #endregion

        #region user-independent settings
        /// <summary>
        /// The indexer looks the name up among the settings class's properties. The cast then fails
        /// if the stored value has a different type, and for the bool below it also fails on null.
        /// </summary>
        public string LicAuthUri => (string)_settings["LicAuthUri"];

        public string FloatLicServUri => (string)_settings["FloatLicServUri"];

        public bool UseExperimentalReportViewer => (bool)_settings["UseExperimentalReportViewer"];

        /// <summary>
        /// For example, this gives the roaming application data folder followed by
        /// DB-Manager\NormeRa. CommonAppDataPath uses the same two names under the machine-wide
        /// folder.
        /// </summary>
        public string PrivateAppDataPath => Path.Combine(GetFolderPath(SpecialFolder.ApplicationData), AppDataCompanyName, AppDataFolderName);

        /// <summary>
        /// Same two folder names as the private path, but placed under the all-users data folder.
        /// </summary>
        public string CommonAppDataPath => Path.Combine(GetFolderPath(SpecialFolder.CommonApplicationData), AppDataCompanyName, AppDataFolderName);

        private string AppDataCompanyName => "DB-Manager";

        private string AppDataFolderName => "NormeRa";
        #endregion

        public ProfitCalculationBase ProfitCalculationBase
        {
            get
            {
                // Throws InvalidOperationException until LoadGlobalSettings has run. Every getter
                // below makes this same check.
                CheckGlobalSettingsLoaded();
                return _profitCalculationBase;
            }
            private set { _profitCalculationBase = value; }
        }

        public bool OverwriteFusionGeneralTextValues
        {
            get
            {
                CheckGlobalSettingsLoaded();
                return _overwriteFusionGeneralTextValues;
            }
            private set { _overwriteFusionGeneralTextValues = value; }
        }

        public ZeroPriceUnitsAction ZeroPriceUnitsAction
        {
            get
            {
                CheckGlobalSettingsLoaded();
                return _zeroPriceUnitsAction;
            }
            private set { _zeroPriceUnitsAction = value; }
        }

        public GraphicalUnitsAction GraphicalUnitsAction
        {
            get
            {
                CheckGlobalSettingsLoaded();
                return _graphicalUnitsAction;
            }
            private set { _graphicalUnitsAction = value; }
        }

        public SendAttachmentsWithTransactionOption SendAttachmentsWithTransaction
        {
            get
            {
                CheckGlobalSettingsLoaded();
                return _sendAttachmentsWithTransaction;
            }
            private set { _sendAttachmentsWithTransaction = value; }
        }

        public double Vat
        {
            get
            {
                CheckGlobalSettingsLoaded();
                return _vat;
            }
            private set { _vat = value; }
        }

        public bool ShowDeliveryTimeDaysAsWeeksInReports
        {
            get
            {
                CheckGlobalSettingsLoaded();
                return _showDeliveryTimeDaysAsWeeksInReports;
            }
            private set { _showDeliveryTimeDaysAsWeeksInReports = value; }
        }

        public bool HideDeliveryTimeDayInReports
        {
            get
            {
                CheckGlobalSettingsLoaded();
                return _hideDeliveryTimeDayInReports;
            }
            private set { _hideDeliveryTimeDayInReports = value; }
        }

        public short OwnDeliveryTimeDays
        {
            get
            {
                CheckGlobalSettingsLoaded();
                return _ownDeliveryTimeDays;
            }
            private set { _ownDeliveryTimeDays = value; }
        }

        public string Currency
        {
            get
            {
                CheckGlobalSettingsLoaded();
                return _currency;
            }
            private set { _currency = value; }
        }

        public int OfferValidUntilDays
        {
            get
            {
                CheckGlobalSettingsLoaded();
                return _offerValidUntilDays;
            }
            private set { _offerValidUntilDays = value; }
        }

        /// <summary>
        /// Read-only from outside. Its value changes only when LoadGlobalSettings runs again.
        /// </summary>
        public bool SendFunctionalityEnabled
        {
            get
            {
                CheckGlobalSettingsLoaded();
                return _sendFunctionalityEnabled;
            }
        }

        public bool ShowTransactionErpStatus
        {
            get
            {
                CheckGlobalSettingsLoaded();
                return _showTransactionErpStatus;
            }
            private set { _showTransactionErpStatus = value; }
        }

        public bool ResetPricingColumns
        {
            get
            {
                CheckGlobalSettingsLoaded();
                return _resetPricingColumns;
            }
            private set { _resetPricingColumns = value; }
        }

        public bool SendingDoesNotLockTransactions
        {
            get
            {
                CheckGlobalSettingsLoaded();
                return _sendingDoesNotLockTransactions;
            }
            private set { _sendingDoesNotLockTransactions = value; }
        }



        public string SendButtonText
        {
            get
            {
                CheckGlobalSettingsLoaded();
                return _sendButtonText;
            }
            private set { _sendButtonText = value; }
        }

        public ReadOnlyDictionary<string, bool> PricingColumnVisibilitySettings
        {
            get
            {
                CheckGlobalSettingsLoaded();

                return _pricingColumnVisibilitySettings;
            }
            private set { _pricingColumnVisibilitySettings = value; }
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<string> IgnoredDltEntries
        {
            get
            {
                CheckGlobalSettingsLoaded();

                return _ignoredDltEntries;
            }
            private set { _ignoredDltEntries = value; }
        }

        public ReadOnlyDictionary<string, bool> PricingColumnEnabledSettings
        {
            get
            {
                CheckGlobalSettingsLoaded();

                return _pricingColumnEnabledSettings;
            }
            private set { _pricingColumnEnabledSettings = value; }
        }

        public ReadOnlyDictionary<string, string> PricingColumnHeaderSettings
        {
            get
            {
                CheckGlobalSettingsLoaded();

                return _pricingColumnHeaderSettings;
            }
            private set { _pricingColumnHeaderSettings = value; }
        }

        public string ImportIgnoreUnitsByNameRegex
        {
            get
            {
                CheckGlobalSettingsLoaded();

                return _importIgnoreUnitsByNameRegex;
            }
            private set { _importIgnoreUnitsByNameRegex = value; }
        }

        public string ImportIgnoreUnitsByOrderCodeRegex
        {
            get
            {
                CheckGlobalSettingsLoaded();

                return _importIgnoreUnitsByOrderCodeRegex;
            }
            private set { _importIgnoreUnitsByOrderCodeRegex = value; }
        }

        public string ImportIgnoreUnitsByDltEntryRegex
        {
            get
            {
                CheckGlobalSettingsLoaded();

                return _importIgnoreUnitsByDltEntryRegex;
            }
            private set { _importIgnoreUnitsByDltEntryRegex = value; }
        }

        public string ImportIgnoreUnitsByDescriptionRegex
        {
            get
            {
                CheckGlobalSettingsLoaded();

                return _importIgnoreUnitsByDescriptionRegex;
            }
            private set { _importIgnoreUnitsByDescriptionRegex = value; }
        }

        public bool AdjustSellerPriceToMatchFusionPrice
        {
            get
            {
                CheckGlobalSettingsLoaded();

                return _adjustSellerPriceToMatchFusionPrice;
            }
            private set { _adjustSellerPriceToMatchFusionPrice = value; }
        }




        /// <summary>
        /// Single throws if no row, or more than one row, has this key. A missing row therefore
        /// stops the update instead of creating one. The new value is only set on a tracked entity,
        /// so it reaches the database only when the caller saves the context.
        /// </summary>
        public void SetOverwriteFusionGeneralTextValues(ISalesDataContext context, bool value)
        {
            // bool.ToString gives "True" or "False". Both are accepted when the value is read
            // back.
            context.GetQuery<GlobalSetting>().Single(o => o.Key == "overwrite_fusion_general_text_values")
                .Value = value.ToString(CultureInfo.InvariantCulture);
            _overwriteFusionGeneralTextValues = value;
        }

        /// <summary>
        /// Writes the value's plain ToString() text, while the three enumeration-like setters below
        /// write ValueInt as a number.
        /// </summary>
        public void SetProfitCalculationBase(ISalesDataContext context, ProfitCalculationBase value)
        {
            context.GetQuery<GlobalSetting>().Single(o => o.Key == "profit_calculation_base")
                       .Value = value.ToString();
            _profitCalculationBase = value;
        }
        /// <summary>
        /// For example, a value whose ValueInt is 2 is stored as "2", and LoadGlobalSettings casts
        /// it back from that int.
        /// </summary>
        public void SetZeroPriceUnitsAction(ISalesDataContext context, ZeroPriceUnitsAction value)
        {
            context.GetQuery<GlobalSetting>().Single(o => o.Key == "zero_price_units_action")
                        .Value = value.ValueInt.ToString(CultureInfo.InvariantCulture);
            _zeroPriceUnitsAction = value;
        }
        public void SetGraphicalUnitsAction(ISalesDataContext context, GraphicalUnitsAction value)
        {
            context.GetQuery<GlobalSetting>().Single(o => o.Key == "graphical_units_action")
                        .Value = value.ValueInt.ToString(CultureInfo.InvariantCulture);
            _graphicalUnitsAction = value;
        }

        public void SetOfferValidUntilDays(ISalesDataContext context, int value)
        {
            context.GetQuery<GlobalSetting>().Single(o => o.Key == "offer_valid_until_days")
                .Value = value.ToString(CultureInfo.InvariantCulture);
            _offerValidUntilDays = value;
        }

        /// <summary>
        /// The null check runs before the query, so a null value leaves both the row and the cache
        /// unchanged. For a string, ToString(CultureInfo) returns the same text.
        /// </summary>
        public void SetSendButtonText(ISalesDataContext context, string value)
        {
            if (value == null) throw new ArgumentNullException("value");
            context.GetQuery<GlobalSetting>().Single(o => o.Key == "send_button_text")
                .Value = value.ToString(CultureInfo.InvariantCulture);
            _sendButtonText = value;
        }

        /// <summary>
        /// Same rules as SetSendButtonText: null is rejected before anything is written, and any
        /// other string, including an empty one, is stored unchanged.
        /// </summary>
        public void SetCurrency(ISalesDataContext context, string value)
        {
            if (value == null) throw new ArgumentNullException("value");
            context.GetQuery<GlobalSetting>().Single(o => o.Key == "currency")
                .Value = value.ToString(CultureInfo.InvariantCulture);
            _currency = value;
        }

        /// <summary>
        /// Stores the option's ValueInt as invariant text, matching the int that LoadGlobalSettings
        /// reads and casts.
        /// </summary>
        public void SetSendAttachmentsWithTransaction(ISalesDataContext context, SendAttachmentsWithTransactionOption value)
        {
            context.GetQuery<GlobalSetting>().Single(o => o.Key == "send_attachments_with_transactions")
                .Value = value.ValueInt.ToString(CultureInfo.InvariantCulture);
            _sendAttachmentsWithTransaction = value;
        }



        /// <summary>
        /// SetStringValue rejects a null value before the row or the cache changes. The private
        /// setter then updates the cached copy. An empty string passes through and is stored.
        /// </summary>
        public void SetImportIgnoreUnitsByNameRegex(ISalesDataContext context, string value)
        {
            SetStringValue(context, "import_ignore_units_by_name_regex", value);
            ImportIgnoreUnitsByNameRegex = value;
        }

        public void SetImportIgnoreUnitsByOrderCodeRegex(ISalesDataContext context, string value)
        {
            SetStringValue(context, "import_ignore_units_by_order_code_regex", value);
            ImportIgnoreUnitsByOrderCodeRegex = value;
        }

        public void SetImportIgnoreUnitsByDltEntryRegex(ISalesDataContext context, string value)
        {
            SetStringValue(context, "import_ignore_units_by_dlt_entry_regex", value);
            ImportIgnoreUnitsByDltEntryRegex = value;
        }

        public void SetImportIgnoreUnitsByDescriptionRegex(ISalesDataContext context, string value)
        {
            SetStringValue(context, "import_ignore_units_by_description_regex", value);
            ImportIgnoreUnitsByDescriptionRegex = value;
        }

        /// <summary>
        /// Updates the cache through the private setter, which works even before the global flag is
        /// set, because only getters check it.
        /// </summary>
        public void SetAdjustSellerPriceToMatchFusionPrice(ISalesDataContext context, bool value)
        {
            context.GetQuery<GlobalSetting>().Single(o => o.Key == "adjust_seller_price_to_match_fusion_price")
                .Value = value.ToString(CultureInfo.InvariantCulture);
            AdjustSellerPriceToMatchFusionPrice = value;
        }


        /// <summary>
        /// Shared by the four regex setters. The three null checks come before the query, so a
        /// failing argument changes nothing. Single throws if the key has no row or more than one.
        /// </summary>
        private void SetStringValue(ISalesDataContext context, string key, string value)
        {
            if (context == null) throw new ArgumentNullException("context");
            if(key == null) throw new ArgumentNullException("key");
            if(value == null) throw new ArgumentNullException("value");

            context.GetQuery<GlobalSetting>().Single(o => o.Key == key)
                .Value = value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Invariant culture gives a period as the decimal separator, so 25.5 is stored as "25.5"
        /// whatever the current culture is.
        /// </summary>
        public void SetVat(ISalesDataContext context, double value)
        {
            context.GetQuery<GlobalSetting>().Single(o => o.Key == "vat")
                .Value = value.ToString(CultureInfo.InvariantCulture);
            _vat = value;
        }

        /// <summary>
        /// The row is updated first and the cache second, so an exception from Single leaves the
        /// cached value unchanged.
        /// </summary>
        public void SetOwnDeliveryTimeDays(ISalesDataContext context, short value)
        {
            context.GetQuery<GlobalSetting>().Single(o => o.Key == "own_delivery_time_days")
                .Value = value.ToString(CultureInfo.InvariantCulture);
            _ownDeliveryTimeDays = value;
        }

        /// <summary>
        /// Only the database row changes. The property keeps returning the old value until
        /// LoadGlobalSettings runs again. The next four setters work the same way.
        /// </summary>
        public void SetShowDeliveryTimeDaysAsWeeksInReports(ISalesDataContext context, bool value)
        {
            context.GetQuery<GlobalSetting>().Single(o => o.Key == "show_delivery_time_days_as_weeks_in_reports")
                .Value = value.ToString(CultureInfo.InvariantCulture);
        }

        public void SetHideDeliveryTimeDayInReports(ISalesDataContext context, bool value)
        {
            context.GetQuery<GlobalSetting>().Single(o => o.Key == "hide_delivery_time_days_in_reports")
                .Value = value.ToString(CultureInfo.InvariantCulture);
        }

        public void SetShowTransactionErpStatus(ISalesDataContext context, bool value)
        {
            context.GetQuery<GlobalSetting>().Single(o => o.Key == "show_transaction_erp_status")
                .Value = value.ToString(CultureInfo.InvariantCulture);
        }

        public void SetResetPricingColumns(ISalesDataContext context, bool value)
        {
            context.GetQuery<GlobalSetting>().Single(o => o.Key == "reset_pricing_columns")
                .Value = value.ToString(CultureInfo.InvariantCulture);
        }

        public void SetSendingDoesNotLockTransactions(ISalesDataContext context, bool value)
        {
            context.GetQuery<GlobalSetting>().Single(o => o.Key == "sending_does_not_lock_transactions")
                .Value = value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Updates only rows whose key is both in the known key list and in values. Extra entries
        /// in values are ignored, and keys without a row are not created. The cached dictionary
        /// stays as it is until the next LoadGlobalSettings.
        /// </summary>
        public void SetPricingColumnVisibilitySettings(ISalesDataContext context, Dictionary<string, bool> values)
        {
            // The key list is copied into a List before it is used inside the query filter.
            var keys = GlobalSetting.PricingColumnVisibilitySettingKeys.ToList();
            foreach (var setting in context.GetQuery<GlobalSetting>().Where(o => keys.Contains(o.Key)))
            {
                if (values.ContainsKey(setting.Key))
                {
                    setting.Value = values[setting.Key].ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Same matching rules as the visibility setter, using the enabled-key list. Each bool is
        /// stored as "True" or "False".
        /// </summary>
        public void SetPricingColumnEnabledSettings(ISalesDataContext context, Dictionary<string, bool> values)
        {
            var keys = GlobalSetting.PricingColumnEnabledSettingKeys.ToList();
            foreach (var setting in context.GetQuery<GlobalSetting>().Where(o => keys.Contains(o.Key)))
            {
                if (values.ContainsKey(setting.Key))
                {
                    setting.Value = values[setting.Key].ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Header texts are stored exactly as given, including null or empty strings, because no
        /// conversion is applied.
        /// </summary>
        public void SetPricingColumnHeaderSettings(ISalesDataContext context, Dictionary<string, string> values)
        {
            var keys = GlobalSetting.PricingColumnHeaderSettingKeys.ToList();
            foreach (var setting in context.GetQuery<GlobalSetting>().Where(o => keys.Contains(o.Key)))
            {
                if (values.ContainsKey(setting.Key))
                {
                    setting.Value = values[setting.Key];
                }
            }
        }

        /// <summary>
        /// Guard used by the user-specific getters. Until LoadUserSettings runs, they throw instead
        /// of returning null fields.
        /// </summary>
        private void CheckUserSettingsLoaded()
        {
            if (!_userSettingsLoaded)
            {
                throw new InvalidOperationException("User settings are not loaded!");
            }
        }

        /// <summary>
        /// Guard used by every global getter. It makes the order clear: construct, call
        /// LoadGlobalSettings, then read.
        /// </summary>
        private void CheckGlobalSettingsLoaded()
        {
            if (!_globalSettingsLoaded)
            {
                throw new InvalidOperationException("Global settings are not loaded!");
            }
        }

        /// <summary>
        /// Builds the dictionary from the rows that match the visibility key list. Add throws
        /// ArgumentException if two rows share a key.
        /// </summary>
        private ReadOnlyDictionary<string, bool> LoadPricingColumnVisibilitySettings(ISalesDataContext context)
        {
            var settings = new Dictionary<string, bool>();
            var keys = GlobalSetting.PricingColumnVisibilitySettingKeys.ToList();
            foreach(var setting in context.GetQuery<GlobalSetting>().Where(o => keys.Contains(o.Key)))
            {
                // Boolean.Parse accepts "True" or "false" in any case, with surrounding spaces,
                // but throws FormatException on other text such as "1", and ArgumentNullException
                // on null. Any of these stops LoadGlobalSettings.
                settings.Add(setting.Key, Boolean.Parse(setting.Value));
            }

            return new ReadOnlyDictionary<string, bool>(settings);
        }

        /// <summary>
        /// Same as the visibility loader, using the enabled-key list. Duplicate keys or text that
        /// is not a boolean throw the same way.
        /// </summary>
        private ReadOnlyDictionary<string, bool> LoadPricingColumnEnabledSettings(ISalesDataContext context)
        {
            var settings = new Dictionary<string, bool>();
            var keys = GlobalSetting.PricingColumnEnabledSettingKeys.ToList();
            foreach (var setting in context.GetQuery<GlobalSetting>().Where(o => keys.Contains(o.Key)))
            {
                settings.Add(setting.Key, Boolean.Parse(setting.Value));
            }

            return new ReadOnlyDictionary<string, bool>(settings);
        }

        /// <summary>
        /// Keeps each row's raw text, null included, because no parsing happens. Only duplicate
        /// keys can make it throw.
        /// </summary>
        private ReadOnlyDictionary<string, string> LoadPricingColumnHeaderSettings(ISalesDataContext context)
        {
            var settings = new Dictionary<string, string>();
            var keys = GlobalSetting.PricingColumnHeaderSettingKeys.ToList();
            foreach (var setting in context.GetQuery<GlobalSetting>().Where(o => keys.Contains(o.Key)))
            {
                settings.Add(setting.Key, setting.Value);
            }

            return new ReadOnlyDictionary<string, string>(settings);
        }

        /// <summary>
        /// The Exists check avoids a needless call. CreateDirectory also creates any missing parent
        /// folders under the roaming data folder.
        /// </summary>
        private void CheckPrivateAppData()
        {
            if (!Directory.Exists(PrivateAppDataPath))
            {
                Directory.CreateDirectory(PrivateAppDataPath);
            }
        }
        /// <summary>
        /// Creates the machine-wide folder. Here, unlike the per-user folder, the process needs
        /// permission to write under the common application data location.
        /// </summary>
        private void CheckCommonAppData()
        {
            if (!Directory.Exists(CommonAppDataPath))
            {
                Directory.CreateDirectory(CommonAppDataPath);
            }
        }
    }
}
