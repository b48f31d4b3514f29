/*
 * Edits the additional pricing rows of one transaction settings snapshot, along with two global
 * switches and a fixed set of pricing-column settings. Nothing is loaded until the tab first
 * becomes active; then Init wraps the snapshot's rows in row view models, sets read-only mode from
 * a user privilege and loads the database-backed settings. Adds and deletes stay in memory until
 * EndEdit saves the settings, deletes removed rows, commits the rest and registers new ones with
 * the context. The indexer reports duplicate row names as a validation error while there are
 * unsaved changes.
 */
using Common.UI.MVVM;
using ZALRIRO.Common.Utils;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.PelviVan.Data;
using NormeRa.Pricing.Database;
using NormeRa.UserManagement;
using NormeRa.ViewModels.SettingViewModels.Auxiliary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Tomers.WPF.Localization;
using NormeRa.Helpers.Settings;
using Common.UI;
using NormeRa.PelviVan;

namespace NormeRa.ViewModels.SettingViewModels
{
    public class AdditionalPricingRowsSettingsViewModel : BaseSettingsViewModel, IDataErrorInfo
    {
        private readonly IUser _currentUser;
        private readonly TransactionSettingsSnapshot _settingsSnapshot;
        private ObservableCollection<AdditionalPricingRowViewModel> _additionalRows;
        /// <summary>
        /// Removed rows are kept here until EndEdit so their Delete runs against the context only
        /// on commit; the list is replaced whenever AdditionalRows is replaced.
        /// </summary>
        private List<AdditionalPricingRowViewModel> _deletedAdditionalRows = new List<AdditionalPricingRowViewModel>();
        /// <summary>
        /// Typed as object because the selection can hold any item; DeleteRowCommandCanExecute
        /// disables deleting unless every selected item is a row view model.
        /// </summary>
        private ObservableCollection<object> _selectedAdditionalRows = new ObservableCollection<object>();
        private ICommand _deleteRowCommand;
        private ICommand _addRowCommand;
        /// <summary>
        /// Starts true, so commands stay disabled and EndEdit returns early before Init has loaded
        /// anything; without this, EndEdit would call Save on settings that are still null.
        /// </summary>
        private bool _isReadOnly = true;
        /// <summary>
        /// Set once by Init so that re-activating the tab does not reload rows and discard unsaved
        /// edits.
        /// </summary>
        private bool _isInitialized;
        private ISetting _adjustSellerPriceToMatchFusionPrice;
        private ISetting _resetPricingColumns;
        private ObservableCollection<PricingColumnSettings> _columnSettings;

        public AdditionalPricingRowsSettingsViewModel(ISalesDataContext context, IUser user, TransactionSettingsSnapshot snapshotToEdit) : base(context)
        {
            if (user == null)
                throw new ArgumentNullException(nameof(user));
            if (snapshotToEdit == null)
                throw new ArgumentNullException(nameof(snapshotToEdit));

            _currentUser = user;
            _settingsSnapshot = snapshotToEdit;
            // Marks this tab as editing only global settings.
            SettingsTabScope = SettingsTabScopes.OnlyGlobalSettings;
        }

        /// <summary>
        /// Rebuilt on every read, mapping each AdditionalRowCalcBase value to its localized text
        /// for display.
        /// </summary>
        public Dictionary<AdditionalRowCalcBase, string> PercentCalculationBases => PricingEnums.GetEnumDictionary<AdditionalRowCalcBase>(o => PricingEnums.Localize(o)); 
        
        public ISetting ResetPricingColumns 
        {
            get { return _resetPricingColumns; }
            private set { _resetPricingColumns = value; OnPropertyChanged(nameof(ResetPricingColumns));}
        }

        public ISetting AdjustSellerPriceToMatchFusionPrice
        {
            get { return _adjustSellerPriceToMatchFusionPrice; }
            set { _adjustSellerPriceToMatchFusionPrice = value; OnPropertyChanged(nameof(AdjustSellerPriceToMatchFusionPrice));}
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            private set { _isReadOnly = value; OnPropertyChanged(nameof(IsReadOnly));}
        }

        public override string Display => LanguageDictionary.Current.Translate<string>("Loc.Sales.Settings.PricingTabHeader", "Header", "Additional pricing rows");

