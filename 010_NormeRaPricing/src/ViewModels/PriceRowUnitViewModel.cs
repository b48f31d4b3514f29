/*
 * Presents one priced unit record (IPriceRowUnit, reached through Data) as an editable row whose
 * columns form a chain. The fusion total is one-piece price times amount, and three factory totals
 * each apply a percentage discount to the previous one. The seller total multiplies the third
 * factory total by SellerMultiplier, and the row total applies the customer discount. Setters run
 * the chain backwards, storing a derived price, discount or multiplier on the record, then call
 * Refresh. Edits to price, multiplier, customer discount or total also ask RowProvider to reset
 * dependent rows' user modifiers, and discount edits recompute the multiplier when the provider
 * ties seller price to fusion price.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIRO.Common.Utils;
using NormeRa.Pricing.Database;

namespace NormeRa.Pricing.ViewModels
{
    public class PriceRowUnitViewModel : PriceRowViewModel
    {
        /// <summary>
        /// Backing field for IsAdjustable; every write raises a change notification, even when the
        /// value is unchanged.
        /// </summary>
        private bool? _isAdjustable;

        /// <summary>
        /// New unit rows start out not adjustable, so a total-row edit leaves them alone until the
        /// flag is set.
        /// </summary>
        public PriceRowUnitViewModel(IPriceRowUnit unit, PriceRowViewModel parent, IRowProvider rowProvider) : base(unit, parent, rowProvider)
        {
            IsAdjustable = false;
        }
        public override bool? IsAdjustable
        {
            get
            {
                return _isAdjustable;
            }
            set
            {
                _isAdjustable = value;
                OnPropertyChanged("IsAdjustable");
            }
        }

        public override bool? IsAllAdjustable
        {
            get;
            set;
        }

        /// <summary>
        /// Casts the base Data to the unit record that every property here reads and writes.
        /// </summary>
        public IPriceRowUnit UnitPriceRow
        {
            get
            {
                return (IPriceRowUnit)Data;
            }
        }

        public override IRoom Room
        {
            get
            {
                return UnitPriceRow.Room;
            }
        }

        /// <summary>
        /// Price of all pieces: one-piece price 50 with amount 2 gives 100. A write divides by the
        /// amount, so 120 over 2 pieces stores 60; a null value or a zero amount is ignored.
        /// </summary>
        public override double? FusionTotal
        {
            get
            {
                return UnitPriceRow.OnePiecePrice*UnitPriceRow.Amount;
            }
            set
            {
                if (!value.HasValue)
                    return;

                if (UnitPriceRow.Amount == 0)
                    return;

                UnitPriceRow.OnePiecePrice = value.Value/UnitPriceRow.Amount;

                RowProvider.ResetDependentRowUserModifiers(this);
                Refresh();
            }
        }

        /// <summary>
        /// When the provider flag is on, the multiplier is set so that the seller total equals the
        /// fusion total: fusion 100 over a third factory total of 90 gives 1.111. A ratio that
        /// GetActualNumberOrNull rejects falls back to 1. The SellerMultiplier setter also resets
        /// dependent user modifiers and refreshes, so callers that refresh afterwards refresh
        /// twice.
        /// </summary>
        private void AdjustSellerPriceToMatchFusionPriceIfNeeded()
        {
            if (RowProvider.AdjustSellerPriceToMatchFusionPrice)
                SellerMultiplier = (FusionTotal/FactoryTotal3).GetActualNumberOrNull().GetValueOrDefault(1);
        }

        /// <summary>
        /// Read-only pass-throughs from the record; no calculation in this class uses them.
        /// </summary>
        public double? BuyingTerm1
        {
            get
            {
                return UnitPriceRow.BuyingTerm1;
            }
        }

        public double? BuyingTerm2
        {
            get
            {
                return UnitPriceRow.BuyingTerm2;
            }
        }

        /// <summary>
        /// Discount setters ignore null, store the percentage, realign the seller multiplier if the
        /// provider requires it and refresh. They do not call ResetDependentRowUserModifiers
        /// directly.
        /// </summary>
        public override double? FactoryDiscount1
        {
            get
            {
                return UnitPriceRow.FactoryDiscount1;
            }
            set
            {
                if (!value.HasValue)
                    return;

                UnitPriceRow.FactoryDiscount1 = value.Value;

                AdjustSellerPriceToMatchFusionPriceIfNeeded();

                Refresh();
            }
        }

        public override double? FactoryDiscount2
        {
            get
            {
                return UnitPriceRow.FactoryDiscount2;
            }
            set
            {
                if (!value.HasValue)
                    return;

                UnitPriceRow.FactoryDiscount2 = value.Value;

                AdjustSellerPriceToMatchFusionPriceIfNeeded();

                Refresh();
            }
        }
        public override double? FactoryDiscount3
        {
            get
            {
                return UnitPriceRow.FactoryDiscount3;
            }
            set
            {
                if (!value.HasValue)
                    return;

                UnitPriceRow.FactoryDiscount3 = value.Value;

                AdjustSellerPriceToMatchFusionPriceIfNeeded();

                Refresh();
            }
        }

        /// <summary>
        /// Applies discount 1 to the fusion total, e.g. 100 with 10% gives 90, or null if either
        /// value is missing. A write normally derives the discount: a target of 90 on fusion 100
        /// gives 10. On a near-zero fusion total with a known discount, the fusion total itself is
        /// rebuilt instead (a target of 90 at 10% gives 100), which rewrites the one-piece price. A
        /// non-finite derived ratio is stored as 0 through GetActualNumberOrZero.
        /// </summary>
        public override double? FactoryTotal1
        {
            get
            {
                if (FusionTotal.HasValue && FactoryDiscount1.HasValue)
                {
                    var total = FusionTotal.Value;
                    var discount = FactoryDiscount1.Value;
                    return total * (1 - (discount / 100));
                }
                else
                    return null;
            }
            set
            {
                if (!value.HasValue)
                    return;

                if (!FusionTotal.HasValue)
                    return;

                if (FusionTotal.Value.AlmostEquals(0))
                {
                    if (FactoryDiscount1.HasValue)
                        FusionTotal = value.Value / (1 - FactoryDiscount1.Value / 100);
                    else
                        FactoryDiscount1 = 100*(1 - (value.Value/FusionTotal.Value)).GetActualNumberOrZero();
                }
                else
                    FactoryDiscount1 = 100*(1 - (value.Value/FusionTotal.Value)).GetActualNumberOrZero();

                AdjustSellerPriceToMatchFusionPriceIfNeeded();

                Refresh();
            }
        }

        /// <summary>
        /// Same pattern one step down: a near-zero first factory total with a known second discount
        /// pushes the target up into FactoryTotal1, which can in turn rebuild the fusion total.
        /// </summary>
        public override double? FactoryTotal2
        {
            get
            {
                if (FactoryTotal1.HasValue && FactoryDiscount2.HasValue)
                {
                    var total = FactoryTotal1.Value;
                    var discount = FactoryDiscount2.Value;
                    return total * (1 - (discount / 100));
                }
                else
                    return null;
            }
            set
            {
                if (!value.HasValue)
                    return;

                if (!FactoryTotal1.HasValue)
                    return;

                if (FactoryTotal1.Value.AlmostEquals(0))
                {
                    if (FactoryDiscount2.HasValue)
                        FactoryTotal1 = value.Value / (1 - FactoryDiscount2.Value / 100);
                    else
                        FactoryDiscount2 = 100*(1 - (value.Value/FactoryTotal1.Value)).GetActualNumberOrZero();
                }
                else
                    FactoryDiscount2 = 100*(1 - (value.Value/FactoryTotal1.Value)).GetActualNumberOrZero();

                AdjustSellerPriceToMatchFusionPriceIfNeeded();

                Refresh();
            }
        }

        /// <summary>
        /// Third step; its near-zero case can cascade through FactoryTotal2 and FactoryTotal1 down
        /// to the one-piece price.
        /// </summary>
        public override double? FactoryTotal3
        {
            get
            {
                if (FactoryTotal2.HasValue && FactoryDiscount3.HasValue)
                {
                    var total = FactoryTotal2.Value;
                    var discount = FactoryDiscount3.Value;
                    return total * (1 - (discount / 100));
                }
                else
                    return null;
            }
            set
            {
                if (!value.HasValue)
                    return;

                if (!FactoryTotal2.HasValue)
                    return;

                if (FactoryTotal2.Value.AlmostEquals(0))
                {
                    if (FactoryDiscount3.HasValue)
                        FactoryTotal2 = value.Value/(1 - FactoryDiscount3.Value/100);
                    else
                        FactoryDiscount3 = 100*(1 - (value.Value/FactoryTotal2.Value)).GetActualNumberOrZero();
                }
                else
                    FactoryDiscount3 = 100*(1 - (value.Value/FactoryTotal2.Value)).GetActualNumberOrZero();

                AdjustSellerPriceToMatchFusionPriceIfNeeded();

                Refresh();
            }
        }

        /// <summary>
        /// Writes store the multiplier, then reset dependent rows' user modifiers and refresh; null
        /// is ignored.
        /// </summary>
        public override double? SellerMultiplier
        {
            get
            {
                return UnitPriceRow.SellerMultiplier;
            }
            set
            {
                if (!value.HasValue)
                    return;

                UnitPriceRow.SellerMultiplier = value.Value;

                RowProvider.ResetDependentRowUserModifiers(this);

                Refresh();
            }
        }

        /// <summary>
        /// Third factory total times the multiplier, e.g. 90 × 1.5 = 135. A write with a zero or
        /// NaN third factory total pushes the value into FactoryTotal3 and keeps the multiplier;
        /// otherwise the multiplier becomes value / FactoryTotal3 (135 / 90 = 1.5). Writes are
        /// ignored when either side is null.
        /// </summary>
        public override double? SellerTotal
        {
            get
            {
                var pm = SellerMultiplier;
                if (pm.HasValue && FactoryTotal3.HasValue)
                {
                    return pm * FactoryTotal3;
                }
                else
                    return null;
            }
            set
            {
                if (FactoryTotal3.HasValue && value.HasValue)
                {
                    if (FactoryTotal3.Value == 0 || double.IsNaN(FactoryTotal3.Value))
                        FactoryTotal3 = value.Value;
                    else
                        SellerMultiplier = value/FactoryTotal3;

                    Refresh();
                }
            }
        }

        /// <summary>
        /// Stored as a percentage; writes reset dependent user modifiers and refresh.
        /// </summary>
        public override double? CustomerDiscount
        {
            get
            {
                return UnitPriceRow.CustomerDiscount;
            }
            set
            {
                if (!value.HasValue)
                    return;

                UnitPriceRow.CustomerDiscount = value.Value;

                RowProvider.ResetDependentRowUserModifiers(this);

                Refresh();
            }
        }

        /// <summary>
        /// Seller total reduced by the customer discount: 135 at 20% gives 108, and a null discount
        /// makes the lifted arithmetic yield null. A write needs both a value and a seller total.
        /// It then calls SetTotalWithoutAffectingOtherRows and also resets dependent user
        /// modifiers, a step the total row's bulk edit skips by calling that method directly.
        /// </summary>
        internal override double? TotalImpl
        {
            get
            {
                var pm = SellerTotal;
                var customerPercentage = 1.0 - (CustomerDiscount / 100);
                if (pm.HasValue)
                {
                    return pm * customerPercentage;
                }
                else
                    return null;
            }
            set
            {
                if (!value.HasValue)
                    return;

                if (!SellerTotal.HasValue)
                    return;

                SetTotalWithoutAffectingOtherRows(value);

                RowProvider.ResetDependentRowUserModifiers(this);

                Refresh();
            }
        }

        /// <summary>
        /// Needs value and SellerTotal to have values (and FactoryTotal3 on the zero path), since
        /// .Value throws otherwise. Normally only the customer discount changes: a target of 108 on
        /// seller 135 gives (1 - 0.8) × 100 = 20. With a zero or NaN seller total, the multiplier
        /// is rebuilt instead (108 over 90 gives 1.2) and written straight to the record, skipping
        /// the SellerMultiplier setter's side effects. When the third factory total is zero too,
        /// the value goes into FactoryTotal3.
        /// </summary>
        internal override void SetTotalWithoutAffectingOtherRows(double? value)
        {
            if (SellerTotal.Value == 0 || double.IsNaN(SellerTotal.Value))
            {
                if (FactoryTotal3.Value == 0 || double.IsNaN(FactoryTotal3.Value))
                    FactoryTotal3 = value.Value;
                else
                    UnitPriceRow.SellerMultiplier = value.Value / FactoryTotal3.Value;
            }
            else
                UnitPriceRow.CustomerDiscount = (1 - (value.Value / SellerTotal.Value)) * 100;

            Refresh();
        }

        /// <summary>
        /// VAT share of a VAT-inclusive Total: with Total 124 and Vat 24, 124 × 0.24 / 1.24 = 24. A
        /// null Total gives null.
        /// </summary>
        public override double? VatAmount
        {
            get
            {
                var vat = UnitPriceRow.Vat;
                vat /= 100;

                var withVat = Total * vat;

                var multiplier = 1 + vat;

                return withVat / multiplier;
            }
        }

        /// <summary>
        /// Per-piece units scaled by the amount, e.g. 3 cargo units × 2 pieces = 6; the install and
        /// manufacturing totals follow the same rule.
        /// </summary>
        public override double? CargoUnitTotal
        {
            get
            {
                return UnitPriceRow.CargoUnits*UnitPriceRow.Amount;
            }
        }

        public override double? InstallUnitTotal
        {
            get
            {
                return UnitPriceRow.InstallUnits*UnitPriceRow.Amount;
            }
        }

        public override double? ManufacturingUnitTotal
        {
            get
            {
                return UnitPriceRow.ManufacturingUnits*UnitPriceRow.Amount;
            }
        }

        /// <summary>
        /// Works as a deny-list, so every property name not collected here counts as editable.
        /// Factory totals and computed figures are always blocked, and FusionTotal is blocked once
        /// the record has a Unit. Seller fields are blocked while the multiplier is tied to the
        /// fusion price, and factory discounts need the provider's permission.
        /// </summary>
        public override bool IsEditable(string propertyName)
        {
            List<string> unavailableFields = new List<string>()
            {
                "VatAmount",
                "ProfitPercentage",
                "ProfitMoney",
                "CargoUnitTotal",
                "InstallUnitTotal",
                "ManufacturingUnitTotal",
                "FactoryTotal1",
                "FactoryTotal2",
                "FactoryTotal3",
            };

            if (UnitPriceRow.Unit != null)
                unavailableFields.Add("FusionTotal");

            if (RowProvider.AdjustSellerPriceToMatchFusionPrice)
            {
                unavailableFields.Add("SellerMultiplier");
                unavailableFields.Add("SellerTotal");
            }

            if (!RowProvider.CanUserEditFactoryDiscounts)
            {
                unavailableFields.Add("FactoryDiscount1");
                unavailableFields.Add("FactoryDiscount2");
                unavailableFields.Add("FactoryDiscount3");
            }

            return !unavailableFields.Contains(propertyName);
        }

        /// <summary>
        /// Header and Comment write straight through to the record and refresh, without resetting
        /// dependent user modifiers.
        /// </summary>
        public override string Header
        {
            get
            {
                return UnitPriceRow.Header;
            }
            set
            {
                UnitPriceRow.Header = value;
                Refresh();
            }
        }

        public override string Comment
        {
            get
            {
                return UnitPriceRow.Comment;
            }
            set
            {
                UnitPriceRow.Comment = value;
                Refresh();
            }
        }
    }
}
