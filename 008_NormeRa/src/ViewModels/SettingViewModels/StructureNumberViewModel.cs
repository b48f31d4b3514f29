/*
 * Edits the settings of one structure number as a two-level tree. A top-level node with no
 * FusionCatalogue holds the catalogue-independent values and lazily builds one child per
 * FusionCatalogue, ordered by name, each holding that catalogue's overrides. Every setting is a
 * ValueWithDefault whose own value may be empty; when a top-level value changes, its callback
 * copies the calculated value into each child's DefaultValue, so children without an own value
 * follow the parent. Commit walks the tree top-down, writing each node's own values into the
 * StructureNumberSettings row for its catalogue, or deleting a child's row when all its values are
 * defaults.
 */
using Common.UI.Helpers;
using Common.UI.MVVM;
using Common.Utils;
using NormeRa.PelviVan.Data;
using NormeRa.ViewModels.OrderSettings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows.Input;

namespace NormeRa.ViewModels.SettingViewModels
{
    /// <summary>
    /// BeginEdit from IEditableObject marks the node as edited, which Commit requires before it
    /// writes anything; ITreeCollectionItem supplies the tree members Children, HasChildren,
    /// IsExpanded and Level.
    /// </summary>
    public class StructureNumberViewModel : ViewModelBase, IEditableObject, ITreeCollectionItem
    {
        // Normally save-operations are triggered by properties changing, which set a bool (also a property) which is checked during commits
        // HOWEVER for the ignoreonimport/showcode/printed/removed, we sometimes have to save for non-calculated props, since we have to update child-sessions accordingly and not just own session

        private readonly int _amountOfFusionCatalogues;
        /// <summary>
        /// In catalogue nodes the name and number cells are locked and carry no entity value, see
        /// LoadFromEntity.
        /// </summary>
        private Cell<int?> _number;
        private Cell<string> _name;

        /// <summary>
        ///     Default constructor for binding to the initial values of UserControls
        /// </summary>
        public StructureNumberViewModel()
        {
            // No Context, StructureNumber or FusionCatalogue is set here, so the node acts as a
            // new top-level entry; Context must be assigned before Commit, because PrivateCommit
            // creates the entity through it.
            Name = new Cell<string>();
            Number = new Cell<int?>();

            // Each setting starts with an own value equal to its default, and a commit stores the
            // own values: a new number is printed and not removed, as StructureNumber's built-in
            // defaults are.
            IgnoreOnImport = new ValueWithDefault<bool>(false, false);
            ShowCode = new ValueWithDefault<bool>(false, false);
            Removed = new ValueWithDefault<bool>(false, false);
            Printed = new ValueWithDefault<bool>(true, true);
            // Group refuses null as a value to set. Supplier is not created here, which the commit
            // path allows because it reads Supplier only when a FusionCatalogue is set.
            Group = new ValueWithDefault<Group>(null, null)
            {
                CanSetValueSetCallback = v => v != null
            };
            PricingType = new ValueWithDefault<PricingType>(PelviVan.Data.PricingType.IncludedInGroup, PelviVan.Data.PricingType.IncludedInGroup);
            FactoryDiscountPercent1 = new ValueWithDefault<double>(default(double), default(double));
            FactoryDiscountPercent2 = new ValueWithDefault<double>(default(double), default(double));
            FactoryDiscountPercent3 = new ValueWithDefault<double>(default(double), default(double));
            // The multiplier starts at 1 and the discounts at 0, the same neutral values
            // OnPricingTypeSet forces for IncludedInGroup at top level.
            SellerMultiplier = new ValueWithDefault<double>(1d, 1);
            Order = new ValueWithDefault<int>(0, 0);
        }

        /// <summary>
        /// Builds a node for one structure number and either no catalogue (top level) or one
        /// FusionCatalogue; all values are loaded from the entity before the catalogue count used
        /// by HasChildren is taken.
        /// </summary>
        public StructureNumberViewModel(StructureNumber structureNumber, FusionCatalogue fusionCatalogue, ISalesDataContext context)
        {
            if (structureNumber == null) { throw new ArgumentNullException("structureNumber", "structureNumber is null."); }
            if (context == null) { throw new ArgumentNullException("context", "context is null."); }

            Context = context;

            StructureNumber = structureNumber;
            FusionCatalogue = fusionCatalogue;

            LoadFromEntity();

            _amountOfFusionCatalogues = Context.GetQuery<FusionCatalogue>().Count();
        }

