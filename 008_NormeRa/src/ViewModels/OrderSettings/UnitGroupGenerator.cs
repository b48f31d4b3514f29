/*
 * Turns units into tree items for a unit tab. With grouping off, each unit becomes its own item.
 * With grouping on, units that match on every grouping field are merged into one group item, and
 * the class acts as its own equality comparer for that grouping.
 */
using System.Collections.Generic;
using System.Linq;
using ZALRIRO.Common.Utils;
using NormeRa.PelviVan.Data;

namespace NormeRa.ViewModels.OrderSettings
{
    public class UnitGroupGenerator : Common.Utils.Observable, IEqualityComparer<Unit>
    {
        private bool _groupUnits;
            
        public UnitGroupGenerator() { }

        public UnitGroupGenerator(bool groupUnits)
        {
            GroupUnits = groupUnits;
        }
        
        public bool GroupUnits
        {
            get { return _groupUnits; }
            set
            {
                _groupUnits = value;
                OnPropertyChanged("GroupUnits");
            }
        }

        /// <summary>
        /// Uses the GroupUnits setting to pick the mode.
        /// </summary>
        public IEnumerable<IUnitTreeItem> GenerateChildrenForUnitTab(IEnumerable<Unit> units, bool isReadOnly, ISalesDataContext context)
        {
            return GenerateChildrenForTab(units, GroupUnits, isReadOnly, context);
        }

        /// <summary>
        /// Runs lazily, so each enumeration creates new tree items; the boolean passed to each item
        /// tells it whether grouping is active.
        /// </summary>
        internal IEnumerable<IUnitTreeItem> GenerateChildrenForTab(IEnumerable<Unit> units, bool groupUnits, bool isReadOnly, ISalesDataContext context)
        {
            if (groupUnits)
            {
                var unitGroups = units.GroupBy(o => o, this).ToList();
                foreach (var unitGroup in unitGroups)
                {
                    var count = unitGroup.Count();
                    // A group that holds a single unit is shown as a plain unit item, not a
                    // one-member group.
                    if (count == 1)
                    {
                        yield return new UnitTreeItem(unitGroup.First(), true, isReadOnly, context);
                    }
                    else if (count > 1)
                    {
                        yield return new UnitGroupTreeItem(unitGroup.ToArray(), true, isReadOnly, context);
                    }
                }
            }
            else
            {
                foreach (var unit in units)
                    yield return new UnitTreeItem(unit, false, isReadOnly, context);
            }
        }

        /// <summary>
        /// All fields must match; the retail price is compared through AlmostEquals with 1e-05
        /// instead of exact equality.
        /// </summary>
        public bool CanUnitsBeGrouped(Unit unit1, Unit unit2)
        {
            return unit1.StructureNumber == unit2.StructureNumber &&
                    unit1.Name == unit2.Name &&
                    unit1.OrderCode == unit2.OrderCode &&
                    unit1.Handedness == unit2.Handedness&&
                    unit1.Price.RetailEur.AlmostEquals(unit2.Price.RetailEur, 1e-05) &&
                    unit1.Catalogue.Id == unit2.Catalogue.Id &&
                    unit1.Catalogue.Version == unit2.Catalogue.Version &&
                    unit1.Dimensions.EqualsDim(unit2.Dimensions) &&
                    unit1.DLTType.DLTTypeId == unit2.DLTType.DLTTypeId &&
                    unit1.DLTType.DLTEntry.Id == unit2.DLTType.DLTEntry.Id &&
                    unit1.DLTType.DLTEntry.Name == unit2.DLTType.DLTEntry.Name &&
                    unit1.InstallUnits == unit2.InstallUnits &&
                    !unit1.DLTType.Colors.Select(o => o.Name).Except(unit2.DLTType.Colors.Select(o => o.Name)).Any() &&
                    !unit2.DLTType.Colors.Select(o => o.Name).Except(unit1.DLTType.Colors.Select(o => o.Name)).Any();
        }

        public bool Equals(Unit x, Unit y)
        {
            return CanUnitsBeGrouped(x, y);
        }

        public int GetHashCode(Unit obj)
        {
            // Name and OrderCode are both required to match for grouping, so units that group
            // together always get the same hash.
            return obj.Name.GetHashCode() ^ obj.OrderCode.GetHashCode();
        }
    }
}
