/*
 * Edits the supplier list on a global settings tab. Suppliers are loaded from the context, ordered
 * by name, on the first activation only. Add and Remove change only the in-memory list; removals
 * are queued until EndEdit deletes their suppliers and finishes each remaining row. When any
 * supplier row sends a message marking itself as the default, the flag is cleared on every other
 * row. Error reports when no row is the default, or when a service supplier's security flag does
 * not match its URL scheme.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows.Input;
using Common.UI.MVVM;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.PelviVan.Data;
using NormeRa.ViewModels.SettingViewModels.Auxiliary;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.SettingViewModels
{
    public class SupplierSettingsViewModel : BaseSettingsViewModel, IListener, IDataErrorInfo
    {
        /// <summary>
        /// Set on the first activation. It stops later activations from reloading the list and
        /// keeps Error silent before the list is loaded.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Rows taken out by Remove, held until EndEdit deletes their suppliers.
        /// </summary>
        private Collection<SupplierViewModel> _removedSuppliers = new Collection<SupplierViewModel>();
        private SupplierViewModel _selectedSupplier;
        private ICommand _removeSupplierCommand;
        private ICommand _addSupplierCommand;

        public SupplierSettingsViewModel(ISalesDataContext context) : base(context)
        {
            Suppliers = new ObservableCollection<SupplierViewModel>();
            SettingsTabScope = SettingsTabScopes.OnlyGlobalSettings;
            // Subscribes this object to the default-supplier message that ReceiveMessage handles.
            Messenger.Register(this, SupplierViewModel.DefaultSupplierChangedMessage);
        }

        public ObservableCollection<SupplierViewModel> Suppliers { get; private set; }

        public SupplierViewModel SelectedSupplier
        {
            get { return _selectedSupplier; }
            set
            {
                _selectedSupplier = value;
                OnPropertyChanged("SelectedSupplier");
            }
        }

        public override string Display
        {
            get { return LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabSuppliers", "Header", "Suppliers"); }
        }

        protected override void OnIsActiveChanged()
        {
            base.OnIsActiveChanged();

            if (IsActive && !_initialized)
            {
                // Clearing the list and creating a fresh removal queue make the first load start
                // from an empty state.
                Suppliers.Clear();
                foreach (Supplier supplier in Context.GetQuery<Supplier>().OrderBy(o => o.Name))
                {
                    Suppliers.Add(new SupplierViewModel(supplier));
                }

                _removedSuppliers = new Collection<SupplierViewModel>();

                _initialized = true;
            }
        }

        public override void EndEdit()
        {
            foreach (SupplierViewModel supplierViewModel in _removedSuppliers)
            {
                // A row added and removed before saving has no supplier, so nothing is deleted for
                // it.
                if (supplierViewModel.Supplier != null)
                {
                    Supplier.Delete(supplierViewModel.Supplier, Context);
                }
            }
            // Clearing the queue keeps a later EndEdit from deleting the same suppliers again.
            _removedSuppliers.Clear();

            foreach (SupplierViewModel supplierViewModel in Suppliers)
            {
                supplierViewModel.EndEdit();

                // A supplier that EndEdit has just created is still detached; it is added here.
                if (supplierViewModel.Supplier.EntityState == EntityState.Detached)
                {
                    Context.AddObject(supplierViewModel.Supplier);
                }
            }
        }

        public ICommand RemoveSupplierCommand
        {
            get
            {
                return _removeSupplierCommand ??
                       (_removeSupplierCommand = new RelayCommand(RemoveSupplierCommandExecuted, RemoveSupplierCommandCanExecute));
            }
        }

        private void RemoveSupplierCommandExecuted(object param)
        {
            // CanExecute already disables the command when nothing is selected; this check covers
            // a direct Execute call.
            if (SelectedSupplier == null)
            {
                return;
            }

            _removedSuppliers.Add(SelectedSupplier);
            Suppliers.Remove(SelectedSupplier);
        }

        private bool RemoveSupplierCommandCanExecute(object param)
        {
            return SelectedSupplier != null;
        }

        public ICommand AddSupplierCommand
        {
            get { return _addSupplierCommand ?? (_addSupplierCommand = new RelayCommand(AddSupplierExecuted, AddSupplierCanExecute)); }
        }
        
        private void AddSupplierExecuted(object param)
        {
            var supplierViewModel = new SupplierViewModel();

            Suppliers.Add(supplierViewModel);
            SelectedSupplier = supplierViewModel;
        }

        private bool AddSupplierCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// For example, with rows A, B and C where A and B are marked default, a message carrying C
        /// clears the flag on A and B, and C keeps its own flag. A param that is not a
        /// SupplierViewModel is ignored, and the method always returns null.
        /// </summary>
        public object ReceiveMessage(Message message, object param)
        {
            if (message == SupplierViewModel.DefaultSupplierChangedMessage)
            {
                SupplierViewModel supplierViewModel = param as SupplierViewModel;
                if (supplierViewModel == null)
                {
                    return null;
                }

                foreach (SupplierViewModel o in Suppliers)
                {
                    if (o != supplierViewModel)
                    {
                        o.IsDefault = false;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// There are no column-level errors; all validation is done in Error.
        /// </summary>
        public override string this[string columnName]
        {
            get { return null; }
        }

        public override string Error
        {
            get
            {
                if (!_initialized)
                {
                    return null;
                }

                // This check comes first, so while no default is set, URL problems are not
                // reported.
                if (!Suppliers.Any(o => o.IsDefault))
                {
                    return LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.ErrorNoDefaultSupplierSpecified", "Text", "There is no default supplier present");
                }

                var inconsistentSuppliers = Suppliers.Where(o =>
                                                            {
                                                                if (string.IsNullOrWhiteSpace(o.ServiceUrl))
                                                                {
                                                                    return false;
                                                                }

                                                                if (o.SupplierType == SupplierType.NormeRaService && o.EnableSecurity && o.ServiceUrl.StartsWith("http://"))
                                                                {
                                                                    return true;
                                                                }

                                                                if (o.SupplierType == SupplierType.NormeRaService && !o.EnableSecurity && o.ServiceUrl.StartsWith("https://"))
                                                                {
                                                                    return true;
                                                                }

                                                                return false;
                                                            }).ToList();
                if (inconsistentSuppliers.Any())
                {
                    string message = LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.ErrorSupplierSecurityInconsistent", "Text", "The following suppliers have inconsisten security flag / url configurations: {0}");

                    // The supplier names are joined with ", " to fill the {0} slot, for example
                    // "Alpha, Beta".
                    return message.FormatEx(string.Join(", ", inconsistentSuppliers.Select(s => s.Name)));
                }

                return null;
            }
        }
    }
}