        /// <summary>
        /// Matches Delete, which throws for any level other than 0.
        /// </summary>
        public bool CanBeDeleted
        {
            get { return Level == 0; }
        }

        /// <summary>
        /// For number 12, name "Foo" and no catalogue this gives "12 - Foo (default)"; catalogue
        /// nodes show the catalogue's name instead of "default".
        /// </summary>
        public override string Display
        {
            get
            {
                return string.Format("{0} - {1} ({2})",
                    Number.Value, Name.Value,
                    FusionCatalogue == null ? "default" : FusionCatalogue.Name);
            }
        }

        public ISalesDataContext Context { get; set; }

        /// <summary>
        /// Acts on direct children only when this node is at level 0 and its child list exists;
        /// otherwise it does nothing. Reading Children here may build the list on first use.
        /// </summary>
        private void RunActionOnAllChildren(Action<StructureNumberViewModel> action)
        {
            if (Level == 0 && Children != null)
            {
                foreach (var o in Children.OfType<StructureNumberViewModel>())
                {
                    action(o);
                }
            }
        }

        /// <summary>
        /// Marks the node as edited so Commit writes it, then makes the new calculated value the
        /// default of each child, so children without an own value inherit it.
        /// </summary>
        private void OnIgnoreOnImportSet()
        {
            EnteredEditState = true;
            RunActionOnAllChildren(o => { o.IgnoreOnImport.DefaultValue = IgnoreOnImport.CalculatedValue; });
        }

        /// <summary>
        /// Same pattern as OnIgnoreOnImportSet, for ShowCode.
        /// </summary>
        private void OnShowCodeSet()
        {
            EnteredEditState = true;
            RunActionOnAllChildren(o => { o.ShowCode.DefaultValue = ShowCode.CalculatedValue; });
        }

        /// <summary>
        /// Printed and Removed exclude each other: a true Printed clears Removed. Only a true value
        /// clears the other flag, so setting Removed to false here cannot in turn clear Printed.
        /// </summary>
        private void OnPrintedSet()
        {
            EnteredEditState = true;
            if (Printed.CalculatedValue)
            {
                Removed.CalculatedValue = false;
            }

            RunActionOnAllChildren(o => { o.Printed.DefaultValue = Printed.CalculatedValue; });
        }

        /// <summary>
        /// Mirror of OnPrintedSet: a true Removed clears Printed before the value is passed down to
        /// children.
        /// </summary>
        private void OnRemovedSet()
        {
            EnteredEditState = true;
            if (Removed.CalculatedValue)
            {
                Printed.CalculatedValue = false;
            }

            RunActionOnAllChildren(o => { o.Removed.DefaultValue = Removed.CalculatedValue; });
        }

        /// <summary>
        /// Only forwards the group to the children; edit state is left to BeginEdit.
        /// </summary>
        private void OnGroupSet()
        {
           RunActionOnAllChildren(o => { o.Group.DefaultValue = Group.CalculatedValue; });
        }

        /// <summary>
        /// Notifies the price modifiers and CanPriceModifiersBeEdited, whose editability follows
        /// the pricing type. At top level, IncludedInGroup forces the multiplier to 1 and the three
        /// discounts to 0. In a catalogue node whose pricing type has no own value, the modifiers
        /// are reset to their defaults so they follow the parent again. Each child then receives
        /// the new pricing type as default and runs this same method, which applies the
        /// catalogue-node rule to it.
        /// </summary>
        private void OnPricingTypeSet()
        {
            OnPropertyChanged("CanPriceModifiersBeEdited"); // this depends on PricingType
            OnPropertyChanged("SellerMultiplier");
            OnPropertyChanged("FactoryDiscountPercent1");
            OnPropertyChanged("FactoryDiscountPercent2");
            OnPropertyChanged("FactoryDiscountPercent3");

            if (FusionCatalogue == null && this.PricingType.CalculatedValue == PelviVan.Data.PricingType.IncludedInGroup)
            {
                SellerMultiplier.CalculatedValue = 1;
                FactoryDiscountPercent1.CalculatedValue = 0;
                FactoryDiscountPercent2.CalculatedValue = 0;
                FactoryDiscountPercent3.CalculatedValue = 0;
            }

            if (FusionCatalogue != null && PricingType.OwnValue == null)
            {
                SellerMultiplier.ResetToDefault();
                FactoryDiscountPercent1.ResetToDefault();
                FactoryDiscountPercent2.ResetToDefault();
                FactoryDiscountPercent3.ResetToDefault();
            }

            RunActionOnAllChildren(o =>
            {
                o.PricingType.DefaultValue = PricingType.CalculatedValue;
                o.OnPricingTypeSet();
            });
        }

