/*
 * A price row for additional entries: every numeric cell is replaced by an empty read-only cell,
 * while the totals stay editable.
 */
using System.Windows;

namespace Common.Utils.Pricing
{
    public class PriceRowAdditional : PriceRowBase
    {
        public PriceRowAdditional(IPriceRowProvider priceRowProvider, string header = null)
            : base(priceRowProvider)
        {
            // A null header becomes an empty string.
            Header.Value = header ?? string.Empty;
            // Each cell is created with no value and IsReadOnly set, so the row shows blanks that
            // cannot be typed into.
            Multiplier1 = new PriceCellDoubleValue { IsReadOnly = true };
            Multiplier2 = new PriceCellDoubleValue { IsReadOnly = true };
            FactoryDiscount = new PriceCellDoubleValue { IsReadOnly = true };
            FactoryMoney = new PriceCellDoubleValue { IsReadOnly = true };
            PriceWithProfit = new PriceCellDoubleValue { IsReadOnly = true };
            DiscountedPrice = new PriceCellDoubleValue { IsReadOnly = true };
            InitialPrice = new PriceCellDoubleValue { IsReadOnly = true };
            CostPrice = new PriceCellDoubleValue { IsReadOnly = true };
            ProfitMoney = new PriceCellDoubleValue { IsReadOnly = true };
            ProfitPercent = new PriceCellDoubleValue { IsReadOnly = true };
        }

        /// <summary>
        /// Total and DisplayTotal are always editable. IsSelected is editable only when
        /// IsAdjustable is true. Every other property is decided by the base row.
        /// </summary>
        public override bool IsPropertyEditable(string property)
        {
            if (property == nameof(Total) || property == nameof(DisplayTotal))
                return true;
            if (property == nameof(IsSelected))
                return IsAdjustable;
            return base.IsPropertyEditable(property);
        }
    }
}
