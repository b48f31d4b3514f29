/*
 * Edits the structure numbers of one transaction settings snapshot, shown as a tree of rows. On
 * the first activation it loads the snapshot's numbers ordered by Number, builds the tree over
 * that same collection and sets read-only mode from the user's privilege. Every activation can
 * rebuild the indented group list and always reloads the suppliers. The add and delete commands
 * work on root rows, and deleted rows are kept in a pending list. EndEdit first deletes those
 * rows, then commits the root rows to the snapshot, and Error reports rows without a group and
 * duplicate root numbers.
 */
using Common.UI.Helpers;
using Common.UI.MVVM;
using ZALRIRO.Common.Utils.Extensions;
using NormeRa.UserManagement;
using NormeRa.ViewModels.SettingViewModels.Auxiliary;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows.Input;
using NormeRa.PelviVan.Data;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Tomers.WPF.Localization;

namespace NormeRa.ViewModels.SettingViewModels
{
    public class StructureNumbersSettingsViewModel : BaseSettingsViewModel, IDataErrorInfo
    {
        private readonly GroupSettingsViewModel _groupSettingsViewModel;
        private readonly IUser _currentUser;

        private Collection<PricingType> _pricingTypes;
        private Collection<GroupWrapper> _groups;
        private ObservableCollection<StructureNumberViewModel> _structureNumbers;
        /// <summary>
        /// Rows removed through DeleteRowCommand that wait for EndEdit to delete them. The list is
        /// replaced with an empty one whenever StructureNumbers is set.
        /// </summary>
        private List<StructureNumberViewModel> _deletedStructureNumbers;
        private TreeCollectionManager<StructureNumberViewModel> _tree;
        private readonly TransactionSettingsSnapshot _settingsSnapshot;
        /// <summary>
        /// Makes Init run only once. Error also skips all validation until this flag is set.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Starts as true, so adding rows is disabled and EndEdit does nothing until Init reads the
        /// user's privilege.
        /// </summary>
        private bool _isReadOnly = true;
        private ICommand _addRowCommand;
        private ICommand _deleteRowCommand;
        /// <summary>
        /// The snapshot's default structure number, which DeleteRowCommandCanExecute refuses to
        /// delete.
        /// </summary>
        private StructureNumber _defaultStructureNumber;
        private object _selectedItem;
        private Collection<Supplier> _suppliers;

        public StructureNumbersSettingsViewModel(ISalesDataContext context, IUser currentUser, GroupSettingsViewModel groupSettingsViewModel, TransactionSettingsSnapshot snapshotToEdit)
            : base(context)
        {
            // groupSettingsViewModel may be null. In that case the group list is built from the
            // snapshot instead.
            if (currentUser == null) { throw new ArgumentNullException("currentUser"); }
            if (snapshotToEdit == null) { throw new ArgumentNullException("snapshotToEdit"); }

            this._groupSettingsViewModel = groupSettingsViewModel;
            this._currentUser = currentUser;
            this._settingsSnapshot = snapshotToEdit;

            this.SettingsTabScope = BaseSettingsViewModel.SettingsTabScopes.OnlyGlobalSettings;
        }



        private void Init()
        {
            // The flag is set before any loading, so if a later step of Init fails, the next
            // activation does not run it again.
            if (_isInitialized) { return; }
            _isInitialized = true;

            _defaultStructureNumber = Context.GetDefaultStructureNumber(_settingsSnapshot);

            // ToArray fixes the order before the rows are wrapped, and each row is created with a
            // null parent. Setting StructureNumbers hooks its CollectionChanged handler and resets
            // the pending deletions.
            this.StructureNumbers = new ObservableCollection<StructureNumberViewModel>(
                _settingsSnapshot.StructureNumbers.OrderBy(o => o.Number).ToArray().Select(o => new StructureNumberViewModel(o, null, Context)));

            //Create tree structure:
            this.Tree = TreeCollectionManager<StructureNumberViewModel>.CreateWithExistingCollection(this.StructureNumbers);


            // Editing is allowed only for users with the Settings_StructureNumberEditing
            // privilege.
            IsReadOnly = !_currentUser.HasPrivilege("Settings_StructureNumberEditing");
        }

        public TreeCollectionManager<StructureNumberViewModel> Tree
        {
            get { return _tree; }
            private set
            {
                _tree = value;
                OnPropertyChanged("Tree");
            }
        }