        /// <summary>
        /// Each price-modifier callback copies the new calculated value into the matching default
        /// of every child.
        /// </summary>
        private void OnFactoryDiscountPercent1Set()
        {
            RunActionOnAllChildren(o => { o.FactoryDiscountPercent1.DefaultValue = FactoryDiscountPercent1.CalculatedValue; });
        }

        private void OnFactoryDiscountPercent2Set()
        {
            RunActionOnAllChildren(o => { o.FactoryDiscountPercent2.DefaultValue = FactoryDiscountPercent2.CalculatedValue; });
        }

        private void OnFactoryDiscountPercent3Set()
        {
            RunActionOnAllChildren(o => { o.FactoryDiscountPercent3.DefaultValue = FactoryDiscountPercent3.CalculatedValue; });
        }

        private void OnSellerMultiplierSet()
        {
            RunActionOnAllChildren(o => { o.SellerMultiplier.DefaultValue = SellerMultiplier.CalculatedValue; });
        }

        /// <summary>
        /// Null marks the top-level node; most rules in this class branch on it.
        /// </summary>
        public FusionCatalogue FusionCatalogue
        {
            get { return _fusionCatalogue; }
            set
            {
                _fusionCatalogue = value;
                OnPropertyChanged("FusionCatalogue");
            }
        }

        /// <summary>
        /// Left null by the default constructor and created in PrivateCommit when still null.
        /// </summary>
        public StructureNumber StructureNumber
        {
            get { return _structureNumber; }
            set
            {
                _structureNumber = value;
                OnPropertyChanged("StructureNumber");
            }
        }

        /// <summary>
        /// Each ValueWithDefault setter attaches this node's callback to the newly assigned object,
        /// so callbacks stay wired after LoadFromEntity replaces the values.
        /// </summary>
        public ValueWithDefault<bool> ShowCode
        {
            get { return _showCode; }
            set
            {
                _showCode = value;
                OnPropertyChanged("ShowCode");
                _showCode.OwnValueSetCallback = OnShowCodeSet;
            }
        }

        public ValueWithDefault<bool> IgnoreOnImport
        {
            get { return _ignoreOnImport; }
            private set
            {
                _ignoreOnImport = value;
                OnPropertyChanged("IgnoreOnImport");
                _ignoreOnImport.OwnValueSetCallback = OnIgnoreOnImportSet;
            }
        }

        public ValueWithDefault<bool> Removed
        {
            get { return _removed; }
            private set
            {
                _removed = value;
                OnPropertyChanged("Removed");
                _removed.OwnValueSetCallback = OnRemovedSet;
            }
        }

        public ValueWithDefault<bool> Printed
        {
            get { return _printed; }
            private set
            {
                _printed = value;
                OnPropertyChanged("Printed");
                _printed.OwnValueSetCallback = OnPrintedSet;
            }
        }

        public ValueWithDefault<PricingType> PricingType
        {
            get { return _pricingType; }
            private set
            {
                _pricingType = value;
                OnPropertyChanged("PricingType");
                _pricingType.OwnValueSetCallback = OnPricingTypeSet;
            }
        }

        public ValueWithDefault<Group> Group
        {
            get { return _group; }
            private set
            {
                _group = value;
                OnPropertyChanged("Group");
                _group.OwnValueSetCallback = OnGroupSet;
            }
        }