        public ObservableCollection<AdditionalPricingRowViewModel> AdditionalRows
        {
            get { return _additionalRows; }
            private set 
            { 
                _additionalRows = value; 
                OnPropertyChanged(nameof(AdditionalRows));
                // A new collection makes earlier pending deletions meaningless, so they are
                // dropped; in practice only Init assigns this, once.
                _deletedAdditionalRows = new List<AdditionalPricingRowViewModel>();
            }
        }

        public ObservableCollection<object> SelectedAdditionalRows
        {
            get { return _selectedAdditionalRows; }
            set { _selectedAdditionalRows = value; OnPropertyChanged(nameof(SelectedAdditionalRows));}
        }

        public ICommand DeleteRowCommand
        {
            get { return _deleteRowCommand ?? (_deleteRowCommand = new RelayCommand(DeleteRowCommandExecuted, DeleteRowCommandCanExecute, (string)null)); }
        }

        private void DeleteRowCommandExecuted(object param)
        {
            // Checked again here because Execute can be invoked without consulting CanExecute.
            if (IsReadOnly)
                return;

            // Copies the selection first, so the loop does not enumerate the selection collection
            // while rows are removed and the selection may change.
            var items = SelectedAdditionalRows.OfType<AdditionalPricingRowViewModel>().ToList();
            foreach (var item in items)
            {
                AdditionalRows.Remove(item);
                _deletedAdditionalRows.Add(item);
            }
        }

        private bool DeleteRowCommandCanExecute(object param)
        {
            if (IsReadOnly)
                return false;
            // An empty selection returns false, and so does a selection that holds any item that
            // is not a row view model.
            if (SelectedAdditionalRows.Any())
                return SelectedAdditionalRows.All(o => o is AdditionalPricingRowViewModel);
            return false;
        }
        public ICommand AddRowCommand
        {
            get { return _addRowCommand ?? (_addRowCommand = new RelayCommand(AddRowCommandExecuted, AddRowCommandCanExecute, (string)null)); }
        }

        private void AddRowCommandExecuted(object param)
        {
            // A new row starts without a saved identity; EndEdit gives it a Guid and adds it to
            // the context when its Id is still empty and its state is Added.
            var newItem = new AdditionalPricingRowViewModel();
            AdditionalRows.Add(newItem);
            // Replaces the selection so the new row is the only selected item.
            SelectedAdditionalRows.Clear();
            SelectedAdditionalRows.Add(newItem);
        }

        private bool AddRowCommandCanExecute(object param)
        {
            return !IsReadOnly;
        }

        protected override void OnIsActiveChanged()
        {
            base.OnIsActiveChanged();

            // Called on every activation; the _isInitialized flag in Init keeps the load to the
            // first one.
            if (IsActive)
                Init();
        }

        public ObservableCollection<PricingColumnSettings> ColumnSettings
        {
            get { return _columnSettings; }
            set { _columnSettings = value; OnPropertyChanged(nameof(ColumnSettings));}
        }

