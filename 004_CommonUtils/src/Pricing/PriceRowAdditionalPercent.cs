/*
 * Computes a row's total as the sum of its group children's totals scaled by TotalMultiplier.
 * Typing a total works backwards to a new multiplier. All other price cells are replaced with
 * read-only cells, and IsPropertyEditable accepts only Total and DisplayTotal. The header text
 * comes from DisplayString combined with the multiplier expressed as a percentage.
 */
using System;
using System.Linq;
using ZALRIRO.Common.Utils.Extensions;
using ZALRIRO.Common.Utils;

namespace Common.Utils.Pricing
{
    public class PriceRowAdditionalPercent : PriceRowSubtotal
    {
        public PriceRowAdditionalPercent(IPriceRowProvider priceRowProvider) : base(priceRowProvider, null)
        {
            IsBold = false;
            // The header is computed from DisplayString formatted with TotalMultiplier * 100, so a
            // multiplier of 0.15 passes 15. Writing the header throws, so callers change the text
            // through DisplayString instead.
            Header = new GenericPriceCellValue<string>(() => DisplayString.FormatEx(TotalMultiplier * 100), (value) => { throw new InvalidOperationException("Use DisplayString."); });
            CostPrice = new PriceCellDoubleValue() { IsReadOnly = true };
            Multiplier1 = new PriceCellDoubleValue() { IsReadOnly = true };
            Multiplier2 = new PriceCellDoubleValue() { IsReadOnly = true };
            FactoryDiscount = new PriceCellDoubleValue() { IsReadOnly = true };
            FactoryMoney = new PriceCellDoubleValue() { IsReadOnly = true };
            DiscountedPrice = new PriceCellDoubleValue() { IsReadOnly = true };
            InitialPrice = new PriceCellDoubleValue() { IsReadOnly = true };
            CostPrice = new PriceCellDoubleValue() { IsReadOnly = true };
            ProfitMoney = new PriceCellDoubleValue() { IsReadOnly = true };
            ProfitPercent = new PriceCellDoubleValue() { IsReadOnly = true };
            Subtotal = new PriceCellDoubleValue() { IsReadOnly = true };
            PriceWithProfit = new PriceCellDoubleValue() { IsReadOnly = true };
            // The getter sums the children's totals, counting each through GetActualNumberOrZero,
            // then scales the sum. For example, children of 100 and 200 with a multiplier of 0.1
            // give 30.
            Total = new GenericPriceCellValue<double?>(
                () =>
                {
                    var children = GetGroupChildren();
                    return children.Sum(r => r.Total.Value.GetActualNumberOrZero()) * TotalMultiplier;
                },
                (value) =>
                {
                    // The group sum is recovered from the current total rather than re-summed: a
                    // total of 30 at a multiplier of 0.1 gives 300.
                    var groupSum = (Total.Value / TotalMultiplier).GetActualNumberOrNull();
                    // Entering 45 against a group sum of 300 sets the multiplier to 0.15. A group
                    // sum of zero resets the multiplier to 1 instead of dividing by zero, and a
                    // null quotient falls back to 1 through the ?? operator.
                    TotalMultiplier = groupSum == 0 ? 1 : value.Value.GetActualNumberOrZero() / groupSum ?? 1;
                },
                (() => false));
        }

        /// <summary>
        /// Only the total, in either its raw or signed display form, may be edited on this row.
        /// </summary>
        public override bool IsPropertyEditable(string property)
        {
            if (property == nameof(Total) || property == nameof(DisplayTotal)) return true;
            else return false;
        }

        private string _displayString;

        /// <summary>
        /// Because the header is derived from this text, a change notification is raised for Header
        /// rather than for DisplayString.
        /// </summary>
        public string DisplayString { get => _displayString; set { _displayString = value; OnPropertyChanged(nameof(Header)); } }
    }
}