        /// <summary>
        /// Only catalogue nodes edit the supplier; PrivateCommit always stores a null supplier in
        /// the top-level row.
        /// </summary>
        public bool IsSupplierEditable
        {
            get { return FusionCatalogue != null; }
        }

        /// <summary>
        /// Supplier gets no callback, so a change is not passed to children.
        /// </summary>
        public ValueWithDefault<Supplier> Supplier
        {
            get { return _supplier; }
            private set
            {
                _supplier = value;
                OnPropertyChanged("Supplier");
            }
        }

        public ValueWithDefault<double> SellerMultiplier
        {
            get
            {
                return _sellerMultiplier;
            }
            private set
            {
                _sellerMultiplier = value;
                OnPropertyChanged("SellerMultiplier");
                _sellerMultiplier.OwnValueSetCallback = OnSellerMultiplierSet;
            }
        }

        public ValueWithDefault<double> FactoryDiscountPercent1
        {
            get
            {
                return _factoryDiscountPercent1;
            }
            private set
            {
                _factoryDiscountPercent1 = value;
                OnPropertyChanged("FactoryDiscountPercent1");
                _factoryDiscountPercent1.OwnValueSetCallback = OnFactoryDiscountPercent1Set;
            }
        }

        public ValueWithDefault<double> FactoryDiscountPercent2
        {
            get
            {
                return _factoryDiscountPercent2;
            }
            private set
            {
                _factoryDiscountPercent2 = value;
                OnPropertyChanged("FactoryDiscountPercent2");
                _factoryDiscountPercent2.OwnValueSetCallback = OnFactoryDiscountPercent2Set;
            }
        }

        public ValueWithDefault<double> FactoryDiscountPercent3
        {
            get
            {
                return _factoryDiscountPercent3;
            }
            private set
            {
                _factoryDiscountPercent3 = value;
                OnPropertyChanged("FactoryDiscountPercent3");
                _factoryDiscountPercent3.OwnValueSetCallback = OnFactoryDiscountPercent3Set;
            }
        }

        /// <summary>
        /// Order gets no callback either, so it is not passed down to children.
        /// </summary>
        public ValueWithDefault<int> Order
        {
            get { return _order; }
            private set
            {
                _order = value;
                OnPropertyChanged("Order");
            }
        }

        /// <summary>
        /// False until PricingType exists; otherwise true for any pricing type except
        /// IncludedInGroup, which gives false.
        /// </summary>
        public bool CanPriceModifiersBeEdited
        {
            get
            {
                if (PricingType == null)
                    return false;
                return PricingType.CalculatedValue != PelviVan.Data.PricingType.IncludedInGroup;
            }
        }

        /// <summary>
        /// Fills every setting from the entity's Calculated methods for this node's catalogue.
        /// Catalogue nodes get locked name and number cells with no entity value, so only the
        /// top-level node loads the entity's name and number.
        /// </summary>
        private void LoadFromEntity()
        {
            var nameLocked = FusionCatalogue != null;
            Name = new Cell<string>(locked: nameLocked, readOnlyWhenLocked: false, entityValue: (nameLocked ? (string)null : StructureNumber.Name));
            var number = FusionCatalogue != null ? (int?)null : StructureNumber.Number;
            Number = new Cell<int?>(locked: FusionCatalogue != null, readOnlyWhenLocked: false, entityValue: number);

            PricingType = StructureNumber.CalculatedPricingMode(FusionCatalogue);

            Group = StructureNumber.CalculatedGroup(FusionCatalogue);
            // The Calculated result is a new object, so the rule refusing a null group is set
            // again here, as in the default constructor.
            Group.CanSetValueSetCallback = v => v != null;

            Supplier = StructureNumber.CalculatedSupplier(FusionCatalogue, Context);
            ShowCode = StructureNumber.CalculatedShowCode(FusionCatalogue);
            Printed = StructureNumber.CalculatedPrinted(FusionCatalogue);
            Removed = StructureNumber.CalculatedRemoved(FusionCatalogue);

            FactoryDiscountPercent1 = StructureNumber.CalculatedFactoryDiscountPercent1(FusionCatalogue);
            FactoryDiscountPercent2 = StructureNumber.CalculatedFactoryDiscountPercent2(FusionCatalogue);
            FactoryDiscountPercent3 = StructureNumber.CalculatedFactoryDiscountPercent3(FusionCatalogue);
            SellerMultiplier = StructureNumber.CalculatedSellerMultiplier(FusionCatalogue);

            IgnoreOnImport = StructureNumber.CalculatedIgnoreOnImport(FusionCatalogue);

            Order = StructureNumber.CalculatedOrder(FusionCatalogue);
        }

