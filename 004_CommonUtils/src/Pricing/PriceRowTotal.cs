/*
 * A total row built on PriceRowSubtotal: the multiplier, discounted price and subtotal cells are
 * read-only, while profit, initial price and cost price are computed on each read from the rows
 * GetGroupChildren(null) returns, scaled by TotalMultiplier.
 */
using Common.Utils.Misc;
using ZALRIRO.Common.Utils;
using System;
using System.Linq;

namespace Common.Utils.Pricing
{
    public class PriceRowTotal : PriceRowSubtotal
    {
        public PriceRowTotal(IPriceRowProvider priceRowProvider, string? header = null)
            : base(priceRowProvider, header)
        {
            Multiplier1 = new PriceCellDoubleValue() { IsReadOnly = true };
            Multiplier2 = new PriceCellDoubleValue() { IsReadOnly = true };
            DiscountedPrice = new PriceCellDoubleValue() { IsReadOnly = true };
            ProfitMoney = new GenericPriceCellValue<double?>(
                getter: () =>
                {
                    // Each child's profit is read through GetActualNumberOrZero and multiplied by
                    // TotalMultiplier; e.g. children at 100 and 50 with TotalMultiplier 1.2 give
                    // 180.
                    return GetGroupChildren(null)
                        .Sum(r => r.ProfitMoney.Value.GetActualNumberOrZero() * TotalMultiplier);
                },
                setter: value => SetCurrency(value, r => r.ProfitMoney),
                isReadOnlyFunc: () => ProfitMoneyIsReadOnly);
            InitialPrice = new GenericPriceCellValue<double?>(
                getter: () =>
                {
                    // Only PriceRowBase children are summed; when ShowInitialPrice is false the
                    // cell shows null.
                    if (ShowInitialPrice)
                        return GetGroupChildren(null).OfType<PriceRowBase>().Sum(r => r.InitialPrice.Value.GetActualNumberOrZero()) * TotalMultiplier;

                    return null;
                },
                setter: _ => throw new InvalidOperationException("Cannot set InitialPrice on total rows"),
                isReadOnlyFunc: () => true);
            CostPrice = new GenericPriceCellValue<double?>(
                getter: () =>
                {
                    // Same shape as InitialPrice, but the cell can be written through SetCurrency
                    // unless CostPriceIsReadOnly.
                    if (ShowCostPrice)
                        return GetGroupChildren(null).OfType<PriceRowBase>().Sum(r => r.CostPrice.Value.GetActualNumberOrZero()) * TotalMultiplier;

                    return null;
                },
                setter: value => SetCurrency(value, r => r.CostPrice),
                isReadOnlyFunc: () => CostPriceIsReadOnly);
            Subtotal = new PriceCellDoubleValue() { IsReadOnly = true };
        }
    }
}
