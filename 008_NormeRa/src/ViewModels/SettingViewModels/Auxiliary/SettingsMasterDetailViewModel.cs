/*
 * Base for settings pages that edit a list of entities, with subclasses supplying how items are
 * loaded, created, deleted and finalized. Items load once, the first time the page becomes active.
 * Add and Remove change only the in-memory list, and removed items are kept until EndEdit, which
 * deletes them and then calls the per-item EndEdit on every remaining item. Both IDataErrorInfo
 * members report no error.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Common.UI.MVVM;
using NormeRa.PelviVan.Data;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.SettingViewModels.Auxiliary
{
    /// <summary>
    /// Settings view with master-detail. Selects items from datacontext and adds or removes based on changes.
    /// This allows us to edit settings views without affecting the database.
    /// </summary>
    public abstract class SettingsMasterDetailViewModel<T> : BaseSettingsViewModel, IDataErrorInfo where T : class
    {
        /// <summary>
        /// Set after the first load, so later activations keep unsaved edits instead of reloading
        /// from the context.
        /// </summary>
        private bool _initialized;
        private T _selectedItem;
        private ICommand _removeCommand;
        private ICommand _addCommand;

        protected SettingsMasterDetailViewModel(ISalesDataContext context) : base(context)
        {
            Items = new ObservableCollection<T>();
        }

        protected abstract IEnumerable<T> LoadItems(ISalesDataContext context);

        protected abstract T NewItem(ISalesDataContext context);

        protected abstract void DeleteItem(T item, ISalesDataContext context);

        protected abstract void EndEdit(T item, ISalesDataContext context);

        public ObservableCollection<T> Items { get; private set; }

        /// <summary>
        /// Items removed since the last EndEdit; they reach DeleteItem only when EndEdit runs.
        /// </summary>
        private Collection<T> _removedItems = new Collection<T>();

        public T SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        public override string Display
        {
            get
            {
                return LanguageDictionary.Current.Translate<string>("Loc.Sales.SettingsView.TabPriceLists", "Header", "PriceLists");
            }
        }

        protected override void OnIsActiveChanged()
        {
            base.OnIsActiveChanged();

            if (IsActive && !_initialized)
            {
                // Empties the previous instance, so views still bound to it show an empty list.
                Items.Clear();
                // A new collection instance replaces the old one, so the property is notified
                // for views bound to the previous Items.
                Items = new ObservableCollection<T>(LoadItems(Context));
                OnPropertyChanged("Items");
                // Pending removals belonged to the previous list, so they are dropped with it.
                _removedItems = new Collection<T>();
                _initialized = true;
            }
        }

        public override void EndEdit()
        {
            // Deletions run before the remaining items are finalized.
            foreach (T item in _removedItems)
            {
                DeleteItem(item, Context);
            }

            _removedItems.Clear();

            foreach (T item in Items)
            {
                EndEdit(item, Context);
            }
        }

        #region Commands

        public ICommand RemoveCommand
        {
            get { return _removeCommand ?? (_removeCommand = new RelayCommand(RemoveCommandExecuted, RemoveCommandCanExecute)); }
        }

        private void RemoveCommandExecuted(object param)
        {
            if (SelectedItem == null)
                return;

            // An item created with AddCommand and removed before EndEdit is also passed to
            // DeleteItem.
            _removedItems.Add(SelectedItem);
            Items.Remove(SelectedItem);
        }

        private bool RemoveCommandCanExecute(object param)
        {
            return SelectedItem != null;
        }

        public ICommand AddCommand
        {
            get { return _addCommand ?? (_addCommand = new RelayCommand(AddExecuted, AddCanExecute)); }
        }

        private void AddExecuted(object param)
        {
            // The new item is selected so the detail side shows it straight away.
            T newItem = NewItem(Context);
            Items.Add(newItem);
            SelectedItem = newItem;
        }

        private bool AddCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Returns null for every column, so no field ever shows a validation error.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                return null; // No specific error
            }
        }

        public override string Error
        {
            get
            {
                return null; // No general error
            }
        }
        #endregion
    }
}