        private void Init()
        {
            if(_isInitialized)
                return;
            _isInitialized = true;

            // ToArray copies the snapshot's rows before each is wrapped, so the view model
            // collection is separate from the snapshot's own collection.
            AdditionalRows = new ObservableCollection<AdditionalPricingRowViewModel>(_settingsSnapshot.AdditionalPricingRows.ToArray().Select(o => new AdditionalPricingRowViewModel(o)));

            // Without the Settings_AdditionalRowEditing privilege, both commands are disabled and
            // EndEdit saves nothing.
            IsReadOnly = !_currentUser.HasPrivilege("Settings_AdditionalRowEditing");

            // Both global switches are checked against the same privilege name,
            // Settings_ResetPricingColumnsEditing, and are read from the database right away.
            ResetPricingColumns = new DatabaseGlobalSetting("reset_pricing_columns", "Settings_ResetPricingColumnsEditing", (User)_currentUser, Context);
            ResetPricingColumns.Load();
            AdjustSellerPriceToMatchFusionPrice = new DatabaseGlobalSetting("adjust_seller_price_to_match_fusion_price", "Settings_ResetPricingColumnsEditing", (User)_currentUser, Context);
            AdjustSellerPriceToMatchFusionPrice.Load();
            
            // Fifteen columns are added, each with a localized label and three setting keys for
            // enabled, visible and header; all are loaded together after the list is built.
            ColumnSettings = new ObservableCollection<PricingColumnSettings>();
            ColumnSettings.Add(new PricingColumnSettings(LanguageDictionary.Current.Translate<string>("Loc.Sales.Settings.DefaultPricingColumnVisibility.FusionPrice", "Text", "Fusion price"), "pricing_columns_fusion_price_enabled", "pricing_columns_fusion_price_visible", "pricing_columns_fusion_price_header", (User)_currentUser, Context));
            ColumnSettings.Add(new PricingColumnSettings(LanguageDictionary.Current.Translate<string>("Loc.Sales.Settings.DefaultPricingColumnVisibility.FactoryDiscount1", "Text", "Factory discount 1"), "pricing_columns_factory_discount_enabled", "pricing_columns_factory_discount_visible", "pricing_columns_factory_discount_header", (User)_currentUser, Context));
            ColumnSettings.Add(new PricingColumnSettings(LanguageDictionary.Current.Translate<string>("Loc.Sales.Settings.DefaultPricingColumnVisibility.FactoryDiscount2", "Text", "Factory discount 2"), "pricing_columns_factory_discount_2_enabled", "pricing_columns_factory_discount_2_visible", "pricing_columns_factory_discount_2_header", (User)_currentUser, Context));
            ColumnSettings.Add(new PricingColumnSettings(LanguageDictionary.Current.Translate<string>("Loc.Sales.Settings.DefaultPricingColumnVisibility.FactoryDiscount3", "Text", "Factory discount 3"), "pricing_columns_factory_discount_3_enabled", "pricing_columns_factory_discount_3_visible", "pricing_columns_factory_discount_3_header", (User)_currentUser, Context));
            ColumnSettings.Add(new PricingColumnSettings(LanguageDictionary.Current.Translate<string>("Loc.Sales.Settings.DefaultPricingColumnVisibility.FactoryTotal", "Text", "Factory total"), "pricing_columns_factory_total_enabled", "pricing_columns_factory_total_visible", "pricing_columns_factory_total_header", (User)_currentUser, Context));
            ColumnSettings.Add(new PricingColumnSettings(LanguageDictionary.Current.Translate<string>("Loc.Sales.Settings.DefaultPricingColumnVisibility.SellerMultiplier", "Text", "Seller multiplier"), "pricing_columns_seller_multiplier_enabled", "pricing_columns_seller_multiplier_visible", "pricing_columns_seller_multiplier_header", (User)_currentUser, Context));
            ColumnSettings.Add(new PricingColumnSettings(LanguageDictionary.Current.Translate<string>("Loc.Sales.Settings.DefaultPricingColumnVisibility.SellerTotal", "Text", "Seller total"), "pricing_columns_seller_total_enabled", "pricing_columns_seller_total_visible", "pricing_columns_seller_total_header", (User)_currentUser, Context));
            ColumnSettings.Add(new PricingColumnSettings(LanguageDictionary.Current.Translate<string>("Loc.Sales.Settings.DefaultPricingColumnVisibility.CustomerDiscount", "Text", "Customer discount"), "pricing_columns_customer_discount_enabled", "pricing_columns_customer_discount_visible", "pricing_columns_customer_discount_header", (User)_currentUser, Context));
            ColumnSettings.Add(new PricingColumnSettings(LanguageDictionary.Current.Translate<string>("Loc.Sales.Settings.DefaultPricingColumnVisibility.VAT", "Text", "VAT"), "pricing_columns_vat_enabled", "pricing_columns_vat_visible", "pricing_columns_vat_header", (User)_currentUser, Context));
            ColumnSettings.Add(new PricingColumnSettings(LanguageDictionary.Current.Translate<string>("Loc.Sales.Settings.DefaultPricingColumnVisibility.ProfitEuro", "Text", "Profit euro"), "pricing_columns_profit_euro_enabled", "pricing_columns_profit_euro_visible", "pricing_columns_profit_euro_header", (User)_currentUser, Context));
            ColumnSettings.Add(new PricingColumnSettings(LanguageDictionary.Current.Translate<string>("Loc.Sales.Settings.DefaultPricingColumnVisibility.ProfitPercent", "Text", "Profit percent"), "pricing_columns_profit_percent_enabled", "pricing_columns_profit_percent_visible", "pricing_columns_profit_percent_header", (User)_currentUser, Context));
            ColumnSettings.Add(new PricingColumnSettings(LanguageDictionary.Current.Translate<string>("Loc.Sales.Settings.DefaultPricingColumnVisibility.CargoUnits", "Text", "Cargo units"), "pricing_columns_cargo_units_enabled", "pricing_columns_cargo_units_visible", "pricing_columns_cargo_units_header", (User)_currentUser, Context));
            ColumnSettings.Add(new PricingColumnSettings(LanguageDictionary.Current.Translate<string>("Loc.Sales.Settings.DefaultPricingColumnVisibility.InstallUnits", "Text", "Install units"), "pricing_columns_install_units_enabled", "pricing_columns_install_units_visible", "pricing_columns_install_units_header", (User)_currentUser, Context));
            ColumnSettings.Add(new PricingColumnSettings(LanguageDictionary.Current.Translate<string>("Loc.Sales.Settings.DefaultPricingColumnVisibility.ManufacturingUnits", "Text", "Manufacturing units"), "pricing_columns_manufacturing_units_enabled", "pricing_columns_manufacturing_units_visible", "pricing_columns_manufacturing_units_header", (User)_currentUser, Context));
            ColumnSettings.Add(new PricingColumnSettings(LanguageDictionary.Current.Translate<string>("Loc.Sales.Settings.DefaultPricingColumnVisibility.Comment", "Text", "Comment"), "pricing_columns_comment_enabled", "pricing_columns_comment_visible", "pricing_columns_comment_header", (User)_currentUser, Context));
            foreach (var item in ColumnSettings)
                item.Load();
        }

