/*
 * Represents a bold summary row over every other provider row whose TotalGroupScope equals this
 * row's TotalForGroup. Most of its cells are computed as sums of those rows each time they are
 * read. Writes to Subtotal, Total, ProfitMoney and CostPrice spread the change over the selected,
 * adjustable, multiplier-part leaf rows found by walking nested subtotal rows. That spreading
 * scales each of those rows by one shared ratio, so their proportions to each other stay the same.
 * The multiplier cells are ratios derived from the group sums, and the remaining price cells throw
 * on write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIRO.Common.Utils;

namespace Common.Utils.Pricing
{
    public class PriceRowSubtotal : PriceRowBase
    {
        /// <summary>
        /// When no leaf row is selected, SetTotal and SetCurrency fall back to every adjustable
        /// multiplier-part leaf row if this is true; otherwise those writes throw.
        /// </summary>
        public bool SelectAllSubrowsByDefault { get; set; }

        /// <summary>
        /// Factor applied to the summed children in the Total getter and divided back out of an
        /// edit in SetTotal; the constructor sets it to 1.
        /// </summary>
        public double TotalMultiplier { get; set; }

        /// <summary>
        /// Key matched against each provider row's TotalGroupScope in GetGroupChildren to decide
        /// which rows this subtotal covers.
        /// </summary>
        public string TotalForGroup { get; set; }

        public bool ShowCostPrice { get; set; }

        public bool ShowInitialPrice { get; set; }

        public bool ShowDiscountedPrice { get; set; }

        public bool ShowPriceWithProfit { get; set; }

        public bool TotalIsReadOnly { get; set; }

        public bool CostPriceIsReadOnly { get; set; }

        public bool ProfitMoneyIsReadOnly { get; set; } = true;
        #region Fields

        /// <summary>
        /// Backs IsReadOnly; the setter also pushes the same flag into the three *IsReadOnly
        /// properties that the editable cells consult.
        /// </summary>
        private bool _isReadOnly = false;
        #endregion

        public PriceRowSubtotal(IPriceRowProvider priceRowProvider, string header = null) : base(priceRowProvider)
        {
            IsBold = true;
            TotalMultiplier = 1;
            ShowCostPrice = true;
            ShowInitialPrice = true;
            ShowDiscountedPrice = true;
            ShowPriceWithProfit = true;
            Header.Value = header ?? string.Empty;

            CostPrice = new PriceCellDoubleValue() { IsReadOnly = true };
            FactoryMoney = new PriceCellDoubleValue() { IsReadOnly = true };
            FactoryDiscount = new PriceCellDoubleValue() { IsReadOnly = true };
            ProfitPercent = new PriceCellDoubleValue() { IsReadOnly = true };
            // ProfitMoney sums every group child, not just the selected ones. A write is
            // distributed proportionally by SetCurrency, and the cell's third delegate follows
            // ProfitMoneyIsReadOnly.
            ProfitMoney = new GenericPriceCellValue<double?>(() =>
            {
                var groupChildren = GetGroupChildren();
                return groupChildren.Sum(r => r.ProfitMoney.Value.GetActualNumberOrZero());
            }, value =>
            {
                SetCurrency(value, r => r.ProfitMoney);
            }, () => ProfitMoneyIsReadOnly);
            // These summed cells read null while their Show flag is off. OfType keeps only
            // PriceRowBase children in each sum.
            DiscountedPrice = new GenericPriceCellValue<double?>(() => ShowDiscountedPrice ? GetGroupChildren().OfType<PriceRowBase>().Sum(r => r.DiscountedPrice.Value.GetActualNumberOrZero()) : default(double?), value =>
            {
                throw new InvalidOperationException("Cannot set DiscountedPrice on total rows");
            }, () => true);
            PriceWithProfit = new GenericPriceCellValue<double?>(() => ShowPriceWithProfit ? GetGroupChildren().OfType<PriceRowBase>().Sum(r => r.PriceWithProfit.Value.GetActualNumberOrZero()) : default(double?), value =>
            {
                throw new InvalidOperationException("Cannot set DiscountedPrice on total rows");
            }, () => true);
            CostPrice = new GenericPriceCellValue<double?>(() => ShowCostPrice ? GetGroupChildren().OfType<PriceRowBase>().Sum(r => r.CostPrice.Value.GetActualNumberOrZero()) : default(double?), value =>
            {
                SetCurrency(value, r => r.CostPrice);
            }, () => CostPriceIsReadOnly);
            InitialPrice = new GenericPriceCellValue<double?>(() => ShowInitialPrice ? GetGroupChildren().OfType<PriceRowBase>().Sum(r => r.InitialPrice.Value.GetActualNumberOrZero()) : default(double?), value =>
            {
                throw new InvalidOperationException("Cannot set InitialPrice on total rows");
            }, () => true);
            // Multiplier1 divides the subtotal of the multiplier-part children only by the initial
            // price of all children. For example, a multiplier-part subtotal of 150 over an
            // initial price of 100 gives 1.5. A zero initial price returns null before dividing,
            // and an infinite or NaN result is reported as 0.
            Multiplier1 = new GenericPriceCellValue<double?>(() =>
            {
                if (InitialPrice.Value == 0)
                {
                    return null;
                }
                var multiplierRows = GetGroupChildren(r => r.IsPartOfMultiplier).ToList();
                var subtotal = multiplierRows.Sum(r => r.Subtotal.Value.GetActualNumberOrZero());
                var multiplier1 = subtotal / InitialPrice.Value;
                if (multiplier1.HasValue && multiplier1.Value.IsInfinityOrNaN())
                {
                    multiplier1 = 0;
                }
                return multiplier1;
            }, value =>
            {
                throw new InvalidOperationException("Cannot set Multiplier1 on total rows yet");
            }, () => true);
            // Multiplier2 divides the totals of the multiplier-part children by this row's full
            // subtotal; a zero subtotal yields null.
            Multiplier2 = new GenericPriceCellValue<double?>(() =>
            {
                if (Subtotal.Value == 0)
                {
                    return null;
                }
                var multiplierRows = GetGroupChildren(r => r.IsPartOfMultiplier).ToList();
                var subtotal = multiplierRows.Sum(r => r.Total.Value.GetActualNumberOrZero());
                return subtotal / Subtotal.Value;
            }, value =>
            {
                throw new InvalidOperationException("Cannot set Multiplier2 on total rows yet");
            }, () => true);
            Subtotal = new GenericPriceCellValue<double?>(() =>
            {
                var groupChildren = GetGroupChildren();
                return groupChildren.Sum(r => r.Subtotal.Value.GetActualNumberOrZero());
            }, value =>
            {
                SetTotal(value, TotalMultiplier, r => r.Subtotal);
            }, () => true);

            // The Total getter multiplies the summed child totals by TotalMultiplier, so with
            // children summing to 200 and a multiplier of 2 it reads 400.
            Total = new GenericPriceCellValue<double?>(() =>
            {
                var groupChildren = GetGroupChildren();
                return groupChildren.Sum(r => r.Total.Value.GetActualNumberOrZero()) * TotalMultiplier;
            }, value =>
            {
                SetTotal(value, TotalMultiplier, r => r.Total);
            }, () => TotalIsReadOnly);
        }

        /// <summary>
        /// Setting this flag also toggles the read-only delegates of ProfitMoney, Total and
        /// CostPrice, which are the cells here that accept writes.
        /// </summary>
        public override bool IsReadOnly 
        {
            get
            {
                return _isReadOnly;
            }
            set
            {
                ProfitMoneyIsReadOnly = value;
                TotalIsReadOnly = value;
                CostPriceIsReadOnly = value;
                _isReadOnly = value;
            }
        }

        /// <summary>
        /// A subtotal counts as adjustable only if the base flag is set and at least one direct
        /// child is adjustable, part of the multiplier and selected.
        /// </summary>
        public override bool IsAdjustable
        {
            get
            {
                return base.IsAdjustable && GetGroupChildren(r => r.IsAdjustable && r.IsPartOfMultiplier && r.IsSelected).Any();
            }

            set
            {
                base.IsAdjustable = value;
            }
        }

        /// <summary>
        /// Flattens the group tree depth-first: each child is listed, and a nested PriceRowSubtotal
        /// (but not a PriceRowAdditionalPercent) adds its own group's rows after it. The filter is
        /// applied only after flattening, so nested subtotal rows appear in the result unless the
        /// filter excludes them.
        /// </summary>
        protected IEnumerable<IPriceRow> GetGroupDescendants(Func<IPriceRow, bool> filter = null) 
        {
            var list = new List<IPriceRow>();
            var children = GetGroupChildren();
            foreach (var child in children)
            {
                list.Add(child);
                if (child is PriceRowSubtotal && !(child is PriceRowAdditionalPercent))
                {
                    list.AddRange(((PriceRowSubtotal)child).GetGroupDescendants());
                }
            }
            return filter == null ? list : list.Where(filter);
        }

        /// <summary>
        /// Matching is on TotalGroupScope only, so child order follows PriceRowProvider.Rows. The
        /// reference check keeps this row out of its own sums when it shares the scope it totals.
        /// </summary>
        protected IEnumerable<IPriceRow> GetGroupChildren(Func<IPriceRow, bool> filter = null)
        {
            var groupChildren = PriceRowProvider.Rows.Where(r => !ReferenceEquals(r, this) && r.TotalGroupScope == TotalForGroup);
            return filter == null ? groupChildren : groupChildren.Where(filter);
        }

        /// <summary>
        /// Total is editable only if some direct child is adjustable, part of the multiplier and
        /// has a non-zero initial price. Selection is not checked here, unlike in SetTotal.
        /// </summary>
        public override bool IsPropertyEditable(string property)
        {
            if (property == nameof(Total) || property == nameof(DisplayTotal))
            {
                var selectedRows = GetGroupChildren(r => r.IsAdjustable && r.IsPartOfMultiplier && r.InitialPrice.Value != 0).ToList();
                return selectedRows.Count > 0;
            }
            return base.IsPropertyEditable(property);
        }

        /// <summary>
        /// SetTotal picks the leaf rows to adjust, turns the requested change into an amount before
        /// TotalMultiplier, and scales those rows' totalProp cells by one ratio. Example with
        /// multiplier 2: the group reads 400 from leaves of 80 and 120. Setting 500 gives a
        /// difference of 100 and a fixed difference of 50. The ratio is (200 + 50) / 200 = 1.25, so
        /// the leaves become 100 and 150 and the group reads 500.
        /// </summary>
        protected void SetTotal(double? value, double totalMultiplier, Func<IPriceRow, IPriceCellValue<double?>> totalProp)
        {
            var adjustableRows = GetGroupDescendants(r => !(r is PriceRowSubtotal) &&
                                                          r.IsAdjustable &&
                                                          r.IsPartOfMultiplier &&
                                                          r.IsSelected);
            if (!adjustableRows.Any() && SelectAllSubrowsByDefault)
            {
                adjustableRows = GetGroupDescendants(r => !(r is PriceRowSubtotal) &&
                                                          r.IsAdjustable &&
                                                          r.IsPartOfMultiplier);
            }
            // The row checks run before the null check, so an empty selection is reported even
            // when the value is also null.
            if (!adjustableRows.Any())
            {
                throw new InvalidOperationException("Unable to set total - no adjustable rows are selected");
            }
            if (value == null)
            {
                throw new InvalidOperationException("Unable to set total to 'null' value");
            }

            // For each PriceRowAdditionalPercent in the tree, the values of its own selected
            // adjustable leaves, weighted by its TotalMultiplier, are added to the base that the
            // ratio is computed over. Only adjustableRows are scaled.
            var additoinalFixed = 0d;
            var additionalPercent = GetGroupDescendants().OfType<PriceRowAdditionalPercent>();
            foreach (var priceRowAdditionalPercent in additionalPercent)
            {
                var adjustableRowsOfAdditionalPercent = priceRowAdditionalPercent.GetGroupDescendants(r => !(r is PriceRowSubtotal) &&
                                                                       r.IsAdjustable &&
                                                                       r.IsPartOfMultiplier &&
                                                                       r.IsSelected);
                foreach (var priceRow in adjustableRowsOfAdditionalPercent)
                {
                    additoinalFixed += totalProp(priceRow).Value.GetActualNumberOrZero() * priceRowAdditionalPercent.TotalMultiplier;
                }
            }

            var difference = value.Value - totalProp(this).Value;
            var fixedDifference = difference.GetValueOrDefault() / totalMultiplier;

            var totalCostOfSelectedRows = adjustableRows.Sum(r => totalProp(r).Value.GetActualNumberOrZero());
            var totalAddCost = totalCostOfSelectedRows + additoinalFixed;

            // If the selected rows and extra amounts sum to zero, no ratio can be formed and the
            // write does nothing without raising an error.
            if (totalAddCost != 0)
            {
                var ratio = (totalAddCost + fixedDifference) / totalAddCost;
                foreach (var adjustableRow in adjustableRows)
                {
                    totalProp(adjustableRow).Value = totalProp(adjustableRow).Value * ratio;
                }
            }
        }

        /// <summary>
        /// SetCurrency uses the same row selection and checks as SetTotal but has no multiplier or
        /// additional-percent handling. Example: ProfitMoney reads 30 from leaves of 10 and 20;
        /// setting 45 gives ratio (30 + 15) / 30 = 1.5, so the leaves become 15 and 30.
        /// </summary>
        protected void SetCurrency(double? value, Func<IPriceRow, IPriceCellValue<double?>> property)
        {
            var adjustableRows = GetGroupDescendants(r => !(r is PriceRowSubtotal) &&
                                                          r.IsAdjustable &&
                                                          r.IsPartOfMultiplier &&
                                                          r.IsSelected);
            if (!adjustableRows.Any() && SelectAllSubrowsByDefault)
            {
                adjustableRows = GetGroupDescendants(r => !(r is PriceRowSubtotal) &&
                                                          r.IsAdjustable &&
                                                          r.IsPartOfMultiplier);
            }
            if (!adjustableRows.Any())
            {
                throw new InvalidOperationException("Unable to set total - no adjustable rows are selected");
            }
            if (value == null)
            {
                throw new InvalidOperationException("Unable to set total to 'null' value");
            }

            // The difference is taken against this row's current summed value, which can include
            // children outside the selected rows that are being scaled.
            var difference = value.Value - property(this).Value;
            
            var totalCostOfSelectedRows = adjustableRows.Sum(r => property(r).Value.GetActualNumberOrZero());

            // A zero sum over the selected rows leaves every value unchanged.
            if (totalCostOfSelectedRows != 0)
            {
                var ratio = (totalCostOfSelectedRows + difference.GetValueOrDefault()) / totalCostOfSelectedRows;
                foreach (var adjustableRow in adjustableRows)
                {
                    property(adjustableRow).Value = property(adjustableRow).Value * ratio;
                }
            }
        }
    }
}