        protected override void OnIsActiveChanged()
        {
            base.OnIsActiveChanged();
            if (!IsActive) { return; }
            Init();



            //Retrieve groups list:
            IEnumerable<Group> rootGroups = null;

            // When there is a group settings tab, its root groups are read again on every
            // activation. Without one, the snapshot's groups with no parent, sorted by name, are
            // loaded only once; after that, Groups is kept as it is.
            if (_groupSettingsViewModel != null)
            {
                rootGroups = _groupSettingsViewModel.Groups.GetRoots().Select(o => o.Data);
            }
            else if (Groups == null)
            {
                rootGroups = _settingsSnapshot.Groups.Where(o => o.Parent == null).OrderBy(o => o.Name).ToList();
            }

            if (rootGroups != null)
            {
                Groups = new Collection<GroupWrapper>();
                foreach (Group rootGroup in rootGroups)
                {
                    // Each root is flattened depth-first into the same Groups collection.
                    FlattenAndIndentGroups(rootGroup, 0, Groups);
                }
            }

            //Retrieve suppliers.
            this.Suppliers = new Collection<Supplier>(Context.SupplierRepository.GetAllSupplierDefinitions().ToList());
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                _isReadOnly = value;
                OnPropertyChanged("IsReadOnly");
            }
        }

        public ICommand AddRowCommand
        {
            get
            {
                return _addRowCommand ??
                       (_addRowCommand = new RelayCommand(AddRowCommandExecuted, AddRowCommandCanExecute));
            }
        }

        private void AddRowCommandExecuted(object param)
        {
            var newStructureNumber = new StructureNumberViewModel();
           
            // The new row is added as a root and then selected, so the delete command applies to
            // it at once.
            Tree.AddRoot(newStructureNumber);
            SelectedItem = newStructureNumber;
        }

        private bool AddRowCommandCanExecute(object param)
        {
            // Adding is disabled in read-only mode.
            return !IsReadOnly;
        }

        public ICommand DeleteRowCommand
        {
            get
            {
                return _deleteRowCommand ??
                    (_deleteRowCommand = new RelayCommand(DeleteRowCommandExecuted, DeleteRowCommandCanExecute));
            }
        }

        private void DeleteRowCommandExecuted(object param)
        {
            // The row is recorded before it is removed from the tree, so EndEdit can still delete
            // it later.
            _deletedStructureNumbers.Add(this.SelectedStructureNumberViewModel);
            this.Tree.RemoveRoot(this.SelectedStructureNumberViewModel);
        }

        private bool DeleteRowCommandCanExecute(object param)
        {
            // Deleting needs a selected structure number row that reports CanBeDeleted and is not
            // the default number. Read-only mode is not checked here; in read-only mode EndEdit
            // returns before it handles any deletions.
            return this.SelectedStructureNumberViewModel != null && SelectedStructureNumberViewModel.CanBeDeleted && !(SelectedStructureNumberViewModel.StructureNumber == _defaultStructureNumber);
        }

	    /// <summary>
	    /// Adds the parent first and then its children recursively, raising the indent by 4 for
	    /// each level. For example, a root gets 0, its child 4 and its grandchild 8. Children are
	    /// copied with ToList before the recursion.
	    /// </summary>
	    private void FlattenAndIndentGroups(Group parent, int indent, Collection<GroupWrapper> output)
	    {
            output.Add(new GroupWrapper { Group = parent, Indent = indent});
		    foreach (var child in parent.Children.ToList())
		    {
                this.FlattenAndIndentGroups(child, indent + 4, output);
		    }
	    }

        public override string Display
        {
            get
            {
                return LanguageDictionary.Current.Translate<string>(
                    "Loc.Sales.SettingsView.TabStructureNumbers", "Header", "Structure numbers");
            }
        }

        public ObservableCollection<StructureNumberViewModel> StructureNumbers
        {
            get { return this._structureNumbers; }
            private set
            {
                // The handler is removed from the old collection so it no longer updates rows
                // there. The new value must not be null, because the handler is attached to it
                // below.
                if (this._structureNumbers != null)
                {
                    this._structureNumbers.CollectionChanged -= this.StructureNumbers_CollectionChanged;
                }
                this._structureNumbers = value;
                OnPropertyChanged("StructureNumbers");
                // Pending deletions belong to the replaced collection, so they are dropped here.
                _deletedStructureNumbers = new List<StructureNumberViewModel>();
                this._structureNumbers.CollectionChanged += this.StructureNumbers_CollectionChanged;
            }
        }

