/*
 * Edits the general settings for the current user and hosts the user-account settings page. Most
 * values are DatabaseGlobalSetting objects, exposed as ISetting and loaded lazily the first time
 * the page becomes active. Three of them are stored as numeric strings and shown through Selected*
 * properties, which are bound to the choice lists from the matching model types. Init converts
 * them from the stored strings and EndEdit converts them back to ints. EndEdit saves every
 * setting, then the user-account page and the application settings, and finally asks the App to
 * recreate its watcher and apply the user's culture. Validation through IDataErrorInfo only
 * forwards the user-account page's Error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using NormeRa.PelviVan.Data.Models;
using NormeRa.PelviVan.Data;
using NormeRa.Helpers.Settings;
using NormeRa.Properties;
using NormeRa.Pricing.Database;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.SettingViewModels
{
    /// <summary>
    /// The user-account page's Error is the only error this page reports to bindings.
    /// </summary>
    public class GeneralSettingsViewModel : BaseSettingsViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Filled on the first read of PercentCalculationBases and reused after that.
        /// </summary>
        Dictionary<ProfitCalculationBase, string> _percentCalculationBases;
        ISetting _showTransactionErpStatus;
        ISetting _sendingDoesNotLockTransactions;
        ISetting _profitCalculationBase;
        ISetting _currency;
        ISetting _vat;
        ISetting _ownDeliveryTimeDays;

        ISetting _zeroPriceUnitsAction;
        ISetting _graphicalUnitsAction;
        ISetting _sendAttachmentsWithTransactions;

        readonly User _currentUser;

        /// <summary>
        /// The Selected* fields hold the user's choice as a model type, while the matching ISetting
        /// holds the stored value. The two are bridged only in Init and EndEdit.
        /// </summary>
        ZeroPriceUnitsAction _selectedZeroPriceUnitsAction;
        GraphicalUnitsAction _selectedGraphicalUnitsAction;
        SendAttachmentsWithTransactionOption _selectedSendAttachmentsWithTransactionOption;
        UserAccountSettingsViewModel _userAccountSettingsViewModel;
        ISetting _offerValidUntilDays;
        ISetting _sendButtonText;
        ISetting _importIgnoreUnitsByNameRegex;
        ISetting _importIgnoreUnitsByOrderCodeRegex;
        ISetting _importIgnoreUnitsByDltEntryRegex;
        ISetting _importIgnoreUnitsByDescriptionRegex;
        bool _alreadyInitialized;

        public GeneralSettingsViewModel(ISalesDataContext context, User currentUser) : base(context)
        {
            _currentUser = currentUser;
            // Created here with the current user passed for both user arguments. Its Init runs
            // only inside this page's Init.
            UserAccountSettingsViewModel = new UserAccountSettingsViewModel(context, _currentUser, _currentUser);
        }

        protected override void OnIsActiveChanged()
        {
            base.OnIsActiveChanged();
            if (IsActive)
                Init();
        }

        /// <summary>
        /// Runs on every activation, so the guard keeps a second activation from reloading all
        /// settings and discarding unsaved changes on this page.
        /// </summary>
        internal void Init()
        {
            if (_alreadyInitialized) return;

            #region Database Settings // Load the users settings
            // Each database setting is constructed with its key and loaded at once, so bindings
            // see stored values as soon as the properties raise their change notifications.
            Currency = new DatabaseGlobalSetting("currency", "Settings_GlobalSettingsEditing", _currentUser, Context);
            Currency.Load();

            VAT = new DatabaseGlobalSetting("vat", "Settings_GlobalSettingsEditing", _currentUser, Context);
            VAT.Load();

            OwnDeliveryTimeDays = new DatabaseGlobalSetting("own_delivery_time_days", "Settings_GlobalSettingsEditing", _currentUser, Context);
            OwnDeliveryTimeDays.Load();

            ProfitCalculationBase = new DatabaseGlobalSetting("profit_calculation_base", "Settings_GlobalSettingsEditing", _currentUser, Context);
            ProfitCalculationBase.Load();

            ShowTransactionErpStatus = new DatabaseGlobalSetting("show_transaction_erp_status", "Settings_GlobalSettingsEditing", _currentUser, Context);
            ShowTransactionErpStatus.Load();

            SendingDoesNotLockTransactions = new DatabaseGlobalSetting("sending_does_not_lock_transactions", "Settings_GlobalSettingsEditing", _currentUser, Context);
            SendingDoesNotLockTransactions.Load();

            OfferValidUntilDays = new DatabaseGlobalSetting("offer_valid_until_days", "Settings_GlobalSettingsEditing", _currentUser, Context);
            OfferValidUntilDays.Load();

            SendButtonText = new DatabaseGlobalSetting("send_button_text", "Settings_GlobalSettingsEditing", _currentUser, Context);
            SendButtonText.Load();

            ImportIgnoreUnitsByNameRegex = new DatabaseGlobalSetting("import_ignore_units_by_name_regex", "Settings_GlobalSettingsEditing", _currentUser, Context);
            ImportIgnoreUnitsByNameRegex.Load();

            ImportIgnoreUnitsByDltEntryRegex = new DatabaseGlobalSetting("import_ignore_units_by_dlt_entry_regex", "Settings_GlobalSettingsEditing", _currentUser, Context);
            ImportIgnoreUnitsByDltEntryRegex.Load();

            ImportIgnoreUnitsByOrderCodeRegex = new DatabaseGlobalSetting("import_ignore_units_by_order_code_regex", "Settings_GlobalSettingsEditing", _currentUser, Context);
            ImportIgnoreUnitsByOrderCodeRegex.Load();

            ImportIgnoreUnitsByDescriptionRegex = new DatabaseGlobalSetting("import_ignore_units_by_description_regex", "Settings_GlobalSettingsEditing", _currentUser, Context);
            ImportIgnoreUnitsByDescriptionRegex.Load();

            #endregion

            #region Global Settings

            ZeroPriceUnitsAction = new DatabaseGlobalSetting("zero_price_units_action", "Settings_GlobalSettingsEditing", _currentUser, Context);
            ZeroPriceUnitsAction.Load();

            // For example, a stored value of "2" parses to 2 and is cast to ZeroPriceUnitsAction.
            // A null or non-numeric value leaves the selection at its default. A Value that is not
            // a string makes the cast throw.
            int zInt;
            if (Int32.TryParse((string)ZeroPriceUnitsAction.Value, out zInt))
                SelectedZeroPriceUnitsAction = (ZeroPriceUnitsAction)zInt;

            SendAttachmentsWithTransactions = new DatabaseGlobalSetting("send_attachments_with_transactions", "Settings_GlobalSettingsEditing", _currentUser, Context);
            SendAttachmentsWithTransactions.Load();

            int sInt;
            if (Int32.TryParse((string)SendAttachmentsWithTransactions.Value, out sInt))
                SelectedSendAttachmentsWithTransactionOption = (SendAttachmentsWithTransactionOption)sInt;

            GraphicalUnitsAction = new DatabaseGlobalSetting("graphical_units_action", "Settings_GlobalSettingsEditing", _currentUser, Context);
            GraphicalUnitsAction.Load();

            int gInt;
            if (Int32.TryParse((string)GraphicalUnitsAction.Value, out gInt))
                SelectedGraphicalUnitsAction = (GraphicalUnitsAction)gInt;


            // Runs before the flag is set, so if it throws, the next activation retries the whole
            // load.
            UserAccountSettingsViewModel.Init();
            _alreadyInitialized = true;

            #endregion
        }

        public UserAccountSettingsViewModel UserAccountSettingsViewModel
        {
            get { return _userAccountSettingsViewModel; }
            set
            {
                _userAccountSettingsViewModel = value;
                OnPropertyChanged(nameof(UserAccountSettingsViewModel));
            }
        }

        public ISetting ShowTransactionErpStatus
        {
            get { return _showTransactionErpStatus; }
            private set
            {
                _showTransactionErpStatus = value;
                OnPropertyChanged("ShowTransactionErpStatus");
            }
        }


        public ISetting SendingDoesNotLockTransactions
        {
            get { return _sendingDoesNotLockTransactions; }
            private set
            {
                _sendingDoesNotLockTransactions = value;
                OnPropertyChanged("SendingDoesNotLockTransactions");
            }
        }

        public ISetting OfferValidUntilDays
        {
            get { return _offerValidUntilDays; }
            set
            {
                _offerValidUntilDays = value;
                OnPropertyChanged("OfferValidUntilDays");
            }
        }

        public ISetting SendButtonText
        {
            get { return _sendButtonText; }
            set
            {
                _sendButtonText = value;
                OnPropertyChanged("SendButtonText");
            }
        }

        public ISetting ImportIgnoreUnitsByDescriptionRegex
        {
            get { return _importIgnoreUnitsByDescriptionRegex; }
            set
            {
                _importIgnoreUnitsByDescriptionRegex = value;
                OnPropertyChanged("ImportIgnoreUnitsByDescriptionRegex");
            }
        }

        public ISetting ImportIgnoreUnitsByDltEntryRegex
        {
            get { return _importIgnoreUnitsByDltEntryRegex; }
            set
            {
                _importIgnoreUnitsByDltEntryRegex = value;
                OnPropertyChanged("ImportIgnoreUnitsByDltEntryRegex");
            }
        }

        public ISetting ImportIgnoreUnitsByOrderCodeRegex
        {
            get { return _importIgnoreUnitsByOrderCodeRegex; }
            set
            {
                _importIgnoreUnitsByOrderCodeRegex = value;
                OnPropertyChanged("ImportIgnoreUnitsByOrderCodeRegex");
            }
        }

        public ISetting ImportIgnoreUnitsByNameRegex
        {
            get { return _importIgnoreUnitsByNameRegex; }
            set
            {
                _importIgnoreUnitsByNameRegex = value;
                OnPropertyChanged("ImportIgnoreUnitsByNameRegex");
            }
        }

        public override string Display
        {
            get
            {
                return LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabGeneral", "Header", "General");
            }
        }

        public ISetting GraphicalUnitsAction
        {
            get { return _graphicalUnitsAction; }
            set
            {
                _graphicalUnitsAction = value;
                OnPropertyChanged("GraphicalUnitsAction");
            }
        }


        public ISetting ZeroPriceUnitsAction
        {
            get { return _zeroPriceUnitsAction; }
            set
            {
                _zeroPriceUnitsAction = value;
                OnPropertyChanged("ZeroPriceUnitsAction");
            }
        }

        public ISetting SendAttachmentsWithTransactions
        {
            get { return _sendAttachmentsWithTransactions; }
            set
            {
                _sendAttachmentsWithTransactions = value;
                OnPropertyChanged("SendAttachmentsWithTransactions");
            }
        }

        public ReadOnlyCollection<ZeroPriceUnitsAction> ZeroPriceUnitsActions
        {
            // The full namespace is needed because inside this class the simple name
            // ZeroPriceUnitsAction resolves to the ISetting property, not the type. The same holds
            // for the next two lists.
            get { return NormeRa.PelviVan.Data.Models.ZeroPriceUnitsAction.Actions; }
        }

        public ReadOnlyCollection<GraphicalUnitsAction> GraphicalUnitsActions
        {
            get { return NormeRa.PelviVan.Data.Models.GraphicalUnitsAction.Actions; }
        }

        public ReadOnlyCollection<SendAttachmentsWithTransactionOption> SendAttachmentsWithTransactionOptions
        {
            get { return NormeRa.PelviVan.Data.Models.SendAttachmentsWithTransactionOption.Actions; }
        }

        public ZeroPriceUnitsAction SelectedZeroPriceUnitsAction
        {
            get { return _selectedZeroPriceUnitsAction; }
            set
            {
                _selectedZeroPriceUnitsAction = value;
                OnPropertyChanged("SelectedZeroPriceUnitsAction");
            }
        }

        public SendAttachmentsWithTransactionOption SelectedSendAttachmentsWithTransactionOption
        {
            get { return _selectedSendAttachmentsWithTransactionOption; }
            set
            {
                _selectedSendAttachmentsWithTransactionOption = value;
                OnPropertyChanged("SelectedSendAttachmentsWithTransactionOption");
            }
        }

        public GraphicalUnitsAction SelectedGraphicalUnitsAction
        {
            get { return _selectedGraphicalUnitsAction; }
            set
            {
                _selectedGraphicalUnitsAction = value;
                OnPropertyChanged("SelectedGraphicalUnitsAction");
            }
        }

        public ISetting ProfitCalculationBase
        {
            get { return _profitCalculationBase; }
            set
            {
                _profitCalculationBase = value;
                OnPropertyChanged("ProfitCalculationBase");
            }
        }

        /// <summary>
        /// Parses the stored value as a ProfitCalculationBase name or numeric string and localizes
        /// it. Any failure returns null: a null or unknown value, or a read before Init has created
        /// the setting.
        /// </summary>
        public string ProfitCalculationBaseDisplay
        {
            get
            {
                try
                {
                    return PricingEnums.Localize((ProfitCalculationBase)Enum.Parse(typeof(ProfitCalculationBase), (string)ProfitCalculationBase.Value));
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public ISetting Currency
        {
            get { return _currency; }
            set
            {
                _currency = value;
                OnPropertyChanged("Currency");
            }
        }

        public ISetting VAT
        {
            get { return _vat; }
            set
            {
                _vat = value;
                OnPropertyChanged("VAT");
            }
        }

        public ISetting OwnDeliveryTimeDays
        {
            get { return _ownDeliveryTimeDays; }
            set
            {
                _ownDeliveryTimeDays = value;
                OnPropertyChanged("OwnDeliveryTimeDays");
            }
        }

        public Dictionary<ProfitCalculationBase, string> PercentCalculationBases
        {
            get
            {
                if (_percentCalculationBases == null)
                {
                    // Each ProfitCalculationBase value is mapped to its text through
                    // PricingEnums.Localize.
                    _percentCalculationBases = PricingEnums.GetEnumDictionary((ProfitCalculationBase o) =>
                                                                                    {
                                                                                        return PricingEnums.Localize(o);
                                                                                    });
                }
                return _percentCalculationBases;
            }
        }


        /// <summary>
        /// Returns without saving anything when the base class's NeedsSaving is false. It relies on
        /// Init having run, since every setting below is null until the first activation.
        /// </summary>
        public override void EndEdit()
        {
            if (!NeedsSaving) return;

            // The three choice settings are written only when CanEdit is true. The other settings
            // below are saved without that check.
            if (ZeroPriceUnitsAction.CanEdit)
            {
                // The selection goes back as its int code, so choosing the option that Init read
                // from "2" stores 2.
                ZeroPriceUnitsAction.Value = (int)SelectedZeroPriceUnitsAction;
                ZeroPriceUnitsAction.Save();
            }

            if (GraphicalUnitsAction.CanEdit)
            {
                GraphicalUnitsAction.Value = (int)SelectedGraphicalUnitsAction;
                GraphicalUnitsAction.Save();
            }

            if (SendAttachmentsWithTransactions.CanEdit)
            {
                SendAttachmentsWithTransactions.Value = (int)SelectedSendAttachmentsWithTransactionOption;
                SendAttachmentsWithTransactions.Save();
            }

            //save currency
            Currency.Save();
            //save vat
            VAT.Save();
            //save own delivery time days
            OwnDeliveryTimeDays.Save();
            //save show_transaction_erp_status
            ShowTransactionErpStatus.Save();
            //save profit_calculation_base
            ProfitCalculationBase.Save();
            //save sending_does_not_lock_transactions
            SendingDoesNotLockTransactions.Save();
            //save offer_valid_until_days
            OfferValidUntilDays.Save();
            SendButtonText.Save();

            ImportIgnoreUnitsByNameRegex.Save();
            ImportIgnoreUnitsByDltEntryRegex.Save();
            ImportIgnoreUnitsByOrderCodeRegex.Save();
            ImportIgnoreUnitsByDescriptionRegex.Save();

            // Saved after the database settings and before Settings.Default, so the culture
            // applied below is read after the user-account page has finished its own save.
            UserAccountSettingsViewModel.EndEdit();

            Settings.Default.Save();

            // The cast throws if the running Application is not this program's App.
            var app = (App)Application.Current;


            //cultureInfo set and recreate watcher
            app.RecreateWatcher();
            app.SetCulture(_currentUser.Culture);
        }

        /// <summary>
        /// Ignores columnName and returns the user-account page's Error for every property. One
        /// account error therefore marks every bound field on this page, and null means no error.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                if (UserAccountSettingsViewModel.Error != null)
                    return UserAccountSettingsViewModel.Error;

                return null;
            }
        }
    }
}
