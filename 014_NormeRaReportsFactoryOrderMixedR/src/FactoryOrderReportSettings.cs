/*
 * Holds the settings for a factory order report: which fusion catalogues to include, a user-edited
 * list of extra addresses, and which delivery address to show. The constructor builds the three
 * settings, each keyed by the report guid, and subscribes to selected-transaction messages. Load
 * reads the catalogues, then turns the stored address strings back into Addresses, then rebuilds
 * the delivery choice from two fixed entries plus those addresses before loading the choice. Save
 * runs the other way. When the selected transaction changes, the catalogue choices are narrowed to
 * the catalogues its units use, and the current selection is pruned to match.
 */
using Common.UI.MVVM;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan;
using NormeRa.PelviVan.Data;
using NormeRa.Reporting;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using System.Windows.Data;
using System.Windows.Input;
using Tomers.WPF.Localization;

namespace NormeRa.Reports.FactoryOrder.MixedReports
{
    public class FactoryOrderReportSettings : ViewModelBase, IReportSettingsBase, IReportSettingsWithCustomView, IListener
    {
        /// <summary>
        /// Maps fusion id to name. It is built once from the constructor argument, feeds the
        /// catalogue setting's possible values, and is filtered again on each transaction change.
        /// </summary>
        private Dictionary<int, string> _knownFusionCatalogues;
        /// <summary>
        /// Backing store for Addresses. Each address is kept as its serialized string, which
        /// SaveAddresses uses as both key and value.
        /// </summary>
        private ReportCollectionSetting<string> _addressesStr;
        /// <summary>
        /// Stays null until Load runs, and both address commands check for that.
        /// </summary>
        private ObservableCollection<FactoryOrderAddress> _addresses;
        private ReportSettingChoice<string> _addressToShow;

        private ReportCollectionSetting<int> _fusionCataloguesToInclude;

        private ICommand _addAddressCommand;
        private ICommand _removeAddressCommand;

        /// <summary>
        /// Stored values of the two fixed delivery options. Options for extra addresses store the
        /// serialized address instead.
        /// </summary>
        internal const string DeliverToCustomerAddressDbValue = "customer_delivery_address";
        internal const string DeliverToResellerAddressDbValue = "reseller_address";

        public FactoryOrderReportSettings(Guid reportGuid, IEnumerable<FusionCatalogue> allFusionCatalogues)
        {
            ReportGuid = reportGuid;

            // ToDictionary throws if two catalogues share a FusionId.
            _knownFusionCatalogues = allFusionCatalogues.ToDictionary(o => o.FusionId, o => o.Name);

            string trFusionCatalogues = LanguageDictionary.Current.Translate<string>("Loc.Sales.FactoryOrderReportSettings.FusionCatalogues", "Text", "Fusion catalogues");
            FusionCataloguesToInclude = new ReportCollectionSetting<int>(trFusionCatalogues, ReportGuid.ToString() + " {fusion_catalogues}", SettingDisplayType.Name, () => _knownFusionCatalogues);

            // Has no possible-values source and is not listed in AllQuickSettings. It only carries
            // the serialized addresses to and from the report manager.
            _addressesStr = new ReportCollectionSetting<string>("Addresses", ReportGuid.ToString() + " {addresses}", SettingDisplayType.Name, null);

            string trShowDeliveryTo = LanguageDictionary.Current.Translate<string>("Loc.Sales.FactoryOrderReportSettings.DeliveryTo", "Text", "Delivery to");
            // Addresses is still null here, so only the two fixed options exist, and the default
            // is the first: the customer delivery address.
            List<ReportSettingRadioOption<string>> addressOptions = CreateDeliveryAddressOptions().ToList();
            _addressToShow = new ReportSettingChoice<string>(trShowDeliveryTo, ReportGuid.ToString() + " {deliver_to_address}", addressOptions, addressOptions.FirstOrDefault());

            Messenger.Register(this, PublicMessages.SelectedTransactionChanged);
        }