        public override void EndEdit()
        {
            // The base EndEdit runs first, even in read-only mode.
            base.EndEdit();

            if (IsReadOnly)
                return;

            // Order matters: settings are saved, then deleted rows are removed, then the remaining
            // rows are committed, so a row is never both deleted and committed in one pass.
            ResetPricingColumns.Save();
            AdjustSellerPriceToMatchFusionPrice.Save();
            foreach (var item in ColumnSettings)
                item.Save();

            foreach (var item in _deletedAdditionalRows)
                item.Delete(Context);
            // Cleared so that a second EndEdit does not delete the same rows again.
            _deletedAdditionalRows.Clear();

            foreach (var item in AdditionalRows)
            {
                item.Commit(Context);
                
                // Each row is linked to the edited snapshot on every commit, so new rows end up
                // owned by it.
                item.Data.TransactionSettingsSnapshot = _settingsSnapshot;

                // Only rows created by AddRowCommand have an empty Id and state Added; rows loaded
                // from the snapshot keep their Id and are not added to the context a second time.
                if (item.Data.Id == Guid.Empty && item.Data.EntityState == System.Data.Entity.EntityState.Added)
                {
                    item.Data.Id = Guid.NewGuid();
                    Context.AddObject(item.Data);
                }
            }
        }

        /// <summary>
        /// IDataErrorInfo indexer: it returns the same duplicate-name message whatever column name
        /// is asked for, so every bound field shows the error.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                if (NeedsSaving)
                {
                    // Groups rows by Name and keeps groups with more than one member; for example,
                    // names A, B, A give one group, A, so the message lists "A".
                    var duplicateRows = AdditionalRows.GroupBy(o => o.Name).Where(o => o.Count() > 1).ToList();
                    if (duplicateRows.Any())
                        return LanguageDictionary.Current.Translate<string>("Loc.Sales.Settings.AdditionalPriceRowsTab.ErrorDuplicateAdditionalRowNames", "Text", "There are additional rows with duplicate names ({0})").FormatEx(string.Join(", ", duplicateRows.Select(o => o.First().Name)));
                }

                // Null tells the binding that there is no error, which is also the result whenever
                // nothing needs saving.
                return null;
            }
        }
    }
}
