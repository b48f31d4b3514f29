/*
 * Holds the state of a dialog in which the user picks one or more objects from a collection shown
 * in a grid with the given columns. The constructor copies the columns and stores the items and
 * labels. Only in multiple-selection mode does it create SelectedItemsI for the view to fill.
 * SelectCommand turns the current selection into SelectedItems and calls Close, while
 * CancelCommand sets both results to null before Close. After closing, a null SelectedItems
 * therefore marks a cancel and a list marks a choice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Common.UI.Helpers;
using Common.UI.MVVM;
using Tomers.WPF.Localization;

namespace Common.UI.ViewModels
{
    /// <summary>
    /// Internal, so only code in the same assembly can create this selector.
    /// </summary>
    internal class ObjectSelectorViewModel : ViewModelBase
    {
        private IEnumerable _items;
        private object _selectedItem;
        /// <summary>
        /// Starts empty, is assigned a fresh empty list again in the constructor, and becomes null
        /// after a cancel, so readers must check for null.
        /// </summary>
        private List<object> _selectedItems = new List<object>();
        private List<DataGridColumnViewModel> _columns;
        private string _message;
        private string _header;
        private Type _type;
        private bool _readOnly;
        private bool _allowMultipleSelection;

        private ICommand _selectCommand;
        private ICommand _cancelCommand;
        /// <summary>
        /// Collection for multi-select mode. It stays null when multiple selection is off, and
        /// SelectCommandExecuted uses that null to tell the two modes apart.
        /// </summary>
        private ObservableCollection<object> _selectedItemsI;

        public ObjectSelectorViewModel(Type type, IEnumerable collection, IEnumerable<DataGridColumnViewModel> columns,
            bool readOnly = false, bool allowMultipleSelection = false, string header = null, string message = null, bool canUserResize = true)
        {
            _type = type;
            ReadOnly = readOnly;
            AllowMultipleSelection = allowMultipleSelection;
            // The list is new, but its column objects are the caller's, so the CanUserResize
            // changes below are visible to anyone else holding those columns. A null columns
            // argument makes the List constructor throw.
            _columns = new List<DataGridColumnViewModel>(columns);
            // The collection is stored as given, not copied.
            _items = collection;
            SelectedItems = new List<object>();
            Header = header;
            Message = message;

            if (allowMultipleSelection)
            {
                SelectedItemsI = new ObservableCollection<object>();
            }

            // Only turns resizing on. With canUserResize false, each column keeps whatever
            // CanUserResize value it already had.
            if (canUserResize)
            {
                foreach (var c in Columns)
                {
                    c.CanUserResize = true;
                }
            }
        }

        /// <summary>
        /// Falls back to a translated default title when no header was passed.
        /// </summary>
        public override string Display => Header ?? LanguageDictionary.Current.Translate<string>("Loc.Common.WindowObjectSelector", "Title", "Select an object");
        public bool AllowMultipleSelection
        {
            get { return _allowMultipleSelection; }
            private set
            {
                _allowMultipleSelection = value;
                OnPropertyChanged("AllowMultipleSelection");
            }
        }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set
            {
                _readOnly = value;
                OnPropertyChanged("ReadOnly");
            }
        }

        public string Header
        {
            get { return _header; }
            set
            {
                _header = value;
                OnPropertyChanged("Header");
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                OnPropertyChanged("Message");
            }
        }

        public Type Type
        {
            get { return _type; }
            private set
            {
                _type = value;
                OnPropertyChanged(nameof(Type));
            }
        }

        public List<DataGridColumnViewModel> Columns
        {
            get { return _columns; }
            private set
            {
                _columns = value;
                OnPropertyChanged(nameof(Columns));
            }
        }

        public ObservableCollection<object> SelectedItemsI
        {
            get { return _selectedItemsI; }
            set
            {
                _selectedItemsI = value;
                OnPropertyChanged(nameof(SelectedItemsI));
            }
        }

        public List<object> SelectedItems
        {
            get { return _selectedItems; }
            private set
            {
                _selectedItems = value;
                OnPropertyChanged(nameof(SelectedItems));
            }
        }

        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public IEnumerable Items
        {
            get { return _items; }
            set
            {
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// CancelCommand
        /// </summary>
        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(CancelCommandExecuted, CancelCommandCanExecute));

        private void CancelCommandExecuted(object param)
        {
            SelectedItem = null;
            // Null, unlike the empty list set at construction, lets a caller tell a cancel apart
            // from a selection.
            SelectedItems = null;
            Close();
        }

        private bool CancelCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// SelectCommand
        /// </summary>
        public ICommand SelectCommand => _selectCommand ?? (_selectCommand = new RelayCommand(SelectCommandExecuted, SelectCommandCanExecute));

        private void SelectCommandExecuted(object param)
        {
            // Even in multi-select mode nothing happens unless SelectedItem is set, which matches
            // SelectCommandCanExecute.
            if (SelectedItem != null)
            {
                // Example: with SelectedItemsI holding A and B the result is a new list [A, B]; in
                // single mode with SelectedItem C it is [C]. ToList takes a snapshot, so later
                // changes to the bound collection do not alter the result.
                SelectedItems = SelectedItemsI != null ? SelectedItemsI.ToList() : new List<object> { SelectedItem };
                Close();
            }
        }

        private bool SelectCommandCanExecute(object param)
        {
            // CanExecute is false while nothing is selected, and true as soon as any item is.
            return SelectedItem != null;
        }
    }
}
