/*
 * Builds a bold summary row whose figures are sums over the rows that RowProvider.GetScopeRows
 * returns for one room scope, with or without additional rows. The fusion, factory and seller
 * columns stay empty unless ShowDetailsTotals is set, and those columns throw when written.
 * Writing Total stores nothing on this row. The requested change is spread over the adjustable
 * rows in scope, either in proportion to their totals or evenly when all of them are zero.
 * Percentage-based additional rows are counted in, so the grand total reaches the requested value
 * after they recalculate, and all row writes are wrapped in RowProvider.ProcessRefresh false/true
 * followed by one provider refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALRIRO.Common.Utils;
using NormeRa.Pricing.Database;
using Tomers.WPF.Localization;

namespace NormeRa.Pricing.ViewModels
{
    public class PriceRowTotalViewModel : PriceRowViewModel
    {
        private bool _includeAdditionalRows;

        /// <summary>
        /// Passes null data and parent to the base, so this row has no backing record of its own;
        /// the scope and the additional-row flag are fixed here and only read by GetScopeRows.
        /// </summary>
        public PriceRowTotalViewModel(IRoom scope, bool includeAdditionalRows, IRowProvider rowProvider) : base(null, null, rowProvider)
        {
            RoomScope = scope;
            _includeAdditionalRows = includeAdditionalRows;
            IsBold = true;
        }

        public override bool IsBold
        {
            get;
            set;
        }

        /// <summary>
        /// Always null with a no-op setter, so a total row carries no adjustable flag of its own.
        /// </summary>
        public override bool? IsAdjustable
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public override bool? IsAllAdjustable
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Gates the fusion, factory and seller totals: while false they read as null. VAT, unit
        /// and profit figures are not gated.
        /// </summary>
        public bool ShowDetailsTotals
        {
            get;
            set;
        }

        public override string Header
        {
            get;
            set;
        }

        /// <summary>
        /// Sum over scope rows with nulls counted as zero, e.g. rows with 100, null and 50 give
        /// 150; writes are refused on a total row.
        /// </summary>
        public override double? FusionTotal
        {
            get
            {
                if (!ShowDetailsTotals)
                    return null;

                return GetFusionTotal();
            }
            set
            {
                throw new InvalidOperationException("Cannot set fusion total via total row");
            }
        }

        private double? GetFusionTotal()
        {
            return GetScopeRows().Sum(o => o.FusionTotal.GetValueOrDefault());
        }

        public override double? FactoryTotal1
        {
            get
            {
                if (!ShowDetailsTotals)
                    return null;

                return GetFactoryTotal1();
            }
            set
            {
                throw new InvalidOperationException("Cannot set factory total via total row");
            }
        }

        public override double? FactoryTotal2
        {
            get
            {
                if (!ShowDetailsTotals)
                    return null;

                return GetFactoryTotal2();
            }
            set
            {
                throw new InvalidOperationException("Cannot set factory total via total row");
            }
        }

        public override double? FactoryTotal3
        {
            get
            {
                if (!ShowDetailsTotals)
                    return null;

                return GetFactoryTotal3();
            }
            set
            {
                throw new InvalidOperationException("Cannot set factory total via total row");
            }
        }

        private double? GetFactoryTotal1()
        {
            return GetScopeRows().Sum(o => o.FactoryTotal1.GetValueOrDefault());
        }

        private double? GetFactoryTotal2()
        {
            return GetScopeRows().Sum(o => o.FactoryTotal2.GetValueOrDefault());
        }

        private double? GetFactoryTotal3()
        {
            return GetScopeRows().Sum(o => o.FactoryTotal3.GetValueOrDefault());
        }

        public override double? SellerTotal
        {
            get
            {
                if (!ShowDetailsTotals)
                    return null;

                return GetSellerTotal();
            }
            set
            {
                throw new InvalidOperationException("Cannot set seller total via total row");
            }
        }

        private double? GetSellerTotal()
        {
            return GetScopeRows().Sum(o => o.SellerTotal.GetValueOrDefault());
        }

        /// <summary>
        /// Reads sum the scope rows' TotalImpl, with missing values as zero. Writes treat the value
        /// as a target grand total and redistribute the difference; a null target is ignored.
        /// </summary>
        internal override double? TotalImpl
        {
            get
            {
                return GetScopeRows().Sum(o => o.TotalImpl.GetValueOrDefault());
            }
            set
            {
                if (!value.HasValue)
                    return;

                var scopedRows = GetScopeRows();
                // Only rows whose IsAdjustable is true take part; null counts as not adjustable.
                var adjustableRows =
                    scopedRows
                        .Where(o => o.IsAdjustable.GetValueOrDefault())
                        .ToList();

                // We don't want to allow modifying automatic additional rows.
                // Let the user modify the base option row and the percentage will take care of adjusting the
                // automatic row.
                foreach (var adjustableRow in adjustableRows.ToList())
                {
                    // Iterating a ToList copy lets this loop remove entries from adjustableRows
                    // without breaking the enumeration.
                    var additionalRow = adjustableRow as PriceRowAdditionalViewModel;
                    if (additionalRow != null)
                    {
                        // Only remove if one of the rows this automatic row depends on is also in the list
                        if (additionalRow.PriceRowAdditional.CalcMode == AdditionalRowCalcMode.Percentage &&
                            additionalRow.ResolveScope().Intersect(adjustableRows).Any())
                        adjustableRows.Remove(additionalRow);
                    }
                }

                // No row is modified in this branch; the delayed Refresh runs on a thread-pool
                // task while the localized message is shown at once.
                if (!adjustableRows.Any())
                {
                    // Because we don't "really" set the total, refresh the total to keep the consistency
                    Task.Factory.StartNew(() =>
                    {
                        // Is needed, for some reason if we don't wait at all the view never gets the updates...
                        System.Threading.Thread.Sleep(50);
                        Refresh();
                    });
                    RowProvider.ShowMessage(
                        LanguageDictionary.Current.Translate<string>("Loc.Sales.Pricing.NoAdjustableRowsExist", "Text", "Cannot set total - no adjustable rows exist"));
                    return;
                }

                // When every adjustable total is zero or null, proportional scaling has nothing to
                // scale, so each row is weighted as one unit instead.
                bool useAmounts = false;
                if (adjustableRows.All(o => o.Total.GetValueOrDefault() == 0))
                {
                    useAmounts = true;
                }

                double totalAdjustable = 0;
                if (useAmounts)
                {
                    // This means we'll use the amount instead of the total to calculate, which is useful e.g. when there are no rows with a fusion price
                    totalAdjustable += adjustableRows.Sum(o => 1);
                }
                else
                {
                    totalAdjustable += adjustableRows.Sum(o => o.Total.GetValueOrDefault());
                    // Because we should combine the adjustable rows with the adjustable additional rows
                    // make sure to also include the calculated percentage adjustable additional rows
                }

                // Customer-price percentage rows grow with the rows they cover, so their share is
                // added to the weight: two adjustable rows of 100 and 300 under a 10% row give
                // totalAdjustable 400 + 10 + 30 = 440. This query is lazy and is enumerated again
                // by the UserModifier loop below.
                var percentageAdditionalRows =
                    scopedRows
                        .OfType<PriceRowAdditionalViewModel>()
                        .Where(o => o.PriceRowAdditional.CalcMode == AdditionalRowCalcMode.Percentage &&
                                    o.PriceRowAdditional.CalcBase == AdditionalRowCalcBase.CustomerPrice);
                foreach (var percentageAdditionalRow in percentageAdditionalRows)
                {
                    var containedRows = percentageAdditionalRow.ResolveScope().Intersect(adjustableRows);
                    foreach (var containedRow in containedRows)
                    {
                        var baseTotal = containedRow.Total.GetValueOrDefault();
                        if (useAmounts)
                            baseTotal = 1;

                        var additionalRowValue = baseTotal*(percentageAdditionalRow.PriceRowAdditional.Percentage/100);
                        totalAdjustable += additionalRowValue;
                    }
                }

                // ProcessRefresh stays false while rows are written and is set back to true just
                // before the single RowProvider.Refresh call.
                RowProvider.ProcessRefresh = false;

                // Each percentage row's UserModifier is put back to 1.0 before its base rows are
                // rewritten.
                foreach (var row in percentageAdditionalRows)
                {
                    row.PriceRowAdditional.UserModifier = 1.0;
                }

                // The difference is measured against the current grand total, which can include
                // rows that are not adjustable.
                var currentTotal = Total.GetValueOrDefault();
                var overallChange = value.Value - currentTotal;

                // Even split: with two zero rows under a 10% row, totalAdjustable is 2.2, so a
                // target of 220 from 0 gives 100 per unit. Each row becomes 100, and the 10% row
                // adds 20.
                if (useAmounts)
                {
                    var overallChangePerAssignedAmount = overallChange/totalAdjustable;
                    foreach (var adjustableRow in adjustableRows)
                    {
                        // Rows are written through SetTotalWithoutAffectingOtherRows, which for
                        // unit rows skips the ResetDependentRowUserModifiers call that their
                        // TotalImpl setter makes.
                        adjustableRow.SetTotalWithoutAffectingOtherRows(adjustableRow.Total + overallChangePerAssignedAmount);
                    }
                }
                else
                {
                    // Proportional split: with the 440 example above, a current total of 440 and a
                    // target of 550, the factor is 550 / 440 = 1.25. The rows become 125 and 375,
                    // and the 10% row follows with 50.
                    var totalAfterChange = totalAdjustable + overallChange;
                    foreach (var adjustableRow in adjustableRows)
                    {
                        adjustableRow.SetTotalWithoutAffectingOtherRows(adjustableRow.Total * (totalAfterChange / totalAdjustable));
                    }
                }

                RowProvider.ProcessRefresh = true;
                RowProvider.Refresh();
            }
        }

        /// <summary>
        /// Forwards to the inherited Total property, since this row has no record to write.
        /// </summary>
        internal override void SetTotalWithoutAffectingOtherRows(double? value)
        {
            Total = value;
        }

        /// <summary>
        /// Unlike the detail columns, VAT and the unit totals below are always summed, whatever
        /// ShowDetailsTotals says.
        /// </summary>
        public override double? VatAmount
        {
            get
            {
                return GetScopeRows().Sum(o => o.VatAmount.GetValueOrDefault());
            }
        }

        public override double? CargoUnitTotal
        {
            get
            {
                return GetScopeRows().Sum(o => o.CargoUnitTotal.GetValueOrDefault());
            }
        }

        public override double? InstallUnitTotal
        {
            get
            {
                return GetScopeRows().Sum(o => o.InstallUnitTotal.GetValueOrDefault());
            }
        }

        public override double? ManufacturingUnitTotal
        {
            get
            {
                return GetScopeRows().Sum(o => o.ManufacturingUnitTotal.GetValueOrDefault());
            }
        }

        /// <summary>
        /// Each getter calls this again, so every figure reflects the provider's current rows for
        /// RoomScope and the flag chosen at construction.
        /// </summary>
        private IEnumerable<PriceRowViewModel> GetScopeRows()
        {
            return RowProvider.GetScopeRows(RoomScope, null, _includeAdditionalRows);
        }

        /// <summary>
        /// Only the Total column can be edited on a total row; any other name, including null, is
        /// read-only.
        /// </summary>
        public override bool IsEditable(string propertyName)
        {
            if (propertyName == "Total")
                return true;

            return false;
        }

        /// <summary>
        /// Additional rows are left out, and values that GetActualNumberOrNull turns into null
        /// count as zero.
        /// </summary>
        public override double? ProfitMoney
        {
            get
            {
                return
                    GetScopeRows().Where(o => !(o is PriceRowAdditionalViewModel))
                        .Sum(o => o.ProfitMoney.GetActualNumberOrNull().GetValueOrDefault());
            }
        }

        /// <summary>
        /// Profit as a percentage of the non-additional rows' total, e.g. profit 50 on 200 gives
        /// 25. Enumerable.Sum over double? skips rows with a null total and yields 0 when no row is
        /// left.
        /// </summary>
        public override double? ProfitPercentage
        {
            get
            {
                var totalWithoutAdditionalRows = GetScopeRows().Where(o => !(o is PriceRowAdditionalViewModel)).Sum(o => o.Total);
                if (ProfitMoney.HasValue && totalWithoutAdditionalRows.HasValue)
                    return ProfitMoney/totalWithoutAdditionalRows*100;

                return null;
            }
        }

        /// <summary>
        /// Fixed at construction; the room whose rows GetScopeRows sums.
        /// </summary>
        public IRoom RoomScope
        {
            get;
            private set;
        }
    }
}