        /// <summary>
        /// The address part of fully qualified database value of addressesOptions should comply with <see cref="FactoryOrderAddress"/> serialization format.
        /// </summary>
        private IEnumerable<ReportSettingRadioOption<string>> CreateDeliveryAddressOptions()
        {
            // This is a lazy iterator, so Addresses is read when the result is enumerated, not
            // when the method is called. Both callers materialize it with ToList straight away.
            string trCustomerAddress = LanguageDictionary.Current.Translate<string>("Loc.Sales.FactoryOrderReportSettings.CustomerDeliveryAddress", "Text", "Customer delivery address");
            string trResellerAddress = LanguageDictionary.Current.Translate<string>("Loc.Sales.FactoryOrderReportSettings.ResellerAddress", "Text", "Reseller address");

            // deliver to customer address
            var option1 = new ReportSettingRadioOption<string>() { DatabaseValue = DeliverToCustomerAddressDbValue, Display = trCustomerAddress };
            yield return option1;

            // deliver to reseller address
            var option2 = new ReportSettingRadioOption<string>() { DatabaseValue = DeliverToResellerAddressDbValue, Display = trResellerAddress };
            yield return option2;

            // various addresses
            if (Addresses != null)
            {
                foreach (var address in Addresses)
                {
                    // The stored value is the serialized address, so an address option's value
                    // changes whenever that address is edited. Two addresses with the same Name
                    // show identical labels.
                    var option = new ReportSettingRadioOption<string>() { DatabaseValue = FactoryOrderAddress.Serialize(address), Display = address.Name };
                    yield return option;
                }
            }

            yield break;
        }

        public ObservableCollection<FactoryOrderAddress> Addresses
        {
            get { return _addresses; }
            set { _addresses = value; OnPropertyChanged(nameof(Addresses)); }
        }

        public ReportSettingChoice<string> AddressToShow
        {
            get { return _addressToShow; }
            set { _addressToShow = value; OnPropertyChanged(nameof(AddressToShow)); }
        }

        public ReportCollectionSetting<int> FusionCataloguesToInclude
        {
            get { return _fusionCataloguesToInclude; }
            set { _fusionCataloguesToInclude = value; OnPropertyChanged(nameof(FusionCataloguesToInclude)); }
        }

        private void ActualValues_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only writes the kind of collection change to the console. It has no effect on the
            // settings.
            Console.WriteLine("FC CATALOGUES CHANGED - " + e.Action.ToString());
        }

        #region IReportSettingsBase Members

        public Guid ReportGuid { get; private set; }

        /// <summary>
        /// Yields nothing, so these settings are exposed only through AllQuickSettings.
        /// </summary>
        public IEnumerable<ReportSettingBase> AllSettings
        {
            get
            {
                yield break;
            }
        }

        public IEnumerable<ReportSettingBase> AllQuickSettings
        {
            get
            {
                yield return FusionCataloguesToInclude;
                yield return AddressToShow;
            }
        }

        public string Category { get { return "FactoryOrderReport"; } }

        public void Load(IReportManager reportSettingManager)
        {
            // Order matters: catalogues first, then addresses, and the delivery choice last,
            // because its options depend on the freshly loaded addresses.
            FusionCataloguesToInclude.Load(reportSettingManager);
            if (_fusionCataloguesToInclude != null)
            {
                // The handler is attached on each call to Load.
                _fusionCataloguesToInclude.ActualValues.CollectionChanged += ActualValues_CollectionChanged;
            }

            _addressesStr.Load(reportSettingManager);
            LoadAddresses();

            var deliveryAddressOptions = CreateDeliveryAddressOptions();
            AddressToShow.Options = deliveryAddressOptions.ToList();
            AddressToShow.Load(reportSettingManager);
        }

        private void LoadAddresses()
        {
            _addresses = new ObservableCollection<FactoryOrderAddress>();
            foreach (var address in _addressesStr.ActualValues)
            {
                // Entries that deserialize to null are skipped, so they drop out of the list and
                // are not written back on the next Save.
                var adr = FactoryOrderAddress.Deserialize(address.Value);
                if (adr != null)
                {
                    _addresses.Add(adr);
                }
            }
        }

        private void SaveAddresses()
        {
            // Needs Load to have run first, because Addresses is enumerated below. The store is
            // cleared and refilled, so removed addresses disappear from it.
            _addressesStr.ActualValues.Clear();
            foreach (var address in Addresses)
            {
                string serialized = FactoryOrderAddress.Serialize(address);
                _addressesStr.ActualValues.Add(new KeyValuePair<string, string>(serialized, serialized));
            }
        }

        public void Save(IReportManager reportSettingManager)
        {
            FusionCataloguesToInclude.Save(reportSettingManager);

            SaveAddresses();
            _addressesStr.Save(reportSettingManager);

            // The choice is saved against the current option list before that list is rebuilt from
            // Addresses and the choice is reloaded from the manager.
            _addressToShow.Save(reportSettingManager);
            var deliveryAddressOptions = CreateDeliveryAddressOptions();
            AddressToShow.Options = deliveryAddressOptions.ToList();
            AddressToShow.Load(reportSettingManager);

            reportSettingManager.Save(null);
        }


        #endregion

        #region IListener Members

        public object ReceiveMessage(Message message, object param)
        {
            // Any other message is ignored, and null is always returned.
            if (message == PublicMessages.SelectedTransactionChanged)
            {
                UpdateFusionCatalogueToIncludePossibleValues(param);
            }
            return null;
        }

