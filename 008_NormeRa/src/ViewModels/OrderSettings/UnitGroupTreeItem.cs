/*
 * Presents two or more Unit entities as one collapsible tree row whose cells summarise its
 * children. Children are UnitTreeItem rows, one per unit and sorted by index, built the first time
 * Children is read. Each summary cell reads the single value all children share, or null when they
 * differ. Writing a summary pushes the value down to every child. Child change handlers recompute
 * the summaries with _isLoading set, so a recomputed value is not written back down to the
 * children.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Common.UI.Helpers;
using Common.UI.MVVM;
using NormeRa.PelviVan.Data;
using NormeRa.Helpers;

namespace NormeRa.ViewModels.OrderSettings
{
    public class UnitGroupTreeItem : ViewModelBase, IUnitTreeItem
    {
        private ICommand _resetToDefaultCommand;
        private readonly ISalesDataContext _context;
        private readonly List<Unit> _units;
        private readonly bool _groupUnits;
        private bool _isExpanded;
        private int _level;
        private List<IUnitTreeItem> _children;
        /// <summary>
        /// True while a summary cell is being assigned from its children. The write delegates
        /// return early while it is set, so a child-driven refresh cannot overwrite every child
        /// with the aggregate.
        /// </summary>
        private bool _isLoading;

        public UnitGroupTreeItem(Unit[] units, bool groupUnits, bool isReadOnly, ISalesDataContext context)
        {
            if (units == null)
                throw new ArgumentNullException("units");

            // The constructor throws for fewer than two units. This guarantees that Children holds
            // at least two rows and that _units.First() below always finds a unit.
            if (units.Length < 2)
                throw new ArgumentException("Units must contain at least 2 units");

            IsReadOnly = isReadOnly;
            _context = context;
            _groupUnits = groupUnits;
            _units = units.ToList();
            // The group shows the name of its first unit.
            Name = new Cell2<string>(() => string.Format(CultureInfo.CurrentCulture, "{0}", _units.First().Name), null, true);
            // Printed is true or false only when all children agree, and null otherwise. A null
            // write is ignored, so clicking an indeterminate box changes nothing. After the value
            // is pushed down, IsRemoved is recomputed, because a child set to printed clears its
            // own removal flag.
            Printed = new Cell2<bool?>(delegate { return GetValueFromChildren(o => o.Printed.Value, null); }, delegate (bool? value)
            {
                if (_isLoading
                    || value.HasValue == false)
                    return;

                foreach (var child in Children.OfType<UnitTreeItem>())
                {
                    child.Printed.Value = value.Value;
                }

                _isLoading = true;
                IsRemoved.Value = GetValueFromChildren(o => o.IsRemoved.Value, null);
                _isLoading = false;
            });
            // This mirrors Printed. Marking children removed sets them unprinted, so the Printed
            // summary is recomputed under _isLoading to keep the write from flowing back down.
            IsRemoved = new Cell2<bool?>(delegate { return GetValueFromChildren(o => o.IsRemoved.Value, null); }, delegate (bool? value)
            {
                if (_isLoading
                    || value.HasValue == false)
                    return;

                foreach (var child in Children.OfType<UnitTreeItem>())
                {
                    child.IsRemoved.Value = value.Value;
                }

                _isLoading = true;
                Printed.Value = GetValueFromChildren(o => o.Printed.Value, null);
                _isLoading = false;
            });
            // Pricing type and group have no cross-update. A null write is ignored, so a mixed
            // group keeps its children's values until a concrete choice is made.
            PricingType = new Cell2<PricingType?>(delegate { return GetValueFromChildren(o => o.PricingType.Value, null); }, delegate (PricingType? value)
            {
                if (_isLoading
                    || !value.HasValue)
                    return;

                foreach (var child in Children.OfType<UnitTreeItem>())
                {
                    child.PricingType.Value = value;
                }
            });
            Group = new Cell2<Group>(delegate { return GetValueFromChildren(o => o.Group.Value, null); }, delegate (Group value)
            {
                if (_isLoading
                    || value == null)
                    return;

                foreach (var child in Children.OfType<UnitTreeItem>())
                {
                    child.Group.Value = value;
                }
            });
            // The quantity is the sum of the raw unit quantities, so units with 2 and 3 show 5. It
            // is re-announced from Child_PropertyChanged.
            Qty = new Cell2<int?>(delegate { return _units.Sum(o => o.Qty); }, null, true);
            Load();
        }

        public bool IsReadOnly { get; private set; }

        /// <summary>
        /// Wheat marks group rows; unit rows use White.
        /// </summary>
        public System.Windows.Media.Brush RowBrush { get { return System.Windows.Media.Brushes.Wheat; } }

        public double Padding
        {
            get
            {
                // The indent grows by 20 per level, so level 2 gives 40.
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

        /// <summary>
        /// Collects the distinct values the selector returns across the child rows. Exactly one
        /// distinct value is returned as the result; anything else gives defaultValue. For example,
        /// Printed values true, true, false give two distinct values and therefore null, which
        /// shows as mixed.
        /// </summary>
        private T GetValueFromChildren<T>(Func<UnitTreeItem, T> selector, T defaultValue)
        {
            var values = Children.OfType<UnitTreeItem>().Select(selector).Distinct().ToList();

            if (values.Count() != 1)
                return defaultValue;

            return values.First();
        }

        /// <summary>
        /// Creates one UnitTreeItem per unit, ordered by the unit's Index with StringIndexComparer.
        /// It then subscribes to each child's four cells and to the child itself, so the summaries
        /// and Qty follow child edits.
        /// </summary>
        public void RefreshChildren()
        {
            _children = new List<IUnitTreeItem>();
            _children.AddRange(_units.Select(o => new UnitTreeItem(o, _groupUnits, IsReadOnly, _context)).OrderBy(o => o.Data.Index, new StringIndexComparer()));
            _children.ForEach(delegate (IUnitTreeItem child)
            {
                child.IsRemoved.PropertyChanged += Child_IsRemovedPropertyChanged;
                child.Printed.PropertyChanged += Child_PrintedPropertyChanged;
                child.PricingType.PropertyChanged += Child_PricingTypePropertyChanged;
                child.Group.PropertyChanged += Child_GroupPropertyChanged;
                child.PropertyChanged += Child_PropertyChanged;
            });

            OnPropertyChanged("Children");
        }

        /// <summary>
        /// Any summary read, HasChildren or CalculatedQty builds the rows on first use through
        /// RefreshChildren.
        /// </summary>
        public IEnumerable<ITreeCollectionItem> Children
        {
            get
            {
                if (_children == null)
                    RefreshChildren();

                return _children;
            }
        }

        /// <summary>
        /// Any child property change announces Qty again, whose getter sums the units, because
        /// child items write their quantity into the same Unit objects.
        /// </summary>
        private void Child_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Qty.NotifyValueChanged();
        }

        /// <summary>
        /// Each child handler recomputes one summary. _isLoading makes the matching write delegate
        /// return, so the children are not rewritten.
        /// </summary>
        private void Child_IsRemovedPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _isLoading = true;
            IsRemoved.Value = GetValueFromChildren(o => o.IsRemoved.Value, null);
            _isLoading = false;
        }

        private void Child_PrintedPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _isLoading = true;
            Printed.Value = GetValueFromChildren(o => o.Printed.Value, null);
            _isLoading = false;
        }

        private void Child_PricingTypePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _isLoading = true;
            PricingType.Value = GetValueFromChildren(o => o.PricingType.Value, null);
            _isLoading = false;
        }

        private void Child_GroupPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _isLoading = true;
            Group.Value = GetValueFromChildren(o => o.Group.Value, null);
            _isLoading = false;
        }

        public bool HasChildren { get { return Children.Any(); } }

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

        /// <summary>
        /// A group has no delivery time of its own.
        /// </summary>
        public short? DeliveryTimeDays { get { return null; } }

        public int? CalculatedQty
        {
            get
            {
                // Sums the children's CalculatedQty with null counted as 0, so 4 and null give 4.
                return Children.OfType<IUnitTreeItem>().Sum(o => o.CalculatedQty ?? 0);
            }
        }

        public void UpdateCalculatedQty()
        {
            if (Children == null)
                return;

            // Announces this row's total first, then cascades the refresh into each child.
            OnPropertyChanged("CalculatedQty");

            foreach (var child in Children.OfType<IUnitTreeItem>())
            {
                child.UpdateCalculatedQty();
            }
        }

        public Cell2<string> Name { get; private set; }

        /// <summary>
        /// The group reports the order code of its first unit.
        /// </summary>
        public string OrderCode { get { return _units != null && _units.Any() ? _units.First().OrderCode : null; } }

        public Cell2<bool?> Printed { get; private set; }
        public Cell2<bool?> IsRemoved { get; private set; }
        public Cell2<int?> Qty { get; private set; }
        public Cell2<PricingType?> PricingType { get; private set; }
        public Cell2<Group> Group { get; private set; }

        public ICommand ResetToDefaultCommand
        {
            get
            {
                // The can-execute delegate always returns false, so the command never runs for a
                // group row; resets happen per unit.
                if (_resetToDefaultCommand == null)
                    _resetToDefaultCommand = new RelayCommand((o) =>
                    {

                    },
                    (o) =>
                    {
                        return false;
                    });

                return _resetToDefaultCommand;
            }
        }

        /// <summary>
        /// A group row exposes no parent; both accessors throw NotSupportedException.
        /// </summary>
        public ITreeCollectionItem ParentItem { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
    }
}
