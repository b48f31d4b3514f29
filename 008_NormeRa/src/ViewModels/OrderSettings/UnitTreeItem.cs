/*
 * Wraps one Unit entity as an editable row of the order settings tree. Its cells read the unit's
 * calculated values and write user overrides back into the entity. Each accepted edit is saved
 * through _context, and removal, group and quantity changes are also sent through Messenger with
 * their old and new values. Setting Printed to true clears IsRemoved, and setting IsRemoved to
 * true clears Printed. Child rows come from UnitGroupGenerator on the first read of Children, and
 * the reset command clears one named override back to its default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Common.UI.Helpers;
using Common.UI.MVVM;
using NormeRa.PelviVan;
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.OrderSettings
{
    public class UnitTreeItem : ViewModelBase, IUnitTreeItem
    {
        private ICommand _resetToDefaultCommand;
        /// <summary>
        /// Builds the child rows for Data.Children; its GroupUnits flag is copied from _groupUnits
        /// before generating.
        /// </summary>
        private readonly UnitGroupGenerator _generator = new UnitGroupGenerator();
        private Unit _data;
        private bool _isExpanded;
        private int _level;
        private IList<ITreeCollectionItem> _children;
        private readonly bool _groupUnits;
        private readonly ISalesDataContext _context;

        public UnitTreeItem(Unit unit, bool groupUnits, bool isReadOnly, ISalesDataContext context)
        {
            if (unit == null)
                throw new ArgumentNullException("unit");

            _groupUnits = groupUnits;
            IsReadOnly = isReadOnly;
            _context = context;
            // Cells read lazily through Data, so they can be created before Data is assigned at
            // the end of the constructor.
            Name = new Cell2<string>((() => Data.Name), null, true);
            // The override is stored as given, null included. A true value also writes IsRemoved
            // false through its cell, which saves and sends its own message only if the unit was
            // removed. UpdatePrinted then re-announces Printed so bindings and a parent group's
            // handler read it again.
            Printed = new Cell2<bool?>(() => Data.CalculatedPrinted, delegate(bool? value)
                {
                    Data.Printed = value;
                    if(value == true)
                        IsRemoved.Value = false;
                    UpdatePrinted();
                    _context.SaveChanges();
                });
            // Null and unchanged values return at once, with no save and no message. A true value
            // also writes Printed false; that write leaves IsRemoved alone, because only true
            // triggers the reverse step, so the two setters do not loop. The old value is kept for
            // the UnitIsRemovedChanged message.
            IsRemoved = new Cell2<bool?>(() => Data.IsRemoved, delegate(bool? value)
                {
                    if(value == null)
                        return;
                    if(value.Value == Data.IsRemoved)
                        return;

                    var isRemoved = Data.IsRemoved;
                    Data.IsRemoved = value.Value;
                    if(value == true)
                        Printed.Value = false;

                    _context.SaveChanges();
                    Messenger.Send(PublicMessages.UnitIsRemovedChanged, new PublicMessages.UnitIsRemovedChangedParams(Data.Transaction.Id, Name, isRemoved, value.Value));
                });
            PricingType = new Cell2<PricingType?>(() => Data.CalculatedPricingType,
                delegate(PricingType? value)
                {
                    if (value.HasValue == false)
                        return;
                    // Only PriceByProduct stores true. Any other pricing type stores false, and a
                    // null write returns before saving.
                    Data.NeedsSeparatePricingRow = (int?) value == (int) PelviVan.Data.PricingType.PriceByProduct;
                    _context.SaveChanges();
                });
            Group = new Cell2<Group>(() => Data.CalculatedGroup, delegate(Group value)
                {
                    // The old group name is read before anything changes, as an empty string when
                    // no group is calculated. The message pairs it with the new calculated name,
                    // also empty when none.
                    var oldGroup = Data.CalculatedGroup == null ? string.Empty : Data.CalculatedGroup.Name;
                    if(value == null)
                        return;

                    Data.PricingGroup = value;
                    _context.SaveChanges();
                    Messenger.Send(PublicMessages.UnitGroupChanged, new PublicMessages.UnitGroupChangedParams(Data.Transaction.Id, Name, oldGroup, Data.CalculatedGroup == null ? string.Empty : Data.CalculatedGroup.Name));
                });
            Data = unit;
        }

        public string FusionCatalogueName { get { return Data.Catalogue.Name; } }
        
        public int FusionCatalogueId { get { return Data.Catalogue.Id; } }

        public string Materials
        {
            get
            {
                // Returns null when the unit has no type defaults. Otherwise it gives the distinct
                // entry names of the price-table types joined with ";", so entries A, B, A give
                // "A;B".
                if (_data.DltTypeDefaults == null)
                    return null;

                // Lazy loading is switched off while the query runs and switched on again before
                // returning.
                _context.LazyLoadingEnabled = false;

                var materials = _data.DltTypeDefaults.DLTTypes.Where(x => x.PartOfPriceTable).Select(x => x.DLTEntry.Name).Distinct().ToList();
                var value = string.Join(";", materials);

                _context.LazyLoadingEnabled = true;
                return value;
            }
        }

        public bool IsReadOnly { get; private set; }

        public System.Windows.Media.Brush RowBrush { get { return System.Windows.Media.Brushes.White; } }

        public Unit Data
        {
            get
            {
                return _data;
            }
            private set
            {
                // Raises Data and then calls Load, which does nothing.
                _data = value;
                OnPropertyChanged("Data");
                Load();
            }
        }

        public double Padding
        {
            get
            {
                return Level * 20;
            }
        }

        public void Load()
        {
        }

        public void UpdatePrinted()
        {
            Printed.NotifyValueChanged();
        }

        public void RefreshChildren()
        {
        }

        public IEnumerable<ITreeCollectionItem> Children
        {
            get
            {
                // Generated once from Data.Children and cached for later reads.
                if (_children == null)
                {
                    _generator.GroupUnits = _groupUnits;
                    var values = _generator.GenerateChildrenForUnitTab(Data.Children, IsReadOnly, _context).OrderBy(o =>
                    {
                        var unitItem = o as UnitTreeItem;
                        if (unitItem != null)
                            return unitItem.Data.Index;

                        var groupItem = o as UnitGroupTreeItem;
                        if (groupItem != null)
                        {
                            if (groupItem.Children.Any())
                                return ((UnitTreeItem) groupItem.Children.First()).Data.Index;

                            return "9999.9999.9999";
                        }

                        return "999999.999999.999999";
                    }, new Helpers.StringIndexComparer());

                    _children = new List<ITreeCollectionItem>(values);
                }

                return _children;
            }
        }

        /// <summary>
        /// Shows "-" without a DLT type; otherwise the color names in Index order joined by " / ".
        /// </summary>
        public string ColorDisplay { get { return Data.DLTType == null ? "-" : string.Join(" / ", Data.DLTType.Colors.OrderBy(o => o.Index).Select(c => c.Name)); } }

        public int Qty
        {
            get { return Data.Qty; }
            set
            {
                // The new value is written to Data even on a read-only row but is saved only when
                // editable. The notifications and the UnitQtyChanged message go out in both cases.
                // A parent UnitGroupTreeItem reacts to these PropertyChanged events by
                // re-announcing its Qty sum.
                var oldQty = Data.Qty;
                Data.Qty = value;
                if(!IsReadOnly)
                    _context.SaveChanges();
                OnPropertyChanged("Qty");
                OnPropertyChanged("SellingPrice");
                OnPropertyChanged("RowPrice");
                Messenger.Send(PublicMessages.UnitQtyChanged, new PublicMessages.UnitQtyChangedParams(Data.Transaction.Id, Name, oldQty, Data.Qty));
                UpdateCalculatedQty();
            }
        }

        public void UpdateCalculatedQty()
        {
            OnPropertyChanged("CalculatedQty");
            OnPropertyChanged("SellingPrice");
            OnPropertyChanged("RowPrice");

            // Reading Children builds the child rows if they do not exist yet, and each row is
            // then asked to refresh its own quantity.
            if (Children == null)
                return;

            foreach (var child in Children.OfType<IUnitTreeItem>())
            {
                child.UpdateCalculatedQty();
            }
        }

        public string Supplier
        {
            get
            {
                var supplier = Data.GetCalculatedSupplier(Data.GetContext());
                if (supplier != null)
                {
                    return supplier.Name;
                }
                // Shows "-" when no supplier is calculated.
                return "-";
            }
        }

        public string StructureNumber
        {
            get
            {
                var calculatedStructure = Data.GetCalculatedStructureNumber();
                var number = calculatedStructure.Number;
                // A negative calculated number falls back to the unit's own StructureNumber, so
                // number -1 with StructureNumber 3 shows "(3)" after the structure name.
                if (number < 0)
                {
                    number = Data.StructureNumber;
                }
                return string.Format("{0} ({1})", calculatedStructure.Name, number);
            }
        }

        public double SellingPrice { get { return Data.Price.RetailEur; } }

        /// <summary>
        /// A null CalculatedQty counts as 0, so a price of 12.5 with a quantity of 4 gives 50.
        /// </summary>
        public double RowPrice { get { return Data.Price.RetailEur * (CalculatedQty ?? 0); } }

        public short? DeliveryTimeDays { get { return Data.DeliveryTimeDays; } }

        public int? CalculatedQty
        {
            get
            {
                return Data.CalculatedQty;
            }
        }

        /// <summary>
        /// Checks Data.Children directly, so asking whether children exist does not build the child
        /// rows.
        /// </summary>
        public bool HasChildren { get { return Data.Children.Any(); } }

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        public int Level
        {
            get
            {
                return _level;
            }
            set
            {
                _level = value;
                OnPropertyChanged("Level");
                OnPropertyChanged("Padding");
            }
        }

        public string Description { get { return Data.Description; } }

        public Cell2<string> Name { get; private set; }

        public string OrderCode { get { return Data.OrderCode; } }

        public Cell2<bool?> Printed { get; private set; }
        
        public Cell2<bool?> IsRemoved { get; private set; }

        public Cell2<PricingType?> PricingType { get; private set; }

        public Cell2<Group> Group { get; private set; }

        public ICommand ResetToDefaultCommand
        {
            get
            {
                if (_resetToDefaultCommand == null)
                    _resetToDefaultCommand = new RelayCommand(ResetToDefaultCommandExecuted, ResetToDefaultCommandCanExecute);

                return _resetToDefaultCommand;
            }
        }

        /// <summary>
        /// A unit row exposes no parent; both accessors throw NotSupportedException.
        /// </summary>
        public ITreeCollectionItem ParentItem { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

        /// <summary>
        /// param names the property to reset. Read-only rows, blank names and unknown names change
        /// nothing and skip the save. The structure's calculated removed and printed defaults are
        /// read before the switch.
        /// </summary>
        private void ResetToDefaultCommandExecuted(object param)
        {
            if (IsReadOnly)
                return;

            var property = param as string;
            if(string.IsNullOrWhiteSpace(property))
                return;

            var structure = Data.GetCalculatedStructureNumber();
            var catalogue = Data.GetCalculatedFusionCatalogue();
            var structureRemoved = structure.CalculatedRemoved(catalogue).CalculatedValue;
            var structurePrinted = structure.CalculatedPrinted(catalogue).CalculatedValue;
            switch (property)
            {
                case "IsRemoved":
                    // The unit takes the structure's calculated removal value.
                    Data.IsRemoved = structureRemoved;
                    if(structureRemoved && Printed == true)
                        Data.Printed = false;
                    OnPropertyChanged("IsRemoved");
                    break;
                case "Printed":
                    // Clearing the stored Printed override to null leaves the calculated printed
                    // value in effect.
                    Data.Printed = null;
                    if (structurePrinted && IsRemoved == true)
                    {
                        Data.IsRemoved = false;
                        OnPropertyChanged("IsRemoved");
                    }
                    OnPropertyChanged("Printed");
                    break;
                case "Group":
                    // Group and pricing type return to their defaults by clearing their stored
                    // overrides to null.
                    Data.PricingGroup = null;
                    OnPropertyChanged("Group");
                    break;
                case "PricingType":
                    Data.NeedsSeparatePricingRow = null;
                    OnPropertyChanged("PricingType");
                    break;
                default:
                    return;
            }

            // All four cases save once here; Load does nothing.
            _context.SaveChanges();
            Load();
        }

        /// <summary>
        /// IsRemoved can always be reset. The other properties can be reset only while an override
        /// is stored, so Group stays disabled while PricingGroup is null.
        /// </summary>
        private bool ResetToDefaultCommandCanExecute(object param)
        {
            if (IsReadOnly)
                return false;

            var property = param as string;
            if (string.IsNullOrWhiteSpace(property))
                return false;

            switch (property)
            {
                case "IsRemoved": return true;
                case "Printed": return Data.Printed != null;
                case "Group": return Data.PricingGroup != null;
                case "PricingType": return Data.NeedsSeparatePricingRow != null;
            }
            return false;
        }
    }
}