        #region GUI

        public Cell<string> Name
        {
            get { return _name; }
            private set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public Cell<int?> Number
        {
            get { return _number; }
            private set
            {
                _number = value;
                OnPropertyChanged("Number");
            }
        }

        #endregion GUI

        #region Commit

        /// <summary>
        /// Commits this node, then each child in tree order. A child whose values are all defaults
        /// loses its settings row; otherwise the node is written only if it was marked as edited.
        /// On a top-level node whose children were never shown, reading Children builds fresh ones;
        /// they start at Level 0 and unedited, so they neither delete nor write.
        /// </summary>
        public void Commit()
        {
            if (CheckIfThisStructureNumberSettingsEntityShouldBeDeleted())
            {
                DeleteStructureNumberSettingsEntity();
            }
            else if (EnteredEditState)
            {
                PrivateCommit();
            }

            if (Children == null) { return; }
            foreach (var c in Children.OfType<StructureNumberViewModel>())
            {
                c.Commit();
            }
        }

        /// <summary>
        /// True only for a catalogue node not at level 0 whose twelve settings all equal their
        /// defaults; such a row holds nothing the parent doesn't already give, so it can go. Name
        /// and number are not part of the check.
        /// </summary>
        private bool CheckIfThisStructureNumberSettingsEntityShouldBeDeleted()
        {
            if (FusionCatalogue == null || Level == 0)
            {
                return false; // top-level nodes and fusion catalogue agnostic structure number cannot be deleted
            }

            return (Group.IsDefault && Supplier.IsDefault && Removed.IsDefault && Printed.IsDefault && ShowCode.IsDefault && IgnoreOnImport.IsDefault
                && Order.IsDefault && PricingType.IsDefault && FactoryDiscountPercent1.IsDefault && FactoryDiscountPercent2.IsDefault && FactoryDiscountPercent3.IsDefault && SellerMultiplier.IsDefault);
        }

        /// <summary>
        /// SingleOrDefault throws if the entity has more than one row for this catalogue; a missing
        /// row means nothing needs deleting.
        /// </summary>
        private void DeleteStructureNumberSettingsEntity()
        {
            if (FusionCatalogue == null)
            {
                throw new InvalidOperationException("Cannot delete a top-level setting.");
            }

            var structureNumberSettings = StructureNumber.StructureNumberSettings.SingleOrDefault(o => o.FusionCatalogue == FusionCatalogue);
            if (structureNumberSettings != null)
            {
                Context.DeleteObject(structureNumberSettings);
            }
        }

        /// <summary>
        /// A missing entity is created through Context and stored in the backing field, so no
        /// StructureNumber change notification is raised.
        /// </summary>
        private void PrivateCommit()
        {
            if (StructureNumber == null)
            {
                _structureNumber = Context.CreateObject<StructureNumber>();
            }

            // Name is written only at top level, and number only when its cell isn't read-only and
            // holds a value, so an empty number never overwrites the stored one.
            if (!Name.IsReadOnly && FusionCatalogue == null)
            {
                StructureNumber.Name = Name.Value;
            }
            if (!Number.IsReadOnly && Number.Value != null)
            {
                StructureNumber.Number = Number.Value.Value;
            }

            // Each catalogue, and the top level with a null catalogue, has its own row; one is
            // created with a new Guid when none exists.
            var structureNumberSettings = StructureNumber.StructureNumberSettings.SingleOrDefault(o => o.FusionCatalogue == FusionCatalogue);
            if (structureNumberSettings == null)
            {
                structureNumberSettings = Context.CreateObject<PelviVan.Data.StructureNumberSettings>();
                structureNumberSettings.Id = Guid.NewGuid();
                structureNumberSettings.FusionCatalogue = FusionCatalogue;
                structureNumberSettings.StructureNumber = StructureNumber;
            }

            // A setting without an own value is stored as null so it inherits; e.g. ShowCode with
            // no own value stores null, and with own value true stores true. Supplier is always
            // null at top level.
            structureNumberSettings.Group = Group.OwnValue != null ? Group.CalculatedValue : null;
            structureNumberSettings.Supplier = FusionCatalogue == null ? null : (Supplier.OwnValue != null ? Supplier.CalculatedValue : null);
            structureNumberSettings.DefaultShowCode = ShowCode.OwnValue == null ? (bool?)null : ShowCode.CalculatedValue;
            structureNumberSettings.DefaultRemoved = Removed.OwnValue == null ? (bool?)null : Removed.CalculatedValue;
            structureNumberSettings.DefaultPrinted = Printed.OwnValue == null ? (bool?)null : Printed.CalculatedValue;
            structureNumberSettings.IgnoreOnImport = IgnoreOnImport.OwnValue == null ? (bool?)null : IgnoreOnImport.CalculatedValue;
            structureNumberSettings.Order = Order.OwnValue == null ? (int?)null : Order.CalculatedValue;
            structureNumberSettings.PricingType = PricingType.OwnValue == null ? (PricingType?)null : PricingType.CalculatedValue;
            structureNumberSettings.PriceModifiers.FactoryDiscount1 = FactoryDiscountPercent1.OwnValue == null ? (double?)null : FactoryDiscountPercent1.CalculatedValue;
            structureNumberSettings.PriceModifiers.FactoryDiscount2 = FactoryDiscountPercent2.OwnValue == null ? (double?)null : FactoryDiscountPercent2.CalculatedValue;
            structureNumberSettings.PriceModifiers.FactoryDiscount3 = FactoryDiscountPercent3.OwnValue == null ? (double?)null : FactoryDiscountPercent3.CalculatedValue;
            structureNumberSettings.PriceModifiers.SellerMultiplier = SellerMultiplier.OwnValue == null ? (double?)null : SellerMultiplier.CalculatedValue;
        }

        /// <summary>
        /// At level 0, all settings rows, top level and per catalogue, are deleted before the
        /// entity; the list is copied first so deleting can't change the collection being looped
        /// over. A node with no entity is a no-op.
        /// </summary>
        public void Delete(ISalesDataContext entities)
        {
            if (StructureNumber == null) { return; }
            if (Level == 0)
            {
                foreach (var allSubSettings in StructureNumber.StructureNumberSettings.ToList())
                {
                    entities.DeleteObject(allSubSettings);
                }
                entities.DeleteObject(StructureNumber);
            }
            else
            {
                throw new InvalidOperationException("Cannot delete Fusion-catalogue specific setting - reset it to default values instead.");
            }
        }

        /// <summary>
        /// Set by BeginEdit and by the four boolean-flag callbacks; Commit writes nothing unless it
        /// is true.
        /// </summary>
        private bool EnteredEditState { get; set; }

        public void BeginEdit()
        {
            EnteredEditState = true;
        }

        public void CancelEdit()
        {
            // is OK, as it is not cache-ed
        }

        public void EndEdit()
        {
            // only used for DataGrid-binding which we do not use
        }

        #endregion Commit

        #region TreeViewSupport

        /// <summary>
        /// Built lazily on first read, and only for the top-level node; catalogue nodes don't build
        /// it themselves. If StructureNumber is null, RefreshChildren leaves the list null, so a
        /// later read tries again.
        /// </summary>
        public IEnumerable<ITreeCollectionItem> Children
        {
            get
            {
                if (_children == null && FusionCatalogue == null)
                {
                    RefreshChildren();
                }
                return _children;
            }
        }

        /// <summary>
        /// Needs at least one catalogue counted at construction, an entity and a top-level node;
        /// e.g. a node from the default constructor has a count of 0 and so no children.
        /// </summary>
        public bool HasChildren
        {
            get { return _amountOfFusionCatalogues > 0 && StructureNumber != null && FusionCatalogue == null; }
        }

        /// <summary>
        /// Replaces the child list with new nodes, one per catalogue ordered by name, each loaded
        /// fresh from the entity, so unsaved edits in the previous children are dropped. Level is
        /// not set, so new children stay at 0 until assigned.
        /// </summary>
        public void RefreshChildren()
        {
            if (StructureNumber == null) { return; }
            _children = new List<ITreeCollectionItem>();
            foreach (var fs in Context.GetQuery<FusionCatalogue>().OrderBy(o => o.Name))
            {
                var child = new StructureNumberViewModel(StructureNumber, fs, Context);
                _children.Add(child);
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        private bool _isExpanded;

        /// <summary>
        /// Only nodes above level 0 may reset values to their defaults. Padding is notified too
        /// because it derives from Level. Every setting except Supplier must already exist when
        /// Level is set.
        /// </summary>
        public int Level
        {
            get { return _level; }
            set
            {
                _level = value;
                OnPropertyChanged("Level");
                OnPropertyChanged("Padding");

                Group.CanResetToDefault = Level > 0;
                PricingType.CanResetToDefault = Level > 0;
                IgnoreOnImport.CanResetToDefault = Level > 0;
                ShowCode.CanResetToDefault = Level > 0;
                Printed.CanResetToDefault = Level > 0;
                Removed.CanResetToDefault = Level > 0;
                Order.CanResetToDefault = Level > 0;
                FactoryDiscountPercent1.CanResetToDefault = Level > 0;
                FactoryDiscountPercent2.CanResetToDefault = Level > 0;
                FactoryDiscountPercent3.CanResetToDefault = Level > 0;
                SellerMultiplier.CanResetToDefault = Level > 0;
            }
        }

        private int _level;

        private List<ITreeCollectionItem> _children;

        /// <summary>
        /// Indent of 20 per level, e.g. Level 2 gives 40.
        /// </summary>
        public int Padding
        {
            get { return Level * 20; }
        }

        /// <summary>
        /// Created once on first use and reused afterwards.
        /// </summary>
        public ICommand ResetToDefaultCommand
        {
            get { return _resetToDefaultCommand ?? (_resetToDefaultCommand = new RelayCommand(ResetToDefaultExecuted, ResetToDefaultCanExecute)); }
        }

        /// <summary>
        /// The parameter names a property of this node, such as "PricingType"; if it resolves to an
        /// IValueWithDefault that value is reset, otherwise nothing happens.
        /// </summary>
        private void ResetToDefaultExecuted(object param)
        {
            string propName = param as String;
            if (propName == null) { return; }
            var reset = OldReflectionHelper.GetSubPropertyValue(this, propName) as IValueWithDefault;
            if (reset == null) { return; }
            reset.ResetToDefault();
        }

        /// <summary>
        /// Enabled only when the named property resolves to an IValueWithDefault that isn't already
        /// at its default.
        /// </summary>
        private bool ResetToDefaultCanExecute(object param)
        {
            var propName = param as String;
            if (propName == null) { return false; }
            var candidate = OldReflectionHelper.GetSubPropertyValue(this, propName) as IValueWithDefault;
            return candidate != null && !candidate.IsDefault;
        }

        /// <summary>
        /// Always null and the setter ignores its value; values reach children through Children,
        /// not through a parent link.
        /// </summary>
        public ITreeCollectionItem ParentItem
        {
            get { return null; }
            set { }
        }

        private ValueWithDefault<Group> _group;
        private StructureNumber _structureNumber;
        private FusionCatalogue _fusionCatalogue;

        private ValueWithDefault<bool> _removed;
        private ValueWithDefault<bool> _printed;
        private ValueWithDefault<bool> _ignoreOnImport;
        private ValueWithDefault<Supplier> _supplier;
        private ValueWithDefault<double> _sellerMultiplier;
        private ValueWithDefault<PricingType> _pricingType;
        private ValueWithDefault<int> _order;
        private ICommand _resetToDefaultCommand;
        private ValueWithDefault<double> _factoryDiscountPercent1;
        private ValueWithDefault<double> _factoryDiscountPercent2;
        private ValueWithDefault<double> _factoryDiscountPercent3;
        private ValueWithDefault<bool> _showCode;

        #endregion TreeViewSupport
    }
}