        public Collection<GroupWrapper> Groups
        {
            get { return this._groups; }
            private set
            {
                this._groups = value;
                this.OnPropertyChanged("Groups");
            }
        }

        public Collection<Supplier> Suppliers
        {
            get { return this._suppliers; }
            private set
            {
                this._suppliers = value;
                this.OnPropertyChanged("Suppliers");
            }
        }

        private void StructureNumbers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add actions are handled: each new row gets this tab's data context.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (StructureNumberViewModel item in e.NewItems.OfType<StructureNumberViewModel>())
                {
                    item.Context = this.Context;
                }
            }
        }

        public Collection<PricingType> PricingTypes
        {
            get
            {
                // Created on first use and holds only these two pricing types.
                return this._pricingTypes ?? (this._pricingTypes = new Collection<PricingType> { PelviVan.Data.PricingType.IncludedInGroup, PelviVan.Data.PricingType.PriceByProduct });
            }
        }

        private StructureNumberViewModel SelectedStructureNumberViewModel
        {
            get
            {
                // This is null when nothing is selected or the selection is not a structure number
                // row.
                return this.SelectedItem as StructureNumberViewModel;
            }
        }

        public object SelectedItem
        {
            get
            {
                return this._selectedItem;
            }
            set
            {
                this._selectedItem = value;
                this.OnPropertyChanged("SelectedItem");
            }
        }

        public override void EndEdit()
        {
            // In read-only mode no row is deleted or committed.
            if (IsReadOnly) { return; }

            //First delete.
            foreach (var numberViewModel in _deletedStructureNumbers)
            {
                numberViewModel.Delete(Context);
            }
            // Clearing the list means a second EndEdit does not delete the same rows again.
            this._deletedStructureNumbers.Clear();


            //Then insert.
            CommitStructureNumbers(this.StructureNumbers);
        }

        private void CommitStructureNumbers(IEnumerable<StructureNumberViewModel> structureNumbers)
        {
            if (IsReadOnly) { return; }

            // Only rows at Level 0 are committed in this loop.
            var rootNumbers = structureNumbers.Where(o => o.Level == 0).ToList();
            foreach (StructureNumberViewModel numberViewModel in rootNumbers)
            {
                numberViewModel.Commit();

                // Each root row is attached to the edited snapshot on every commit.
                numberViewModel.StructureNumber.TransactionSettingsSnapshot = _settingsSnapshot;

                // A row counts as new only when its Id is empty and its entity state is Added. It
                // then gets a fresh Guid and is added to the context. Rows that already exist are
                // only attached to the snapshot.
                if (numberViewModel.StructureNumber.Id == Guid.Empty && numberViewModel.StructureNumber.EntityState == EntityState.Added)
                {
                    numberViewModel.StructureNumber.Id = Guid.NewGuid();
                    Context.AddObject(numberViewModel.StructureNumber);
                }
            }
        }

        public override string Error
        {
            get
            {
                // Before Init has run, there are no rows to check, so no error is reported.
                if (_isInitialized)
                {
                    foreach (var structureNumberViewModel in this.StructureNumbers)
                    {
                        // The first row without a calculated group value produces the message, and
                        // no further checks run.
                        if (structureNumberViewModel.Group.CalculatedValue == null)
                        {
                            return "Structure number {0} does not have a group set".FormatEx(structureNumberViewModel.Display);
                        }
                    }

                    // Root rows are grouped by their Number value. For example, roots numbered 10,
                    // 10 and 20 give one duplicate group, and the message lists "10".
                    var duplicateParentNumbers = this.StructureNumbers.Where(o=>o.Level==0).GroupBy(o=>o.Number.Value).Where(o => o.Count() > 1).ToList();
                    if (duplicateParentNumbers.Any())
                    {
                        return LanguageDictionary.Current.Translate<string>(
                            "Loc.Sales.SettingsView.TabStructureNumbers.ErrorDuplicateNumbers", "Text", "There are duplicate structure numbers with numbers {0}.")
                            .FormatEx(string.Join(", ", duplicateParentNumbers.Select(o=>o.Key)));
                    }
                }
                
                // A null result means there is no error.
                return null;
            }
        }
    }
}