        private void UpdateFusionCatalogueToIncludePossibleValues(object param)
        {
            // The parameter may be a single Transaction, whose units are used directly, or a
            // TransactionUnion, whose calculated children's units are combined. For anything else
            // the method returns and changes nothing.
            Transaction transactionUnion1 = param as Transaction;
            TransactionUnion transactionUnion2 = param as TransactionUnion;    //get the root transaction

            StopwatchHelper.StartNew("TIMER");
            IEnumerable<Unit> units;
            if (transactionUnion1 != null)
            {
                units = transactionUnion1.Unit.ToList();                
            }
            else if (transactionUnion2 != null)
            {
                units = transactionUnion2.CalculatedChildren.SelectMany(o => o.Unit).ToList();
            }
            else
            {
                return;
            }
            var catalogues = units.Select(o => o.Catalogue).ToList();

            // update fc list -- get list of possible items from the database and then add missing items
            // FC IN PLAN 
            List<IGrouping<int, Catalogue>> fusionCatsGrouped = catalogues.GroupBy(o => o.Id).ToList();
            List<int> fusionCatIds = catalogues.Select(o => o.Id).Distinct().ToList();

            // fill the catalogues to show (also includes items missing from the database)
            FusionCataloguesToInclude.LoadPossibleValues = () =>
            {
                // regular values from the database
                var possibleVals = _knownFusionCatalogues
                    .Where(o => fusionCatIds.Contains(o.Key))
                    .ToDictionary(o => o.Key, o => o.Value);

                // extra preselected values that are not in the database
                foreach (var fcGroup in fusionCatsGrouped) 
                {
                    if (!possibleVals.ContainsKey(fcGroup.Key))
                    {
                        possibleVals.Add(fcGroup.Key, "⚠ " + fcGroup.First().Name);
                    }
                }

                return possibleVals;
            };

            // remove from actual values all values that aren't allowed anymore
            List<KeyValuePair<int, string>> allowedValues = new List<KeyValuePair<int, string>>();
            // The allowed entries are copied first because the collection is cleared and refilled
            // afterwards. Example: selected ids {5, 7} with units using 5 and 9 leave {5}
            // selected.
            foreach (var actualValue in FusionCataloguesToInclude.ActualValues)       // can't iterate and change the collection at the same time
            {
                if (fusionCatIds.Contains(actualValue.Key))
                {
                    allowedValues.Add(actualValue);
                }
            }

            // and clear and add again
            FusionCataloguesToInclude.ActualValues.Clear();
            foreach (var allowed in allowedValues)
            {
                FusionCataloguesToInclude.ActualValues.Add(allowed);
            }

            // sort by name
            CollectionViewSource.GetDefaultView(FusionCataloguesToInclude.PossibleValues).SortDescriptions.Add(new SortDescription("Value", ListSortDirection.Ascending));
        }

        #endregion

        public ICommand AddAddressCommand
        {
            get
            {
                // Created on first access and cached, so bindings always get the same command
                // instance.
                return _addAddressCommand ?? (_addAddressCommand = new RelayCommand(AddAddressCommandExecuted, AddAddressCommandCanExecute));
            }
        }

        private void AddAddressCommandExecuted(object param)
        {
            // Adds a blank address. It is written to the store only when Save runs, and it appears
            // as a delivery option only after the options are rebuilt there or in Load.
            Addresses.Add(new FactoryOrderAddress());
        }

        private bool AddAddressCommandCanExecute(object param)
        {
            // Disabled until Load has created the collection.
            return Addresses != null;
        }

        public ICommand RemoveAddressCommand
        {
            get
            {
                return _removeAddressCommand ?? (_removeAddressCommand = new RelayCommand(RemoveAddressCommandExecuted, RemoveAddressCommandCanExecute));
            }
        }

        /// <summary>
        /// Also checks Addresses for null, because RemoveAddressCommandCanExecute tests only the
        /// parameter's type.
        /// </summary>
        private void RemoveAddressCommandExecuted(object param)
        {
            if (Addresses == null)
                return;

            FactoryOrderAddress fa = param as FactoryOrderAddress;
            if (fa == null)
                return;

            // An address that is not in the collection is ignored.
            if (Addresses.Contains(fa))
                Addresses.Remove(fa);
        }

        private bool RemoveAddressCommandCanExecute(object param)
        {
            return param is FactoryOrderAddress;
        }

        #region IReportSettingsWithCustomView Members

        public object CreateUserSpecificViewControl()
        {
            // The view gets this instance as its DataContext, so it binds directly to Addresses
            // and the two address commands.
            return new FactoryOrderReportSettingsView() { DataContext = this };
        }
        #endregion

        public object CreateGlobalViewControl()
        {
            // This report has no global settings view, so null is returned.
            return null;
        }
    }
}
