/*
 * A price row that shows a group of unit rows as one combined row. Most values are read from the
 * first unit, and edits are written to every unit. Prices form a chain: FusionTotal is the sum of
 * piece price times amount, then three factory discounts are applied in turn, then a seller
 * multiplier, then a customer discount. Setting a total at any stage works out the discount or
 * multiplier for that stage and pushes it to all rows. Setters then usually reset dependent row
 * modifiers through RowProvider and call Refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIRO.Common.Utils;
using NormeRa.Pricing.Database;
using Tomers.WPF.Localization;

namespace NormeRa.Pricing.ViewModels
{
    public class PriceRowMultipleUnits : PriceRowViewModel
    {
        /// <summary>
        /// Several getters call First() on this sequence, so they throw on an empty group; only
        /// Room and the Comment setter check Any() first. The sequence is enumerated again on every
        /// access.
        /// </summary>
        public IEnumerable<IPriceRowUnit> GroupedUnitRows { get; set; }
        public PriceRowMultipleUnits(
            IEnumerable<IPriceRowUnit> groupedUnitRows, PriceRowViewModel parent, IRowProvider rowProvider) : base(groupedUnitRows, parent, rowProvider)
        {
            GroupedUnitRows = groupedUnitRows;
            // Both flags start false. IsAllAdjustable is a plain auto-property and raises no
            // change notification.
            IsAdjustable = false;
            IsAllAdjustable = false;
        }

        private bool? _isAdjustable;
        public override bool? IsAdjustable
        {
            get => _isAdjustable;
            set
            {
                _isAdjustable = value;
                // Notification is raised on every set, even when the value is unchanged.
                OnPropertyChanged(nameof(IsAdjustable));
            }
        }

        public override bool? IsAllAdjustable { get; set; }

        public override string Header
        {
            // Always returns the localized label; the setter ignores writes.
            get => LanguageDictionary.Current.Translate<string>("Loc.Sales.Pricing.MiscRowName");
            set { }
        }

        public override string Comment
        {
            // Duplicate comments are collapsed, so rows with "A", "B", "A" show "A, B".
            get => string.Join(", ", GroupedUnitRows.Select(o => o.Comment).Distinct());
            set
            {
                if (GroupedUnitRows.Any())
                {
                    ApplyForAllRows(o=>o.Comment = value);
                }
                // Refresh runs even when the group is empty and nothing was written.
                Refresh();
            }
        }

        public override IRoom Room => GroupedUnitRows.Any() ? GroupedUnitRows.First().Room : null;

        private void ApplyForAllRows(Action<IPriceRowUnit> action)
        {
            foreach (IPriceRowUnit unitRow in GroupedUnitRows)
            {
                action(unitRow);
            }
        }

        public override double? FusionTotal
        {
            // For example, rows of 10×3 and 5×2 give 40.
            get => GroupedUnitRows.Sum(o => o.OnePiecePrice * o.Amount);
            set
            {
                if (value == null)
                {
                    return;
                }
                if (GroupedUnitRows.Any())
                {
                    // The total is split evenly across rows, then divided by each row's amount.
                    // For example, 40 over two rows gives 20 per row, so a row with Amount 4 gets
                    // a piece price of 5.
                    var pricePerRow = value.Value/GroupedUnitRows.Count();
                    ApplyForAllRows(o=>o.OnePiecePrice= pricePerRow/o.Amount);
                    RowProvider.ResetDependentRowUserModifiers(this);
                }
                else
                {
                    // An empty group cannot take a total, so it fails loudly instead of ignoring
                    // the edit.
                    throw new InvalidOperationException("No rows!");
                }
            }
        }

        public double? BuyingTerm1 => GroupedUnitRows.First().BuyingTerm1;
        public double? BuyingTerm2 => GroupedUnitRows.First().BuyingTerm2;
        
        public override double? FactoryDiscount1
        {
            get => GroupedUnitRows.First().FactoryDiscount1;
            set
            {
                if (value == null)
                {
                    return;
                }

                // The discount goes to every row first, so the multiplier recomputed in adjust
                // mode sees the new factory totals before dependents are reset.
                ApplyForAllRows(o=>o.FactoryDiscount1 = value.Value);
                AdjustSellerPriceToMatchFusionPriceIfNeeded();
                RowProvider.ResetDependentRowUserModifiers(this);
                Refresh();
            }
        }

        public override double? FactoryDiscount2
        {
            get => GroupedUnitRows.First().FactoryDiscount2;
            set
            {
                if (value == null)
                {
                    return;
                }
                ApplyForAllRows(o=>o.FactoryDiscount2 = value.Value);
                AdjustSellerPriceToMatchFusionPriceIfNeeded();
                RowProvider.ResetDependentRowUserModifiers(this);
                Refresh();
            }
        }

        public override double? FactoryDiscount3
        {
            get => GroupedUnitRows.First().FactoryDiscount3;
            set
            {
                if (value == null)
                {
                    return;
                }
                ApplyForAllRows(o=>o.FactoryDiscount3 = value.Value);
                AdjustSellerPriceToMatchFusionPriceIfNeeded();
                RowProvider.ResetDependentRowUserModifiers(this);
                Refresh();
            }
        }

        public override double? FactoryTotal1
        {
            // Discounts are percentages. FusionTotal 200 with discount 10 gives 180, and a null
            // discount gives null.
            get => FusionTotal * (1 - FactoryDiscount1 / 100);
            set
            {
                if (value == null || FusionTotal == null)
                {
                    return;
                }
                // Works out the discount from the target: FusionTotal 200 and value 150 give
                // 100×(1−0.75) = 25. Assigning FactoryDiscount1 runs its own setter, so the adjust
                // and Refresh steps run a second time here.
                FactoryDiscount1 = 100 * (1 - value.Value / FusionTotal.Value).GetActualNumberOrZero();
                AdjustSellerPriceToMatchFusionPriceIfNeeded();
                Refresh();
            }
        }

        public override double? FactoryTotal2
        {
            // Each factory stage applies its discount to the previous stage's total, not to
            // FusionTotal.
            get => FactoryTotal1 * (1 - FactoryDiscount2 / 100);
            set
            {
                if (value == null || FactoryTotal1 == null)
                {
                    return;
                }
                // FactoryTotal1 180 and value 162 give a discount of 10.
                FactoryDiscount2 = 100 * (1 - value.Value / FactoryTotal1.Value).GetActualNumberOrZero();
                AdjustSellerPriceToMatchFusionPriceIfNeeded();
                Refresh();
            }
        }

        public override double? FactoryTotal3
        {
            get => FactoryTotal2 * (1 - FactoryDiscount3 / 100);
            set
            {
                if (value == null || FactoryTotal2 == null)
                {
                    return;
                }
                FactoryDiscount3 = 100 * (1 - value.Value / FactoryTotal2.Value).GetActualNumberOrZero();
                AdjustSellerPriceToMatchFusionPriceIfNeeded();
                Refresh();
            }
        }

        public override double? SellerMultiplier
        {
            get => GroupedUnitRows.First().SellerMultiplier;
            set
            {
                if (value == null)
                {
                    return;
                }
                ApplyForAllRows(o=>o.SellerMultiplier = value.Value);
                RowProvider.ResetDependentRowUserModifiers(this);
                Refresh();
            }
        }

        public override double? SellerTotal
        {
            // FactoryTotal3 150 with multiplier 1.2 gives 180.
            get => FactoryTotal3 * SellerMultiplier;
            set
            {
                if (value == null || FactoryTotal3==null)
                {
                    return;
                }
                // A multiplier cannot be solved against a zero or NaN base, so the value is given
                // to FactoryTotal3 instead, whose setter works out FactoryDiscount3.
                if (FactoryTotal3 == 0 ||  double.IsNaN(FactoryTotal3.Value))
                {
                    FactoryTotal3 = value.Value;
                }
                else
                {
                    // FactoryTotal3 150 and value 180 give a multiplier of 1.2 on every row.
                    var newSMultipl = value.Value / FactoryTotal3;
                    ApplyForAllRows(o=>o.SellerMultiplier=newSMultipl.Value);
                    RowProvider.ResetDependentRowUserModifiers(this);
                }
                Refresh();
            }
        }

        /// <summary>
        /// Unit counts are weighted by each row's amount, like FusionTotal.
        /// </summary>
        public override double? CargoUnitTotal => GroupedUnitRows.Sum(o => o.CargoUnits * o.Amount);
        public override double? InstallUnitTotal => GroupedUnitRows.Sum(o=>o.InstallUnits * o.Amount);
        public override double? ManufacturingUnitTotal => GroupedUnitRows.Sum(o=>o.ManufacturingUnits * o.Amount);
        
        /// <summary>
        /// Takes the VAT share out of a Total that includes VAT, using the first row's rate: Total
        /// 124 at 24 gives 124×0.24/1.24 = 24.
        /// </summary>
        public override double? VatAmount => (Total * (GroupedUnitRows.First().Vat / 100)) / (1 + GroupedUnitRows.First().Vat / 100);
        public override double? CustomerDiscount
        {
            get => GroupedUnitRows.First().CustomerDiscount;
            set
            {
                if (value == null)
                {
                    return;
                }
                ApplyForAllRows(o=>o.CustomerDiscount = value.Value);
                RowProvider.ResetDependentRowUserModifiers(this);
                Refresh();
            }
        }

        internal override double? TotalImpl
        {
            // SellerTotal 180 with a customer discount of 10 gives 162.
            get => SellerTotal * (1 - CustomerDiscount / 100);
            set
            {
                if (value == null || SellerTotal==null)
                {
                    return;
                }
                // The helper does not reset dependents itself, so that reset happens here after
                // it.
                SetTotalWithoutAffectingOtherRows(value);
                RowProvider.ResetDependentRowUserModifiers(this);
                Refresh();
            }
        }

        /// <summary>
        /// Expects a non-null value and a non-null SellerTotal. TotalImpl checks both before
        /// calling.
        /// </summary>
        internal override void SetTotalWithoutAffectingOtherRows(double? value)
        {
            // With a zero or NaN seller total there is nothing to discount, so the value flows
            // back through the SellerTotal setter.
            if (SellerTotal == 0 || double.IsNaN(SellerTotal.Value))
            {
                SellerTotal = value;
            }
            else
            {
                // SellerTotal 180 and value 162 give a customer discount of 10 on every row.
                var newDiscount = (1 - value.Value / SellerTotal) * 100;
                ApplyForAllRows(o=>o.CustomerDiscount=newDiscount.Value);
            }
        }

        public override bool IsEditable(string propertyName)
        {
            // Computed totals and the header are never editable. Any name not in this list,
            // including unknown names, is reported editable.
            var notEditable = new List<string>
            {
                nameof(FusionTotal),
                nameof(Header),
                nameof(VatAmount),
                nameof(ProfitPercentage),
                nameof(ProfitMoney),
                nameof(CargoUnitTotal),
                nameof(InstallUnitTotal),
                nameof(ManufacturingUnitTotal),
                nameof(FactoryTotal1),
                nameof(FactoryTotal2),
                nameof(FactoryTotal3)
            };
            
            // In this mode the multiplier is computed by
            // AdjustSellerPriceToMatchFusionPriceIfNeeded, so it and SellerTotal are locked.
            if (RowProvider.AdjustSellerPriceToMatchFusionPrice)
            {
                notEditable.Add(nameof(SellerMultiplier));
                notEditable.Add(nameof(SellerTotal));
            }
            if (!RowProvider.CanUserEditFactoryDiscounts)
            {
                notEditable.Add(nameof(FactoryDiscount1));
                notEditable.Add(nameof(FactoryDiscount2));
                notEditable.Add(nameof(FactoryDiscount3));
            }

            return !notEditable.Contains(propertyName);
        }
        
        private void AdjustSellerPriceToMatchFusionPriceIfNeeded()
        {
            if (RowProvider.AdjustSellerPriceToMatchFusionPrice)
            {
                // Picks the multiplier that makes SellerTotal equal FusionTotal. FusionTotal 200
                // and FactoryTotal3 150 give about 1.333, so SellerTotal becomes 200. It falls
                // back to 1 when GetActualNumberOrNull yields null. The assignment runs the
                // SellerMultiplier setter, which writes to all rows, resets dependents and
                // refreshes.
                SellerMultiplier = (FusionTotal / FactoryTotal3).GetActualNumberOrNull() ?? 1;
            }
        }
    }
}
